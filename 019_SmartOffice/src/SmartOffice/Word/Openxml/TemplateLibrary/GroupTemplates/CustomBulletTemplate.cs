/*
 * Turns a group's sub-elements into bulleted paragraphs, each holding a Word content control.
 * ApplyTemplate fills the tag's filter list from GetBulletFilter when it is empty, drops heading
 * elements and hands the rest to ApplyBulletTemplate. For each non-complex element, that method
 * builds a "ListParagraph" paragraph labelled with the element's label, or, for tabular-column
 * types, appends a standalone control block to the body; it then indents the result.
 * InsertContentControl creates the control through the factory, appends group and parent ids to
 * its tag, and writes any default value into the control.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls;
using SmartOffice.Word.OpenXml;
using SmartOffice.Word.TemplateLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using EVLENO.XSD;
using BaseContentControl = SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls.BaseContentControl;

namespace SmartOffice.Word.OpenXml.TemplateLibrary.GroupTemplates
{
    public class CustomBulletTemplate : BulletTemplate
    {

        public override List<OpenXmlElement> ApplyTemplate(DataContextTag dataContext)
        {
            long ExecutationId = LoggingHelper.LogOperationStart(typeof(BulletTemplate), "ApplyTemplate");
            List<OpenXmlElement> oxElements = new List<OpenXmlElement>();
            OpenXmlElement oxElement;
            // When the pre-check fails, the method returns null rather than an empty list.
            if (!CheckBeforeApply(dataContext)) return null;
            CheckDesignMode(dataContext, false);

            dataContext.Clone();
            // An empty filter list means no caller-chosen fields, so the default bullet fields are
            // derived from the element and stored back on the tag.
            if (dataContext.Filter.Count == 0)
            {
                dataContext.Filter = GetBulletFilter(dataContext.Element);
            }
           
            List<DataFilter> subElements = dataContext.Filter;
            List<CustomElement> elements = new List<CustomElement>();

            foreach (DataFilter custElement in subElements)
            {
                // Each filter's XsdElement is cast directly to CustomElement, which throws if it
                // holds a plain Element.
                CustomElement element = (CustomElement)custElement.XsdElement;
                if (!element.IsHeading)
                {
                    elements.Add(element);
                }
            }
            // Only the element returned by ApplyBulletTemplate is added, which is the paragraph
            // built for the last qualifying element.
            oxElement = ApplyBulletTemplate(BaseTemplate.WordDocument, elements, dataContext); ;
            if (oxElement != null)
                oxElements.Add(oxElement);
            LoggingHelper.LogOperationEnd(typeof(TableTemplate), ExecutationId, "ApplyTemplate");
            return oxElements;
        }


        /// <summary>
        /// The paragraph variable is overwritten on every pass, so the return value is the last
        /// paragraph or block created, or null when every element is a ComplexType.
        /// </summary>
        protected override OpenXmlElement ApplyBulletTemplate(WordprocessingDocument document, List<CustomElement> subElements, DataContextTag dataContext)
        {
            List<OpenXmlElement> oxElements = new List<OpenXmlElement>();
            OpenXmlElement paragraph = null;
            string badgeText = null;
            foreach (CustomElement element in subElements)
            {

                if (!(element.Type is ComplexType))
                {
                    if (!String.IsNullOrEmpty(element.Label))
                    {
                        badgeText = element.Label;
                    }
                    else
                    {
                        badgeText = string.Empty;
                    }
                    // Elements whose type has tabular columns get a standalone control block
                    // placed directly in the body instead of a labelled list paragraph.
                    if (element.Type != null && !string.IsNullOrEmpty(element.Type.AppInfoTabularColumns))
                    {
                        paragraph = InsertContentControl(document, element, null, dataContext);
                        //NOTE: will append paragraph with sdt block
                        BaseTemplate.WordDocument.MainDocumentPart.Document.Body.Append(paragraph);
                    }
                    else
                    {
                        paragraph = InsertField(document, "ListParagraph", badgeText, element, dataContext);
                        // The return value is ignored here because the control is appended into
                        // the paragraph that was already created.
                        InsertContentControl(document, element, paragraph, dataContext);
                    }
                    SetGroupLevelIndentation(dataContext, paragraph, true);
                    oxElements.Add(paragraph);
                }
            }
            return paragraph;
        }

        protected override OpenXmlElement InsertContentControl(WordprocessingDocument document, Element xsdElement, OpenXmlElement paragraph, DataContextTag dataContext)
        {
            bool isAppInfoTabularColumns = xsdElement.Type != null && !string.IsNullOrEmpty(xsdElement.Type.AppInfoTabularColumns);
            BaseContentControl ctrl = OpenXmlContentControlFactory.GetContentControlBasedOnType(xsdElement, document, dataContext.Repository, dataContext, false,  isAppInfoTabularColumns);
            
            // The tag gains the group id and, when ParentId is set and positive, the parent id:
            // tag "name" with GroupId 5 and ParentId 7 becomes "name,5,7", while a null or 0
            // ParentId gives "name,5".
            ctrl.Tag = dataContext.ParentId != null && dataContext.ParentId > 0 ? ctrl.Tag + "," + dataContext.GroupId + "," + dataContext.ParentId : ctrl.Tag + "," + dataContext.GroupId;

            CustomElement customElement = xsdElement as CustomElement;
            OpenXmlElement block = ctrl.Control;
            // At most one of these three lookups decides how a default value is written, checked
            // in the order block, drop-down, date.
            SdtContentBlock contentBlock = block.Descendants<SdtContentBlock>().FirstOrDefault();
            SdtContentDropDownList contentDropDownList = block.Descendants<SdtContentDropDownList>().FirstOrDefault();
            SdtContentDate dtContentDate = block.Descendants<SdtContentDate>().FirstOrDefault();
            if (customElement != null)
            {
                ctrl.ControlTitle = customElement.ControlTitle;
                ctrl.PlaceHolderText = customElement.PlaceHolder;
                ctrl.SetPlaceHolder(document);
                if (!string.IsNullOrEmpty(customElement.DefaultValue))
                {
                    string defaultValue = customElement.DefaultValue;
                    if (contentBlock != null)
                    {
                        Text text = contentBlock.Descendants<Text>().FirstOrDefault();
                        RunStyle runstyle = contentBlock.Descendants<RunStyle>().FirstOrDefault();
                        if (runstyle != null)
                        {
                            // Removing the run style and the ShowingPlaceholder marker makes the
                            // default text show as real content rather than as placeholder text.
                            runstyle.Remove();
                        }
                        ShowingPlaceholder placeholder = block.Descendants<ShowingPlaceholder>().FirstOrDefault();
                        if (placeholder != null)
                        {
                            placeholder.Remove();
                        }
                        if (text != null)
                        {
                            text.Text = defaultValue;
                        }
                    }
                    else if (contentDropDownList != null)
                    {
                        // The default is "display,value": "Red,R" adds an item that shows Red with
                        // value R, while "Red" uses Red for both.
                        string[] substr = defaultValue.Split(new char[] { ',' });
                        ListItem newItem = new ListItem()
                        {
                            DisplayText = substr[0],
                            Value = substr.Length > 1 ? substr[1] : substr[0],
                        };
                        contentDropDownList.Append(newItem);

                        Text text = block.Descendants<Text>().FirstOrDefault();
                        RunStyle runstyle = block.Descendants<RunStyle>().FirstOrDefault();
                        if (runstyle != null)
                        {
                            runstyle.Remove();
                        }
                        ShowingPlaceholder placeholder = block.Descendants<ShowingPlaceholder>().FirstOrDefault();
                        if (placeholder != null)
                        {
                            placeholder.Remove();
                        }
                        if (text != null)
                        {
                            text.Text = substr[0];
                        }
                    }
                    else
                    {
                        DateTime dateTime;
                        // Parsing uses the current culture, and the date is written back in that
                        // culture's short date pattern; a value that fails to parse leaves the
                        // control unchanged.
                        if (dtContentDate != null && DateTime.TryParse(defaultValue, out dateTime))
                        {
                            Text text = block.Descendants<Text>().FirstOrDefault();
                            RunStyle runstyle = block.Descendants<RunStyle>().FirstOrDefault();
                            if (runstyle != null)
                            {
                                runstyle.Remove();
                            }
                            ShowingPlaceholder placeholder = block.Descendants<ShowingPlaceholder>().FirstOrDefault();
                            if (placeholder != null)
                            {
                                placeholder.Remove();
                            }
                            if (text != null)
                            {
                                string dateString = dateTime.Date.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
                                text.Text = dateString;
                            }
                        }

                    }
                }
            }

            // With no paragraph, the bare control block is returned; otherwise the block is
            // appended to the paragraph and the appended block is returned.
            return paragraph == null ? block : paragraph.AppendChild<OpenXmlElement>(block);
        }


        protected static List<DataFilter> GetBulletFilter(Element xsdElement = null)
        {
            try
            {
                // Without an element there is nothing to resolve, so the filters are built only
                // from the lowercased badge-name strings.
                if (xsdElement == null)
                {
                    List<DataFilter> filter = new List<DataFilter>();
                    LanguagePack.GetList(MyField.BadgeNameText).Select(x => x.ToLower()).Distinct().ToList().ForEach(x =>
                      {
                          filter.Add(new DataFilter(x));
                      }
                    );
                    return filter;
                }

                List<DataFilter> result = new List<DataFilter>();
                List<string> filterList = LanguagePack.GetList(MyField.BadgeNameText).Select(x => x.ToLower()).Distinct().ToList();
                if (xsdElement.SubElements != null)
                {
                    // Extra bullet fields are required sub-elements (MinOccur 1) that are leaves
                    // or enum-typed; their field names are added after the badge names unless they
                    // are already present.
                    List<Element> customBullets = xsdElement.SubElements.FindAll(elem => (elem != null && (elem.SubElements == null || elem.SubElements.Count == 0 || (elem.Type != null && elem.Type.IsEnum)) && elem.MinOccur == 1));
                    if (customBullets.Count > 0)
                    {
                        customBullets.Where(item => (item != null && !filterList.Contains(item.FieldName.ToLower()))).ToList().ForEach(elem => { filterList.Add(elem.FieldName); });
                    }
                }
                // Names are resolved case-insensitively to the first sub-element with that field
                // name; a name with no match is dropped, so badge-name fields come first in the
                // result.
                foreach (string fieldName in filterList)
                {
                    if (xsdElement.SubElements != null)
                    {
                        Element element = xsdElement.SubElements.Find(elem => elem.FieldName.ToLower() == fieldName.ToLower());
                        if (element != null)
                        {
                            CustomElement custElement = new CustomElement(element);
                            result.Add(new DataFilter(custElement));
                        }
                    }
                }


                return result;
            }
            catch { }
            return null;
        }

    }
}
