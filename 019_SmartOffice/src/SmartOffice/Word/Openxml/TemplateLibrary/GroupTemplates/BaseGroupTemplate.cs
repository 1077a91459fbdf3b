/*
 * Shared helpers for group templates that pick which child elements of a data context's element to
 * render and indent a generated block by its group level. Both filters return the element's own
 * SubElements list when no filter is set, and otherwise return a new list of matches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using NTemplate;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using EVLENO.XSD;
using Text = DocumentFormat.OpenXml.Wordprocessing.Text;

namespace SmartOffice.Word.OpenXml.TemplateLibrary.GroupTemplates
{
    /// <summary>
    /// Base class for every group template.
    /// </summary>
    public abstract class BaseGroupTemplate : BaseTemplate
    {
        /// <summary>
        /// Keeps the sub-elements named in the filter, compared case-insensitively, whose filter
        /// entry also refers to that same element.
        /// </summary>
        protected List<Element> PerformFilter(DataContextTag dataContextTag)
        {
            if (dataContextTag.Filter == null)
                return dataContextTag.Element.SubElements;

            return dataContextTag.Element.SubElements.FindAll(elem => dataContextTag.Filter.Exists(df => (df.FieldName.ToLower() == elem.Name.ToLower()) && (df.XsdElement == elem)));
        }
        /// <summary>
        /// A stricter variant in which names must match exactly and the element must allow more
        /// than one occurrence, so only repeating elements remain.
        /// </summary>
        protected List<Element> PerformFilterForTabularRichControl(DataContextTag dataContextTag)
        {
            if (dataContextTag.Filter == null)
                return dataContextTag.Element.SubElements;
            return dataContextTag.Element.SubElements.FindAll(elem => dataContextTag.Filter.Exists(df => (df.FieldName == elem.Name) && (df.XsdElement == elem) && (df.XsdElement.MaxOccur > 1)));
        }

        /// <summary>
        /// Indents the first paragraph in openXmlElement, or the element itself if it is a
        /// paragraph, by 432 twips per level beyond the first; for example, level 3 gives Left 864
        /// and FirstLine 432.
        /// </summary>
        protected virtual void SetGroupLevelIndentation(DataContextTag dataContextTag, OpenXmlElement openXmlElement, bool isBullet = false)
        {
            try
            {
                int groupLevel = dataContextTag.GroupLevel;
                int leftIndent = ((groupLevel - 1) * 432);
                int firstLineIndent = (groupLevel > 1) ? (432) : 0;
                // For adding Bullets,Indentation
                if (groupLevel >= 2)
                {
                    firstLineIndent = 432;
                }
                else if (groupLevel <= 1)
                {
                    // Levels of 1 or less, including zero or negative levels, get no indentation.
                    leftIndent = 0;
                    firstLineIndent = 0;
                }
                // Zero indents become null so the attribute is left out of the XML rather than
                // written as 0.
                StringValue leftValue = leftIndent > 0 ? new StringValue(leftIndent.ToString(CultureInfo.InvariantCulture)) : null;
                StringValue firstLineValue = firstLineIndent > 0 ? new StringValue(firstLineIndent.ToString(CultureInfo.InvariantCulture)) : null;
                var firstParagraph = openXmlElement as Paragraph ?? openXmlElement.Descendants<Paragraph>().FirstOrDefault();
                if (firstParagraph != null)
                {
                    firstParagraph.ParagraphProperties = firstParagraph.ParagraphProperties ??
                                                         new ParagraphProperties();
                    // Any existing Indentation on the paragraph is replaced in full.
                    firstParagraph.ParagraphProperties.Indentation = new Indentation
                                                                         {
                                                                             FirstLine
                                                                                 =
                                                                                 firstLineValue,
                                                                             Left = leftValue
                                                                         };
                    // Bullets add another 720 twips to Left; at level 2, for example, Left goes
                    // from 432 to 1152.
                    if (isBullet)
                    {
                        var indentationLeft =
                            Convert.ToInt32((string)firstParagraph.ParagraphProperties.Indentation.Left) +
                            720;
                        firstParagraph.ParagraphProperties.Indentation.Left =
                            indentationLeft.ToString(CultureInfo.InvariantCulture);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the element may be left partly indented.
                LoggingHelper.LogException(this.GetType(), ex);
            }
        }
    }
}
