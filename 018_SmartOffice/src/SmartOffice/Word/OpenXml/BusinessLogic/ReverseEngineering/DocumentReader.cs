/*
 * Widens a Word selection to whole paragraphs, enclosing tables and content-control groups, and
 * takes one snapshot of it as WordOpenXML. That snapshot is parsed lazily into an Open XML
 * package, which is then read for heading paragraphs with their outline levels, for tables with
 * heading names and column lists, and for content-control ids matched against the repository.
 * Results go into the shared AutoTagContext rather than being returned. GetAllHeadingLevels must
 * run before SetTableList, because only it sets autoTagContext.WordprocessingDocument, which
 * SetTableList reads. Dispose deletes the paragraph that adjustment may insert into the live
 * document after a trailing table. Most public methods log exceptions and return null, false or a
 * default.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls;
using SmartOffice.Word.OpenXml.TemplateLibrary;
using SmartWordInterface;
using Color = System.Drawing.Color;
using MyRange = Microsoft.Office.Interop.Word.Range;
using OpenXmlElement = DocumentFormat.OpenXml.OpenXmlElement;
using Wordprocessing = DocumentFormat.OpenXml.Wordprocessing;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using EVLENO.XSD;
using XmlUtility = EVLENO.Utility.XmlUtility;

#endregion

namespace SmartOffice.Word.OpenXml.BusinessLogic.ReverseEngineering
{
    public class DocumentReader
    {
        #region Fields

        /// <summary>
        /// WordOpenXML of the adjusted range, captured once in the constructor; later edits to the
        /// live document are not seen by anything parsed from it.
        /// </summary>
        private readonly string _userSelectedWordMl;
        /// <summary>
        /// Null until the WordprocessingDocument property is first read. MainDocumentPartStyles
        /// reads this field directly, so it yields null before that first read.
        /// </summary>
        private WordprocessingDocument _wordprocessingDocument;
        /// <summary>
        /// Holds the range after AdjustSelectedRange has widened it, not the range the user
        /// originally selected.
        /// </summary>
        public readonly MyRange _userSelectedRange;
        /// <summary>
        /// Captured before AdjustSelectedRange widens the range; SetUserSelection puts the
        /// application selection back to these bounds.
        /// </summary>
        private readonly int _realSelectionStart;      // important to get back focus
        private readonly int _realSelectionEnd;        // important to get back focus
        /// <summary>
        /// Shared output of this class: headings, levels, empty headings, untaggable headings and
        /// tables are all written here for the caller to read.
        /// </summary>
        public AutoTagContext autoTagContext;

        #endregion

        #region Properties

        /// <summary>
        /// Set only when AdjustSelectedRange inserted a paragraph after a table at the end of the
        /// selection; Dispose deletes paragraphs only while this is true.
        /// </summary>
        private bool _paragraphAddedInLast;

        /// <summary>
        /// Paragraphs inserted into the live Word document by AdjustSelectedRange; they stay there
        /// until Dispose deletes them.
        /// </summary>
        private readonly List<Microsoft.Office.Interop.Word.Paragraph> _extraParagraphs;

        private List<OpenXmlElement> _emptyHeadingParagraphs; 

        /// <summary>
        /// Created on first read, so callers never get null.
        /// </summary>
        public List<OpenXmlElement> EmptyHeadingParagraphs
        {
            get { return _emptyHeadingParagraphs ?? (_emptyHeadingParagraphs = new List<OpenXmlElement>()); }
        }

        #endregion

        #region Headings and Level

        /// <summary>
        /// Any missing link in the chain (no parsed package yet, no styles part) throws inside the
        /// try and comes back as null, so callers treat null as "no styles available".
        /// </summary>
        private Styles MainDocumentPartStyles
        {
            get
            {
                try
                {
                    return _wordprocessingDocument.MainDocumentPart.StyleDefinitionsPart.Styles;
                }
                catch
                {
                    return null;
                }
            }
        }

        #endregion

        #region Constructor and Dispose

        /// <summary>
        /// Builds the AutoTagContext, records the original selection bounds, and widens the range.
        /// If widening fails, Dispose removes any paragraph already inserted and the constructor
        /// throws, so no half-built reader escapes.
        /// </summary>
        public DocumentReader(
            ContentControlRepository repository,
            ProcessTemplate processTemplate,
            MyRange userSelectedRange
            )
        {
            autoTagContext = new AutoTagContext(
                repository, 
                processTemplate ,userSelectedRange);

            var userSelection = autoTagContext.UserSelectedRange;

            // Read before AdjustSelectedRange changes the range through SetRange, so these are the
            // user's own bounds.
            _realSelectionStart = autoTagContext.UserSelectedRange.Start;
            _realSelectionEnd = autoTagContext.UserSelectedRange.End;

            autoTagContext.userselectedRangeStart = _realSelectionStart;
            autoTagContext.userselectedRangeEnd = _realSelectionEnd;
            _extraParagraphs = new List<Microsoft.Office.Interop.Word.Paragraph>();

            // May change the range in place and may insert a paragraph into the live document; it
            // returns null only when an exception reached its outer handler.
            userSelection = AdjustSelectedRange(userSelection);

            if (userSelection == null)
            {
                Dispose();
                SetUserSelection();
                throw new Exception("Invalid Selection.");
            }

            // Copied after adjustment, so the parsed package covers whole paragraphs, any table
            // cut by the selection and whole content-control groups.
            _userSelectedWordMl = userSelection.WordOpenXML;
            _userSelectedRange = userSelection;
        }

        /// <summary>
        /// Deletes the inserted trailing paragraphs from the live document and clears the list, so
        /// a second call deletes nothing.
        /// </summary>
        public void Dispose()
        {
            if (_paragraphAddedInLast)
            {
                foreach (var extraPara in _extraParagraphs)
                {
                    extraPara.Range.Delete(System.Type.Missing, System.Type.Missing);
                }
                _extraParagraphs.Clear();
            }
        }

        #endregion

        #region Definition: Odata

        public WordprocessingDocument WordprocessingDocument
        {
            // Parses the WordOpenXML snapshot on first access and caches it; every later access,
            // and GetContentControl, works on the same in-memory package.
            get { return _wordprocessingDocument ?? (_wordprocessingDocument = XmlUtility.GetDocumentByPackageML(_userSelectedWordMl)); }
        
        }

        #endregion

        #region Heading and Level

        /// <summary>
        /// Walks the top-level body paragraphs of the snapshot and sorts them by heading status.
        /// Returns the distinct heading levels that are not directly followed by a table. Example:
        /// Heading 1 "Intro", Heading 2 "Data" followed by a table, then Heading 2 "Notes" gives
        /// [1, 2]; without "Notes" it gives [1]. Returns null when the package lacks a main part or
        /// styles, or on exception.
        /// </summary>
        public List<int> GetAllHeadingLevels()
        {
            long count = LoggingHelper.LogOperationStart(typeof(XmlUtility), "GetAllHeadingLevels");
            try
            {
                var headingParagraphList = GetHeadingParagraphs();
                if (headingParagraphList == null)
                    return null;
                // These context fields must be set before the loop; SetTableList later reads
                // WordprocessingDocument from the context, not from this class.
                autoTagContext.WordprocessingDocument = WordprocessingDocument;
                autoTagContext.UserSelectedRange = _userSelectedRange;
                // Rebuilt on every call, so levels from an earlier call are dropped.
                autoTagContext.AllSelectedLevels = new List<int>();
                
                foreach (var headingParagraph in headingParagraphList)
                {
                    // A paragraph holding a tracked deletion is removed from the in-memory body.
                    // The loop runs over the list copy from GetHeadingParagraphs, so the removal
                    // does not disturb the enumeration.
                    var isDeleted = headingParagraph.Descendants<Deleted>().Any();
                    if (isDeleted)
                    {
                        autoTagContext.WordprocessingDocument.MainDocumentPart.Document.Body.RemoveChild(headingParagraph);
                        continue;
                    }
                    var isEligibleHeading = true;
                    var headingLevel = default(int);
                    if (isHeadingParagraph(headingParagraph, out headingLevel))
                    {
                        // A heading whose text is blank is kept aside as empty and never gets a
                        // level.
                        if (!HasContent(headingParagraph))
                        {
                            autoTagContext.EmptyHeadingParagraphs.Add(headingParagraph);
                            isEligibleHeading = false;
                        }

                        if (isEligibleHeading)
                        {
                            autoTagContext.HeadingParagraphsLevels.Add(headingParagraph, headingLevel);
                         
                                // A heading directly followed by a table is still recorded with
                                // its level, but its level is not offered as a selectable level;
                                // SetTableList uses such a heading as the table's name.
                                if (!(headingParagraph.NextSibling() is Wordprocessing.Table) && !autoTagContext.AllSelectedLevels.Any(lvl => lvl == headingLevel))
                                    autoTagContext.AllSelectedLevels.Add(headingLevel);
                         
                        }
                    }
                }
                // Every eligible heading collected above is checked for fields, comments and
                // hyperlinks.
                autoTagContext.UnTaggableHeadings = verifyHeadings(autoTagContext.HeadingParagraphsLevels.Keys.ToList());
                return autoTagContext.AllSelectedLevels;
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(typeof(XmlUtility), e);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(typeof(XmlUtility), count, "GetAllHeadingLevels");
            }
            return null;
        }

        #endregion

        #region Tables

        /// <summary>
        /// Builds autoTagContext.TableList from the top-level body tables that have a uniform grid
        /// and a non-empty heading paragraph directly before them. Column names come from
        /// repository content controls in the rows, else from header-row text, else generated
        /// names. It depends on autoTagContext.WordprocessingDocument set by GetAllHeadingLevels;
        /// without it the exception is logged and TableList is left unchanged.
        /// </summary>
        public void SetTableList()
        {
            long count = LoggingHelper.LogOperationStart(typeof(DocumentReader), "SetTableList");
            try
            {
                var mainDocumentPart = autoTagContext.WordprocessingDocument.MainDocumentPart;
                if (mainDocumentPart == null || MainDocumentPartStyles == null) return;

                var tableList = new List<Table>();
                // Counts only tables that pass every check, so indexes stay consecutive among
                // accepted tables.
                var tableIndex = 0;

                foreach (var ele in mainDocumentPart.Document.Body.ChildElements)
                {
                    if (ele is Wordprocessing.Table)
                    {
                        var tbl = ele as Wordprocessing.Table;
                        var table = new Table();
                        var tableColumns = new List<string>();
                        // Descendants also returns rows of any table nested inside this one.
                        var rows = tbl.Descendants<TableRow>().ToList();

                        if (rows.Any())
                        {
                            var firstRow = rows.First();
                            var columnCount = firstRow.Descendants<TableCell>().Count();
                            // Rejects the table if any row's cell count differs from the first
                            // row's or any cell is vertically merged. Example: first row 3 cells,
                            // second row 2 cells due to a horizontal merge, so the table is
                            // skipped.
                            if (!tbl.Descendants<TableRow>().Select(row => row.Descendants<TableCell>()).Any(cells =>
                            {
                                var tableCells = cells as TableCell[] ?? cells.ToArray();
                                return (tableCells.Count() != columnCount) ||
                                         tableCells.Any(cell => cell.Descendants<VerticalMerge>().Any());
                            }
                                                   ))
                            {
                                var prev = ele.PreviousSibling();
                                var tableHeadingName = string.Empty;
                                var tableLevel = 0;
                                OpenXmlElement tableHeadingParagraph = null;


                                if (prev != null)
                                {
                                    int level;
                                    // Only the immediately preceding sibling can name the table,
                                    // and only when it resolves to a heading level and has
                                    // content.
                                    if (isHeadingParagraph(prev, out level) && HasContent(prev))
                                    {
                                        tableHeadingParagraph = prev;
                                        tableHeadingName = prev.InnerText;
                                        tableLevel = level;
                                    }
                                }


                                // Tables without a usable heading paragraph end here and are not
                                // added to the list.
                                if (!string.IsNullOrEmpty(tableHeadingName) && !string.IsNullOrWhiteSpace(tableHeadingName))
                                {
                                    var complexType = string.Empty;

                                    // Every matched control in a row adds its field name as a
                                    // column. The scan stops after the first row in which some
                                    // matched control gives a non-empty complex-type display name.
                                    foreach (var headerRow in rows)
                                    {
                                        var headerRowSdtElements = headerRow
                                            .Descendants<SdtElement>()
                                            .ToList();

                                        if (headerRowSdtElements.Any())
                                        {
                                            foreach (var headerRowSdtElement in headerRowSdtElements)
                                            {
                                                int idInOpenXml;
                                                // The returned id is the repository key; the signed
                                                // raw value in idInOpenXml is not needed here.
                                                var id = GetIdOfControl(headerRowSdtElement, out idInOpenXml);
                                                var controlElement = autoTagContext.contentControlRepository.GetControlById(id);
                                                if (controlElement != null)
                                                {
                                                    complexType = controlElement.Element.ComplexType.DisplayName;
                                                    tableColumns.Add(controlElement.Element.FieldName);
                                                }
                                            }
                                            if (!string.IsNullOrEmpty(complexType))
                                                break;
                                        }
                                    }

                                    // Runs only when no content control in any row matched the
                                    // repository. If the table has no TableLook, the columns stay
                                    // empty.
                                    if (!tableColumns.Any())
                                    {
                                        var tableProperties = tbl.Descendants<TableProperties>().FirstOrDefault();
                                        if (tableProperties != null && tableProperties.TableLook != null)
                                        {
                                            // A missing FirstRow attribute counts as "no header
                                            // row".
                                            table.HasHeaderRow = tableProperties.TableLook.FirstRow ?? OnOffValue.FromBoolean(false);

                                            if (table.HasHeaderRow)
                                            {
                                                var tableHeaderRow = tbl.Descendants<TableRow>().FirstOrDefault();
                                                if (tableHeaderRow != null)
                                                {
                                                    var tableCollection = tableHeaderRow
                                                        .Descendants<TableCell>()
                                                        .ToList();

                                                    for (var counterHeaderCell = 0; counterHeaderCell < tableCollection.Count; counterHeaderCell++)
                                                    {
                                                        var headerCellCollection = tableCollection[counterHeaderCell].Descendants<Wordprocessing.Text>();
                                                        string columnName = "";

                                                        // Joins all text runs of the cell, so a heading
                                                        // split across several runs becomes one name.
                                                        headerCellCollection.ToList().ForEach(x => columnName += x.InnerText);

                                                        if (string.IsNullOrEmpty(columnName))
                                                            columnName = "Column" + (counterHeaderCell + 1);

                                                        tableColumns.Add(columnName);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Without a header row the names are generated from
                                                // the first row's cell count, e.g. 3 cells give
                                                // Column1, Column2, Column3.
                                                for (var counter = 1; counter <= columnCount; counter++)
                                                    tableColumns.Add("Column" + counter);
                                            }
                                        }
                                    }

                                    table.ComplexType = complexType;
                                    // Zero-based position among accepted tables, not among all
                                    // tables in the body.
                                    table.TableIndex = tableIndex;
                                    table.TableHeading = tableHeadingParagraph;
                                    table.TableML = tbl;
                                    table.TableName = string.IsNullOrEmpty(tableHeadingName) ? ("Table " + (tableIndex + 1)) : tableHeadingName;
                                    table.Level = tableLevel;
                                    table.Columns = tableColumns;

                                    tableList.Add(table);
                                    tableIndex++;
                                }
                            }
                        }
                    }
                }

                // The list is replaced as a whole and only when the scan finished without an
                // exception.
                autoTagContext.TableList = tableList;
            }
            catch (Exception exp)
            {
                LoggingHelper.LogException(typeof(DocumentReader), exp);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(typeof(DocumentReader), count, "SetTableList");
            }
        }

        #endregion

        #region Content control

        /// <summary>
        /// Picks one sub-element of the given element and builds a content control for it. Plain
        /// fields match RefNameAppInfo to fieldName, else fall back to a sub-element whose name is
        /// in the language pack's multiline list. Rich-text fields match FieldName, else an HTML
        /// sub-element named in the rich-text-editor list. All comparisons ignore case. Returns
        /// null when nothing matches or on exception.
        /// </summary>
        public DocumentFormat.OpenXml.OpenXmlElement GetControlElementBasedOnType(EVLENO.XSD.Element complexType, string fieldName, bool isRtf = false)
        {
            long count = LoggingHelper.LogOperationStart(GetType(), "AppendControlInDocumentBasedOnType");
            try
            {
                Element eleForControl;

                if (!isRtf)
                {
                    eleForControl = complexType.SubElements.FirstOrDefault(e => e.RefNameAppInfo != null && string.Equals(e.RefNameAppInfo, fieldName, StringComparison.CurrentCultureIgnoreCase))
                                    ??
                                    complexType.SubElements.FirstOrDefault(e =>
                                                                          LanguagePack.GetList(MyField.Multiline).Select(x => x.ToLower()).ToList().Contains(e.Name.ToLower()));
                }
                else
                {
                    eleForControl = complexType.SubElements.FirstOrDefault(e => string.Equals(e.FieldName, fieldName, StringComparison.CurrentCultureIgnoreCase))
                                    ?? complexType.SubElements.FirstOrDefault(e =>
                                                                             e.IsHtml && LanguagePack.GetList(MyField.RichTextEditor).Select(x => x.ToLower()).ToList()
                                                                                             .Contains(e.Name.ToLower()));
                }

                if (eleForControl != null)
                {
                    // Built with isEmpty false, so the control gets its value form and the schema
                    // tag appended.
                    return GetContentControl(eleForControl);
                }

            }
            catch (Exception exp)
            {
                LoggingHelper.LogException(GetType(), exp);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), count, "AppendControlInDocumentBasedOnType");
            }

            return null;
        }

        #endregion

        #region Element / Schema

        /// <summary>
        /// Searches the schema level by level for an element whose Name or FieldName equals type.
        /// At level 0 the given elements themselves are checked and all of them are carried into
        /// the next round. At deeper levels only their sub-elements are checked, and non-enum
        /// complex-typed ones are carried forward. Example: root A does not match, so level 1
        /// checks A's children B and C; C is complex, so level 2 checks C's children. Returns null
        /// when nothing is left to search.
        /// </summary>
        public EVLENO.XSD.Element GetComplexElementInSchema(List<EVLENO.XSD.Element> rootElements, string type, int level)
        {

            long count = LoggingHelper.LogOperationStart(GetType(), "GetComplexElementInSchema");
            try
            {
                Element complexElement = null;
                var itemsCol = new List<EVLENO.XSD.Element>();

                foreach (var rootElement in rootElements)
                {
                    if (rootElement != null)
                    {
                        if (level == 0)
                        {
                            if (rootElement.Name == type || rootElement.FieldName == type)
                            {
                                return rootElement;
                            }
                            else
                            {
                                itemsCol.Add(rootElement);
                            }
                        }
                        else if (level > 0 && rootElement.SubElements != null)
                        {
                            foreach (EVLENO.XSD.Element subElementsRootElement in rootElement.SubElements)
                            {
                                if (subElementsRootElement.Name == type || subElementsRootElement.FieldName == type)
                                {
                                    return subElementsRootElement;
                                }
                                else if (subElementsRootElement.Type != null && !subElementsRootElement.Type.IsEnum)
                                {
                                    if (subElementsRootElement.Type is ComplexType)
                                    {
                                        itemsCol.Add(subElementsRootElement);
                                    }
                                }
                            }
                        }
                    }
                }

                // Recursion stops once a round collects no candidates, so its depth follows the
                // nesting depth of complex types.
                if (itemsCol.Count != 0)
                {
                    level++;
                    complexElement = GetComplexElementInSchema(itemsCol, type, level);
                }

                return complexElement;
            }
            catch (Exception exp)
            {
                LoggingHelper.LogException(GetType(), exp);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), count, "GetComplexElementInSchema");
            }
            return null;
        }

        #endregion

        #region Smart Content Control

        /// <summary>
        /// Looks up the control in the repository by its sdt id and writes its group and parent ids
        /// as integers, with empty strings becoming 0. isPublished becomes true when any repository
        /// control in the same group has at least one SysRef entry. If the control is not found,
        /// all ref arguments keep their incoming values. A non-numeric id makes Convert throw,
        /// which is logged, and arguments already assigned keep their new values.
        /// </summary>
        public void SetIdsOfPublishedGroup(OpenXmlElement controlElement, ref int actualGroupId, ref int actualParentId, ref bool isPublished)
        {
            long count = LoggingHelper.LogOperationStart(GetType(), "SetIdsOfPublishedGroup");
            try
            {
                int i;
                var id = GetIdOfControl(controlElement, out i);
                var control = autoTagContext.contentControlRepository.GetControlById(id);
                if (control != null)
                {
                    actualGroupId = string.IsNullOrEmpty(control.GroupId) ? 0 : Convert.ToInt32(control.GroupId);
                    actualParentId = string.IsNullOrEmpty(control.ParentId) ? 0 : Convert.ToInt32(control.ParentId);

                    // Group ids are stored as strings, so the integer is formatted back in
                    // invariant form before comparing.
                    var strId = actualGroupId.ToString(CultureInfo.InvariantCulture);
                    var controls = autoTagContext.contentControlRepository.BaseContentControls.FindAll(baseCc => baseCc.GroupId == strId);
                    isPublished = controls.Any(bcc => bcc.MetaInfo.SysRef.Count > 0);
                }
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(GetType(), e);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), count, "SetIdsOfPublishedGroup");
            }
        }

        /// <summary>
        /// Uses the SdtId's parent to resolve the control id the same way as other lookups, then
        /// reports whether the repository holds a control with that id. A null argument or any
        /// exception yields false.
        /// </summary>
        public bool IsSmartContentControl(SdtId sdtId)
        {
            long count = LoggingHelper.LogOperationStart(GetType(), "btnAutoTag_Click");
            try
            {
                var parent = sdtId.Parent;
                int i;
                var idOfControl = GetIdOfControl(parent, out i);

                return autoTagContext.contentControlRepository.BaseContentControls.FirstOrDefault(bcc => bcc.Id == idOfControl) != null;

            }
            catch (Exception e)
            {
                LoggingHelper.LogException(GetType(), e);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), count, "GetAutoTagContext");
            }
            return false;
        }

        /// <summary>
        /// Asks the factory for a control built against the parsed package, which forces the
        /// snapshot to be parsed. With isEmpty true the factory's control is returned as is.
        /// Otherwise its empty-value form is used and the schema tag for the element's Xpath is
        /// appended to the Tag value, e.g. "abc" plus "x1" gives "abcx1". On exception it returns
        /// whatever control was assigned before the failure, possibly null.
        /// </summary>
        public OpenXmlElement GetContentControl(Element elementForControl, bool isEmpty = false)
        {
            long count = LoggingHelper.LogOperationStart(GetType(), "btnAutoTag_Click");
            var control = default(OpenXmlElement);
            try
            {
                var baseContentControl = OpenXmlContentControlFactory.GetContentControlBasedOnType(elementForControl, WordprocessingDocument, autoTagContext.contentControlRepository, null, false, true);

                control = baseContentControl.Control;

                if (!isEmpty)
                {
                    control = baseContentControl.GetEmptyControlForValue();

                    var xTag = autoTagContext.contentControlRepository.EvlenoSchema.GetXTagByXpath(elementForControl.Xpath);
                    var tagElement = control.Descendants<Tag>().FirstOrDefault();
                    if (tagElement != null)
                    {
                        tagElement.Val.Value += xTag;
                    }
                }
                return control;
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(GetType(), e);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), count, "GetAutoTagContext");
            }
            return control;
        }

        #endregion

        #region Helpers

        #region Other

        /// <summary>
        /// Takes the last SdtId below the element and returns its value as the repository key.
        /// Negative ids are reinterpreted as unsigned, so -1 becomes "4294967295", while
        /// idInOpenXml keeps the signed value. With no SdtId, or on exception, it returns an empty
        /// string and 0.
        /// </summary>
        private string GetIdOfControl(OpenXmlElement controlElement, out int idInOpenXml)
        {
            long count = LoggingHelper.LogOperationStart(GetType(), "btnAutoTag_Click");
            try
            {
                var sdtProperties = controlElement.Descendants<SdtId>().LastOrDefault();

                idInOpenXml = 0;
                if (sdtProperties != null)
                {
                    var id = sdtProperties.Val.Value;
                    idInOpenXml = id;
                    if (id < 0)
                    {
                        // The uint cast relies on C#'s default unchecked conversion, so the bits
                        // are kept rather than an overflow being thrown.
                        var controlIdToReadInSchema = (uint)Convert.ToInt32(id);
                        return controlIdToReadInSchema.ToString(CultureInfo.InvariantCulture);
                    }
                    return id.ToString(CultureInfo.InvariantCulture);
                }
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(GetType(), e);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), count, "GetAutoTagContext");
            }
            idInOpenXml = 0;

            return string.Empty;
        }

        /// <summary>
        /// Widens the range to whole paragraphs, then to any table cut by either end, then to whole
        /// content-control groups, and applies the result with SetRange on the passed range itself.
        /// Returns null only when the outer block throws; that makes the constructor throw.
        /// </summary>
        private MyRange AdjustSelectedRange(MyRange userSelectedRange)
        {
            long count = LoggingHelper.LogOperationStart(GetType(), "AdjustSelectedRange");

            try
            {
                var newEnd = userSelectedRange.Paragraphs.Last.Range.End;
                var newStart = userSelectedRange.Paragraphs.First.Range.Start;

                // Failures here are swallowed, so a table lookup problem leaves the start at its
                // paragraph boundary.
                try
                {
                    var topRange = userSelectedRange.Paragraphs.First.Range;
                    var tableCount = topRange.Tables.Count;
                    if (tableCount > 0)
                    {
                        // The last table in the first paragraph's Tables collection supplies the
                        // new start.
                        var startPointOfTopTable = topRange.Tables[tableCount].Range.Start;
                        newStart = startPointOfTopTable;
                    }
                }
                catch (Exception) { }

                // When the selection ends inside a table, a Normal-style paragraph is inserted
                // right after the table in the live document, and the end is set to the table's
                // end. The paragraph is recorded so Dispose can delete it.
                try
                {
                    var range = userSelectedRange.Paragraphs.Last.Range;
                    var tableCount = range.Tables.Count;

                    if (tableCount > 0)
                    {
                        var tbl = range.Tables[tableCount];
                        var endPointTable = tbl.Range.End;
                        var newRange = tbl.Application.ActiveDocument.Range(endPointTable, endPointTable);

                        var newParagraph = tbl.Range.Paragraphs.Add(newRange);
                        // The style is looked up by its culture-specific name from resources,
                        // since Word style names are localized.
                        var normalStyle = ResourceReaderUtility.GetCurrentCultureValue("Normal");
                        newParagraph.Range.set_Style(normalStyle);

                        newEnd = endPointTable;
                        _extraParagraphs.Add(newParagraph);
                        _paragraphAddedInLast = true;
                    }
                }
                catch { }


                // Hidden-field controls are left out of both the in-range test and the group
                // expansion.
                var availableControls = autoTagContext.contentControlRepository.BaseContentControls.FindAll(x => !x.IsHiddenField);
                // Only controls lying fully between the new start and end count as selected.
                var selectesdControls = availableControls.FindAll(cc => ((cc.Control.Range.Start >= newStart) && (cc.Control.Range.End <= newEnd)));
                var groupControlUp = selectesdControls.OrderBy(cc => cc.Control.Range.Start).FirstOrDefault();
                var groupControlDown = selectesdControls.OrderBy(cc => cc.Control.Range.Start).LastOrDefault();

                if (groupControlUp != null && groupControlDown != null)
                {
                    // The first and last selected controls by start position give the two groups
                    // to extend to. The upper group is ordered by start and the lower group by
                    // end, to find the earliest start and latest end.
                    var upGroupFirst = availableControls.FindAll(baseCc => (baseCc.GroupId == groupControlUp.GroupId)).OrderBy(cc => cc.Control.Range.Start);
                    var upGroupEnd = availableControls.FindAll(baseCc => (baseCc.GroupId == groupControlDown.GroupId)).OrderBy(cc => cc.Control.Range.End);
                    var groupFirst = upGroupFirst.FirstOrDefault();
                    var groupLast = upGroupEnd.LastOrDefault();

                    if (groupFirst != null)
                    {
                        // The check uses the control's StartRange, but the new start is placed
                        // relative to its live Control.Range. Example: start 120 and group start
                        // 100 give a new start of 98.
                        if (newStart > groupFirst.StartRange)
                        {
                            newStart = groupFirst.Control.Range.Start - 2;
                        }
                    }
                    if (groupLast != null)
                    {
                        if (newEnd < groupLast.EndRange)
                        {
                            // Likewise the end moves to 2 characters past the last group control's
                            // range end when the current end falls short of it.
                            newEnd = groupLast.Control.Range.End + 2;
                        }
                    }
                }

                userSelectedRange.SetRange(newStart, newEnd);
                return userSelectedRange;
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(GetType(), e);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), count, "AdjustSelectedRange");
            }
            return null;
        }

        #endregion

        #region Deprecate

        /// <summary>
        /// True only when the paragraph is already in autoTagContext.EmptyHeadingParagraphs, found
        /// through List.Contains. A null context or an empty list gives false.
        /// </summary>
        private bool isEmptyHeading(OpenXmlElement paragraph)
        {
            try
            {
                if (autoTagContext == null)
                    return false;

                if (autoTagContext.EmptyHeadingParagraphs.Count > 0)
                    return autoTagContext.EmptyHeadingParagraphs.Contains(paragraph);
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(GetType(), e);
            }

            return false;
        }

        /// <summary>
        /// Accepts a paragraph or any element containing one, in which case its first descendant
        /// paragraph is used. It reports a heading when that paragraph's style resolves to a
        /// non-zero level, returned through level. Paragraphs without a style id get level 0 and
        /// false.
        /// </summary>
        private bool isHeadingParagraph(OpenXmlElement headingParagraph, out int level)
        {
            level = 0;
            try
            {
                var headingPara = headingParagraph is Wordprocessing.Paragraph ?
                    headingParagraph as Wordprocessing.Paragraph :
                    headingParagraph.Descendants<Wordprocessing.Paragraph>().FirstOrDefault();

                if (headingPara == null)
                    return false;

                if (headingPara.ParagraphProperties != null && headingPara.ParagraphProperties.ParagraphStyleId != null)
                {
                    var headingStyleElement = headingPara.ParagraphProperties.ParagraphStyleId.Val;
                    level = GetHeadingLevel(headingStyleElement);
                }

                if (level == 0)
                    return false;
            }
            catch (Exception exp)
            {
                LoggingHelper.LogException(GetType(), exp);
            }

            return true;
        }

        /// <summary>
        /// Resolves a style id to a 1-based heading level. The style's outline level is 0-based, so
        /// outlineLvl 0 gives 1. A style without an outline level inherits through its basedOn
        /// chain. Example: "MyTitle" based on "Heading2" with outlineLvl 1 resolves to 2. An
        /// unknown id, no outline level anywhere in the chain, or missing styles gives 0.
        /// </summary>
        private int GetHeadingLevel(string styleId)
        {
            if(string.IsNullOrEmpty(styleId)) return 0;

            var styleLevel = 0;

            long count = LoggingHelper.LogOperationStart(GetType(), "GetHeadingLevel");

            try
            {
                // When MainDocumentPartStyles is null this throws, and the exception is logged and
                // the result stays 0.
                var style = MainDocumentPartStyles.Descendants<Wordprocessing.Style>().FirstOrDefault(st => st.StyleId == styleId);

                if (style != null)
                {
                    if (style.StyleParagraphProperties != null && style.StyleParagraphProperties.OutlineLevel != null)
                    {
                        styleLevel = style.StyleParagraphProperties.OutlineLevel.Val.Value + 1;
                    }
                    else if (style.BasedOn != null)
                    {
                        styleLevel = GetHeadingLevel(style.BasedOn.Val);
                    }
                }

                return styleLevel;
            }
            catch (Exception exp)
            {
                LoggingHelper.LogException(GetType(), exp);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), count, "GetHeadingLevel");
            }

            return styleLevel;
        }

        /// <summary>
        /// Returns all top-level body paragraphs, headings or not, as a new list; nested paragraphs
        /// inside tables are not included. Returns null when there is no main part or styles part.
        /// </summary>
        private List<OpenXmlElement> GetHeadingParagraphs()
        {
            try
            {
                // Reading the property here parses the snapshot first, so the
                // MainDocumentPartStyles check on the next line sees the parsed package.
                var mainDocumentPart = WordprocessingDocument.MainDocumentPart;
                if (mainDocumentPart == null || MainDocumentPartStyles == null) return null;
                return mainDocumentPart.Document.Body
                        .ChildElements
                        .OfType<Wordprocessing.Paragraph>()
                        .Cast<OpenXmlElement>().ToList();
            }
            catch (Exception exp)
            {
                LoggingHelper.LogException(GetType(), exp);
            }

            return null;
        }

        /// <summary>
        /// Moves Word's application selection back to the original bounds captured in the
        /// constructor; it does nothing while the range field is unset.
        /// </summary>
        private void SetUserSelection()
        {
            try
            {
                if (_userSelectedRange == null)
                    return;
                _userSelectedRange.Application.Selection.SetRange(_realSelectionStart, _realSelectionEnd);
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(GetType(), e);
            }
        }

        #endregion

        #region Rename present methods

        /// <summary>
        /// A drawing counts as content only for rich-text fields. For a paragraph: one already
        /// recorded as an empty heading gives true, text elements count only when one holds
        /// non-whitespace, and otherwise any inner text counts. Example: a paragraph with a single
        /// Text of "   " and no drawing gives false. Non-paragraph elements without a counted
        /// drawing, and any exception, give true.
        /// </summary>
        public bool HasContent(OpenXmlElement openXmlElement, bool isRichTextField = true)
        {
            long count = LoggingHelper.LogOperationStart(typeof(DocumentReader), "HasContent");
            try
            {
                if (openXmlElement.Descendants<Drawing>().Any() && isRichTextField)
                {
                    return true;
                }
                if (openXmlElement is Wordprocessing.Paragraph)
                {
                    var paragraph = openXmlElement as Wordprocessing.Paragraph;
                    if (isEmptyHeading(openXmlElement))
                    {
                        return true;
                    }
                    if (paragraph.Descendants<Wordprocessing.Text>().Any())
                    {
                        if (paragraph.Descendants<Wordprocessing.Text>().Any(text => !string.IsNullOrEmpty(text.Text.Trim())))
                        {
                            return true;
                        }
                        return false;
                    }
                    if (!string.IsNullOrEmpty(openXmlElement.InnerText))
                    {
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(typeof(DocumentReader), e);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(typeof(DocumentReader), count, "HasContent");
            }

            return true;
        }

        /// <summary>
        /// Flags headings that contain field characters, comment markers or hyperlinks. Keys are
        /// the heading text plus a running counter, and values name the construct. One heading can
        /// add up to three entries, e.g. "Intro0" and "Intro1" for a field and a comment, then
        /// "Scope2" for the next heading's hyperlink. If two keys still collide, Add throws and the
        /// method returns null.
        /// </summary>
        private static Dictionary<string, string> verifyHeadings(List<OpenXmlElement> HeadingsList)
        {
            try
            {
                var unTaggableHeadings = new Dictionary<string, string>();

                // The counter rises only when an entry is added and is shared by all headings,
                // which keeps keys for repeated heading texts distinct.
                int headingNumber = 0;
                foreach (OpenXmlElement headingElement in HeadingsList)
                {
                    if (headingElement.Descendants<FieldChar>().Any())
                    {
                        unTaggableHeadings.Add(headingElement.InnerText + headingNumber, "'FieldChar'");
                        headingNumber++;
                    }
                    if (headingElement.Descendants<CommentRangeStart>().Any() | headingElement.Descendants<CommentRangeEnd>().Any())
                    {
                        unTaggableHeadings.Add(headingElement.InnerText + headingNumber, "'Comment'");
                        headingNumber++;
                    }
                    // The non-short-circuit operator evaluates both checks; the element itself may
                    // be a hyperlink, or it may contain one.
                    if (headingElement is Hyperlink | headingElement.Descendants<Hyperlink>().Any())
                    {
                        unTaggableHeadings.Add(headingElement.InnerText + headingNumber, "'HyperLink'");
                        headingNumber++;
                    }
                }
                return unTaggableHeadings;
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(typeof(DocumentReader), e);
            }

            return null;
        }

        #endregion

        #endregion       
    }
}
