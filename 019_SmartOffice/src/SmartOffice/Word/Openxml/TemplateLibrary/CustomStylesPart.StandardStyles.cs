namespace SmartOffice.Word.OpenXml.TemplateLibrary
{
    using System.Collections.Generic;
    using System.Linq;

    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Wordprocessing;

    /// <summary>
    /// The style part.
    /// </summary>
    public static partial class CustomStylesPart
    {
        #region Methods

        /// <summary>
        /// Checks whether the style ID is presented in style definition part.
        /// </summary>
        /// <param name="styleDefinitionsPart">
        /// The style definition part.
        /// </param>
        /// <param name="styleid">
        /// The style id.
        /// </param>
        /// <returns>
        /// The is style id in style definition part.
        /// </returns>
        private static bool IsStyleIdInStyleDefinitionPart(
            StyleDefinitionsPart styleDefinitionsPart, string styleid)
        {
            // Access the root element of the styles part.
            var styles = styleDefinitionsPart.Styles;

            // With no Style children there is nothing to match, so the lookup reports the ID as
            // absent without scanning.
            if (styles.Elements<Style>().Count() == 0)
            {
                return false;
            }

            // Find the style with ID styleid.
            var style =
                styles.Elements<Style>().FirstOrDefault(st => (string)st.StyleId == styleid);

            // The match is an exact, case-sensitive string comparison on the styleId attribute, so
            // "hyperlink" would not match "Hyperlink".
            return style != null;
        }

        /// <summary>
        /// Gets the place holder style.
        /// </summary>
        /// <returns>
        /// The place holder style.
        /// </returns>
        private static Style GetPlaceHolderStyle()
        {
            // This style is given the StyleId "PlaceholderText", and its display name is
            // "Placeholder Text".
            Style style18 = new Style()
            {
                Type = StyleValues.Character,
                StyleId = "PlaceholderText",
                CustomStyle = true,
                UIPriority = new UIPriority() { Val = 99 }
            };
            StyleName styleName18 = new StyleName() { Val = "Placeholder Text" };
            // It is based on the default paragraph font, so it inherits that font and only
            // overrides the run color set below.
            BasedOn basedOn14 = new BasedOn() { Val = "DefaultParagraphFont" };
            SemiHidden semiHidden15 = new SemiHidden();

            style18.Append(styleName18);
            style18.Append(basedOn14);
            style18.Append(semiHidden15);

            // The rsid is a fixed revision identifier written as eight hex digits; a document
            // tolerates duplicate rsid values.
            Rsid rsid17 = new Rsid() { Val = "004C77D3" };

            style18.Append(rsid17);

            StyleRunProperties styleRunProperties18 = new StyleRunProperties();
            // The color value is a six-digit RGB hex string with no leading '#', here a mid grey.
            Color color22 = new Color() { Val = "808080" };

            styleRunProperties18.Append(color22);

            style18.Append(styleRunProperties18);

            return style18;
        }

        /// <summary>
        /// Gets the default paragraph font style.
        /// </summary>
        /// <returns>
        /// The default paragraph font style.
        /// </returns>
        private static Style GetDefaultParagraphFontStyle()
        {
            // <w:style w:type="character" w:default="1" w:styleId="DefaultParagraphFont">
            //  <w:name w:val="Default Paragraph Font"/>
            //  <w:semiHidden/>
            //  <w:unhideWhenUsed/></w:style>
            Style style19 = new Style()
            {
                Type = StyleValues.Character,
                StyleId = "DefaultParagraphFont",
                Default = new DocumentFormat.OpenXml.OnOffValue(true)
            };
            // The name, semiHidden and unhideWhenUsed children are appended in the order the
            // WordprocessingML schema expects for a style.
            StyleName styleName19 = new StyleName() { Val = "Default Paragraph Font" };
            SemiHidden semiHidden16 = new SemiHidden();
            UnhideWhenUsed unhideWhenUsed13 = new UnhideWhenUsed();

            style19.Append(styleName19);
            style19.Append(semiHidden16);
            style19.Append(unhideWhenUsed13);
            return style19;
        }

        /// <summary>
        /// Gets the normal style.
        /// </summary>
        /// <returns>
        /// The normal style.
        /// </returns>
        private static Style GetNormalStyle()
        {
            // <w:style w:type="paragraph" w:default="1" w:styleId="Normal">
            Style style99 = new Style(
                new List<DocumentFormat.OpenXml.OpenXmlElement>
                    {
                        new StyleName() { Val = "Normal" }, new PrimaryStyle(), new SemiHidden(), new UnhideWhenUsed()
                    })
                {
                    // Default marks this as the paragraph style applied when a paragraph names
                    // none; a styles part should carry only one default per style type.
                    Type = StyleValues.Paragraph, StyleId = "Normal", Default = new DocumentFormat.OpenXml.OnOffValue(true)
                };
            return style99;
        }

        /// <summary>
        /// Gets the table normal style.
        /// </summary>
        /// <returns>
        /// The table normal style.
        /// </returns>
        private static Style GetTableNormalStyle()
        {
            // The table style is marked default, so tables without an explicit style use it.
            Style style106 = new Style()
            {
                Type = StyleValues.Table,
                Default = new DocumentFormat.OpenXml.OnOffValue() { Value = true },
                StyleId = "TableNormal"
            };
            // A Name element carries the display name here, where the other builders use
            // StyleName.
            Name name99 = new Name() { Val = "Normal Table" };

            style106.Append(name99);
            return style106;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds the HyperLink style to the document when it is missing.
        /// </summary>
        /// <param name="document">
        /// The document.
        /// </param>
        public static void AddHyperLinkStyle(WordprocessingDocument document)
        {
            // Any exception in reading or writing the styles part is swallowed, so the caller gets
            // no signal when the style could not be added.
            try
            {
                // A document without a styles part gets one created first, so the existence check
                // always has a part to read.
                var part = document.MainDocumentPart.StyleDefinitionsPart
                           ?? AddStylesPartToPackage(document);

                // Check if the document contains HyperLink as a style
                if (IsStyleIdInStyleDefinitionPart(part, "Hyperlink") == false)
                {
                    // If there is no HyperLink style then add it
                    var style = new Style() { StyleId = "Hyperlink", Type = StyleValues.Character };
                    // Setting InnerXml parses the string with the Word namespace in scope, which
                    // is why the bare w: prefixes resolve; malformed XML here throws and is
                    // swallowed by the catch.
                    style.InnerXml =
                        "<w:name w:val=\"Hyperlink\"/><w:basedOn w:val=\"DefaultParagraphFont\"/><w:uiPriority w:val=\"99\"/><w:unhideWhenUsed/><w:rsid w:val=\"00131DF1\"/><w:rPr><w:color w:val=\"0000FF\" w:themeColor=\"hyperlink\"/><w:u w:val=\"single\"/></w:rPr>";
                    // The style is appended after all existing styles; order among style elements
                    // does not affect lookup by ID.
                    part.Styles.Append(style);
                    // Saving writes the styles part back into the package; without it the added
                    // style would stay only in the in-memory DOM.
                    part.Styles.Save();
                }
            }
            catch
            {
                // the doc is unmodifiable by the program
            }
        }

        /// <summary>
        /// The Styles.
        /// </summary>
        public class Styles
        {
            #region Constants

            /// <summary>
            /// The table normal style.
            /// </summary>
            public const string TableNormalStyle = "TableNormal";

            /// <summary>
            /// The place holder style.
            /// </summary>
            public const string PlaceHolderStyle = "PlaceholderText";

            /// <summary>
            /// The default paragraph font style.
            /// </summary>
            public const string DefaultParagraphFontStyle = "DefaultParagraphFont";

            /// <summary>
            /// The heading 1.
            /// </summary>
            public const string Heading1 = "Heading1";

            /// <summary>
            /// The heading 2.
            /// </summary>
            public const string Heading2 = "Heading2";

            /// <summary>
            /// The heading 3.
            /// </summary>
            public const string Heading3 = "Heading3";

            /// <summary>
            /// The heading 4.
            /// </summary>
            public const string Heading4 = "Heading4";

            /// <summary>
            /// The heading 5.
            /// </summary>
            public const string Heading5 = "Heading5";

            /// <summary>
            /// The heading 6.
            /// </summary>
            public const string Heading6 = "Heading6";

            /// <summary>
            /// The heading 7.
            /// </summary>
            public const string Heading7 = "Heading7";

            /// <summary>
            /// The heading 8.
            /// </summary>
            public const string Heading8 = "Heading8";

            /// <summary>
            /// The heading 9.
            /// </summary>
            public const string Heading9 = "Heading9";

            /// <summary>
            /// The Heading 10.
            /// </summary>
            public const string Heading10 = "Heading10";

            /// <summary>
            /// The normal.
            /// </summary>
            public const string Normal = "Normal";

            /// <summary>
            /// The list paragraph.
            /// </summary>
            public const string ListParagraph = "ListParagraph";

            #endregion
        }

        #endregion
    }
}
