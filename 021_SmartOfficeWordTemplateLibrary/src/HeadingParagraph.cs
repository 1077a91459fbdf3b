/*
 * Reports whether a Word range begins with a built-in heading paragraph, and at which level, by
 * reading the style name of its first paragraph. HeadingLevel computes the level lazily and caches
 * it, IsHeading builds on HeadingLevel, and ParagraphHeadingLevel does the style matching.
 * IsBullet always returns false.
 */
using System;
using System.Linq;
using Microsoft.Office.Interop.Word;

namespace SmartOffice.Word.TemplateLibrary
{
    public class HeadingParagraph
    {
        private Range _range;
        /// <summary>
        /// Zero means either not yet computed or not a heading. Because of that, ranges that are
        /// not headings are evaluated again on every read.
        /// </summary>
        private int _headingLevel;

        public int HeadingLevel
        {
            get
            {
                if (_range != null && _headingLevel == 0)
                {
                    _headingLevel = ParagraphHeadingLevel(_range.Paragraphs.First);
                    return _headingLevel;
                }
                return _headingLevel;
            }
        }

        public bool IsHeading
        {
            get
            {
                if (_range != null && HeadingLevel > 0)
                    return true;
                else return false;
            }    
        }

        public bool IsBullet
        {
            get
            {
                return false;
            }  
        }

        public HeadingParagraph(Range range)
        {
            _range = range;
        }

        public int ParagraphHeadingLevel(Paragraph para)
        {
            if (para == null) return 0;
            // If the style is not a Style object, the as cast yields null and the level stays 0.
            var sty = para.Style as Style;
            var headingLevel = 0;
            if (sty != null)
            {
                var styleNameLocal = sty.NameLocal;

                // A name such as "Heading 2,H2" is cut to its first part, "Heading 2", which gives
                // level 2. A name with no comma is used whole.
                var touse = styleNameLocal.Split(',');
                if (touse.Count() > 1)
                {
                    styleNameLocal = touse.FirstOrDefault();
                }

                // The match is exact and case-sensitive against these English names, so any other
                // local style name yields 0.
                switch (styleNameLocal)
                {
                    case "Heading 1":
                        headingLevel = 1;
                        break;
                    case "Heading 2":
                        headingLevel = 2;
                        break;
                    case "Heading 3":
                        headingLevel = 3;
                        break;
                    case "Heading 4":
                        headingLevel = 4;
                        break;
                    case "Heading 5":
                        headingLevel = 5;
                        break;
                    case "Heading 6":
                        headingLevel = 6;
                        break;
                    case "Heading 7":
                        headingLevel = 7;
                        break;
                    case "Heading 8":
                        headingLevel = 8;
                        break;
                    case "Heading 9":
                        headingLevel = 9;
                        break;
                    default:
                        headingLevel = 0;
                        break;
                }
            }
            return headingLevel;
        }
    }
}
