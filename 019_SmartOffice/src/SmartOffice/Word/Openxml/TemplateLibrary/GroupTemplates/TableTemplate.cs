/*
 * Builds a Word table from a data context whose element has simple-typed child fields: a header
 * row of bold field names over one row of content controls, one per field. ApplyTemplate checks
 * and filters the context, sorts it when a comparer is given, then builds the table either
 * straight into BaseTemplate.WordDocument or, when there is none, into a temporary in-memory
 * package whose bytes are appended to the current document. InsertTable places the empty table
 * first, through TemplateAppender when set and otherwise at the end of the body; the caller then
 * appends rows to that same object. Each data cell gets its control from
 * OpenXmlContentControlFactory and may be wrapped in an external hyperlink.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using EVLENO.XSD;
using BaseContentControl = SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls.BaseContentControl;
using CheckBoxContentControl = SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls.CheckBoxContentControl;
using DateContentControl = SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls.DateContentControl;
using DropdownContentControl = SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls.DropdownContentControl;
using PictureContentControl = SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls.PictureContentControl;
using RichTextContentControl = SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls.RichTextContentControl;
using SimpleTextContentControl = SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls.SimpleTextContentControl;
using Table = DocumentFormat.OpenXml.Wordprocessing.Table;
using TableRow = DocumentFormat.OpenXml.Wordprocessing.TableRow;
using Element = EVLENO.XSD.Element;

namespace SmartOffice.Word.OpenXml.TemplateLibrary.GroupTemplates
{
    /// <summary>
    /// Group template that lays out one column per field of a complex element; subclasses can
    /// override the ApplyTableTemplate overloads and InsertContentControl.
    /// </summary>
    public class TableTemplate : BaseGroupTemplate
    {
        /// <summary>
        /// Net result is true only when the element's type is a ComplexType with at least one child
        /// that is a SimpleType or has a BaseType; the first test returns false early for a
        /// top-level element none of whose children qualify, which the last test would also reject.
        /// </summary>
        public override bool IsApplicable(DataContextTag dataContextTag)
        {
            if (dataContextTag == null || (dataContextTag.Element != null && dataContextTag.Element.Type != null &&
                                           dataContextTag.Element.Type.Elements != null &&
                                           dataContextTag.Element.ParentElement == null &&
                                           !dataContextTag.Element.Type.Elements.Exists(elem =>
                                               elem.Type is SimpleType || !string.IsNullOrEmpty(elem.BaseType))))
            {
                return false;
            }

            // Reached with a null element, type or child list, or with zero children, the method
            // returns false, so a later per-field column width is never computed from a count of
            // zero.
            if (dataContextTag.Element == null || dataContextTag.Element.Type == null
                || dataContextTag.Element.Type.Elements == null || dataContextTag.Element.Type.Elements.Count == 0)
            {
                return false;
            }

            if (dataContextTag.Element.Type is ComplexType)
            {
                return (
                        dataContextTag.Element.Type.Elements
                            .Exists(elem => elem.Type is SimpleType || !string.IsNullOrEmpty(elem.BaseType)));
            }

            return false;
        }

        /// <summary>
        /// This template never claims a match, whatever the context.
        /// </summary>
        public override bool IsMatchApplicable(DataContextTag datacontext)
        {
            return false;
        }

        public override List<OpenXmlElement> ApplyTemplate(DataContextTag dataContext)
        {
            long idLog = LoggingHelper.LogOperationStart(typeof(TableTemplate), "ApplyTemplate");
            List<OpenXmlElement> openXmlElements = new List<OpenXmlElement>();

            // A failed check returns null rather than an empty list, so callers must handle both.
            if (!CheckBeforeApply(dataContext))
            {
                return null;
            }

            var filteredElements = PerformFilter(dataContext);

            if (dataContext.Sort != null)
            {
                // Sorts the filtered list in place with the context's comparer; without one the
                // filter order is kept.
                filteredElements.Sort(dataContext.Sort);
            }

            byte[] byteArray;

            if (BaseTemplate.WordDocument == null || BaseTemplate.WordDocument.MainDocumentPart == null)
            {
                // With no open document, the table is built in a fresh package in memory.
                using (MemoryStream mem = new MemoryStream())
                {
                    using (WordprocessingDocument myDoc = CreateDocument(mem, string.Empty))
                    {
                        OpenXmlElement openXmlElement = ApplyTableTemplate(myDoc, filteredElements, dataContext);

                        if (openXmlElement != null)
                        {
                            openXmlElements.Add(openXmlElement);
                        }
                    }

                    // The inner using has already disposed the package, which writes it into the
                    // stream; only then is the stream rewound and read whole.
                    mem.Position = 0;

                    byteArray = new byte[mem.Length];

                    mem.Read(byteArray, 0, byteArray.Length);
                }

                // The returned list holds the element from the temporary package, while the table
                // itself reaches the real document only through these bytes.
                BaseTemplate.AppendMemoryStreamIntoCurrentDocument(byteArray);
            }
            else
            {
                OpenXmlElement openXmlElement = ApplyTableTemplate(BaseTemplate.WordDocument, filteredElements, dataContext);

                if (openXmlElement != null)
                {
                    openXmlElements.Add(openXmlElement);                    
                }
            }

            LoggingHelper.LogOperationEnd(typeof(TableTemplate), idLog, "ApplyTemplate");

            return openXmlElements;
        }

        /// <summary>
        /// Default for custom elements builds nothing and returns null, so ApplyTemplate adds no
        /// element for it.
        /// </summary>
        protected virtual OpenXmlElement ApplyTableTemplate(WordprocessingDocument document,
            IEnumerable<CustomElement> subElements, DataContextTag dataContextTag)
        {
            return null;
        }

        protected virtual OpenXmlElement ApplyTableTemplate(WordprocessingDocument document,
            IEnumerable<Element> subElements, DataContextTag dataContextTag)
        {
            // subElements is counted here and again below, so it must be non-empty and give the
            // same count each time.
            Table table = InsertTable(document, subElements.Count());

            TableRow headerRow = new TableRow();
            TableRow childRow = new TableRow();

            // Width is split over all fields, including ones skipped below; for example 4 fields
            // give 9360/4 = 2340 per cell, and 7 give 1337 because integer division drops the
            // remainder.
            string columnWidth = (9360/subElements.Count()).ToString();
            foreach (var childField in subElements)
            {
                // Fields without a name or with a complex type get neither a header cell nor a
                // data cell.
                if (childField.FieldName != null && !(childField.Type is ComplexType))
                {
                    var tableCell = new TableCell(
                        GetDefaultCellStyle(columnWidth),
                        new Paragraph(new Run(new RunProperties(new Bold()), new Text(childField.FieldName))));
                    headerRow.Append(tableCell);
                    InsertContentControl(document, childField, childRow, dataContextTag, columnWidth, isTableTemplate: true);
                }                
            }

            // The header row goes before the data row; the table is already in the document, so
            // the rows appear there.
            table.Append(new List<OpenXmlElement>() { headerRow, childRow });

            return table;
        }

        #region Helper methods for applying TableTemplate

        private BaseContentControl GetContentControlBasedOnType(Element element)
        {
            BaseContentControl controlToInsert;
            var type = element.Type as SimpleType;
            if (element.IsDateType)
            {
                controlToInsert = new DateContentControl(element);
            }
            else if (element.BaseType.Equals(XsBase64Binary))
            {
                controlToInsert = new PictureContentControl(element);
            }
            else if (element.IsBoolean)
            {
                controlToInsert = new CheckBoxContentControl(element);
            }
            else if ((element.Type != null && element.Type.IsEnum)
                || (type != null && type.IsSystemField))
            {
                controlToInsert = new DropdownContentControl(element);
            }
            else if (element.IsHtml)
            {
                controlToInsert = new RichTextContentControl(element);
            }
            else
            {
                controlToInsert = new SimpleTextContentControl(element);
            }

            return controlToInsert;
        }

        protected virtual void InsertContentControl(WordprocessingDocument document, Element field, TableRow tableRow, DataContextTag dataContextTag, string cellWidth, bool isTableTemplate = false)
        {
            // The factory picks the control kind from the field; the table flag and the trailing
            // true are passed on as given.
            BaseContentControl contentControl = OpenXmlContentControlFactory.GetContentControlBasedOnType(field, document, dataContextTag.Repository, dataContextTag, isTableTemplate, true);
            OpenXmlCompositeElement contentBlock = null;

            var hyperlink = dataContextTag.Hyperlink;

            // A link is added only to the one field that is the same instance as HyperlinkElement,
            // and only when a link target is set and is a valid absolute URI; equal but distinct
            // elements get no link.
            OpenXmlElement hyperLink = !string.IsNullOrEmpty(hyperlink) && ReferenceEquals(field, dataContextTag.HyperlinkElement) ? GetHyperLinkForControl(document, hyperlink) : null;
            bool hasHyperLink = hyperLink != null;

            // Text controls keep their content in an SdtContentBlock; when none is found, the
            // dropdown list element is used.
            contentBlock = contentControl.Control.Descendants<SdtContentBlock>().FirstOrDefault();

            if (contentBlock == null)
            {
                contentBlock = contentControl.Control.Descendants<SdtContentDropDownList>().FirstOrDefault();
            }

            // The first run is moved out of any paragraph it sat in and re-added at the end of the
            // block in a paragraph of its own; hyperlinked fields keep their control unchanged.
            if (contentBlock != null && !hasHyperLink)
            {
                var run = contentBlock.Descendants<Run>().FirstOrDefault();
                if (run != null)
                {
                    var tmpRun = run.Clone() as OpenXmlCompositeElement;
                    // A run the control holds in a paragraph leaves with its paragraph, as in CustomTableTemplate.
                    (run.Parent as Paragraph ?? (OpenXmlElement)run).Remove();
                    contentBlock.AppendChild(new Paragraph(tmpRun));
                }
            }

            var element = contentControl.Control;
            // Starts from the gray header style and strips its shading, so data cells are unfilled
            // while header cells stay gray.
            var tableCell = GetDefaultCellStyle(cellWidth);
            tableCell.RemoveAllChildren<Shading>();
            tableCell.RemoveAllChildren<Shading>();
            Paragraph content = null;

            // Rich text controls get an extra paragraph holding a preserved space after them in
            // the cell.
            if (contentControl is RichTextContentControl)
            {
                content = new Paragraph(new Run(new RunProperties(new Bold()), new Text(" ") { Space = SpaceProcessingModeValues.Preserve }));
            }

            // A linked control goes inside the Hyperlink within a paragraph, and the early return
            // means the rich text paragraph is never added for it.
            if (hasHyperLink)
            {
                hyperLink.Append(element);
                var hyperLinkCell = new TableCell(tableCell, new Paragraph(hyperLink));
                tableRow.Append(hyperLinkCell);
                return;
            }

            tableRow.Append(new TableCell(tableCell, element, content));
        }

        /// <summary>
        /// Registers an external hyperlink relationship on the main part and returns a Hyperlink
        /// pointing at its id.
        /// </summary>
        private OpenXmlElement GetHyperLinkForControl(WordprocessingDocument document, string targetUri)
        {
            try
            {
                if (targetUri != null)
                {
                    var targetLink = document.MainDocumentPart.AddHyperlinkRelationship(new Uri(targetUri), true);
                    var targetId = targetLink.Id;
                    return new Hyperlink { History = true, Id = targetId };
                }
            }
            catch(System.Exception exception)
            {
                // A relative or malformed target makes the Uri constructor throw; it is logged and
                // null is returned, so the field is shown without a link.
                LoggingHelper.LogException(GetType(), exception);
            }

            return null;
        }

        protected TableCellProperties GetDefaultCellStyle(string cellWidth)
        {
            // Width is in twentieths of a point (Dxa); the clear pattern with fill E6E6E6 gives
            // the gray background used by header cells.
            return new TableCellProperties(new TableCellWidth() { Type = TableWidthUnitValues.Dxa, Width = cellWidth }, new Shading() { Val = ShadingPatternValues.Clear, Color = "auto", Fill = "E6E6E6" });
        }

        /// <summary>
        /// Properties must precede the grid, which holds one equal column per field; 4 columns give
        /// 5000/4 = 1250 each.
        /// </summary>
        protected Table InsertTable(WordprocessingDocument document, int columnsCount)
        {
            Table table1 = new Table();

            // calculate width for each cell
            var tableWidth = 5000;
            var cellWidth = (tableWidth)/(columnsCount);

            table1.AppendChild(GetTableDefaultProperties());

            TableGrid tableGrid1 = table1.AppendChild(new TableGrid());
            for (int i = 0; i < columnsCount; i++)
            {
                tableGrid1.AppendChild(new GridColumn() {Width = cellWidth.ToString()});
            }

            // Ensures the TableNormal style exists in the document's styles part before the table
            // is placed.
            CustomStylesPart.AddStyleToStylesPart(document, "TableNormal", 1, false);
            
            if(BaseTemplate.TemplateAppender == null)
            {
                document.MainDocumentPart.Document.Body.Append(table1);
            }
            else
            {
                BaseTemplate.TemplateAppender.Append(table1);
            }

            return table1;
        }

        /// <summary>
        /// Auto table width with a fixed layout, so the cell and grid widths set elsewhere decide
        /// column sizes; every outer and inner border is a single line.
        /// </summary>
        private TableProperties GetTableDefaultProperties()
        {
            return new TableProperties(new TableWidth() { Width = "0", Type = TableWidthUnitValues.Auto },
                new TableBorders(new TopBorder() { Val = new EnumValue<BorderValues>(BorderValues.Single), Size = 6U },
                    new BottomBorder() { Val = new EnumValue<BorderValues>(BorderValues.Single), Size = 6U },
                    new LeftBorder() { Val = new EnumValue<BorderValues>(BorderValues.Single), Size = 6U },
                    new RightBorder() { Val = new EnumValue<BorderValues>(BorderValues.Single), Size = 6U },
                    new InsideHorizontalBorder() { Val = new EnumValue<BorderValues>(BorderValues.Single), Size = 6U },
                    new InsideVerticalBorder() { Val = new EnumValue<BorderValues>(BorderValues.Single), Size = 6U }),
                new TableLayout() { Type = TableLayoutValues.Fixed });
        }

        #endregion

        /// <summary>
        /// Adds nothing to the base class check.
        /// </summary>
        internal override bool CheckBeforeApply(DataContextTag datacontext)
        {
            return base.CheckBeforeApply(datacontext);
        }

        /// <summary>
        /// Leaves forms design mode when it is on and sets IsResetAgain; a call with reset true
        /// clears the flag and toggles once more, so if design mode was on at that call it is
        /// switched off and straight back on.
        /// </summary>
        internal override void CheckDesignMode(DataContextTag dataContextTag, bool reset = false)
        {
            if (dataContextTag == null)
            {
                return;
            }

            var activeDoc = dataContextTag.WordSmartApplication.ActiveDocument;
            if (activeDoc.FormsDesign)
            {
                activeDoc.ToggleFormsDesign();
                IsResetAgain = true;
            }

            if (reset)
            {
                IsResetAgain = false;
                activeDoc.ToggleFormsDesign();
            }
        }
    }
}
