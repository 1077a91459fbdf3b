/*
 * Builds a two-row Word table for a complex element. Row 1 is a shaded, bold header with each
 * child element's name, and row 2 holds one content control per child, chosen by the child's type.
 * ApplyTemplate first takes the document out of forms design mode through CheckDesignMode if it is
 * on. It then filters and optionally sorts the children, sizes the table, creates editable ranges,
 * and fills each column through CreateControlBasedOnType. At the end it calls CheckDesignMode
 * again with IsResetAgain, which turns design mode back on when the first call had turned it off.
 * Children with complex types get no column.
 */
namespace SmartOffice.Word.TemplateLibrary.GroupTemplates {
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Office.Interop.Word;
    using EVLENO.Utility;
    using System.Windows.Forms;
    using EVLENO.Domain.ContentControl.Word;
    using EVLENO.XSD;

    #endregion

    internal class TableTemplate : BaseGroupTemplate {
        public override bool IsGroupTemplate {
            get {
                return true;
            }
        }

        public override bool IsApplicable(DataContextTag dataContextTag) {
            // This first guard reads dataContextTag.Element before the null checks further down,
            // so Element must already be non-null. A top-level element with no simple or based
            // child returns false.
            if (dataContextTag == null || (dataContextTag.Element.ParentElement == null && !dataContextTag.Element.Type.Elements.Exists((elem) => { return ((elem.Type is SimpleType || !string.IsNullOrEmpty(elem.BaseType))); }))) {
                return false;
            }

            // check complextype without element
            if (dataContextTag.Element == null || dataContextTag.Element.Type == null || dataContextTag.Element.Type.Elements == null || dataContextTag.Element.Type.Elements.Count == 0) {
                return false;
            }

            // Only complex types qualify, and only if at least one child is a simple type or has a
            // non-empty BaseType. Example: a type whose children are all complex gives false.
            if (dataContextTag.Element.Type is ComplexType) {
                return dataContextTag.Element.Type.Elements.Exists((elem) => { return ((elem.Type is SimpleType || !string.IsNullOrEmpty(elem.BaseType))); });
            } else {
                return false;
            }
        }
        public override bool IsMatchApplicable(DataContextTag datacontext) {
            return false;
           }

        public override string ApplyTemplate(DataContextTag dataContext) {
            long startTick = LoggingHelper.LogOperationStart(typeof(TableTemplate), "ApplyTemplate");
            if (!this.CheckBeforeApply(dataContext)) {
                return null;
            }

            CheckDesignMode(dataContext);
            // complexElement is used only to size the table: it holds the children that are
            // complex and not enums.
            List<Element> complexElement = dataContext.Element.Type.Elements.FindAll(complex => (complex.Type is ComplexType && !complex.Type.IsEnum));
            List<Element> elementList = this.PerformFilter(dataContext);

            // The context's comparer, when set, sorts the filtered list in place, and that order
            // becomes the column order.
            if (dataContext.Sort != null) {
                elementList.Sort(dataContext.Sort);
            }

            // List Equals is reference equality, so complex children are subtracted only when
            // PerformFilter returned the very same list object. Otherwise the filtered count is
            // used as it is. Example: 5 unfiltered children with 2 complex gives 3 columns.
            int col = elementList.Equals(dataContext.Element.Type.Elements) ? dataContext.Element.Type.Elements.Count - complexElement.Count : elementList.Count;
            ComplexType currentType = dataContext.Element.Type as ComplexType;

            // Take editable ranges into account
            // If the complextype contains editablerange, that means the column should be added
            if (currentType != null && currentType.Attributes != null) {
                ComplexType complexElementAttribute = currentType;
                // Each attribute adds one column. Example: 3 element columns plus 2 attributes
                // gives 5.
                col += complexElementAttribute.Attributes.Count;
            }

            TemplateUtility.CreateEditableRangeInTable(dataContext);
            // The range is collapsed to its end after the editable ranges are created. Tables.Add
            // replaces a non-collapsed range, so the collapse makes it insert the table at that
            // point instead.
            dataContext.Range.Start = dataContext.Range.End;

            // The column count is capped at 63, the largest number of columns a Word table
            // accepts.
            if (col > 63) {
                col = 63;
            }

            // create table
            Table table = dataContext.WordSmartApplication.ActiveDocument.Tables.Add(dataContext.Range, 2, col, null, null);
            // Borders are switched on, and every paragraph takes the localized name of the Normal
            // style, read from resources for the current culture.
            table.Borders.Enable = 1;
            string normalstyle = ResourceReaderUtility.GetCurrentCultureValue("Normal");
            object style = normalstyle;
            table.Range.Paragraphs.set_Style(ref style);

            // j is the zero-based column index. It advances only for children that get a column,
            // so skipped complex children leave no gaps.
            int j = 0;
            foreach (Element elemContainer in elementList) {
                // Each child works on a clone of the parent context, with Element, ElementCode,
                // Range and Repository replaced; all other settings come from the clone.
                DataContextTag childDataContextTag = dataContext.Clone() as DataContextTag;

                if (childDataContextTag == null || elemContainer.Type is ComplexType) {
                    continue;
                }

                childDataContextTag.Element = elemContainer;
                childDataContextTag.ElementCode = elemContainer.XsdTag.TagString;
                childDataContextTag.Range = dataContext.Range;
                childDataContextTag.Repository = dataContext.Repository;

                if (elemContainer.Type == null || elemContainer.Type.IsEnum || elemContainer.Type is SimpleType || !elemContainer.Type.IsEnum) {
                    // Header cell: gray 10% shading, bold set to -1 (true in Word interop), and
                    // the element name passed through NormalizeByUpperCase.
                    table.Cell(1, j + 1).Shading.BackgroundPatternColor = WdColor.wdColorGray10;
                    table.Cell(1, j + 1).Range.Font.Bold = -1;
                    table.Cell(1, j + 1).Range.Text = elemContainer.Name.NormalizeByUpperCase();
                    // The child's range becomes the row-2 cell in the same column, so its control
                    // is created inside that cell.
                    childDataContextTag.Range = table.Cell(2, j + 1).Range;
                    // Children whose BaseType is not empty get a control, in bullet mode when
                    // MaxOccur is above 1. A child with an empty BaseType gets a control only if
                    // it is an enum or a non-enum simple type.
                    if (elemContainer.BaseType != string.Empty) {
                        if (elemContainer.MaxOccur > 1) {
                            CreateControlBasedOnType(childDataContextTag, true);
                        } else {
                            CreateControlBasedOnType(childDataContextTag);
                        }
                    } else {
                        if (elemContainer.Type != null && elemContainer.Type.IsEnum || (elemContainer.Type is SimpleType && !elemContainer.Type.IsEnum)) {
                            CreateControlBasedOnType(childDataContextTag);
                        }
                    }

                    j += 1;
                }
            }

            table.Select();

            // After the table is selected, TemplateUtility moves the selection on. Design mode is
            // then restored with the flag recorded by the first CheckDesignMode call.
            TemplateUtility.SelectionMoveToNextLine(dataContext.WordSmartApplication.Application.Selection);
            CheckDesignMode(dataContext, IsResetAgain);
            LoggingHelper.LogOperationEnd(typeof(TableTemplate), startTick, "ApplyTemplate");
            return string.Empty;
        }

