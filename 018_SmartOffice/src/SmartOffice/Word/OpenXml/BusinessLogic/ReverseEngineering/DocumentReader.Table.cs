/*
 * Recognises a Word table mapped to a schema complex type and wraps its cells in content controls,
 * with one Group per data row. Verify (starting from a heading followed by a table) or VerifyTable
 * (starting from a table index) loads the mapping, its column names and the complex schema
 * element, then calls CreateGroups. CreateGroups fills Groups and tableRows in the same order, and
 * Apply relies on that index alignment. Apply then tags each untagged row's cells and records the
 * new control ids on the row's group. Verifycontent checks that the mapped cells hold nothing
 * beyond a single child. All of these methods share the instance fields, so a Verify call must
 * come before Apply or Verifycontent.
 */
#region NameSpaces
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using EVLENO.XSD;
using EVLENO.Utility;
using SmartOffice.Word.OpenXml.TemplateLibrary;
using SmartWordInterface;
#endregion
namespace SmartOffice.Word.OpenXml.BusinessLogic.ReverseEngineering
{
    internal class TableTemplate : AbstractTemplate
    {
        #region Properties

        /// <summary>
        /// Mapping of the current table, set by Verify or VerifyTable.
        /// </summary>
        private AutoTagTableMappingWrapper mapping;
        /// <summary>
        /// Column field names in cell order, so entry i is matched against cell i of each row.
        /// </summary>
        private List<string> columnFields;
        /// <summary>
        /// Schema element whose SubElements are matched against the column names.
        /// </summary>
        private Element complexType;
        private List<OpenXmlElement> childsToRemove;
        /// <summary>
        /// Never returns null: the getter creates an empty list whenever the field is null,
        /// including after a null is set.
        /// </summary>
        public List<OpenXmlElement> ChildsToRemove
        {
            get
            {
                return this.childsToRemove = this.childsToRemove ?? new List<OpenXmlElement>();
            }
            set
            {
                childsToRemove = value;
            }
        }

        /// <summary>
        /// Schema fields resolved by SetControlList, which only the VerifyTable path calls.
        /// </summary>
        private List<Element> controlList;
        /// <summary>
        /// Next temporary group id; CreateGroups advances it only for untagged rows.
        /// </summary>
        private int groupId;
        /// <summary>
        /// Rows that received a group, index-aligned with Groups; reassigned by CreateGroups.
        /// </summary>
        public IEnumerable<TableRow> tableRows;
        #endregion

        #region Constructor
        public TableTemplate(DocumentReader _documentReader)
            : base(_documentReader)
        {

        }
        #endregion

