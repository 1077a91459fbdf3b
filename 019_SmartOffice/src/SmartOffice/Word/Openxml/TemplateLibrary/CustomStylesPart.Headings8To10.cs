/*
 * Builds Word paragraph style definitions for headings 8, 9 and 10 as Open XML Style elements, and
 * adds empty style definition parts to a package's main document or its glossary document. Each
 * heading builder gathers the style's child elements into a list, then wraps them in a paragraph
 * Style whose StyleId is the heading name without its space. The two part helpers create a new
 * StyleDefinitionsPart, save an empty Styles root into it and return the part so styles can be
 * appended to it.
 */
using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml;

namespace SmartOffice.Word.OpenXml.TemplateLibrary
{
    public static partial class CustomStylesPart
    {
        #region Override Styles

        /// <summary>
        /// Returns a fresh Style on each call. It is based on Normal, is followed by Normal, and
        /// has theme major fonts at size 20 half-points, which is 10 pt, with spacing before of 200
        /// twentieths of a point, which is also 10 pt.
        /// </summary>
        private static Style GetHeading8Style()
        {
            List<OpenXmlElement> styleProps = new List<OpenXmlElement>();


            // Style Name
            styleProps.Add(new Name() { Val = "heading 8" });

            // Properties the style leaves unset come from Normal.
            styleProps.Add(new BasedOn() { Val = "Normal" });

            // Names the linked character style only by id. This method does not create that style.
            styleProps.Add(new LinkedStyle() { Val = "Heading8Char" });

            // Primary style
            styleProps.Add(new PrimaryStyle());

            // Next style
            styleProps.Add(new NextParagraphStyle() { Val = "Normal" });
            // Unhide
            styleProps.Add(new UIPriority() { Val = 9 });
            // OutlineLevel is zero-based, so Val 7 puts this style at the eighth outline level.
            // KeepNext and KeepLines keep the heading on the same page as the next paragraph and
            // stop its own lines from splitting.
            styleProps.Add(new UnhideWhenUsed());

            // Style Properties
            styleProps.Add(new ParagraphProperties(new List<OpenXmlElement>(){new SpacingBetweenLines(){Before="200",
            After="0"}, new OutlineLevel(){Val=7}, new KeepNext(), new KeepLines()}));

            // Run Fonts
            styleProps.Add(new RunProperties(new List<OpenXmlElement>(){new RunFonts(){AsciiTheme=ThemeFontValues.MajorHighAnsi,
            EastAsiaTheme=ThemeFontValues.MajorEastAsia, HighAnsiTheme=ThemeFontValues.MajorHighAnsi, ComplexScriptTheme=ThemeFontValues.MajorBidi},
            new Color(){Val="243F60", ThemeColor= ThemeColorValues.Accent1, ThemeShade="7F"},
            new FontSize(){Val="20"}, new FontSizeComplexScript(){Val="20"}}));

            // Style ID
            return new Style(styleProps) { Type = StyleValues.Paragraph, StyleId = "Heading8" };

        }

        /// <summary>
        /// Same as heading 8 except for the name, the linked style id, OutlineLevel 8 (the ninth
        /// level) and StyleId Heading9.
        /// </summary>
        private static Style GetHeading9Style()
        {
            List<OpenXmlElement> styleProps = new List<OpenXmlElement>();


            // Style Name
            styleProps.Add(new Name() { Val = "heading 9" });

            styleProps.Add(new BasedOn() { Val = "Normal" });

            styleProps.Add(new LinkedStyle() { Val = "Heading9Char" });

            // Primary style
            styleProps.Add(new PrimaryStyle());

            // Next style
            styleProps.Add(new NextParagraphStyle() { Val = "Normal" });
            // Unhide
            styleProps.Add(new UIPriority() { Val = 9 });
            styleProps.Add(new UnhideWhenUsed());

            // Style Properties
            styleProps.Add(new ParagraphProperties(new List<OpenXmlElement>(){new SpacingBetweenLines(){Before="200",
            After="0"}, new OutlineLevel(){Val=8}, new KeepNext(), new KeepLines()}));

            // Run Fonts
            styleProps.Add(new RunProperties(new List<OpenXmlElement>(){new RunFonts(){AsciiTheme=ThemeFontValues.MajorHighAnsi,
            EastAsiaTheme=ThemeFontValues.MajorEastAsia, HighAnsiTheme=ThemeFontValues.MajorHighAnsi, ComplexScriptTheme=ThemeFontValues.MajorBidi},
            new Color(){Val="243F60", ThemeColor= ThemeColorValues.Accent1, ThemeShade="7F"},
            new FontSize(){Val="20"}, new FontSizeComplexScript(){Val="20"}}));

            // Style ID
            return new Style(styleProps) { Type = StyleValues.Paragraph, StyleId = "Heading9" };

        }

