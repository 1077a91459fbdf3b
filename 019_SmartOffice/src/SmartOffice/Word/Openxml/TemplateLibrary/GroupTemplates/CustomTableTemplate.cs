/*
 * Builds a two-row Word table from a data context: a row of bold labels over a row of content
 * controls, with one column for each non-heading field. ApplyTemplate checks the context and falls
 * back to the filter from GetTableFilter when none is set. It then drops heading fields and passes
 * the rest to ApplyTableTemplate, which creates the table and calls InsertContentControl once for
 * each field it keeps. InsertContentControl gets a control from the factory and adds the group and
 * parent ids to its tag. It rebuilds the control's content around a copy of the first run, writes
 * any default value, and wraps the content in a table cell before adding it to the row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using EVLENO.XSD;

namespace SmartOffice.Word.OpenXml.TemplateLibrary.GroupTemplates
{
    /// <summary>
    ///  Base class of Table template
    /// </summary>
    public class CustomTableTemplate : TableTemplate
    {
        /// <summary>
        /// Apply the template. generate openXml element
        /// </summary>
        /// <param name="dataContext">The table context tag information</param>
        /// <returns>List of OpenXmlElements</returns>
        public override List<OpenXmlElement> ApplyTemplate(DataContextTag dataContext)
        {
            long id = EVLENO.Utility.LoggingHelper.LogOperationStart(typeof(TableTemplate), "ApplyTemplate");
            List<OpenXmlElement> list = new List<OpenXmlElement>();
            // A context that fails the check makes this return null rather than an empty list, so
            // callers must handle both.
            if (!CheckBeforeApply(dataContext))
            {
                return null;
            }
            CheckDesignMode(dataContext, false);
            // The default filter is written back onto the context, so it stays set for later calls
            // with the same context; if GetTableFilter finds nothing, no table is built and an
            // empty list is returned.
            if (dataContext.Filter.Count == 0)
            {
                dataContext.Filter = this.GetTableFilter(dataContext.Element);
            }
            List<DataFilter> filterList = dataContext.Filter;
            List<CustomElement> unFilterList = new List<CustomElement>();
            foreach (DataFilter filter in filterList)
            {
                // Each filter's XsdElement is cast directly, so a filter holding a plain Element
                // rather than a CustomElement throws InvalidCastException here.
                var item = (CustomElement)filter.XsdElement;
                if (!item.IsHeading)
                    unFilterList.Add(item);
            }
            // A null table (no non-heading fields left) is not added, so the result is then an
            // empty list rather than null.
            OpenXmlElement oElement = this.ApplyTableTemplate(BaseTemplate.WordDocument, unFilterList, dataContext);
            if (oElement != null)
                list.Add(oElement);
            EVLENO.Utility.LoggingHelper.LogOperationEnd(typeof(TableTemplate), id, "ApplyTemplate");
            return list;
        }
        #region "Protected Methods"

        /// <summary>
        /// Apply the datacontext to generate a corresponding table with opensml format in OpenXmlElement instance
        /// </summary>
        /// <param name="document">The open xml packing document package</param>
        /// <param name="subElements">Subelements that need insert to the table. Order by its priority</param>
        /// <param name="dataContextTag">Table context information</param>
        /// <returns>Open Xml element</returns>
        protected override OpenXmlElement ApplyTableTemplate(WordprocessingDocument document, IEnumerable<CustomElement> subElements, DataContextTag dataContextTag)
        {
            if (!subElements.Any())
            {
                return null;
            }
            // The table is sized by the count of all sub-elements, including those the loop below
            // skips for having no field name or a complex type.
            Table table = InsertTable(document, subElements.Count());
            TableRow originalRow = new TableRow();
            TableRow controlRow = new TableRow();
            // 9360 is split evenly across all sub-elements, e.g. 4 fields give "2340" per cell. An
            // empty sequence returns no table above, and heading fields are already
            // excluded by the caller.
            string cellWidth = (9360/subElements.Count()).ToString();
            foreach (CustomElement subElement in subElements)
            {
                // The label cell and the control are added together in this branch, so both rows
                // always end up with the same number of cells.
                if (subElement.FieldName != null && !(subElement.Type is ComplexType))
                {
                    // The fallback changes the element itself, so the filled-in label is also
                    // visible through the context's filter list.
                    if (string.IsNullOrEmpty(subElement.Label))
                    {
                        subElement.Label = subElement.FieldName;
                    }

                    TableCell originalCell = new TableCell(new List<OpenXmlElement>() { 
                        GetDefaultCellStyle(cellWidth), 
                        new Paragraph(new OpenXmlElement[]
                        {
                            new Run( new List<OpenXmlElement>() { new RunProperties(new OpenXmlElement[] { new Bold()}), 
                                                                  new Text(subElement.Label) })
                        })
                    });
                    originalRow.Append(originalCell);
                    InsertContentControl(document, subElement, controlRow, dataContextTag, cellWidth, false);                    
                }
            }
            // Label row first, control row second; InsertContentControl appended the control row's
            // cells as it ran.
            table.Append(new List<OpenXmlElement> { originalRow, controlRow });
            return table;
        }

        /// <summary>
        /// Insert the content control to a table row
        /// </summary>
        /// <param name="document">Word Document contains the element</param>
        /// <param name="element">The element needs to insert a content control</param>
        /// <param name="tableRow">Insert the content control to a table row</param>
        protected override void InsertContentControl(WordprocessingDocument document, Element element, TableRow tableRow, DataContextTag dataContextTag, string cellWidth, bool isTableTemplate = false)
        {
            var contentControl = OpenXmlContentControlFactory.GetContentControlBasedOnType(element, document, dataContextTag.Repository, dataContextTag, false, true);

            // Assign the element tag for data mapping and group id for group control
                        
            if (dataContextTag.ParentId != null && dataContextTag.ParentId > 0)
                contentControl.Tag = contentControl.Tag + "," + dataContextTag.GroupId+","+dataContextTag.ParentId;
            else
                contentControl.Tag = contentControl.Tag + "," + dataContextTag.GroupId;
            
            OpenXmlCompositeElement parentElement = null;
            // The holder is the block content, or else the drop-down content; for any other
            // control shape it stays null and the whole control is wrapped in a new cell at the
            // end.
            parentElement = contentControl.Control.Descendants<SdtContentBlock>().FirstOrDefault();
            if (parentElement == null)
            {
                parentElement = contentControl.Control.Descendants<SdtContentDropDownList>().FirstOrDefault();
            }
            if (parentElement != null)
            {
                Run run = parentElement.Descendants<Run>().FirstOrDefault();
                if (run != null)
                {
                    // The first run is cloned before removal so its formatting and text survive;
                    // the first paragraph is then dropped and a fresh paragraph holding only that
                    // clone is appended to the holder.
                    OpenXmlCompositeElement runStyle = run.Clone() as OpenXmlCompositeElement;
                    Paragraph paragraph = parentElement.Descendants<Paragraph>().FirstOrDefault();
                    run.Remove();
                    if (paragraph != null)
                    {
                        paragraph.Remove();
                        Paragraph tempParagraph = new Paragraph((
                            new OpenXmlElement[] { runStyle }
                            ));
                        parentElement.AppendChild<Paragraph>(tempParagraph);
                    }
                    else
                    {
                        Paragraph tempParagraph = new Paragraph((
                            new OpenXmlElement[] { runStyle }
                            ));
                        parentElement.AppendChild<Paragraph>(tempParagraph);
                    }
                }
            }
           
            // Without a CustomElement no title, placeholder text or default value is applied, and
            // the control keeps what the factory gave it.
            CustomElement customElement = element as CustomElement;
            OpenXmlElement oElement = contentControl.Control;
            // These lookups run after the restructuring above, so they see the rebuilt paragraph.
            SdtContentBlock contentBlockElement = oElement.Descendants<SdtContentBlock>().FirstOrDefault();
            SdtContentDropDownList dropDownListElement =
                oElement.Descendants<SdtContentDropDownList>().FirstOrDefault();
            SdtContentDate dateContentElement = oElement.Descendants<SdtContentDate>().FirstOrDefault();
            if (customElement != null)
            {
                contentControl.ControlTitle = customElement.ControlTitle;
                contentControl.PlaceHolderText = customElement.PlaceHolder;
                contentControl.SetPlaceHolder(document);
                if (!string.IsNullOrEmpty(element.DefaultValue))
                {
                    string defaultValue = element.DefaultValue;

                    // Block content with no drop-down is treated as a text control; the run style
                    // and the showing-placeholder flag are removed so the default appears as real
                    // content, not placeholder styling.
                    if (contentBlockElement != null && dropDownListElement == null)
                    {
                        Text textElement = contentBlockElement.Descendants<Text>().FirstOrDefault();
                        RunStyle runStyleElement =
                            contentBlockElement.Descendants<RunStyle>().FirstOrDefault();
                        if (runStyleElement != null)
                        {
                            runStyleElement.Remove();
                        }
                        ShowingPlaceholder showPlaceholder = oElement.Descendants<ShowingPlaceholder>().FirstOrDefault();
                        if (showPlaceholder != null)
                        {
                            showPlaceholder.Remove();
                        }
                        // HTML defaults are handed to the control with the page width; plain
                        // defaults replace the first Text only.
                        if (element.IsHtml)
                        {
                            contentControl.SetControlDefaultValue(defaultValue, dataContextTag.PageWidth);
                        }
                        else if (textElement != null)
                        {
                            textElement.Text = defaultValue;
                        }
                    }
                    else if (dropDownListElement != null)
                    {
                        // A default "Yes,Y" gives display text "Yes" and value "Y"; "Yes" alone is
                        // used for both, and anything after a second comma is ignored.
                        string[] valList = defaultValue.Split(',');
                        ListItem listItem = new ListItem() { DisplayText = valList[0], Value = valList.Length > 1 ? valList[1] : valList[0] };
                        // The new item goes after any items the factory already added, and the
                        // visible text shows its display part.
                        dropDownListElement.Append(listItem);
                        Text textElement = oElement.Descendants<Text>().FirstOrDefault();
                        RunStyle runStyleElement = oElement.Descendants<RunStyle>().FirstOrDefault();
                        if (runStyleElement != null)
                        {
                            runStyleElement.Remove();
                        }
                        ShowingPlaceholder showPlaceholder = oElement.Descendants<ShowingPlaceholder>().FirstOrDefault();
                        if (showPlaceholder != null)
                        {
                            showPlaceholder.Remove();
                        }
                        if (textElement != null)
                        {
                            textElement.Text = valList[0];
                        }

                    }
                    else if (dateContentElement != null)
                    {
                        DateTime date;
                        // A default that does not parse as a date is ignored and the placeholder
                        // stays.
                        if (DateTime.TryParse(defaultValue, out date))
                        {
                            Text textElement = oElement.Descendants<Text>().FirstOrDefault();
                            RunStyle runStyleElement = oElement.Descendants<RunStyle>().FirstOrDefault();
                            if (runStyleElement != null)
                            {
                                runStyleElement.Remove();
                            }
                            ShowingPlaceholder showPlaceholder = oElement.Descendants<ShowingPlaceholder>().FirstOrDefault();
                            if (showPlaceholder != null)
                            {
                                showPlaceholder.Remove();
                            }
                            if (textElement != null)
                            {
                                // The time part is dropped and the text follows the current
                                // culture's short date pattern, so the same default can read
                                // differently on other machines.
                                string shortDate = date.Date.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
                                textElement.Text = shortDate;
                            }
                        }
                    }
                }
            }
            OpenXmlCompositeElement controlHolder = parentElement;
            if (controlHolder != null)
            {
                // Children are cloned before RemoveAllChildren because the Open XML SDK refuses to
                // append an element that still has a parent.
                var collection = controlHolder.ChildElements;
                var tableCell = new TableCell();
                var elementList = collection.Select(child => (OpenXmlElement)child.Clone()).ToList();
                controlHolder.RemoveAllChildren();
                tableCell.Append(elementList);
                // The new cell sits inside the control's content, and the control itself is then
                // appended to the row as a cell-level content control.
                controlHolder.Append(tableCell);
                tableRow.Append(oElement); 
            }
            else
            {
                // With no holder the whole control is wrapped in a new cell as it is.
                tableRow.Append(new TableCell(oElement));
            }
        }

        #endregion

        /// <summary>
        /// Builds the default column filter of a table: the reference number and badge name fields
        /// first, then the required simple or enum fields, each as a custom element.
        /// </summary>
        protected List<DataFilter> GetTableFilter(Element xsdElement)
        {
            var result = new List<DataFilter>();
            // A missing element or missing sub-element list yields an empty filter, which
            // ApplyTemplate turns into an empty result.
            if (xsdElement == null || xsdElement.SubElements == null)
                return result;

            // Names from the two language-pack lists come first, lower-cased and deduplicated, and
            // their order fixes the order of the first columns.
            List<string> fieldNames = LanguagePack.GetList(MyField.ReferenceNumberText).Concat(LanguagePack.GetList(MyField.BadgeNameText)).Select(x => x.ToLower()).Distinct().ToList();
            // Required sub-elements (MinOccur 1) that are leaves or enums are then added in schema
            // order, skipping names already listed; all comparisons are lower-cased, so names that
            // differ only in case count as one.
            xsdElement.SubElements.FindAll(elem => elem != null && (elem.SubElements == null || elem.SubElements.Count == 0 || (elem.Type != null && elem.Type.IsEnum)) && elem.MinOccur == 1)
                                  .Where(elem => !fieldNames.Contains(elem.FieldName.ToLower())).ToList().ForEach(elem => fieldNames.Add(elem.FieldName.ToLower()));
            // Each name becomes the first sub-element whose field name matches it ignoring case;
            // language-pack names with no such field add no column.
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
