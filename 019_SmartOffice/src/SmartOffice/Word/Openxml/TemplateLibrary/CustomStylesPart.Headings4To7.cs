/*
 * Builds the Open XML paragraph styles for headings 4 through 7 inside the static partial
 * CustomStylesPart class. Each private method creates a new W.Style from a list of child elements:
 * name, base style, linked character style, next-paragraph style, visibility flags, paragraph
 * layout and run formatting. It then sets the style type and id in an object initializer and
 * returns it. The four methods share no state and do not depend on call order. They differ only in
 * names, outline level and run formatting.
 */
using System;
using System.Collections.Generic;

using W = DocumentFormat.OpenXml.Wordprocessing;

namespace SmartOffice.Word.OpenXml.TemplateLibrary
{
    //This class allows us to create Styles that are not available in older versions of Word.


    public static partial class CustomStylesPart
    {

        //Heading 4 Style....................................................
        private static W.Style GetHeading4Style()
        {
            // Heading 4 is the only one of these four styles that adds bold and italic, each with
            // its complex-script counterpart. Spacing Before="200" is in twentieths of a point, so
            // 10pt above and none below. OutlineLevel is zero-based, so 3 places it at heading
            // level 4. KeepNext keeps the heading on the same page as the paragraph after it, and
            // KeepLines stops the heading itself from splitting across pages. The RunFonts theme
            // values point at the theme's major fonts, so the heading font follows the document
            // theme. Where the theme is applied, the Accent1 theme colour is used in preference to
            // the literal Val.
            W.Style st = new W.Style(
              new List<DocumentFormat.OpenXml.OpenXmlElement>
              {
                        new W.Name() { Val = "heading 4" },
                        new W.BasedOn() { Val = "Normal" },
                        new W.LinkedStyle() { Val = "Heading4Char"},
                        new W.PrimaryStyle(),
                        new W.NextParagraphStyle { Val = "Normal" },
                        new W.UIPriority() { Val = 9 },
                        new W.UnhideWhenUsed(),
                        new W.ParagraphProperties(
                        new List<DocumentFormat.OpenXml.OpenXmlElement>
                        {
                            new W.SpacingBetweenLines() { Before = "200", After = "0" },
                            new W.OutlineLevel() { Val = 3 },
                            new W.KeepNext(),
                            new W.KeepLines()
                        }),

                new W.RunProperties(
                  new List<DocumentFormat.OpenXml.OpenXmlElement>
                   {
                        new W.RunFonts() { AsciiTheme = W.ThemeFontValues.MajorHighAnsi, EastAsiaTheme = W.ThemeFontValues.MajorEastAsia, HighAnsiTheme = W.ThemeFontValues.MajorHighAnsi, ComplexScriptTheme = W.ThemeFontValues.MajorBidi},
                        new W.Bold(),
                        new W.BoldComplexScript(),
                        new W.Color() { Val = "4F81BD", ThemeColor = W.ThemeColorValues.Accent1 },
                        new W.Italic(),
                        new W.ItalicComplexScript()
                    })
              })
            {
                // StyleId is the key that paragraphs reference through their paragraph style
                // property, and it also names this style in BasedOn or Next of other styles. The
                // Name "heading 4" is the display name, which is separate from the id.
                Type = W.StyleValues.Paragraph,
                StyleId = "Heading4"
            };

            // A new element tree is built on every call. In the Open XML SDK an element that
            // already has a parent cannot be appended elsewhere, so each returned style can be
            // added to a styles part once.
            return st;

        }

        //Heading 5 Style....................................................
        private static W.Style GetHeading5Style()
        {
            // Heading 5 drops the bold and italic of heading 4. It uses Accent1 darkened by
            // ThemeShade, with Val holding the literal fallback colour. OutlineLevel 4 is
            // zero-based and maps to level 5.
            W.Style st = new W.Style(
              new List<DocumentFormat.OpenXml.OpenXmlElement>
              {
                        new W.Name() { Val = "heading 5" },
                        new W.BasedOn() { Val = "Normal" },
                        new W.LinkedStyle() { Val = "Heading5Char"},
                        new W.PrimaryStyle(),
                        new W.NextParagraphStyle { Val = "Normal" },
                        new W.UIPriority() { Val = 9 },
                        new W.UnhideWhenUsed(),
                        new W.ParagraphProperties(
                        new List<DocumentFormat.OpenXml.OpenXmlElement>
                        {
                            new W.SpacingBetweenLines() { Before = "200", After = "0" },
                            new W.OutlineLevel() { Val = 4 },
                            new W.KeepNext(),
                            new W.KeepLines()
                        }),

                new W.RunProperties(
                  new List<DocumentFormat.OpenXml.OpenXmlElement>
                   {
                        new W.RunFonts() { AsciiTheme = W.ThemeFontValues.MajorHighAnsi, EastAsiaTheme = W.ThemeFontValues.MajorEastAsia, HighAnsiTheme = W.ThemeFontValues.MajorHighAnsi, ComplexScriptTheme = W.ThemeFontValues.MajorBidi},
                        new W.Color() { Val = "243F60", ThemeColor = W.ThemeColorValues.Accent1, ThemeShade = "7F" },
                   })
              })
            {
                // The style is registered as a paragraph style under id "Heading5". The
                // LinkedStyle "Heading5Char" only resolves if a character style with that StyleId
                // exists in the same styles part.
                Type = W.StyleValues.Paragraph,
                StyleId = "Heading5"
            };

            // Returns the newly built Heading 5 style.
            return st;

        }