        /// <summary>
        /// Same as the other headings except for the name, the linked style id, OutlineLevel 9, the
        /// fallback colour value 404040 and StyleId Heading10.
        /// </summary>
        private static Style GetHeading10Style()
        {
            List<OpenXmlElement> styleProps = new List<OpenXmlElement>();


            // Style Name
            styleProps.Add(new Name() { Val = "heading 10" });

            styleProps.Add(new BasedOn() { Val = "Normal" });

            styleProps.Add(new LinkedStyle() { Val = "Heading10Char" });

            // Primary style
            styleProps.Add(new PrimaryStyle());

            // Next style
            styleProps.Add(new NextParagraphStyle() { Val = "Normal" });
            // Unhide
            styleProps.Add(new UIPriority() { Val = 9 });
            styleProps.Add(new UnhideWhenUsed());

            // Style Properties
            styleProps.Add(new ParagraphProperties(new List<OpenXmlElement>(){new SpacingBetweenLines(){Before="200",
            After="0"}, new OutlineLevel(){Val=9}, new KeepNext(), new KeepLines()}));

            // Run Fonts
            styleProps.Add(new RunProperties(new List<OpenXmlElement>(){new RunFonts(){AsciiTheme=ThemeFontValues.MajorHighAnsi,
            EastAsiaTheme=ThemeFontValues.MajorEastAsia, HighAnsiTheme=ThemeFontValues.MajorHighAnsi, ComplexScriptTheme=ThemeFontValues.MajorBidi},
            new Color(){Val="404040", ThemeColor= ThemeColorValues.Accent1, ThemeShade="7F"},
            new FontSize(){Val="20"}, new FontSizeComplexScript(){Val="20"}}));

            // Style ID
            return new Style(styleProps) { Type = StyleValues.Paragraph, StyleId = "Heading10" };

        }

        #endregion

        #region Add Style Part

        /// <summary>
        /// The main document part must already have a glossary document part, or the property chain
        /// fails before any part is added.
        /// </summary>
        private static StyleDefinitionsPart AddStylesPartToGlossaryDocument(WordprocessingDocument document)
        {
            // Each call adds another StyleDefinitionsPart under the glossary part.
            var stylepart = document.MainDocumentPart.GlossaryDocumentPart.AddNewPart<StyleDefinitionsPart>();
            var root = new DocumentFormat.OpenXml.Wordprocessing.Styles();

            // Writes the empty Styles root into the part's stream, so the part holds a valid
            // styles element before the caller adds styles.
            root.Save(stylepart);

            return stylepart;
        }

        /// <summary>
        /// Same steps as the glossary version, but the new styles part is added directly under the
        /// main document part.
        /// </summary>
        private static StyleDefinitionsPart AddStylesPartToPackage(WordprocessingDocument doc)
        {
            var stylepart = doc.MainDocumentPart.AddNewPart<StyleDefinitionsPart>();
            var root = new DocumentFormat.OpenXml.Wordprocessing.Styles();

            root.Save(stylepart);

            return stylepart;
        }
        #endregion
    }
}
