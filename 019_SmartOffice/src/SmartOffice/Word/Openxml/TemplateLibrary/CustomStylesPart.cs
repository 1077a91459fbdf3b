using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace SmartOffice.Word.OpenXml.TemplateLibrary
{
    public static partial class CustomStylesPart
    {
        /// <summary>
        /// Add a style to Styles part.
        /// </summary>
        /// <param name="document">The document where the style will be added to.</param>
        /// <param name="styleId">The style Id.</param>
        /// <param name="level">The level of the list. 1-9.</param>
        /// <param name="addIntoGlossaryPart">Determine whether add the style into Glossary Part or not.</param>
        public static void AddStyleToStylesPart(WordprocessingDocument document, string styleId, int level = 1, bool addIntoGlossaryPart = false)
        {
            // The styles part is created before any style is looked up, so even an unrecognised
            // styleId leaves the package with a styles part, and a numbering part when none
            // existed.
            StyleDefinitionsPart styleDefinitionPart = document.MainDocumentPart.StyleDefinitionsPart ?? AddStylesPartToPackage(document);
            if (document.MainDocumentPart.NumberingDefinitionsPart == null)
            {
                // level is used only when the numbering part is missing; an existing numbering
                // part is kept as it is, whatever level is passed.
                AddNumberingPartToPackage(document, level);
            }

            #region Add Styles
            Style style;
            switch (styleId)
            {
                case "PlaceholderText":
                    style = GetPlaceHolderStyle();
                    break;
                case "DefaultParagraphFont":
                    style = GetDefaultParagraphFontStyle();
                    break;

                case "TableNormal":
                    style = GetTableNormalStyle();
                    break;

                case "Heading1":
                    style = GetHeading1Style();
                    break;
                case "Heading2":
                    style = GetHeading2Style();
                    break;
                case "Heading3":
                    style = GetHeading3Style();
                    break;
                case "Heading4":
                    style = GetHeading4Style();
                    break;

                case "Heading5":
                    style = GetHeading5Style();
                    break;

                case "Heading6":
                    style = GetHeading6Style();
                    break;

                case "Heading7":
                    style = GetHeading7Style();
                    break;

                case "Heading8":
                    style = GetHeading8Style();
                    break;

                case "Heading9":
                    style = GetHeading9Style();
                    break;

                case "Heading10":
                    style = GetHeading10Style();
                    break;

                case "Normal":
                    style = GetNormalStyle();
                    break;

                case "ListParagraph":
                    style = GetListParagraphStyle();
                    break;

                // Unrecognised style ids return without change, so the glossary part is never
                // created for them even when addIntoGlossaryPart is true.
                default:
                    return;
            }
            // Duplicate ids are skipped, so calling this twice with the same styleId adds the
            // style once and an existing definition is never replaced by the built-in one.
            if (!IsStyleIdInStyleDefinitionPart(styleDefinitionPart, styleId) && style != null)
            {
                styleDefinitionPart.Styles.Append(style);
            }
            #endregion

            // The glossary copy is independent of the main-part check: a style already present in
            // the main part is still copied into the glossary part if that part lacks it.
            if (addIntoGlossaryPart)
            {
                if (document.MainDocumentPart.GlossaryDocumentPart == null)
                {
                    document.MainDocumentPart.AddNewPart<GlossaryDocumentPart>();
                }

                // The glossary document gets its own styles part, separate from the main
                // document's, and it is checked for duplicates independently.
                StyleDefinitionsPart styleDefinitionsPart = document.MainDocumentPart.GlossaryDocumentPart.StyleDefinitionsPart ?? AddStylesPartToGlossaryDocument(document);
                if (style != null)
                {
                    // A fresh clone is needed because an element can have only one parent; the
                    // original may already sit in the main styles part, and appending it again
                    // would fail.
                    var clonedStyle = (Style)style.Clone();
                    // The clone is made before the duplicate check, so it is simply discarded when
                    // the glossary part already defines the style.
                    if (!IsStyleIdInStyleDefinitionPart(styleDefinitionsPart, styleId))
                    {
                        styleDefinitionsPart.Styles.Append(clonedStyle);
                    }

                }
            }
        }

        /// <summary>
        /// &lt;w:style w:type="paragraph" w:styleId="ListParagraph"&gt;
        /// &lt;w:name w:val="List Paragraph" /&gt;
        /// &lt;w:basedOn w:val="Normal" /&gt;
        /// &lt;w:uiPriority w:val="34" /&gt;
        /// &lt;w:qFormat /&gt;
        /// &lt;w:pPr&gt;
        /// &lt;w:ind w:left="720" /&gt;
        /// &lt;w:contextualSpacing /&gt;
        /// &lt;/w:pPr&gt;
        /// &lt;/w:style&gt;
        /// </summary>
        private static Style GetListParagraphStyle()
        {

            var elements = new System.Collections.Generic.List<OpenXmlElement>();

            elements.Add(new Name() { Val = "List Paragraph" });
            elements.Add(new BasedOn() { Val = "Normal" });
            // uiPriority 34 orders this style after the headings, which use 9, in the style
            // gallery.
            elements.Add(new UIPriority() { Val = 34 });
            elements.Add(new PrimaryStyle());
            // Left indent is in twentieths of a point: 720 gives 36 pt, half an inch. Contextual
            // spacing drops the space between consecutive paragraphs of the same style.
            elements.Add(new ParagraphProperties(new OpenXmlElement[] { new Indentation() { Left = "720" }, new ContextualSpacing() }));

            return new Style(elements) { Type = StyleValues.Paragraph, StyleId = "ListParagraph" };
        }


        /// <summary>
        /// &lt;w:style w:type="paragraph" w:styleId="Heading1"&gt;
        /// &lt;w:name w:val="heading 1" /&gt;
        /// &lt;w:basedOn w:val="Normal" /&gt;
        /// &lt;w:next w:val="Normal" /&gt;
        /// &lt;w:link w:val="Heading1Char" /&gt;
        /// &lt;w:uiPriority w:val="9" /&gt;
        /// &lt;w:qFormat /&gt;
        /// &lt;w:pPr&gt;
        /// &lt;w:keepNext /&gt;
        /// &lt;w:keepLines /&gt;
        /// &lt;w:spacing w:before="200" w:after="0" /&gt;
        /// &lt;w:outlineLvl w:val="0" /&gt;
        /// &lt;/w:pPr&gt;
        /// &lt;w:rPr&gt;
        /// &lt;w:rFonts w:asciiTheme="majorHAnsi" w:eastAsiaTheme="majorEastAsia" w:hAnsiTheme="majorHAnsi" w:cstheme="majorBidi" /&gt;
        /// &lt;w:b /&gt;
        /// &lt;w:bCs /&gt;
        /// &lt;w:color w:val="365F91" w:themeColor="accent1" w:themeShade="BF" /&gt;
        /// &lt;w:sz w:val="28" /&gt;
        /// &lt;w:szCs w:val="28" /&gt;
        /// &lt;/w:rPr&gt;
        /// &lt;/w:style&gt;
        /// </summary>
        private static Style GetHeading1Style()
        {

            var elements = new System.Collections.Generic.List<OpenXmlElement>();

            elements.Add(new Name() { Val = "heading 1" });
            elements.Add(new BasedOn() { Val = "Normal" });
            // The linked character style Heading1Char is named here but not added by this method.
            elements.Add(new LinkedStyle() { Val = "Heading1Char" });
            elements.Add(new PrimaryStyle());
            elements.Add(new NextParagraphStyle() { Val = "Normal" });
            elements.Add(new UIPriority() { Val = 9 });
            // UnhideWhenUsed is set here although the summary above does not list it.
            elements.Add(new UnhideWhenUsed());
            // Before is in twentieths of a point, so 200 gives 10 pt above and none after. Outline
            // levels are zero-based: 0 marks the top heading level.
            elements.Add(new ParagraphProperties(new OpenXmlElement[] { new SpacingBetweenLines() { Before = "200", After = "0" }, new OutlineLevel() { Val = 0 }, new KeepNext(), new KeepLines() }));
            // Font sizes are in half-points: 28 gives 14 pt. The explicit colour value is a
            // fallback; the theme colour accent1 shaded by BF takes precedence where the theme is
            // applied.
            elements.Add(new RunProperties(new OpenXmlElement[] {
					new RunFonts() { AsciiTheme = ThemeFontValues.MajorHighAnsi, EastAsiaTheme = ThemeFontValues.MajorEastAsia, HighAnsiTheme = ThemeFontValues.MajorHighAnsi,
						ComplexScriptTheme = ThemeFontValues.MajorBidi }, new Bold(), new BoldComplexScript(), new Color() { Val = "365F91", ThemeColor =
						ThemeColorValues.Accent1, ThemeShade = "BF" }, new FontSize() { Val = "28" }, new FontSizeComplexScript() { Val = "28" } }));

            return new Style(elements) { Type = StyleValues.Paragraph, StyleId = "Heading1" };
        }


        /// <summary>
        /// &lt;w:style w:type="paragraph" w:styleId="Heading2"&gt;
        /// &lt;w:name w:val="heading 2" /&gt;
        /// &lt;w:basedOn w:val="Normal" /&gt;
        /// &lt;w:next w:val="Normal" /&gt;
        /// &lt;w:link w:val="Heading2Char" /&gt;
        /// &lt;w:uiPriority w:val="9" /&gt;
        /// &lt;w:qFormat /&gt;
        /// &lt;w:pPr&gt;
        /// &lt;w:keepNext /&gt;
        /// &lt;w:keepLines /&gt;
        /// &lt;w:spacing w:before="200" w:after="0" /&gt;
        /// &lt;w:outlineLvl w:val="1" /&gt;
        /// &lt;/w:pPr&gt;
        /// &lt;w:rPr&gt;
        /// &lt;w:rFonts w:asciiTheme="majorHAnsi" w:eastAsiaTheme="majorEastAsia" w:hAnsiTheme="majorHAnsi" w:cstheme="majorBidi" /&gt;
        /// &lt;w:b /&gt;
        /// &lt;w:bCs /&gt;
        /// &lt;w:color w:val="4F81BD" w:themeColor="accent1" /&gt;
        /// &lt;w:sz w:val="26" /&gt;
        /// &lt;w:szCs w:val="26" /&gt;
        /// &lt;/w:rPr&gt;
        /// &lt;/w:style&gt;
        /// </summary>
        private static Style GetHeading2Style()
        {

            var elements = new System.Collections.Generic.List<OpenXmlElement>();

            elements.Add(new Name() { Val = "heading 2" });
            elements.Add(new BasedOn() { Val = "Normal" });
            // Heading2Char is referenced but not created here.
            elements.Add(new LinkedStyle() { Val = "Heading2Char" });
            elements.Add(new PrimaryStyle());
            elements.Add(new NextParagraphStyle() { Val = "Normal" });
            elements.Add(new UIPriority() { Val = 9 });
            elements.Add(new UnhideWhenUsed());
            // Same spacing as Heading1, 10 pt before; outline level 1 is the second heading level.
            elements.Add(new ParagraphProperties(new OpenXmlElement[] { new SpacingBetweenLines() { Before = "200", After = "0" }, new OutlineLevel() { Val = 1 }, new KeepNext(), new KeepLines() }));
            // Size 26 half-points gives 13 pt. Unlike Heading1 there is no theme shade, so the
            // plain accent1 colour applies.
            elements.Add(new RunProperties(new OpenXmlElement[] {
					new RunFonts() { AsciiTheme = ThemeFontValues.MajorHighAnsi, EastAsiaTheme = ThemeFontValues.MajorEastAsia, HighAnsiTheme = ThemeFontValues.MajorHighAnsi,
						ComplexScriptTheme = ThemeFontValues.MajorBidi }, new Bold(), new BoldComplexScript(), new Color() { Val = "4F81BD", ThemeColor =
						ThemeColorValues.Accent1 },new FontSize() { Val = "26" },new FontSizeComplexScript() { Val = "26" }}));

            return new Style(elements) { Type = StyleValues.Paragraph, StyleId = "Heading2" };

        }


        /// <summary>
        /// &lt;w:style w:type="paragraph" w:styleId="Heading3"&gt;
        /// &lt;w:name w:val="heading 3" /&gt;
        /// &lt;w:basedOn w:val="Normal" /&gt;
        /// &lt;w:next w:val="Normal" /&gt;
        /// &lt;w:link w:val="Heading3Char" /&gt;
        /// &lt;w:uiPriority w:val="9" /&gt;
        /// &lt;w:qFormat /&gt;
        /// &lt;w:pPr&gt;
        /// &lt;w:keepNext /&gt;
        /// &lt;w:keepLines /&gt;
        /// &lt;w:spacing w:before="200" w:after="0" /&gt;
        /// &lt;w:outlineLvl w:val="2" /&gt;
        /// &lt;/w:pPr&gt;
        /// &lt;w:rPr&gt;
        /// &lt;w:rFonts w:asciiTheme="majorHAnsi" w:eastAsiaTheme="majorEastAsia" w:hAnsiTheme="majorHAnsi" w:cstheme="majorBidi" /&gt;
        /// &lt;w:b /&gt;
        /// &lt;w:bCs /&gt;
        /// &lt;w:color w:val="4F81BD" w:themeColor="accent1" /&gt;
        /// &lt;/w:rPr&gt;
        /// &lt;/w:style&gt;
        /// </summary>
        private static Style GetHeading3Style()
        {

            var elements = new System.Collections.Generic.List<OpenXmlElement>();

            elements.Add(new Name() { Val = "heading 3" });
            elements.Add(new BasedOn() { Val = "Normal" });
            // Heading3Char is referenced but not created here.
            elements.Add(new LinkedStyle() { Val = "Heading3Char" });
            elements.Add(new PrimaryStyle());
            elements.Add(new NextParagraphStyle() { Val = "Normal" });
            elements.Add(new UIPriority() { Val = 9 });
            elements.Add(new UnhideWhenUsed());
            // Outline level 2 is the third heading level; spacing matches the higher headings.
            elements.Add(new ParagraphProperties(new OpenXmlElement[] { new SpacingBetweenLines() { Before = "200", After = "0" }, new OutlineLevel() { Val = 2 }, new KeepNext(), new KeepLines() }));
            // No font size is set, so the size is inherited from Normal through basedOn.
            elements.Add(new RunProperties(new OpenXmlElement[] {
					new RunFonts() { AsciiTheme = ThemeFontValues.MajorHighAnsi, EastAsiaTheme = ThemeFontValues.MajorEastAsia, HighAnsiTheme = ThemeFontValues.MajorHighAnsi, ComplexScriptTheme = ThemeFontValues.MajorBidi }, new Bold(), new BoldComplexScript(), new Color() { Val = "4F81BD", ThemeColor = ThemeColorValues.Accent1 } }));

            return new Style(elements) { Type = StyleValues.Paragraph, StyleId = "Heading3" };
        }
    }
}