        //Heading 6 Style....................................................
        private static W.Style GetHeading6Style()
        {
            // Identical to heading 5 apart from the name, the linked style, the id, and
            // OutlineLevel 5, which maps to level 6.
            W.Style st = new W.Style(
              new List<DocumentFormat.OpenXml.OpenXmlElement>
              {
                        new W.Name() { Val = "heading 6" },
                        new W.BasedOn() { Val = "Normal" },
                        new W.LinkedStyle() { Val = "Heading6Char"},
                        new W.PrimaryStyle(),
                        new W.NextParagraphStyle { Val = "Normal" },
                        new W.UIPriority() { Val = 9 },
                        new W.UnhideWhenUsed(),
                        new W.ParagraphProperties(
                        new List<DocumentFormat.OpenXml.OpenXmlElement>
                        {
                            new W.SpacingBetweenLines() { Before = "200", After = "0" },
                            new W.OutlineLevel() { Val = 5 },
                            new W.KeepNext(),
                            new W.KeepLines()
                        }),

                new W.RunProperties(
                  new List<DocumentFormat.OpenXml.OpenXmlElement>
                   {
                        new W.RunFonts() { AsciiTheme = W.ThemeFontValues.MajorHighAnsi, EastAsiaTheme = W.ThemeFontValues.MajorEastAsia, HighAnsiTheme = W.ThemeFontValues.MajorHighAnsi, ComplexScriptTheme = W.ThemeFontValues.MajorBidi},
                        new W.Color() { Val = "243F60", ThemeColor = W.ThemeColorValues.Accent1, ThemeShade = "7F" },
                   })
              })
            {
                // The style is registered as a paragraph style under id "Heading6".
                Type = W.StyleValues.Paragraph,
                StyleId = "Heading6"
            };
            // Returns the newly built Heading 6 style.
            return st;
        }

        //Heading 7 Style....................................................
        private static W.Style GetHeading7Style()
        {

            // Heading 7 changes the colour source from Accent1 to the Text1 theme colour,
            // lightened by ThemeTint rather than darkened by a shade. OutlineLevel 6 maps to level
            // 7.
            W.Style st = new W.Style(
              new List<DocumentFormat.OpenXml.OpenXmlElement>
              {
                        new W.Name() { Val = "heading 7" },
                        new W.BasedOn() { Val = "Normal" },
                        new W.LinkedStyle() { Val = "Heading7Char"},
                        new W.PrimaryStyle(),
                        new W.NextParagraphStyle { Val = "Normal" },
                        new W.UIPriority() { Val = 9 },
                        new W.UnhideWhenUsed(),
                        new W.ParagraphProperties(
                        new List<DocumentFormat.OpenXml.OpenXmlElement>
                        {
                            new W.SpacingBetweenLines() { Before = "200", After = "0" },
                            new W.OutlineLevel() { Val = 6 },
                            new W.KeepNext(),
                            new W.KeepLines()
                        }),

                new W.RunProperties(
                  new List<DocumentFormat.OpenXml.OpenXmlElement>
                   {
                        new W.RunFonts() { AsciiTheme = W.ThemeFontValues.MajorHighAnsi, EastAsiaTheme = W.ThemeFontValues.MajorEastAsia, HighAnsiTheme = W.ThemeFontValues.MajorHighAnsi, ComplexScriptTheme = W.ThemeFontValues.MajorBidi},
                        new W.Color() { Val = "404040", ThemeColor = W.ThemeColorValues.Text1, ThemeTint = "BF" },
                   })
              })
            {
                // The style is registered as a paragraph style under id "Heading7".
                Type = W.StyleValues.Paragraph,
                StyleId = "Heading7"
            };

            // Returns the newly built Heading 7 style.
            return st;

        }
    }
}
