/*
 * Writes one heading paragraph into the shared Word document and then runs the child templates,
 * returning the heading followed by everything the children produce. ApplyHeadingTemplate chooses
 * the text, the style and an optional custom heading element from the data context. InsertHeading
 * adds the style, builds the paragraph, places it through BaseTemplate.TemplateAppender or at the
 * end of the body, and attaches a content control when an element was chosen. InsertContentControl
 * tags that control with the group and parent ids and fills in the element's default value
 * according to whether the control holds a block, a drop-down list or a date.
 */
namespace SmartOffice.Word.OpenXml.TemplateLibrary.GroupTemplates
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Wordprocessing;

    using NTemplate;

    using SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls;

    using EVLENO.Domain.ContentControl.Word;
    using EVLENO.Utility;
    using EVLENO.XSD;

    /// <summary>
    /// Replaces the base heading flow, which uses the element name and field name, with one driven
    /// by filter elements marked as headings, so a heading can be an editable content control.
    /// </summary>
    public class CustomHeadingTemplate : HeadingTemplate
    {
        /// <summary>
        /// Unlike the base override, this skips CheckBeforeApply, the sub-element count check, the
        /// try/catch and the memory-stream path, and writes straight into
        /// BaseTemplate.WordDocument.
        /// </summary>
        public override List<OpenXmlElement> ApplyTemplate(DataContextTag dataContext)
        {
            // Starting code profiler for ApplyTemplate method
            long codeProfilerId = LoggingHelper.LogOperationStart(this.GetType(), "ApplyTemplate");

            // Template result object
            var returnElements = new List<OpenXmlElement>();
            var templateResult = this.ApplyHeadingTemplate(BaseTemplate.WordDocument, dataContext);
            if (templateResult != null)
            {
                returnElements.AddRange(templateResult);
            }

            // Logging the code profiler for ApplyTemplate method
            LoggingHelper.LogOperationEnd(this.GetType(), codeProfilerId, "ApplyTemplate");
            // The list is never null here, so callers receive an empty list rather than null when
            // nothing was produced.
            return returnElements;
        }

        /// <summary>
        /// Apply Heading Template.
        /// </summary>
        /// <param name="wordDocument">Word Document.</param>
        /// <param name="dataContext">Data context tag.</param>
        /// <returns>Returns List of OpenXmlElement.</returns>
        protected override List<OpenXmlElement> ApplyHeadingTemplate(WordprocessingDocument wordDocument, DataContextTag dataContext)
        {
            var returnElements = new List<OpenXmlElement>();
            var headingElements = new List<CustomElement>();
            // Only filter entries whose XsdElement is a CustomElement with IsHeading set are
            // collected; all others are ignored.
            dataContext.Filter.ForEach(filt =>
                                    {
                                        var customElement = filt.XsdElement as CustomElement;
                                        if ((customElement != null) && customElement.IsHeading)
                                        {
                                            headingElements.Add(customElement);
                                        }
                                    });
            // Only the first match is used. With heading elements A and B in the filter, only A
            // becomes a content control and B is dropped.
            var headingElement = headingElements.FirstOrDefault();
            string headingText = dataContext.HeadingText;
            Element xsdElement = null;
            if (headingElement != null)
            {
                xsdElement = headingElement;
                // The literal heading text is cleared so the content control alone carries the
                // heading value and it is not shown twice.
                headingText = string.Empty;
            }       

            bool isBullet;
            // A missing or non-boolean "IsList" value makes TryParse fail, which leaves isBullet
            // false and gives a plain heading.
            bool.TryParse(GetParamValue(HeadingTemplate.IsBulletParam), out isBullet);
            var headingStyleParam = GetParamValue(HeadingTemplate.HeadingStyle);
            var style = !string.IsNullOrEmpty(headingStyleParam)
                            ? headingStyleParam
                            : "Heading1";

            // Group level is greater then zero, for grouped sub-level heading
            if (dataContext.GroupLevel > 0)
            {
                // A positive group level overrides the parameter. For example, GroupLevel 3 gives
                // "Heading3" even when the parameter says "Heading2", while level 0 keeps the
                // parameter or the "Heading1" fallback.
                style = "Heading" + dataContext.GroupLevel;
            }

            // xsdElement is null when no heading element was found, and in that case InsertHeading
            // writes only the text run.
            var result = this.InsertHeading(wordDocument, style, headingText, xsdElement, isBullet, dataContext);

            if (result != null)
            {
                returnElements.Add(result);
            }

            // Each child receives the same data context, and its elements are added after the
            // heading, so the heading stays first in the returned list.
            if (Children != null)
            {
                foreach (var child in Children)
                {
                    var childResult = child.ApplyTemplate(dataContext);
                    if (childResult != null)
                    {
                        returnElements.AddRange(childResult);
                    }
                }
            }

            return returnElements;
        }

        /// <summary>
        /// Inserts heading into document.
        /// </summary>
        /// <param name="document">Document instance.</param>
        /// <param name="styleId">Heading's style id.</param>
        /// <param name="headingText">Heading's text value.</param>
        /// <param name="headingElement">Elements describing the heading.</param>
        /// <param name="isBullet">Whether the heading should be inserted as a bullet list item.</param>
        /// <param name="dataContext">Data Context tag of the heading.</param>
        /// <returns>Returns OpenXmlElement.</returns>
        protected override OpenXmlElement InsertHeading(WordprocessingDocument document, string styleId, string headingText, Element headingElement, bool isBullet, DataContextTag dataContext)
        {
            // The style is registered before any paragraph references its id, so the heading does
            // not point at an undefined style.
            CustomStylesPart.AddStyleToStylesPart(document, styleId, 1, false);

            Paragraph paragraph;
            // When a content control is used, headingText is empty and this run holds only "\r",
            // with the control following it.
            paragraph = new Paragraph(new ParagraphProperties(new ParagraphStyleId { Val = styleId }),
                            new Run(new Text(headingText + "\r")));
            // A list heading is an item of list 1, which the numbering part added with the styles
            // holds.
            if (isBullet)
            {
                paragraph.ParagraphProperties.NumberingProperties = new NumberingProperties(new NumberingLevelReference { Val = 0 }, new NumberingId { Val = 1 });
            }

            // The paragraph goes into the document before the control is appended to it, so later
            // changes are made to the paragraph object that was already placed.
            if (BaseTemplate.TemplateAppender == null)
            {
                document.MainDocumentPart.Document.Body.Append(paragraph);
            }
            else
            {
                BaseTemplate.TemplateAppender.Append(paragraph);
            }

            // Check if element exists and insert content-control into the paragraph
            if (headingElement != null)
            {
                // This is skipped when no heading element was chosen, leaving a text-only heading.
                this.InsertContentControl(document, headingElement, paragraph, dataContext);
            }

            // Indentation is applied last, after the paragraph already holds its run and any
            // control.
            this.SetGroupLevelIndentation(dataContext, paragraph, isBullet);

            return paragraph;
        }

        /// <summary>
        ///  Creates sdt element and appends it into paragraph.
        /// </summary>
        /// <param name="document">word Document instance.</param>
        /// <param name="element">Element corresponding to the word controls.</param>
        /// <param name="paragraph">paragraph containing the controls.</param>
        /// <param name="dataContextTag">datacontext tag for inserting content.</param>
        private void InsertContentControl(WordprocessingDocument document, Element element, Paragraph paragraph, DataContextTag dataContextTag)
        {
            // When the factory returns null, the paragraph keeps only its text run and no control
            // is attached.
            var contentControl = OpenXmlContentControlFactory.GetContentControlBasedOnType(element, document, dataContextTag.Repository, dataContextTag, false, true);

            if (contentControl == null)
            {
                return;
            }

            // The group id, and the parent id when it is positive, are appended to the tag. For
            // example, tag "X" with GroupId 5 gives "X,5" when ParentId is null or 0, and "X,5,7"
            // when ParentId is 7.
            contentControl.Tag = (dataContextTag.ParentId == null || dataContextTag.ParentId <= 0) ?
                string.Format("{0},{1}", contentControl.Tag, dataContextTag.GroupId) :
                string.Format("{0},{1},{2}", contentControl.Tag, dataContextTag.GroupId, dataContextTag.ParentId);

            // Elements that are not a CustomElement get the control exactly as the factory built
            // it, with no title, placeholder or default value.
            var customElement = element as CustomElement;

            var cControl = contentControl.Control;
            // Only one kind is filled, checked in this order: block first, then drop-down list,
            // then date.
            var contentBlock = cControl.Descendants<SdtContentBlock>().FirstOrDefault();
            var contentDropDown = cControl.Descendants<SdtContentDropDownList>().FirstOrDefault();
            var contentDate = cControl.Descendants<SdtContentDate>().FirstOrDefault();

            if (customElement != null)
            {
                contentControl.ControlTitle = customElement.ControlTitle;
                contentControl.PlaceHolderText = customElement.PlaceHolder;
                // The placeholder is set first. A default value then removes the first run style
                // and the ShowingPlaceholder flag so the text is treated as real content.
                contentControl.SetPlaceHolder(document);

                if (!string.IsNullOrEmpty(customElement.DefaultValue))
                {
                    string defaultVal = customElement.DefaultValue;

                    if (contentBlock != null)
                    {
                        // In the block case, the text and run style are looked up only inside the
                        // content block. The drop-down and date cases search the whole control,
                        // properties included.
                        var text = contentBlock.Descendants<Text>().FirstOrDefault();
                        var runStyle = contentBlock.Descendants<RunStyle>().FirstOrDefault();
                        if (runStyle != null)
                        {
                            runStyle.Remove();
                        }

                        var showHolder = cControl.Descendants<ShowingPlaceholder>().FirstOrDefault();
                        if (showHolder != null)
                        {
                            showHolder.Remove();
                        }

                        if (text != null)
                        {
                            text.Text = defaultVal;
                        }
                    }
                    else if (contentDropDown != null)
                    {
                        // A default of "Open,1" gives display text "Open" and value "1", while
                        // "Open" alone uses "Open" for both. Any parts after the second are
                        // ignored.
                        var split = defaultVal.Split(',');
                        var listItem = new ListItem
                        {
                            DisplayText = split[0],
                            Value = split.Length > 1 ? split[1] : split[0]
                        };
                        // The item is added after any items the factory already created.
                        contentDropDown.Append(listItem);
                        var text = cControl.Descendants<Text>().FirstOrDefault();
                        var runStyle = cControl.Descendants<RunStyle>().FirstOrDefault();
                        if (runStyle != null)
                        {
                            runStyle.Remove();
                        }

                        var showHolder = cControl.Descendants<ShowingPlaceholder>().FirstOrDefault();
                        if (showHolder != null)
                        {
                            showHolder.Remove();
                        }

                        if (text != null)
                        {
                            // The visible text shows the display part, not the stored value.
                            text.Text = split[0];
                        }
                    }
                    else if (contentDate != null)
                    {
                        DateTime dateTime;
                        // The default is parsed with the current culture. If it cannot be parsed,
                        // the control is left unchanged and the placeholder stays visible.
                        if (DateTime.TryParse(defaultVal, out dateTime))
                        {
                            var text = cControl.Descendants<Text>().FirstOrDefault();
                            var runStyle = cControl.Descendants<RunStyle>().FirstOrDefault();
                            if (runStyle != null)
                            {
                                runStyle.Remove();
                            }

                            var showHolder = cControl.Descendants<ShowingPlaceholder>().FirstOrDefault();
                            if (showHolder != null)
                            {
                                showHolder.Remove();
                            }

                            if (text != null)
                            {
                                // Only the date part is kept, formatted with the current culture's
                                // short date pattern, so the time of day is dropped.
                                var format = dateTime.Date.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
                                text.Text = format;
                            }
                        }
                    }
                }
            }

            // The control is appended after the text run whether or not a default value was
            // applied.
            paragraph.Append(cControl);
        }
    }
}
