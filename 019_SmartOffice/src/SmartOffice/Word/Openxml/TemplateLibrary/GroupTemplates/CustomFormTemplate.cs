/*
 * Builds a form section in a Word document from a schema element's fields, with one content
 * control for each field that is not a heading. ApplyTemplate takes the data context's filter, or
 * builds one with GetFormFilter when the filter is empty, and passes the custom elements that are
 * not headings to ApplyFormTemplate. That method writes each field as a label paragraph holding
 * its control. An HTML field is written instead as a bare control appended to the body. Each field
 * is then indented to the group level. InsertContentControl creates the control through the
 * factory, tags it with the group and parent ids, and fills in its title, placeholder and default
 * value.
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
    using SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls;
    using EVLENO.Domain.ContentControl.Word;
    using EVLENO.Utility;
    using EVLENO.XSD;
    using BaseContentControl = SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls.BaseContentControl;

    /// <summary>
    /// Custom form template
    /// </summary>
    public class CustomFormTemplate : SimpleFormTemplate
    {
        /// <summary>
        /// Applies the template.
        /// </summary>
        /// <param name="dataContext">The data context.</param>
        /// <returns>The inserted openxml elements.</returns>
        public override List<OpenXmlElement> ApplyTemplate(DataContextTag dataContext)
        {
            // startTime is passed back to LogOperationEnd so the end entry covers the whole run;
            // the early null return below happens before that call, so only the start is logged in
            // that case.
            long startTime = LoggingHelper.LogOperationStart(typeof(SimpleFormTemplate), "ApplyTemplate");
            if (!this.CheckBeforeApply(dataContext))
            {
                return null;
            }

            List<OpenXmlElement> openXmlElements = new List<OpenXmlElement>();

            this.CheckDesignMode(dataContext, false);

            // An empty filter means no fields were chosen yet; the default list from GetFormFilter
            // is written back onto the data context, so later readers of dataContext.Filter see
            // the same list.
            if (dataContext.Filter.Count == 0)
            {
                dataContext.Filter = this.GetFormFilter(dataContext.Element);
            }

            var subordinates = dataContext.Filter;

            List<CustomElement> subElements = new List<CustomElement>();

            // Each filter's XsdElement is cast to CustomElement and the filter order is kept;
            // headings are dropped here, so they get neither a label nor a control.
            foreach (var filter in subordinates)
            {
                var field = (CustomElement)filter.XsdElement;
                if (field.IsHeading)
                {
                    continue;
                }

                subElements.Add(field);
            }

            var subElementsInserted = this.ApplyFormTemplate(BaseTemplate.WordDocument, subElements, dataContext);
            if (subElementsInserted != null)
            {
                openXmlElements.AddRange(subElementsInserted);
            }

            LoggingHelper.LogOperationEnd(typeof(SimpleFormTemplate), startTime, "ApplyTemplate");
            return openXmlElements;
        }

        /// <summary>
        /// Applies the form template.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="subElements">The sub elements.</param>
        /// <param name="dataContextTag">The data context tag.</param>
        /// <returns>returns the inserted elements</returns>
        protected List<OpenXmlElement> ApplyFormTemplate(WordprocessingDocument document, List<CustomElement> subElements, DataContextTag dataContextTag)
        {
            var insertedElements = new List<OpenXmlElement>();
            string labelText = null;
            foreach (var item in subElements)
            {
                // labelText is reset for every item, so a field without a label gets an empty
                // label rather than the previous field's text.
                if (!string.IsNullOrEmpty(item.Label))
                {
                    labelText = item.Label;
                }
                else
                {
                    labelText = string.Empty;
                }

                OpenXmlElement insertedElement;
                Paragraph paragraph;
                // InsertField builds the label paragraph and the control is appended inside it;
                // insertedElement ends up as the control rather than the paragraph, because
                // InsertContentControl returns what AppendChild returns, which is the appended
                // child.
                if (!item.IsHtml)
                {
                    insertedElement = this.InsertField(BaseTemplate.WordDocument, "Normal", labelText, item, dataContextTag);
                    paragraph = insertedElement as Paragraph;
                    insertedElement = this.InsertContentControl(BaseTemplate.WordDocument, item, paragraph, dataContextTag);
                }
                else
                {
                    // HTML fields get no label; the control is built without a paragraph, appended
                    // at the end of the body, and its first inner paragraph is the one that gets
                    // indented.
                    insertedElement = this.InsertContentControl(BaseTemplate.WordDocument, item, null, dataContextTag);
                    paragraph = insertedElement.Descendants<Paragraph>().FirstOrDefault();
                    BaseTemplate.WordDocument.MainDocumentPart.Document.Body.Append(insertedElement);
                }

                // Indentation runs after insertion in both branches, so it works on the paragraph
                // found by whichever branch was taken.
                this.SetGroupLevelIndentation(dataContextTag, paragraph, false);
                insertedElements.Add(insertedElement);
            }

            return insertedElements;
        }

        /// <summary>
        /// Inserts the content control.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="element">The element.</param>
        /// <param name="paragraph">The paragraph.</param>
        /// <param name="dataContextTag">The data context tag.</param>
        /// <returns>returns inserted content control</returns>
        protected override OpenXmlElement InsertContentControl(WordprocessingDocument document, Element element, Paragraph paragraph, DataContextTag dataContextTag)
        {
            BaseContentControl control = OpenXmlContentControlFactory.GetContentControlBasedOnType(element, document, dataContextTag.Repository, dataContextTag, false, true);
            // Example: control tag "Name" with GroupId 3 and ParentId 7 gives "Name,3,7"; with
            // ParentId null or 0 the tag is "Name,3".
            string tag = control.Tag + "," + dataContextTag.GroupId;
            if (dataContextTag.ParentId.HasValue && dataContextTag.ParentId > 0)
            {
                tag = tag + "," + dataContextTag.ParentId;
            }

            control.Tag = tag;

            CustomElement customElement = element as CustomElement;
            OpenXmlElement contentControl = control.Control;
            // Each lookup takes the first matching part anywhere inside the control; which of them
            // is present decides below how the default value is written.
            SdtContentBlock columnContentControl = contentControl.Descendants<SdtContentBlock>().FirstOrDefault();
            SdtContentDropDownList columnContentList = contentControl.Descendants<SdtContentDropDownList>().FirstOrDefault();
            SdtContentDate dateContentControl = contentControl.Descendants<SdtContentDate>().FirstOrDefault();

            // Only custom elements get a title, placeholder and default value; any other element
            // keeps the factory's control with just the composed tag.
            if (customElement != null)
            {
                control.ControlTitle = customElement.ControlTitle;
                control.PlaceHolderText = customElement.PlaceHolder;
                control.SetPlaceHolder(document);

                if (!string.IsNullOrEmpty(customElement.DefaultValue))
                {
                    string defaultValue = customElement.DefaultValue;
                    // Only one content kind is filled: a block (text or rich) that is not a
                    // drop-down's content is checked first, then a drop-down list, then a date.
                    if (columnContentControl != null && columnContentList == null)
                    {
                        // The first run style in the block and the showing-placeholder flag are
                        // removed, so the default is not styled by that run style or marked as
                        // placeholder content.
                        var textElement = columnContentControl.Descendants<Text>().FirstOrDefault();
                        var runStyle = columnContentControl.Descendants<RunStyle>().FirstOrDefault();
                        if (runStyle != null)
                        {
                            runStyle.Remove();
                        }

                        var showingPlaceholder = contentControl.Descendants<ShowingPlaceholder>().FirstOrDefault();
                        if (showingPlaceholder != null)
                        {
                            showingPlaceholder.Remove();
                        }

                        // HTML defaults go through SetControlDefaultValue with the page width; for
                        // plain text only the first Text element is replaced, and nothing is
                        // written if there is none.
                        if (element.IsHtml)
                        {
                            control.SetControlDefaultValue(defaultValue, dataContextTag.PageWidth);
                        }
                        else if (textElement != null)
                        {
                            textElement.Text = defaultValue;
                        }
                    }
                    else if (columnContentList != null)
                    {
                        // A default of "Red,R" gives display text "Red" and value "R"; "Red" alone
                        // is used for both; any part after the second comma is ignored. The item
                        // is appended after the existing list items, and the shown text becomes
                        // the display text.
                        var splitDefaultValue = defaultValue.Split(',');
                        var dataBinding = new ListItem
                        {
                            DisplayText = splitDefaultValue[0],
                            Value = splitDefaultValue.Length > 1 ? splitDefaultValue[1] : splitDefaultValue[0]
                        };
                        columnContentList.Append(dataBinding);
                        var textElement = contentControl.Descendants<Text>().FirstOrDefault();
                        var runStyle = contentControl.Descendants<RunStyle>().FirstOrDefault();
                        if (runStyle != null)
                        {
                            runStyle.Remove();
                        }

                        var showingPlaceholder = contentControl.Descendants<ShowingPlaceholder>().FirstOrDefault();
                        if (showingPlaceholder != null)
                        {
                            showingPlaceholder.Remove();
                        }

                        if (textElement != null)
                        {
                            textElement.Text = splitDefaultValue[0];
                        }
                    }
                    else if (dateContentControl != null)
                    {
                        DateTime dateValue;
                        // The value is parsed with the current culture; a default that does not
                        // parse leaves the date control as built, placeholder included.
                        if (DateTime.TryParse(defaultValue, out dateValue))
                        {
                            var textElement = contentControl.Descendants<Text>().FirstOrDefault();
                            var runStyle = contentControl.Descendants<RunStyle>().FirstOrDefault();
                            if (runStyle != null)
                            {
                                runStyle.Remove();
                            }

                            var showingPlaceholder = contentControl.Descendants<ShowingPlaceholder>().FirstOrDefault();
                            if (showingPlaceholder != null)
                            {
                                showingPlaceholder.Remove();
                            }

                            if (textElement != null)
                            {
                                // The time part is dropped, and the shown text follows the current
                                // culture's short date pattern.
                                string defaultDateFormat = dateValue.Date.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
                                textElement.Text = defaultDateFormat;
                            }
                        }
                    }
                }
            }

            // With a paragraph, the control is appended as its last child and that same control is
            // returned; without one, the caller has to place the returned control itself.
            if (paragraph != null)
            {
                return paragraph.AppendChild(contentControl);
            }

            return contentControl;
        }

        /// <summary>
        /// Builds the default field filter of a form: the reference number and badge name fields
        /// first, then the required simple or enum fields and the tabular fields, each as a custom
        /// element.
        /// </summary>
        protected List<DataFilter> GetFormFilter(Element xsdElement)
        {
            var result = new List<DataFilter>();
            if (xsdElement == null || xsdElement.SubElements == null)
                return result;

            // The language pack's reference number and badge name texts are lower-cased and
            // deduplicated, so these names come first in the result, in language-pack order.
            List<string> fieldNames = LanguagePack.GetList(MyField.ReferenceNumberText).Concat(LanguagePack.GetList(MyField.BadgeNameText)).Select(x => x.ToLower()).Distinct().ToList();
            // Chosen fields are required (MinOccur 1) leaf or enum-typed fields, or typed
            // repeating fields (MaxOccur above 1) that declare tabular columns. Names already
            // listed are skipped; the rest are appended lower-cased in schema order.
            xsdElement.SubElements.FindAll(elem => elem != null && (((elem.SubElements == null || elem.SubElements.Count == 0 || (elem.Type != null && elem.Type.IsEnum)) && elem.MinOccur == 1) ||
                                                                    (elem.Type != null && elem.MaxOccur > 1 && !string.IsNullOrEmpty(elem.Type.AppInfoTabularColumns))))
                                  .Where(elem => !fieldNames.Contains(elem.FieldName.ToLower())).ToList().ForEach(elem => fieldNames.Add(elem.FieldName.ToLower()));
            // Names match without regard to case through lower-casing. A name with no matching sub
            // element, such as a language-pack text absent from the schema, produces no filter,
            // and only the first sub element with that name is used.
            foreach (string fieldName in fieldNames)
            {
                Element element = xsdElement.SubElements.Find(elem => elem != null && elem.FieldName.ToLower() == fieldName);
                if (element != null)
                    result.Add(new DataFilter(new CustomElement(element)));
            }
            return result;
        }
    }
}