        #region method definition
        /// <summary>
        /// Returns false when there are no rows, when every group is already tagged, or when an
        /// exception is logged. Otherwise it returns whether any group exists, even if no control
        /// was applied.
        /// </summary>
        public override bool Apply()
        {
            long id = LoggingHelper.LogOperationStart(GetType(), "Apply");

            try
            {

                // When tableRows was never set, this throws, the exception is logged and false is
                // returned.
                if (!tableRows.Any()) // Table heading not containing content
                {
                    return false;
                }
                if (Groups.All(g => g.IsTagged))
                    return false;
                for (int rowIndex = 0; rowIndex < tableRows.Count(); rowIndex++)
                {
                    TableRow row = tableRows.ToList()[rowIndex];
                    // Picks the group by the row's position, which matches the order in which
                    // CreateGroups added them.
                    Group rowGroup = Groups[tableRows.ToList().IndexOf(row)];
                    if (rowGroup.IsTagged) continue;

                    // Descendants also yields cells of nested tables. If there are fewer cells
                    // than columns, indexing below throws and Apply returns false.
                    TableCell[] cellArray = row.Descendants<TableCell>().ToArray();
                    for (int index = 0; index < columnFields.Count; index++)
                    {
                        // This lookup uses FieldName, with a case-insensitive current-culture
                        // comparison. Columns without a match are left untouched.
                        var complexField = complexType.SubElements.FirstOrDefault(
                            e => string.Equals(e.FieldName, columnFields[index],
                                StringComparison.CurrentCultureIgnoreCase));
                        if (complexField != null)
                        {
                            TableCell tableCell = cellArray.ToList()[index];
                            // The flag is true only if every direct paragraph lacks content; a
                            // cell with no direct paragraphs leaves it false. For example, the
                            // paragraphs "" then "Abc" stop the loop at "Abc" with false.
                            bool controlEmpty = false;
                            foreach (var element in tableCell.OfType<Paragraph>())
                            {
                                controlEmpty = !documentReader.HasContent(element, complexField.IsHtml);
                                if (!controlEmpty)
                                    break;
                            }

                            // A null result means no control is created and the column is skipped.
                            OpenXmlElement addNewCCToWsmlXml = documentReader.GetContentControl(complexField, controlEmpty);
                            if (addNewCCToWsmlXml != null)
                            {
                                bool applyControl;
                                // HTML fields get every child of the cell; other fields are bound
                                // to a single paragraph.
                                if (complexField.IsHtml)
                                {
                                    //ignore Inline control - Applicable for Text fields.
                                    applyControl =
                                        ApplyHtmlControl(
                                            tableCell.ChildElements.ToList(),
                                            addNewCCToWsmlXml,
                                            false);
                                }
                                else
                                {
                                    // Descendants includes paragraphs inside nested tables.
                                    var paraList = tableCell.Descendants<Paragraph>().ToArray();
                                    if (paraList.Count() > 1)
                                    {
                                        var firstPara = paraList.FirstOrDefault();
                                        // This continue moves on to the next column, not the next
                                        // row.
                                        if (firstPara == null) continue;

                                        // Folds the remaining paragraphs into the first, so one
                                        // paragraph control covers the whole cell text.
                                        mergeParagraphs(paraList.Skip(1).ToList(), firstPara);

                                        applyControl = ApplySimpleControl(firstPara, addNewCCToWsmlXml, false);
                                    }
                                    else
                                    {
                                        // First throws on a cell with no paragraphs, which ends
                                        // Apply with false.
                                        applyControl = ApplySimpleControl(paraList.First(),
                                            addNewCCToWsmlXml,
                                            false);
                                    }

                                }
                                if (applyControl)
                                {
                                    // Records the first SdtId in the new control; this is null if
                                    // the control has none.
                                    rowGroup.ControlIds.Add(addNewCCToWsmlXml.Descendants<SdtId>().FirstOrDefault());

                                }
                            }
                        }
                    }
                }
                return Groups.Any();
            }

            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), id, "Apply");
            }

            return false;
        }

        /// <summary>
        /// Moves each paragraph's content children into firstPara, skipping drawings and property
        /// elements. Each child is appended as a clone preceded by a separator run. The separator
        /// is a preserved single space when the clone holds non-empty text, and an empty Text
        /// otherwise. For example, "A" plus a paragraph holding run "B" becomes "A B". The emptied
        /// paragraph elements themselves stay in place.
        /// </summary>
        private static void mergeParagraphs(IEnumerable<Paragraph> paralist, OpenXmlElement firstPara)
        {
            long id = LoggingHelper.LogOperationStart(typeof(TableTemplate), "mergeParagraphs");

            try
            {
                foreach (var para in paralist)
                {
                    var updatedPara = (OpenXmlElement)para;

                    var rList = new List<OpenXmlElement>();
                    foreach (var element in updatedPara.ChildElements)
                    {
                        if (!(element is Drawing) && !(element is ParagraphProperties) && !(element is RunProperties))
                        {
                            rList.Add(element);
                            var newElement = element.Clone() as OpenXmlElement;
                            var field = newElement != null && newElement.Descendants<Text>().Any(x => !String.IsNullOrEmpty(x.Text))
                                ? new Text(" "){Space=SpaceProcessingModeValues.Preserve}
                                : new Text();

                            var refRun = new Run(new List<OpenXmlElement>() { field });

                            firstPara.Append(new List<OpenXmlElement>() { refRun, newElement });
                        }
                    }
                    // Removal is deferred until after the loop because removing children while
                    // enumerating ChildElements would change the collection being walked.
                    rList.ForEach(x => x.Parent.RemoveChild(x));
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(TableTemplate), exception);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(typeof(TableTemplate), id, "mergeParagraphs");
            }
        }


        /// <summary>
        /// Returns true only if, in every row, each mapped non-HTML column's cell has at most one
        /// non-property child. That child also must not contain field characters, comment ranges or
        /// hyperlinks. The text of a single paragraph is not inspected. The method returns false on
        /// the first failing cell or on any exception.
        /// </summary>
        public bool Verifycontent()
        {
            long id = LoggingHelper.LogOperationStart(GetType(), "Verifycontent");

            try
            {
                foreach (TableRow row in tableRows)
                {
                    var cellArray = row.Descendants<TableCell>().ToList();
                    for (int index = 0; index < columnFields.Count; index++)
                    {
                        // The schema field is looked up by Name for this column, and columns
                        // that do not resolve to a schema field are not checked.
                        var controlField = complexType.SubElements.FirstOrDefault(e => string.Equals(e.Name, columnFields[index]
                            , StringComparison.CurrentCultureIgnoreCase));
                        if (controlField == null || controlField.IsHtml) continue;

                        // Throws when the row has fewer cells than columns, which yields false.
                        var celList = cellArray[index].ChildElements.ToList().FindAll(x => !(x is TableCellProperties));
                        bool isempty = HasIrrelevantData(celList);
                        // More than one child, such as two paragraphs, counts as content even with
                        // no field, comment or hyperlink.
                        if (isempty && celList.Count() > 1)
                            isempty = false;
                        if (!isempty)
                            return false;

                    }
                }
                return true;
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), id, "Verifycontent");
            }
            return false;
        }

        /// <summary>
        /// Returns true when no element contains a field character, a comment range marker or a
        /// hyperlink; an empty list gives true. An exception is logged and gives false.
        /// </summary>
        private static bool HasIrrelevantData(List<OpenXmlElement> celList)
        {
            long id = LoggingHelper.LogOperationStart(typeof(TableTemplate), "HasIrrelevantData");

            try
            {
                bool isempty = true;

                foreach (OpenXmlElement e in celList)
                {
                    if (e.Descendants<FieldChar>().Any())
                    {
                        isempty = false;
                    }

                    if ((e.Descendants<CommentRangeStart>().Any() || e.Descendants<CommentRangeEnd>().Any()))
                    {
                        isempty = false;
                    }

                    if ((e is Hyperlink || e.Descendants<Hyperlink>().Any()))
                    {
                        isempty = false;
                    }

                }
                return isempty;
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(TableTemplate), exception);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(typeof(TableTemplate), id, "HasIrrelevantData");
            }

            return false;
        }

        /// <summary>
        /// Resolves column names in order, matching by Name. Unmatched names are skipped, so
        /// controlList can be shorter than columnFields and its indexes need not line up with the
        /// columns.
        /// </summary>
        private void SetControlList()
        {
            long id = LoggingHelper.LogOperationStart(GetType(), "SetControlList");

            try
            {
                controlList = new List<Element>();
                foreach (string column in columnFields)
                {
                    var controlField = complexType.SubElements.FirstOrDefault(e => string.Equals(e.Name, column
                        , StringComparison.CurrentCultureIgnoreCase));

                    if (controlField != null)
                    {
                        controlList.Add(controlField);
                    }
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), id, "SetControlList");
            }
        }

        /// <summary>
        /// If no mapping has this table index, or the repository is not a GenericControlRepository,
        /// the exception is swallowed without logging and false is returned. Groups are built from
        /// the mapping's heading.
        /// </summary>
        public bool VerifyTable(Table _table, int _groupId)
        {
            try
            {

                mapping = documentReader.autoTagContext.TableMappingList.Find(x => x.TableIndex == _table.TableIndex);

                columnFields = mapping.ColumnFields;

                Schema schemaDefinition = ((GenericControlRepository)ContentControlRepository).EvlenoSchema;
                complexType = documentReader.GetComplexElementInSchema(schemaDefinition.RootElements,
                    mapping.Workitem, 1);
                SetControlList();

                this.groupId = _groupId;
                CreateGroups(mapping.Table.TableHeading);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Only the sibling immediately after startHeading is considered. The mapping is found by
        /// comparing its TableML against that sibling element.
        /// </summary>
        public override bool Verify(OpenXmlElement startHeading, OpenXmlElement endHeading, int _groupId)
        {
            long id = LoggingHelper.LogOperationStart(GetType(), "Verify");

            try
            {
                OpenXmlElement element = startHeading;
                OpenXmlElement nextelement = element.NextSibling();

                if (!(nextelement is DocumentFormat.OpenXml.Wordprocessing.Table))
                {
                    // With no table here, true is returned and the fields and Groups keep their
                    // previous values.
                    return true;
                }
                else
                {
                    mapping = documentReader.autoTagContext.TableMappingList.Find(x => x.Table.TableML == nextelement);
                    columnFields = mapping.ColumnFields;
                    Schema schemaDefinition = ((GenericControlRepository)ContentControlRepository).EvlenoSchema;

                    complexType = documentReader.GetComplexElementInSchema(schemaDefinition.RootElements,
                        mapping.Workitem, 1);

                    this.groupId = _groupId;
                    CreateGroups(startHeading);
                }
                return true;
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), id, "Verify");
            }
            return false;
        }

        /// <summary>
        /// Replaces Groups with one group per data row and sets tableRows to the same rows in the
        /// same order. The heading level is the Value of the entry keyed by startHeading, and it is
        /// 0 when no entry matches.
        /// </summary>
        private void CreateGroups(OpenXmlElement startHeading)
        {
            long id = LoggingHelper.LogOperationStart(this.GetType(), "CreateGroups");

            try
            {
                this.Groups = new List<Group>();
                // This local shadows the tableRows field, which is only assigned at the end from
                // list.
                IEnumerable<TableRow> tableRows;
                Table table = mapping.Table;

                int headingLevel = documentReader.autoTagContext.HeadingParagraphsLevels.SingleOrDefault(x => x.Key == startHeading).Value;
                // Without TagHeaderRow the first row is treated as the header and gets no group.
                // Descendants also returns the rows of nested tables.
                if (!mapping.TagHeaderRow)
                {
                    tableRows = table.TableML.Descendants<TableRow>();
                    tableRows = tableRows.Skip(1);
                }
                else
                {
                    tableRows = table.TableML.Descendants<TableRow>().ToList();
                }

                var list = new List<TableRow>();

                foreach (TableRow row in tableRows)
                {
                    int actualGroupId = 0;
                    int actualParentId = 0;
                    bool isPublished = false;
                    var celList = row.Descendants<TableCell>().ToList();
                    // A row counts as already tagged if any content control lies anywhere beneath
                    // it.
                    bool isTaggedGroup = celList.Any(x => x.Descendants<SdtElement>().Any()) || row.Descendants<SdtElement>().Any();
                    TableCell tableCell = celList.FirstOrDefault(x => x.Descendants<SdtElement>().Any());
                    // Finds the first element after the table that has content and is not section
                    // properties. The result is the same for every row and becomes
                    // Group.NextElement, which IsSmartContentAfter inspects.
                    OpenXmlElement nextElement = table.TableML.NextSibling();

                    while (nextElement != null && (!documentReader.HasContent(nextElement, true)
                                                   || nextElement is SectionProperties))
                        nextElement = nextElement.NextSibling();

                    // Existing group ids are read from the first cell that holds a content
                    // control.
                    if (isTaggedGroup && tableCell != null)
                    {
                        documentReader.SetIdsOfPublishedGroup(tableCell, ref actualGroupId, ref actualParentId,
                            ref isPublished);
                    }

                    Group group = new Group
                    {
                        isForm = false,
                        NextElement = nextElement,
                        Level = headingLevel,
                        TemporaryId = groupId,
                        IsTagged = isTaggedGroup,
                        ActualGroupId = actualGroupId
            ,
                        ActualParentId = actualParentId
            ,
                        IsPublished = false
            ,
                        ControlIds = new List<SdtId>(),
                    };

                    Groups.Add(group);
                    list.Add(row);

                    // Tagged rows reuse the current id without advancing it. Starting at 5, the
                    // rows tagged, untagged, untagged get ids 5, 5 and 6, and groupId ends at 7.
                    if (!isTaggedGroup)
                        groupId++;
                }
                this.tableRows = list;
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(this.GetType(), exception);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(this.GetType(), id, "CreateGroups");
            }
        }
        #endregion
    }
}