        /// <summary>
        /// The order of the tests decides the control: date, then base64 binary, then boolean, then
        /// enum or system field, then HTML, then plain text, with read-only variants for HTML and
        /// text. An element that is both a date and a boolean gets a date control. The new control
        /// objects are not stored.
        /// </summary>
        private static void CreateControlBasedOnType(DataContextTag childDataContextTag, bool isBullet = false) {
            long startTick = LoggingHelper.LogOperationStart(typeof(TableTemplate), "CreateControlBasedOnType");
            if (!isBullet) {
                var childElementType = childDataContextTag.Element.Type as SimpleType;

                if (childDataContextTag.Element.IsDateType) {
                    new DateContentControl(childDataContextTag);
                } else if (childDataContextTag.Element.BaseType.Equals(XsBase64Binary)) {
                    new PictureContentControl(childDataContextTag);
                } else if (childDataContextTag.Element.IsBoolean) {
                    new CheckBoxContentControl(childDataContextTag);
                } else if ((childDataContextTag.Element.Type != null && childDataContextTag.Element.Type.IsEnum)  || (childElementType != null && childElementType.IsSystemField)) {
                    new DropdownContentControl(childDataContextTag);
                } else if (childDataContextTag.Element.IsHtml) {
                    if (childDataContextTag.Element.Readonly) {
                        new RichTextContentControlReadOnly(childDataContextTag);
                    } else {
                        new RichTextContentControl(childDataContextTag);
                    }
                } else {
                    if (childDataContextTag.Element.Readonly) {
                        new SimpleTextContentControlReadOnly(childDataContextTag);
                    } else {
                        new SimpleTextContentControl(childDataContextTag);
                    }
                }
            } else {
                // automatically add new paragraph if isBullet
                var paraGraph = childDataContextTag.WordSmartApplication.ActiveDocument.Paragraphs;
                // In bullet mode, a paragraph is added at the last paragraph of the cell range and
                // emptied. It gets the default bullet format if it has no list yet. Then the
                // method calls itself without isBullet to place the actual control.
                Microsoft.Office.Interop.Word.Paragraph bullet_paragraph = paraGraph.Add(childDataContextTag.Range.Paragraphs.Last.Range);
                bullet_paragraph.Range.Text = string.Empty;

                if (bullet_paragraph.Range.ListFormat.ListType == WdListType.wdListNoNumbering) {
                    // wdWord10ListBehavior selects the Word 2002-and-later default bullet
                    // behavior.
                    object word10List = WdDefaultListBehavior.wdWord10ListBehavior;
                    bullet_paragraph.Range.ListFormat.ApplyBulletDefault(ref word10List);
                }

                CreateControlBasedOnType(childDataContextTag);
            }

            LoggingHelper.LogOperationEnd(typeof(TableTemplate), startTick, "CreateControlBasedOnType");
        }

        internal override bool CheckBeforeApply(DataContextTag datacontext) {
            return base.CheckBeforeApply(datacontext);
        }

        /// <summary>
        /// Works as a pair through the IsResetAgain field. Example: with design mode on, the first
        /// call toggles it off and sets the flag. The second call, given that flag, finds design
        /// mode off, skips the first branch, clears the flag and toggles design mode on again.
        /// </summary>
        internal override void CheckDesignMode(DataContextTag dataContextTag, bool reset = false) {
            if (dataContextTag == null) {
                return;
            }

            var d = dataContextTag.WordSmartApplication.ActiveDocument;
            if (d.FormsDesign) {
                d.ToggleFormsDesign();
                IsResetAgain = true;
            }
            if (reset) {
                IsResetAgain = false;
                d.ToggleFormsDesign();
            }
        }
    }
}
