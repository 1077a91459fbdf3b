/*
 * Keeps the parent/child links between grouped content controls (GroupId and ParentId) in step
 * with the heading and list structure when the user indents or outdents, and reformats the
 * affected paragraphs to match. PerformIndent, PerformOutdent and SetParentSelectionControls all
 * start in ExtractObjectsForIndentOutdent, which finds the control at the selection, a candidate
 * parent through FindParentContentControl, and the governing heading range.
 * SetParentForSameGroupControls then rewrites ParentId values in the repository and returns the
 * controls it moved. IndentOutdentParagraph changes their heading styles, list levels and indents
 * through the Word Selection. ResetChildrens and ResetSiblings re-run PerformIndent without
 * formatting on neighbouring groups while the repository's CreateFromRibbon flag is forced true,
 * and PerformIndent and PerformOutdent relock the controls they unlocked, using a cache of each
 * one's earlier lock state.
 */
namespace JaltaNix.Word.TemplateLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Microsoft.Office.Interop.Word;
    using SmartWordInterface;
    using EVLENO.Domain.ContentControl.Word;
    using EVLENO.Utility;
    using EVLENO.XSD;

    public partial class HierarchyCreationBusinessLogic
    {
        /// <summary>
        /// left indent for selected paragraph.
        /// </summary>
        private float _leftIndent = 0f;
        /// <summary>
        /// Stores the repository that answers every content control lookup and parent change in
        /// this class, and the Word application whose Selection IndentOutdentParagraph moves and
        /// reads.
        /// </summary>
        public HierarchyCreationBusinessLogic(ContentControlRepository repository, IWordApplication application)
        {
            _repository = repository;
            _wordApplication = application;
        }

        /// <summary>
        /// Any list type other than no numbering counts, including wdListListNumOnly, which
        /// IsBulletPara does not accept.
        /// </summary>
        protected bool IsBulletedRange(Range range)
        {
            return range.ListFormat.ListType != WdListType.wdListNoNumbering;
        }

        /// <summary>
        /// In not down grade word get the heading Style and selec the apropreat position for Indentation and Sub Number Heading.
        /// </summary>
        /// <param name="range"></param>
        public void SetParentSelectionControls(Range range)
        {
            // makeSub is true and setFormatting is false, so only ParentId values are recomputed;
            // MakeSub returns right after SetParentForSameGroupControls and no style, list level
            // or indent is touched.
            SetParentProcessForNonBulleted(range, true, false);
        }

        /// <summary>
        /// Find the apropreat Parent Content Control for the selected text and MakeSub this Execute.
        /// </summary>
        /// <param name="range"></param>
        /// <param name="makeSub"></param>
        /// <param name="setFormatting"></param>
        private void SetParentProcessForNonBulleted(Range range, bool makeSub, bool setFormatting = true)
        {
            BaseContentControl parentControl; // controls which may be a parent for current control
            BaseContentControl groupControl;//   current content control
            Range currentGroupHeadingRange; // range of the current group heading paragraph
            Range currentHeadingStart;  //   heading start range appearing just before the current control

            // All four outputs may come back null: on a null range, when a table row already
            // supplied the parent, or when no heading or control is found.
            ExtractObjectsForIndentOutdent(range, makeSub, out parentControl, out groupControl, out currentGroupHeadingRange, out currentHeadingStart);

            // Maps each control that MakeSub unlocks to its IsContentLock value from before the
            // unlock; a control already in the map is not recorded again, so its first state is
            // the one kept.
            var cacheControls = new Dictionary<BaseContentControl, bool>();
            
            // The outdent branch repeats the first half of PerformOutdent but formats all moved
            // controls in one call instead of group by group.
            if (makeSub)
            {
                MakeSub(parentControl, currentGroupHeadingRange, groupControl, currentHeadingStart, range, cacheControls, setFormatting);
            }
            else
            {
                if (groupControl == null)
                {
                    return;
                }

                // Captured before SetParentForSameGroupControls overwrites ParentId, so
                // ResetSiblings can still find the controls that shared the old parent.
                var currentControlPreviousParentId = groupControl.ParentId;
                var parentControlGroupId = parentControl == null ? string.Empty : parentControl.GroupId;

                // With no parent found the target id is the empty string, so a control that
                // already has no parent is left alone, and so is one already under the found
                // parent.
                if (groupControl.ParentId != parentControlGroupId)
                {
                    // makeSub false tells SetParentForSameGroupControls to attach the group to
                    // parentControl or, when that is null or already the parent, to clear
                    // ParentId.
                    var sameGroupControls = this.SetParentForSameGroupControls(groupControl, parentControl, false, range);

                    //Below are the conditions which excludes remaining case under the deserve situation.
                    // sameGroupControls.Count == 0 => case when there are similar group controls only one 
                    if (setFormatting && sameGroupControls.Count > 0)
                    {
                        // Formatting starts from the heading that precedes the control, and only
                        // runs when at least one control actually changed parent.
                        this.IndentOutdentParagraph(sameGroupControls, currentHeadingStart, false, parentControl);
                        this.ResetSiblings(sameGroupControls, currentControlPreviousParentId);
                    }
                }
            }
        }

        /// <summary>
        /// Extract objects required for Indentation and Outdentatin
        /// </summary>
        /// <param name="range"></param>
        /// <param name="makeSub"></param>
        /// <param name="parentControl"></param>
        /// <param name="groupControl"></param>
        /// <param name="currentGroupHeadingRange"></param>
        /// <param name="currentHeadingStart"></param>
        private void ExtractObjectsForIndentOutdent(Range range, bool makeSub, out BaseContentControl parentControl, out BaseContentControl groupControl, out Range currentGroupHeadingRange, out Range currentHeadingStart)
        {
            // The outputs are cleared first so that every early return hands callers nulls, which
            // MakeSub and PerformOutdent test before doing anything.
            currentGroupHeadingRange = currentHeadingStart = null;
            parentControl = groupControl = null;
            if (range == null)
            {
                return;
            }

            bool isParentSet = false;
            // Only used for the table case below; outside a table this lookup result is not used.
            BaseContentControl currentControl = this._repository.GetBaseContentControl(range);
            // Inside a table, a control in an earlier column of the same row becomes the parent
            // directly; when that happens the outputs stay null and MakeSub returns at once.
            isParentSet = SetParentForTable(range, makeSub, currentControl, isParentSet);
            if (isParentSet)
            {
                return;
            }           
            bool isHeadingLevel, isBulletLevel;
            // The callee's first out flag is set for outline-level paragraphs and its second for
            // list paragraphs, so here isBulletLevel means "outline heading" and isHeadingLevel
            // means "list paragraph". A positive level makes the selection's own paragraph the
            // group heading.
            if (ParagraphHeadingOrBulletLevel(range.Paragraphs.First, out isBulletLevel, out isHeadingLevel) > 0)
            {
                currentGroupHeadingRange = range.Paragraphs.First.Range;
            }
            else
            {
                // A selection that is neither a heading nor a list paragraph and holds no content
                // controls has nothing to re-parent.
                if (_repository.GetBaseContentControls(range).Count == 0)
                {
                    return;
                }

                // For plain text the governing heading is the nearest heading above the selection.
                var rangeOfParatBeforeCurrentHeading = range.GoToPrevious(WdGoToItem.wdGoToHeading);
                if (rangeOfParatBeforeCurrentHeading != null)
                {
                    currentGroupHeadingRange = rangeOfParatBeforeCurrentHeading.Paragraphs.First.Range;
                }
            }

            var processRange = range;

            // This test is true only when the selection's first paragraph is a list paragraph; if
            // the paragraph right before it has a heading style, that heading becomes both the
            // group heading and the range used to search for the parent.
            if (isHeadingLevel && currentGroupHeadingRange != null)
            {
                var paraBeforeHeading = currentGroupHeadingRange.Previous(WdUnits.wdParagraph);
                if (paraBeforeHeading != null && HeadingLevel(paraBeforeHeading.Paragraphs.First) > 0)
                {
                    currentGroupHeadingRange = paraBeforeHeading.Paragraphs.First.Range;
                    processRange = currentGroupHeadingRange;
                }
            }

            int parentLevel;
            // The third argument selects outdent mode, in which FindParentContentControl lowers
            // the target level by one instead of raising it.
            parentControl = makeSub ? FindParentContentControl(processRange, out parentLevel) : FindParentContentControl(processRange, out parentLevel, false);

            // currentHeadingStart is set from currentGroupHeadingRange after any move to the
            // preceding heading, so both outputs name the same range.
            currentHeadingStart = currentGroupHeadingRange;
            var start = range.Start;
            var end = range.End;
            // Keeps controls that start at or after the selection start, or that end at or after
            // the selection end. For a selection 100–120, a control at 50–130 and one at 110–115
            // both qualify; ordering by start below picks the 50–130 control.
            var sameParagraphCC = from cc in _repository.BaseContentControls
                                  where cc.Control != null && ((cc.Control != null && cc.Control.Range.Start >= start) ||
                                  !(cc.Control.Range.End < end))
                                  select cc;

            var controlOrdered = from cc in sameParagraphCC
                                 orderby cc.Control.Range.Start
                                 select cc;

            // The earliest-starting qualifying control stands for the group being moved; null when
            // no control qualifies.
            groupControl = controlOrdered.FirstOrDefault();
        }

        /// <summary>
        /// Get the appropriate control for Make sub and update the parent Id for the same group controls as required.
        /// </summary>
        /// <param name="parentControl">Control which may be parent for current control</param>
        /// <param name="currentGroupHeadingRange">Range of current group heading paragraph</param>
        /// <param name="groupControl">current content control</param>
        /// <param name="currentHeadingStart">Heading start range appearing just before the current control</param>
        /// <param name="range">Current selected range</param>
        private void MakeSub(BaseContentControl parentControl, Range currentGroupHeadingRange, BaseContentControl groupControl, Range currentHeadingStart, Range range, Dictionary<BaseContentControl, bool> cacheControls, bool setFormatting = true)
        {
            // Without a parent, a heading range and a current control there is nothing to attach,
            // so no ParentId changes.
            if (parentControl == null || currentGroupHeadingRange == null || groupControl == null)
            {
                return;
            }

            // Computed outside the try because only the catch block uses it: true when the
            // parent's range has list formatting at level 1 or deeper.
            bool currentGroupHasBulletParent = parentControl.Control.Range.ListFormat.ListType != WdListType.wdListNoNumbering && !(parentControl.Control.Range.ListFormat.ListLevelNumber < 1);

            try
            {
                // ParentIds are rewritten before any formatting, so the loop below formats only
                // controls whose parent really changed; with setFormatting false the method stops
                // after this re-parenting.
                var sameGroupControls = SetParentForSameGroupControls(groupControl, parentControl, true, range);
                if (!setFormatting || sameGroupControls.Count <= 0)
                {
                    return;
                }

                // Sorting by start before grouping makes groups come out in the order their first
                // control appears in the document.
                var sameGroupControlGrouped = sameGroupControls.OrderBy(cc => cc.Control.Range.Start).GroupBy(cc => cc.GroupId);

                // Declared outside the loop, so a group whose first control has an empty ParentId
                // reuses the parent found for the previous group.
                BaseContentControl belongingParentControl = null;
                var groupControlsIndentationPerformed = new List<BaseContentControl>();
                foreach (var groupControlList in sameGroupControlGrouped)
                {
                    var groupedControls = groupControlList.ToList();
                    // A group already indented as part of an earlier combined list is skipped so
                    // it is not indented twice.
                    if (!groupControlsIndentationPerformed.Any(groupedControls.Contains))
                    {
                        foreach (var cc in groupedControls)
                        {
                            try
                            {
                                // Controls are unlocked so their paragraphs can be restyled; the
                                // cache keeps the earlier lock state for the relock in
                                // PerformIndent, and unlock failures are ignored per control.
                                if(cacheControls.ContainsKey(cc))
                                {
                                    continue;
                                }

                                cacheControls.Add(cc, cc.IsContentLock);
                                cc.UnLockControl();
                            }
                            catch { }
                        }

                        var firstOrDefault = groupedControls.OrderBy(cc => cc.Control.Range.Start).FirstOrDefault();

                        // The group's parent is resolved from its earliest control's ParentId,
                        // which SetParentForSameGroupControls has just written.
                        if (firstOrDefault != null && !string.IsNullOrEmpty(firstOrDefault.ParentId))
                        {
                            belongingParentControl = _repository.GetBaseContentControlForGroupId(firstOrDefault.ParentId);
                        }

                        if (firstOrDefault != null)
                        {
                            // used only to override formatting issue for whole heading
                            bool isHeadingLevel, isBulletLevel;
                            var currentControlRange = firstOrDefault.Control.Range;
                            var currentControlParagraph = currentControlRange.Paragraphs.First;
                            // As in ExtractObjectsForIndentOutdent, isBulletLevel here receives
                            // the outline-heading flag, so the branch below runs when the group's
                            // first paragraph has an outline level.
                            var currentRangeParaLevel = ParagraphHeadingOrBulletLevel(currentControlParagraph, out isBulletLevel, out isHeadingLevel);
                            if (isBulletLevel)
                            {
                                // A group that starts on its own heading paragraph is indented
                                // from its own range rather than from a heading above it.
                                IndentOutdentParagraph(groupedControls, currentControlRange, true, belongingParentControl);
                            }
                            else
                            {
                                Range parentParaRange = null;
                                if (belongingParentControl != null)
                                {
                                    // The nearest heading above the parent control marks the
                                    // section the parent lives in.
                                    parentParaRange = belongingParentControl.Control.Range.GoToPrevious(WdGoToItem.wdGoToHeading); //heading heading
                                }

                                var currentParaRange = currentControlRange.GoToPrevious(WdGoToItem.wdGoToHeading); //heading heading

                                bool processAgainForContentIndentation = false;
                                if (currentParaRange != null && parentParaRange != null)
                                {
                                    // When the control's heading is at or above the parent's
                                    // heading, both sit in the same section, so the control's own
                                    // range is indented instead of a heading.
                                    processAgainForContentIndentation = currentParaRange.Start <= parentParaRange.Start;
                                }

                                if (currentParaRange != null && !processAgainForContentIndentation)
                                {
                                    var currentParagraph = currentParaRange.Paragraphs.First.Range;
                                    var firstControlInGroup = groupedControls.FirstOrDefault();
                                    var list = new List<BaseContentControl>();

                                    if (firstControlInGroup != null)
                                    {
                                        // If other moved controls share this group's parent, a
                                        // different count means more groups hang under that
                                        // parent. Example: groups G1 (two controls) and G2 (one
                                        // control) both now point at P, giving 3 against 2, so
                                        // G2's control joins the list when its nearest heading is
                                        // the same paragraph or it has none.
                                        if (sameGroupControls.FindAll(bcc => bcc.ParentId == firstControlInGroup.ParentId).Count != groupedControls.Count)
                                        {
                                            foreach (var existingChildControlOfParent in sameGroupControls.FindAll(bcc => bcc.ParentId == firstControlInGroup.ParentId && bcc.GroupId != firstControlInGroup.GroupId))
                                            {
                                                var childHeadingParaOfParent = existingChildControlOfParent.Control.Range.GoToPrevious(WdGoToItem.wdGoToHeading);
                                                if (childHeadingParaOfParent == null || (currentParagraph.Start == childHeadingParaOfParent.Start))
                                                {
                                                    list.Add(existingChildControlOfParent);
                                                }
                                            }
                                        }

                                        list.AddRange(groupedControls);
                                        // Marking the whole combined list as done makes the outer
                                        // loop skip G2 later.
                                        groupControlsIndentationPerformed.AddRange(list);
                                        // Formatting starts at the shared heading paragraph and
                                        // runs to the end of the last control in the list.
                                        IndentOutdentParagraph(list, currentParagraph, true, belongingParentControl);
                                    }
                                }
                                else
                                {
                                    this.IndentOutdentParagraph(groupedControls, currentControlRange, true, belongingParentControl);
                                }
                            }
                        }
                    }
                }

                // Groups that were children of the moved group but not moved with it get their
                // parents recomputed without formatting.
                this.ResetChildrens(sameGroupControls);
            }
            catch (Exception e)
            {
                // Fallback after a failure in the grouped path: the gap between the parent's end
                // and the current control's start is inspected before trying once more.
                LoggingHelper.LogException(this.GetType(), e);
                try
                {
                    Range oRange = range.Application.ActiveDocument.Range(parentControl.EndRange + 1, groupControl.StartRange);
                    var oControls = _repository.GetBaseContentControls(oRange);

                    // True when every control in the gap has list formatting.
                    bool contentssAreSimple= oControls.All(cc => cc.Control.Range.ListFormat.ListType != WdListType.wdListNoNumbering);
                    // Non-short-circuit operators: the retry is abandoned only when the gap spans
                    // several paragraphs, the parent is a list item and at least one gap control
                    // is not.
                    if (oRange.Paragraphs.Count > 1 & currentGroupHasBulletParent & !contentssAreSimple)
                    {
                        return;
                    }
                    // The retry re-parents again and formats all moved controls in one call from
                    // the heading before the control, with the parent passed for level lookup.
                    var sameGroupControls = this.SetParentForSameGroupControls(groupControl, parentControl, true, range);
                    if (setFormatting && sameGroupControls.Count > 0)
                    {
                        this.IndentOutdentParagraph(sameGroupControls, currentHeadingStart, true, parentControl);
                    }
                }
                catch (Exception exp)
                {
                    // A second failure is only logged, so the caller sees no exception from
                    // MakeSub.
                    LoggingHelper.LogException(this.GetType(), exp);
                }
            }
        }

        /// <summary>
        /// Resets the siblings.
        /// </summary>
        /// <param name="sameGroupControls">The same group controls.</param>
        /// <param name="parentIdBeforeOutdent">Parent Id Before Outdent</param>
        private void ResetSiblings(IEnumerable<BaseContentControl> sameGroupControls, string parentIdBeforeOutdent)
        {
            // The first moved control is the reference point; only old siblings after it are
            // reconsidered.
            var firstControl = sameGroupControls.FirstOrDefault();
            if (firstControl == null)
            {
                return;
            }

            // Controls that still carry the parent the moved group had before, and that start
            // after the first moved control, grouped so each group is processed once.
            var nextGroupControlToReset = from baseCc in _repository.BaseContentControls.FindAll(baseCc => baseCc.ParentId == parentIdBeforeOutdent && baseCc.StartRange > firstControl.StartRange)
                                          group baseCc by baseCc.GroupId;

            // CreateFromRibbon true stops FindParentContentControl from adding one to the level
            // during indent, so each sibling is re-evaluated at the level it already has;
            // PerformIndent catches its own exceptions, so the flag is restored after the loop.
            var previousFunctionalityFlag = _repository.CreateFromRibbon;
            _repository.CreateFromRibbon = true;

            foreach (var baseContentControls in nextGroupControlToReset)
            {
                var firstOrDefault = baseContentControls.FirstOrDefault();
                if (firstOrDefault != null)
                {
                    // setFormatting false makes PerformIndent only recompute the sibling group's
                    // ParentId, leaving its paragraphs as they are.
                    PerformIndent(firstOrDefault.Control.Range, false);
                }
            }

            _repository.CreateFromRibbon = previousFunctionalityFlag;
        }

        /// <summary>
        /// Resets the childrens.
        /// </summary>
        /// <param name="sameGroupControls">The same group controls.</param>
        private void ResetChildrens(List<BaseContentControl> sameGroupControls)
        {
            var firstControl = sameGroupControls.FirstOrDefault();
            if (firstControl == null)
            {
                return;
            }

            // Direct children of the moved group that were not moved with it, grouped by GroupId.
            var nextGroupControlToReset = from baseCc in _repository.GetBaseContentControlForParentId(firstControl.GroupId)
                                              .FindAll(cc =>
                                                  !sameGroupControls.Contains(cc))
                                          group baseCc by baseCc.GroupId;

            var previousFunctionalityFlag = _repository.CreateFromRibbon;
            _repository.CreateFromRibbon = true;

            foreach (var baseContentControls in nextGroupControlToReset)
            {
                var firstOrDefault = baseContentControls.FirstOrDefault();
                if (firstOrDefault != null && firstOrDefault.Control != null)
                {
                    // Each child group is re-evaluated from its first control's range with
                    // formatting off, under the same CreateFromRibbon override as in
                    // ResetSiblings.
                    PerformIndent(firstOrDefault.Control.Range, false);
                }
            }

            _repository.CreateFromRibbon = previousFunctionalityFlag;
        }

        /// <summary>
        /// Sets the parent for table.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <param name="makeSub">if set to <c>true</c> [make sub].</param>
        /// <param name="currentControl">The current control.</param>
        /// <param name="isParentSet">if set to <c>true</c> [is parent set].</param>
        /// <returns></returns>
        private bool SetParentForTable(Range range, bool makeSub, BaseContentControl currentControl, bool isParentSet)
        {
            // Outside a table the method returns the passed-in flag unchanged, which callers pass
            // as false.
            if (range.Information[WdInformation.wdWithInTable])
            {
                // Row and column of the selection start; a row number of -1 means Word could not
                // report one, and then all controls are searched instead of one row.
                int rowNumber = (int)range.Information[WdInformation.wdStartOfRangeRowNumber];
                int colNumber = (int)range.Information[WdInformation.wdStartOfRangeColumnNumber];
                var containerTable = range.Tables[1];
                Row row = null;
                if (rowNumber != -1)
                {
                    row = containerTable.Rows[rowNumber];
                }

                var tempCC = row == null ? _repository.BaseContentControls : _repository.GetBaseContentControls(row.Range);
                var controls = new List<BaseContentControl>();
                foreach (BaseContentControl baseCc in tempCC)
                {
                    // Keeps controls in the same table and row, in an earlier column, ending
                    // before the selection.
                    if (FindPreviousColoumnSameRowControls(baseCc, range, containerTable, rowNumber, colNumber))
                    {
                        controls.Add(baseCc);
                    }
                }

                if (controls.Count > 0)
                {
                    // The earliest-starting match, normally the leftmost earlier cell's control,
                    // becomes the parent candidate.
                    var firstOrDefault = controls.OrderBy(baseCc => baseCc.StartRange).FirstOrDefault();

                    SetParentForInTableChild(currentControl, firstOrDefault, makeSub, out isParentSet);
                }
            }

            return isParentSet;
        }

        /// <summary>
        /// Finds the list different group controls.
        /// </summary>
        /// <param name="currentControl">The current control.</param>
        /// <returns></returns>
        private List<BaseContentControl> FindListDifferentGroupControls(BaseContentControl currentControl)
        {
            // Null means no change to the working set: the caller then keeps its list of
            // same-group controls.
            if (currentControl == null)
            {
                return null;
            }

            // Only list paragraphs are handled; a control outside any list returns null.
            var list = currentControl.Control.Range.ListFormat.List;
            if (list != null)
            {
                var changedControls = new List<BaseContentControl>();
                var listControls = list.Range.ContentControls;
                var ccs = _repository.GetBaseContentControls(listControls);

                // If every control in the list belongs to the current group there is nothing
                // beyond that group to move.
                if (!ccs.TrueForAll(cc => cc.GroupId == currentControl.GroupId))
                {
                    // Controls from the current control onward, including the control itself since
                    // its own start qualifies, in document order.
                    var orderedForPreviousSiblings = from bcc in ccs
                                                     where bcc.StartRange >= currentControl.StartRange
                                                     orderby bcc.StartRange
                                                     select bcc;

                    foreach (var bcc in orderedForPreviousSiblings.ToList())
                    {
                        bool all = false;
                        // The paragraph after the current control's last paragraph is the fixed
                        // end of the stretch to check.
                        var endRange = currentControl.Control.Range.Paragraphs.Last;
                        var nextEndRange = endRange.Next();
                        if (nextEndRange != null)
                        {
                            // The range always runs from the smaller to the larger of that
                            // paragraph start and the candidate start. Example: next paragraph at
                            // 200 and candidate at 260 gives 200–260; candidate at 180 gives
                            // 180–200.
                            int start = nextEndRange.Range.Start < bcc.StartRange ? nextEndRange.Range.Start : bcc.StartRange;
                            int end = nextEndRange.Range.Start > bcc.StartRange ? nextEndRange.Range.Start : bcc.StartRange;
                            try
                            {
                                var oRange = bcc.Control.Application.ActiveDocument.Range(start, end);
                                // A candidate is taken only when no paragraph in between has a
                                // heading style; HeadingLevel ignores list levels, so list items
                                // do not stop the scan.
                                all = oRange.Paragraphs.Cast<Paragraph>().ToList().TrueForAll(para => this.HeadingLevel(para) == 0);
                                if (all)
                                {
                                    changedControls.Add(bcc);
                                }
                            }
                            catch
                            {
                            }
                        }

                        // The scan stops at the first candidate separated by a heading, at a
                        // failed range lookup, or when no next paragraph exists, so only an
                        // unbroken run after the current control is returned.
                        if (!all)
                        {
                            break;
                        }
                    }

                    return changedControls;
                }
            }

            return null;
        }

        /// <summary>
        /// Sets the parent for in table child.
        /// </summary>
        /// <param name="currentControl">The current control.</param>
        /// <param name="baseContentControl">The base content control.</param>
        /// <param name="makeSub">if set to <c>true</c> [make sub].</param>
        /// <param name="isSetParent">if set to <c>true</c> [is set parent].</param>
        /// <returns></returns>
        private void SetParentForInTableChild(BaseContentControl currentControl, BaseContentControl baseContentControl, bool makeSub, out bool isSetParent)
        {
            if (currentControl == null)
            {
                isSetParent = false;
                return;
            }

            // A control in the same group as the row control cannot be its own parent, so nothing
            // is set.
            if (currentControl.GroupId == baseContentControl.GroupId)
            {
                isSetParent = false;
                return;
            }

            // Indent makes the row's earlier-column control the parent; outdent clears the parent
            // entirely.
            currentControl.ParentId = makeSub ? baseContentControl.GroupId : string.Empty;
            isSetParent = true;
        }

        /// <summary>
        /// Finds the previous column same row controls.
        /// </summary>
        /// <param name="baseCc">The base cc.</param>
        /// <param name="range">The range.</param>
        /// <param name="table">The table.</param>
        /// <param name="rowNumber">The row number.</param>
        /// <param name="colNumber">The col number.</param>
        /// <returns></returns>
        private static bool FindPreviousColoumnSameRowControls(BaseContentControl baseCc, Range range, Table table, int rowNumber, int colNumber)
        {
            var contentControlRange = baseCc.Control.Range;
            // A boxed bool that stays false unless the control sits in a table that starts before
            // the control.
            object isStartColumDeducted = false;
            var controlRow = -1;
            var controlCol = -1;
            // to evaluate tableTest2 scenatio
            if (contentControlRange.Tables.Count > 0)
            {
                try
                {
                    // content control is in blank line of table cell
                    if (contentControlRange.Tables[1].Range.Start < contentControlRange.Start)
                    {
                        isStartColumDeducted = true;
                    }

                    if (!(bool)isStartColumDeducted)
                    {
                        return false;
                    }

                    // Row and column stay -1 if Word throws while reading them, so the row
                    // comparison below fails unless the selection row is also -1.
                    controlRow = contentControlRange.Rows[1].Index;

                    controlCol = contentControlRange.Columns[1].Index;
                }
                catch (Exception)
                {
                }
            }

            // The && chain keeps Tables[1] from being read when the control is not in a table. The
            // control must end before the selection, be in the same table (same table start), the
            // same row and an earlier column.
            return baseCc.EndRange < range.Start && (contentControlRange.ListFormat.ListType != WdListType.wdListNoNumbering || contentControlRange.ListFormat.ListType == WdListType.wdListNoNumbering) && (bool)isStartColumDeducted && contentControlRange.Tables[1].Range.Start == table.Range.Start && controlRow == rowNumber && controlCol < colNumber;
        }

        /// <summary>
        /// Indents the outdent paragraph.
        /// </summary>
        /// <param name="sameGroupControls">The same group controls.</param>
        /// <param name="startRange">The start range.</param>
        /// <param name="indent">if set to <c>true</c> [indent].</param>
        /// <param name="parentControl"></param>
        private void IndentOutdentParagraph(List<BaseContentControl> sameGroupControls, Range startRange, bool indent, BaseContentControl parentControl = null)
        {
            // An empty list returns before any formatting or selection change.
            if (sameGroupControls.Count <= 0)
            {
                return;
            }

            // The control ending last marks how far the formatting span reaches.
            var contentControl = sameGroupControls.OrderByDescending(cc => cc.Control.Range.End).ToList().FirstOrDefault();
            // Localized style-name prefix used to decide whether a paragraph is a heading.
            var localStyleName = ResourceReaderUtility.GetCurrentCultureValue("Heading");

            if (contentControl != null)
            {
                var para = startRange.Paragraphs.First;
                Style nameLocal = para.Range.get_Style() as Style;
                // Headings are recognised by style name prefix here, not by outline level; only
                // heading-styled paragraphs get their style swapped below.
                var isHeadingStyle = nameLocal != null && !string.IsNullOrEmpty(localStyleName) && nameLocal.NameLocal.StartsWith(localStyleName);

                // With a parent, the level is the heading level of the parent's paragraph or the
                // heading above it (0 if none); without one, the start paragraph's own style or
                // list level.
                int parentLevel = parentControl != null ? GetControlImmediateHeading(parentControl.Control != null ? parentControl.Control.Range : null) : ParagraphHeadingLevel(para);
                // Indent, and outdent under a parent, use parent level + 1; outdent without a
                // parent uses the paragraph's level − 1. Example: outdenting a level-3 heading
                // with no parent asks for the level-2 style; level 0 or above 9 yields an empty
                // name.
                var currentStyle = indent ? ParagraphNextHeadingStyle(parentLevel + 1, para) : parentControl == null ? ParagraphNextHeadingStyle(parentLevel - 1, para) : ParagraphNextHeadingStyle(parentLevel + 1, para);

                // A negative first-line indent is a hanging indent; its size is subtracted so
                // leftIndent is where the first line begins. Example: LeftIndent 36 and
                // FirstLineIndent −18 give 18; a positive first-line indent is ignored, giving 36.
                float firstLineIndent = 0.0f;
                if (para.FirstLineIndent < 0.0f)
                {
                    firstLineIndent = para.FirstLineIndent * -1;
                }

                var leftIndent = para.LeftIndent - firstLineIndent;
                var listFormat = para.Range.ListFormat;
                List list = null;
                object missing = Type.Missing;
                if (indent)
                {
                    if (IsBulletPara(para.Range) != null)
                    {
                        var para1 = ParagraphHeadingLevel(para);
                        if (parentControl != null)
                        {
                            var bulletedParaLeftIndent = parentControl.Control.Range.Paragraphs.First.LeftIndent;
                        }

                        var originalTemplate = listFormat.ListTemplate;
                        // The list level goes down one step first; restyling can then replace the
                        // numbering, so the template captured beforehand is re-applied with
                        // continuation of the previous list turned on.
                        listFormat.ListIndent();
                        para.Range.AutoFormat();
                        var para2 = para.LeftIndent;
                        if (isHeadingStyle)
                        {
                            para.set_Style(currentStyle);
                        }

                        object overApply = true;
                        para.Range.ListFormat.ApplyListTemplateWithLevel(originalTemplate, ref overApply, ApplyTo: ref missing, DefaultListBehavior: ref missing, ApplyLevel: ref missing);

                        if (isHeadingStyle)
                        {
                            // Remembering the heading's list lets the loop below raise only
                            // paragraphs belonging to that same list.
                            list = para.Range.ListFormat.List;
                        }
                    }
                    else
                    {
                        if (isHeadingStyle)
                        {
                            para.set_Style(currentStyle);
                        }
                    }

                    // The first line moves right by a fixed 21.6. Example: a first line starting
                    // at 18 gives LeftIndent 39.6 with a positive FirstLineIndent of 21.6.
                    para.LeftIndent = leftIndent + 21.6f;
                    // To restrict the second line indentation
                    para.FirstLineIndent = 21.6f;
                }

                int start = startRange.Start;
                int end = contentControl.Control.Range.End + 1;
                var orginalSelection = _wordApplication.Application.Selection;

                // Collapsing the selection at the start before extending it sets the span from the
                // start paragraph to one position past the last control.
                orginalSelection.SetRange(start, start);
                orginalSelection.SetRange(start, end);
                // When the span contains a table, per-paragraph indenting below is skipped in both
                // directions.
                bool isTable = orginalSelection.Tables.Count > 0;

                if (indent)
                {
                    if (!isTable)
                    {
                        foreach (Paragraph paraInSelection in orginalSelection.Paragraphs)
                        {
                            float paraFirstLineIndent = 0.0f;
                            if (paraInSelection.FirstLineIndent < 0.0f)
                            {
                                paraFirstLineIndent = paraInSelection.FirstLineIndent * -1;
                            }

                            // Same arithmetic as for the start paragraph: first-line position plus
                            // 21.6.
                            var leftIndentP = paraInSelection.LeftIndent - paraFirstLineIndent + 21.6f;
                            Style nameLocal1 = paraInSelection.get_Style() as Style;
                            bool isHeading = nameLocal1 != null && !string.IsNullOrEmpty(localStyleName) && nameLocal1.NameLocal.StartsWith(localStyleName);

                            bool containsListFormat = paraInSelection.Range.ListFormat.ListType != WdListType.wdListNoNumbering;
                            // Another list paragraph, while the start paragraph is itself in a
                            // list: heading-styled ones are list-indented, other items in the same
                            // list (or any list when none was recorded) go one level deeper; they
                            // then still fall through to the indent settings below.
                            if (paraInSelection.Range.Start != para.Range.Start && containsListFormat && listFormat.ListType != WdListType.wdListNoNumbering)
                            {
                                if (isHeading)
                                {
                                    var parapreviousLeftIndent = paraInSelection.LeftIndent;
                                    paraInSelection.Range.ListFormat.ListIndent();
                                    para.Range.AutoFormat();
                                }
                                else
                                {
                                    if (list == null || list == paraInSelection.Range.ListFormat.List)
                                    {
                                        paraInSelection.Range.ListFormat.ListLevelNumber = paraInSelection.Range.ListFormat.ListLevelNumber + 1;
                                    }
                                }
                            }
                            else
                            {
                                Style nameLocal2 = paraInSelection.Range.get_Style() as Style;
                                bool isBullet = nameLocal2 != null && nameLocal2.NameLocal.StartsWith(localStyleName);
                                var containsCC = this._repository.GetBaseContentControls(paraInSelection.Range);
                                // && binds tighter than ||: skipped are heading-styled list
                                // paragraphs holding no control, and the start paragraph, which
                                // was already formatted above.
                                if (containsListFormat && isBullet && containsCC.Count == 0 ||
                                    (paraInSelection.Range.Start == para.Range.Start && paraInSelection.Range.End == para.Range.End))
                                {
                                    {
                                        continue;
                                    }
                                }
                            }

                            // To restrict the second line indentation
                            paraInSelection.LeftIndent = leftIndentP;
                            paraInSelection.FirstLineIndent = 21.6f;
                        }
                    }
                }
                else
                {
                    if (parentControl == null || parentControl.Control == null)
                    {
                        if (para.Range.GoToPrevious(WdGoToItem.wdGoToHeading) != null)
                        {
                            var parentLeftIndent = para.LeftIndent;
                        }
                        else
                        {
                            var parentLeftIndent = para.LeftIndent;
                        }
                    }
                    else
                    {
                        var parentLeftIndent = parentControl.Control.Range.Paragraphs.First.LeftIndent;
                    }

                    List list1 = null;

                    var parentLeftIndent2 = para.LeftIndent;

                    // With no target heading style (level 0 or above 9) the start paragraph keeps
                    // its style, list level and indents.
                    if (!String.IsNullOrEmpty(currentStyle))
                    {
                        if (IsBulletPara(para.Range) != null)
                        {
                            var para1 = ParagraphHeadingLevel(para);

                            // Outdent changes the list level before the template is captured, so
                            // the re-applied template is the one in effect after the outdent.
                            listFormat.ListOutdent();
                            para.Range.AutoFormat();
                            var para2 = para.LeftIndent;

                            var originalTemplate = listFormat.ListTemplate;
                            if (isHeadingStyle)
                            {
                                para.set_Style(currentStyle);
                            }

                            object overApply = true;
                            para.Range.ListFormat.ApplyListTemplateWithLevel(originalTemplate, ref overApply, ApplyTo: ref missing, DefaultListBehavior: ref missing, ApplyLevel: ref missing);
                            if (isHeadingStyle)
                            {
                                list1 = para.Range.ListFormat.List;
                            }
                        }
                        else
                        {
                            if (isHeadingStyle)
                            {
                                para.set_Style(currentStyle);
                            }
                        }

                        var newLeftIndent = leftIndent - 21.6f;
                        var firstlineIndent = 21.6f;

                        if (newLeftIndent <= 0.0f)
                        {
                            firstlineIndent = -21.6f;
                            newLeftIndent = 21.6f;
                        }
                        else
                        {
                            // For a level-1 list item the result becomes a hanging indent of the
                            // same size. Example: 18 gives FirstLineIndent −18 and LeftIndent 36,
                            // so the first line still starts at 18.
                            if (para.Range.ListFormat.ListLevelNumber == 1)
                            {
                                firstlineIndent = newLeftIndent * -1;
                                newLeftIndent = newLeftIndent * 2;
                            }
                        }

                        para.FirstLineIndent = firstlineIndent;
                        para.LeftIndent = newLeftIndent;
                    }

                    if (!isTable)
                    {
                        orginalSelection = _wordApplication.Application.Selection;
                        var fullPara = orginalSelection.Paragraphs;
                        // Unlike indent, the outdent loop only runs when the selection covers more
                        // than one paragraph.
                        if (fullPara.Count > 1)
                        {
                            foreach (Paragraph paraInSelection in fullPara)
                            {
                                float paraFirstLineIndent = 0.0f;
                                if (paraInSelection.FirstLineIndent < 0.0f)
                                {
                                    paraFirstLineIndent = paraInSelection.FirstLineIndent * -1;
                                }

                                // First-line position minus 21.6. Example: LeftIndent 39.6 with no
                                // hanging indent gives 18.
                                var leftIndentP = paraInSelection.LeftIndent - paraFirstLineIndent - 21.6f;
                                Style nameLocal1 = paraInSelection.get_Style() as Style;
                                bool isHeading = nameLocal1 != null && !string.IsNullOrEmpty(localStyleName) && nameLocal1.NameLocal.StartsWith(localStyleName);

                                bool containsListFormat = paraInSelection.Range.ListFormat.ListType != WdListType.wdListNoNumbering;
                                if (paraInSelection.Range.Start != para.Range.Start && containsListFormat && listFormat.ListType != WdListType.wdListNoNumbering)
                                {
                                    if (isHeading)
                                    {
                                        var parapreviousLeftIndent = paraInSelection.LeftIndent;
                                        paraInSelection.Range.ListFormat.ListOutdent();
                                    }
                                    else
                                    {
                                        // Items in the heading's list (or any list when none was
                                        // recorded) move up one level, but never above level 1.
                                        if ((list1 == null || list1 == paraInSelection.Range.ListFormat.List) && paraInSelection.Range.ListFormat.ListLevelNumber > 1)
                                        {
                                            paraInSelection.Range.ListFormat.ListLevelNumber = paraInSelection.Range.ListFormat.ListLevelNumber - 1;
                                        }
                                    }
                                }
                                else
                                {
                                    Style nameLocal2 = paraInSelection.Range.get_Style() as Style;
                                    // The test uses style names beginning with "Heading" to decide
                                    // which list paragraphs without a control are skipped.
                                    bool isBullet = nameLocal2 != null && nameLocal2.NameLocal.StartsWith("Heading");
                                    var containsCC = this._repository.GetBaseContentControls(paraInSelection.Range);
                                    if (containsListFormat && isBullet && containsCC.Count == 0 ||
                                        (paraInSelection.Range.Start == para.Range.Start && paraInSelection.Range.End == para.Range.End))
                                    {
                                        {
                                            continue;
                                        }
                                    }
                                }

                                paraInSelection.LeftIndent = leftIndentP;
                                var fl = 21.6f;
                                // Once the left indent has reached zero or below, the first line
                                // gets no extra indent.
                                if (paraInSelection.LeftIndent <= 0.0f)
                                {
                                    fl = 0.0f;
                                }

                                paraInSelection.FirstLineIndent = fl;
                            }
                        }
                    }
                }

                // The Selection is a COM object obtained from Word, so its reference is released
                // explicitly once formatting ends.
                if (Marshal.IsComObject(orginalSelection)) Marshal.ReleaseComObject(orginalSelection);
            }
        }

        /// <summary>
        /// Finds the parent content control.
        /// </summary>
        /// <param name="range">Range at which UELR (User experience logic and resource) has to be checked</param>
        /// <param name="parentLevel">level at which parent is found</param>
        /// <param name="indentCase">To identify whether it is indentatin or outdentation</param>
        /// <returns>Parent Content control</returns>
        private BaseContentControl FindParentContentControl(Range range, out int parentLevel, bool indentCase = true)
        {
            // A null range yields no parent and level 0.
            if (range == null)
            {
                parentLevel = 0;
                return null;
            }

            BaseContentControl parent = null;
            if (range.Paragraphs.Count == 1)
            {
                // A range inside one paragraph is widened to that paragraph so position
                // comparisons use its bounds.
                range = range.Paragraphs.First.Range;
            }

            var currentRange = range;
            var isFirstParaHeading = false;
            var isNextHeading = false;
            bool isBulletLevel, preservePara;
            bool isHeadingFormatting = false;
            int rangeParaLevel = 0;
            Paragraph currentParagraph = currentRange.Paragraphs.First;
            // isBulletLevel receives the outline-heading flag and preservePara the list-paragraph
            // flag.
            var currentRangeParaLevel = ParagraphHeadingOrBulletLevel(currentParagraph, out isBulletLevel, out preservePara);

            // An outline heading directly followed by a list paragraph is handled like a list
            // paragraph (preservePara true), so its parent is searched among list groups.
            if (currentRangeParaLevel > 0 && isBulletLevel)
            {
                var paraAfter = currentParagraph.Next();
                ParagraphHeadingOrBulletLevel(paraAfter, out isFirstParaHeading, out isNextHeading);
                if (isNextHeading)
                {
                    preservePara = true;
                }
            }
            else if (!preservePara)
            {
                // Body text is measured against the nearest heading above it, which also becomes
                // the reference range for the position filter.
                var headingRange = range.GoToPrevious(WdGoToItem.wdGoToHeading);

                if (headingRange != null)
                {
                    currentRange = headingRange;
                    var headingParagraph = currentRange.Paragraphs.First;
                    currentRangeParaLevel = ParagraphHeadingOrBulletLevel(headingParagraph, out isBulletLevel, out preservePara);
                }
            }

            ////if for indent else for outdent
            if (indentCase)
            {
                // Indent looks for a parent one level above the target. Example: reference at
                // level 2 gives target 3 and a parent at level 2. ResetSiblings and ResetChildrens
                // set CreateFromRibbon so that existing levels are only re-checked, not deepened;
                // outdent lowers the target by one.
                if (!this._repository.CreateFromRibbon)
                {
                    currentRangeParaLevel++;
                }
            }
            else
            {
                currentRangeParaLevel--;
            }

            // Candidates are live controls that start before the reference and end before its end.
            var groupWiseBaseControls = this._repository.BaseContentControls.FindAll(cc =>
                                                (cc != null && cc.Control != null && !cc.Deleted &&
                                                cc.Control.Range.End < currentRange.End && cc.Control.Range.Start < currentRange.Start));

            if (groupWiseBaseControls.Count > 0)
            {
                // GroupId must parse as an integer, otherwise int.Parse throws and the calling
                // Perform method logs the error.
                var orderedBaseControl = from cc in groupWiseBaseControls
                                         orderby int.Parse(cc.GroupId) descending
                                         select cc;

                var distinctGroups = orderedBaseControl.Distinct();

                int parentRangeLevel = 0, headingParaLevel = 0;

                var grpsForParentSearch = from baseCc in distinctGroups
                                          group baseCc by baseCc.GroupId;

                var groupWiseHeading = new Dictionary<IGrouping<string, BaseContentControl>, int>();

                // Each group gets the level of its heading, negative when that heading is a list
                // paragraph; groups without a heading are left out.
                IdentifyGroupHeadings(grpsForParentSearch, groupWiseHeading);
                // Reorders the groups so the one ending closest before the reference is tried
                // first.
                var preferredGroupHeading = this.FilterGroupsByHeading(groupWiseHeading);

                ////To find closest parent
                foreach (var groupHeadingPair in preferredGroupHeading)
                {
                    var group = groupHeadingPair.Key;
                    var headingForGroup = groupHeadingPair.Value;

                    var firstControlOrderdByCurrentEnd = group.OrderBy(baseCc => baseCc.StartRange).FirstOrDefault();
                    if (firstControlOrderdByCurrentEnd != null)
                    {
                        bool isHeadingLevel, isBulletLevel1;
                        var currentControlRange = firstControlOrderdByCurrentEnd.Control.Range;
                        var currentControlParagraph = currentControlRange.Paragraphs.First;
                        var currentRangeParaLevel1 = ParagraphHeadingOrBulletLevel(currentControlParagraph, out isBulletLevel1, out isHeadingLevel);
                        bool isFirstNumber = false;

                        // Compared with the reference paragraph to detect a control paragraph
                        // directly followed by the reference.
                        var nextParaStart = currentControlParagraph.Next().Range.Start;
                        ////usecase Heading 
                        ////1. Bullet Bullet 1.1
                        ////Bullet Bullet 2.2 
                        ////need to use Bullet 2.2's format, hence this logic.
                        if (isHeadingLevel && nextParaStart != currentParagraph.Range.Start || headingForGroup <= 0)
                        {
                            currentRangeParaLevel1 = 0;
                            isFirstNumber = true;
                        }

                        ////Normal Numbering i.e heading should termed as 1. 2. 3. etc.
                        Range parentRange = (currentRangeParaLevel1 > 0 & isBulletLevel & isBulletLevel1) || (preservePara & isHeadingLevel)
                            ? currentControlRange
                            : this.GotoPrevious(firstControlOrderdByCurrentEnd.Control.Range);

                        if (parentRange != null)
                        {
                            var parentParagraph = parentRange.Paragraphs.First;
                            headingParaLevel = ParagraphHeadingOrBulletLevel(parentParagraph, out isBulletLevel1, out isHeadingLevel);

                            // parentRangeLevel follows each normal group's heading level; for
                            // first-numbering groups it is taken only when unset or lower and the
                            // reference is a list paragraph.
                            if (((parentRangeLevel == 0 || parentRangeLevel > headingParaLevel) && (isFirstNumber && isFirstNumber == preservePara)) || !isFirstNumber)
                            {
                                parentRangeLevel = headingParaLevel;
                            }

                            // Stops once a skipped mismatched group has already recorded a level
                            // that is no deeper than this heading and shallower than the target.
                            if (isHeadingFormatting && rangeParaLevel <= headingParaLevel && rangeParaLevel < currentRangeParaLevel)
                            {
                                break;
                            }

                            if (preservePara & isHeadingLevel && rangeParaLevel == (currentRangeParaLevel - 1))
                            {
                                break;
                            }

                            if (isFirstNumber)
                            {
                                isBulletLevel1 = false;
                                isHeadingLevel = true;
                            }

                            bool changeParent;
                            // A candidate of a different kind than the reference (outline against
                            // list) or inside a table is skipped, except a list reference meeting
                            // an outline candidate outside a table; its level is remembered for
                            // the break tests above.
                            if ((isBulletLevel != isBulletLevel1) || firstControlOrderdByCurrentEnd.InsideTable)
                            {
                                ////To get right parent for indent only
                                if (!(preservePara & isBulletLevel1) || firstControlOrderdByCurrentEnd.InsideTable)
                                {
                                    if (preservePara) 
                                    {
                                        var previousOfParent = this.GotoPrevious(currentControlParagraph.Range);
                                        rangeParaLevel = ParagraphHeadingOrBulletLevel(
                                            previousOfParent != null ? previousOfParent.Paragraphs.First : null, out isBulletLevel1, out isHeadingLevel);
                                    }
                                    else
                                    {
                                        rangeParaLevel = headingParaLevel;
                                    }

                                    isHeadingFormatting = true;
                                    continue;
                                }
                            }

                            if (indentCase)
                            {
                                // Indent accepts the first group whose heading is exactly one
                                // level above the target and not below the tracked parent level.
                                // Example: target 3 with a level-2 heading group becomes the
                                // parent.
                                changeParent = currentRangeParaLevel == (headingParaLevel + 1);
                                if (parentRangeLevel >= headingParaLevel && changeParent)
                                {
                                    parent = firstControlOrderdByCurrentEnd;
                                    break;
                                }
                            }
                            else
                            {
                                // Outdent Case
                                changeParent = currentRangeParaLevel > (headingParaLevel);
                                // Outdent accepts the first group, closest first, whose heading
                                // level is below the target.
                                if (changeParent)
                                {
                                    parent = firstControlOrderdByCurrentEnd;
                                    break;
                                }
                            }
                        }
                    }
                }

                // The last heading level examined is reported even when no parent was found.
                parentLevel = headingParaLevel;
                return parent;
            }

            parentLevel = 0;
            return null;
        }

        /// <summary>
        /// Filters the groups by heading.
        /// </summary>
        /// <param name="groupWiseHeading">The group wise heading.</param>
        /// <returns></returns>
        private Dictionary<IGrouping<string, BaseContentControl>, int> FilterGroupsByHeading(Dictionary<IGrouping<string, BaseContentControl>, int> groupWiseHeading)
        {
            // Groups are ordered by their largest EndRange, latest first, so the groups nearest
            // above the reference come first.
            var orderedPairGroupWiseHeadings = from grp in groupWiseHeading
                                               orderby (from baseCc in grp.Key
                                                        orderby baseCc.EndRange
                                                        select baseCc.EndRange).LastOrDefault() descending
                                               select grp;

            var preferredGroupHeading = new Dictionary<IGrouping<string, BaseContentControl>, int>();

            foreach (KeyValuePair<IGrouping<string, BaseContentControl>, int> groupHeading in orderedPairGroupWiseHeadings)
            {
                var key = groupHeading.Key;
                var value = groupHeading.Value;

                // Every pair is kept; the result is the same dictionary contents with the new
                // insertion order.
                if (preferredGroupHeading.Count == 0)
                {
                    preferredGroupHeading.Add(key, value);
                }
                else
                {
                    int
                        valueprevious = preferredGroupHeading.ElementAt(preferredGroupHeading.Count - 1).Value;

                    preferredGroupHeading.Add(key, value);
                }
            }

            return preferredGroupHeading;
        }

        /// <summary>
        /// Identifies the group headings.
        /// </summary>
        /// <param name="expectedParentGroups">The expected parent groups.</param>
        /// <param name="groupWiseHeading">The group wise heading.</param>
        private void IdentifyGroupHeadings(IEnumerable<IGrouping<string, BaseContentControl>> expectedParentGroups, Dictionary<IGrouping<string, BaseContentControl>, int> groupWiseHeading)
        {
            foreach (var group in expectedParentGroups)
            {
                // The group's earliest-ending control stands for the group.
                var firstOrDefault = (from baseCc in @group
                                      orderby baseCc.EndRange
                                      select baseCc).FirstOrDefault();
                if (firstOrDefault != null && firstOrDefault.Control != null)
                {
                    bool isBulletLevel, isHeadingLevel;

                    // The control's own paragraph counts when it has an outline or list level;
                    // otherwise GotoPrevious supplies the heading above, which can be null.
                    var previousRange = ParagraphHeadingOrBulletLevel(firstOrDefault.Control.Range.Paragraphs.First, out isBulletLevel, out isHeadingLevel) > 0 ? firstOrDefault.Control.Range : this.GotoPrevious(firstOrDefault.Control.Range);

                    if (previousRange != null)
                    {
                        var previousRangeheadingLevel = ParagraphHeadingOrBulletLevel(previousRange.Paragraphs.First, out isBulletLevel, out isHeadingLevel);
                        // Here isHeadingLevel is the list-paragraph flag, so list-based headings
                        // are stored negative. Example: a level-2 list item gives −2, which
                        // FindParentContentControl reads as plain numbering.
                        if (isHeadingLevel && !isBulletLevel)
                        {
                            previousRangeheadingLevel = previousRangeheadingLevel * (-1);
                        }

                        groupWiseHeading.Add(group, previousRangeheadingLevel);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the control immediate heading.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <returns></returns>
        private int GetControlImmediateHeading(Range range)
        {
            if (range == null)
            {
                return 0;
            }

            // Uses the range itself when its first paragraph has a heading style or list level,
            // otherwise the heading found by GotoPrevious.
            var headingRange = this.ParagraphHeadingLevel(range.Paragraphs.First) > 0
                                   ? range
                                   : this.GotoPrevious(range);
            if (headingRange != null && headingRange.Paragraphs != null && headingRange.Paragraphs.First != null)
            {
                var para = headingRange.Paragraphs.First;

                int headingLevelNumber = this.ParagraphHeadingLevel(para);
                // A paragraph with no heading style and no list level gives 0, the same as no
                // heading at all.
                if (headingLevelNumber <= 0)
                {
                    return 0;
                }

                return headingLevelNumber;
            }

            return 0;
        }

        /// <summary>
        /// Gotoes the previous.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <returns></returns>
        private Range GotoPrevious(Range range)
        {
            if (range == null)
            {
                return null;
            }

            // The heading range is accepted when it has a heading style or list level, or when the
            // starting range is itself a list item; otherwise null.
            var heading = range.GoToPrevious(WdGoToItem.wdGoToHeading);
            var para = heading.Paragraphs.First;

            if (this.ParagraphHeadingLevel(para) > 0)
            {
                return heading;
            }

            if (IsBulletPara(range) != null)
            {
                return heading;
            }

            return null;
        }

        /// <summary>
        /// To remove the unselected part of Paragraph or FullPara In the Range or Selection.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public bool IsApplicableRangeForBulletProcess(Range range)
        {
            // Within one paragraph, a selection starting mid-paragraph is extended back to the
            // paragraph start; the caller's range object is changed in place.
            var paraCount = range.Paragraphs.Count;
            var lastParaStartPosition = range.Paragraphs.Last.Range.Start;

            if (paraCount == 1 && lastParaStartPosition < range.Start)
            {
                range.Start = lastParaStartPosition;
                return true;
            }

            // Both paths return true; the method's effect is only the start adjustment.
            return true;
        }

        public void PerformIndent(Range range, bool setFormatting = true)
        {
            // Created before the try so the finally block can relock whatever MakeSub unlocked,
            // even after an exception.
            var cacheControls = new Dictionary<BaseContentControl, bool>();

            try
            {
                BaseContentControl parentControl; // controls which may be a parent for current control
                BaseContentControl groupControl;//   current content control
                Range currentGroupHeadingRange; // range of the current group heading paragraph
                Range currentHeadingStart;  //   heading start range appearing just before the current control

                // makeSub true searches for a parent one level above the selection's target level.
                ExtractObjectsForIndentOutdent(range, true, out parentControl, out groupControl, out currentGroupHeadingRange, out currentHeadingStart);

                this.MakeSub(parentControl, currentGroupHeadingRange, groupControl, currentHeadingStart, range, cacheControls, setFormatting);
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(this.GetType(), e);
            }
            finally
            {
                if (cacheControls.Count > 0)
                {
                    // lock again the controls that were locked before they were unlocked via cacheControls
                    foreach (var kvp in cacheControls)
                    {
                        try
                        {
                            // Only controls that were locked before the operation are locked
                            // again; the rest stay unlocked as they were, and relock failures are
                            // ignored per control.
                            if (!kvp.Value)
                            {
                                continue;
                            }

                            var baseControl = kvp.Key;
                            if (baseControl != null)
                            {
                                baseControl.LockControl(true);
                            }
                        }
                        catch { }
                    }
                }
            }
        }

        public void PerformOutdent(Range range, bool setFormatting = true)
        {
            var cacheControls = new Dictionary<BaseContentControl, bool>();

            try
            {
                BaseContentControl parentControl; // controls which may be a parent for current control
                BaseContentControl groupControl;//   current content control
                Range currentGroupHeadingRange; // range of the current group heading paragraph
                Range currentHeadingStart;  //   heading start range appearing just before the current control

                // makeSub false makes FindParentContentControl lower the target level and search
                // for a shallower parent.
                this.ExtractObjectsForIndentOutdent(range, false, out parentControl, out groupControl, out currentGroupHeadingRange, out currentHeadingStart);

                if (groupControl == null)
                {
                    return;
                }

                var currentControlPreviousParentId = groupControl.ParentId;
                var parentControlGroupId = parentControl == null ? string.Empty : parentControl.GroupId;

                // Nothing happens when the group already points at the found parent, or has none
                // when none was found.
                if (groupControl.ParentId != parentControlGroupId)
                {
                    var sameGroupControls = this.SetParentForSameGroupControls(groupControl, parentControl, false, range);

                    //Below are the conditions which excludes remaining case under the deserve situation.
                    // sameGroupControls.Count == 0 => case when there are similar group controls only one 
                    if (setFormatting && sameGroupControls.Count > 0)
                    {
                        var groupControlsIndentationPerformed = new List<BaseContentControl>();

                        var sameGroupControlGrouped = sameGroupControls.OrderBy(cc => cc.Control.Range.Start).GroupBy(cc => cc.GroupId);
                        foreach (var groupControlList in sameGroupControlGrouped)
                        {
                            // Reset for each group, unlike MakeSub, so a group without a ParentId
                            // is formatted with no parent.
                            BaseContentControl belongingParentControl = null;
                            var groupedControls = groupControlList.ToList();
                            if (!groupControlsIndentationPerformed.Any(groupedControls.Contains))
                            { 
                                foreach (var cc in groupedControls)
                                {
                                    try
                                    {
                                        if(cacheControls.ContainsKey(cc))
                                        {
                                            continue;
                                        }
                                        cacheControls.Add(cc, cc.IsContentLock);
                                        cc.UnLockControl();
                                    }
                                    catch { }
                                }

                                var firstOrDefault = groupedControls.OrderBy(cc => cc.Control.Range.Start).FirstOrDefault();

                                if (firstOrDefault != null && !string.IsNullOrEmpty(firstOrDefault.ParentId))
                                {
                                    belongingParentControl = _repository.GetBaseContentControlForGroupId(firstOrDefault.ParentId);
                                }

                                if (firstOrDefault != null)
                                {
                                    // used only to override formatting issue for whole heading
                                    bool isHeadingLevel, isBulletLevel;
                                    var currentControlRange = firstOrDefault.Control.Range;
                                    var currentControlParagraph = currentControlRange.Paragraphs.First;
                                    // isBulletLevel again receives the outline-heading flag: a
                                    // group starting on its own heading is outdented from that
                                    // paragraph.
                                    var currentRangeParaLevel = ParagraphHeadingOrBulletLevel(currentControlParagraph, out isBulletLevel, out isHeadingLevel);
                                    if (isBulletLevel)
                                    {
                                        IndentOutdentParagraph(groupedControls, currentControlRange, false, belongingParentControl);
                                        // Descendants are outdented as well, but only when exactly
                                        // one group moved; with several moved groups their
                                        // children are left to ResetSiblings.
                                        var childrens = this.FindChildren(groupedControls.FirstOrDefault());
                                        if (childrens.Count != 0 && sameGroupControlGrouped.Count() == 1)
                                        {
                                            FurtherChildrenIndentOutdent(childrens, belongingParentControl);
                                        }
                                    }
                                    else
                                    {
                                        Range parentParaRange = null;
                                        if (belongingParentControl != null)
                                        {
                                            var parentControlRange = belongingParentControl.Control.Range; //parent range
                                            var parentControlParagraph = parentControlRange.Paragraphs.First;
                                            currentRangeParaLevel = ParagraphHeadingOrBulletLevel(parentControlParagraph, out isBulletLevel, out isHeadingLevel);

                                            if (isBulletLevel)
                                            {
                                                // A parent sitting on an outline heading is itself
                                                // the reference paragraph; otherwise the heading
                                                // above the parent is used.
                                                parentParaRange = parentControlRange;
                                            }
                                            else
                                            {
                                                parentParaRange = parentControlRange.GoToPrevious(WdGoToItem.wdGoToHeading); //heading heading
                                            }
                                        }

                                        currentRangeParaLevel = ParagraphHeadingOrBulletLevel(currentControlParagraph, out isBulletLevel, out isHeadingLevel);
                                        Range currentParaRange;
                                        if (isBulletLevel)
                                        {
                                            currentParaRange = currentControlRange;
                                        }
                                        else
                                        {
                                            currentParaRange = currentControlRange.GoToPrevious(WdGoToItem.wdGoToHeading); //heading heading
                                        }

                                        bool processAgainForContentIndentation = false;
                                        if (currentParaRange != null && parentParaRange != null)
                                        {
                                            // Equal headings mean the control and its old parent
                                            // share a section, so the control's own range is
                                            // outdented rather than the heading.
                                            processAgainForContentIndentation = currentParaRange.Start == parentParaRange.Start;
                                        }

                                        if (currentParaRange != null && !processAgainForContentIndentation)
                                        {
                                            var currentParagraph = currentParaRange.Paragraphs.First.Range;
                                            var firstControlInGroup = groupedControls.FirstOrDefault();
                                            var list = new List<BaseContentControl>();

                                            if (firstControlInGroup != null)
                                            {
                                                // Controls already formatted for an earlier group
                                                // are left out of the count, so a finished sibling
                                                // does not cause the combined list to be built
                                                // again.
                                                if (sameGroupControls.FindAll(bcc => bcc.ParentId == firstControlInGroup.ParentId && !groupControlsIndentationPerformed.Contains(bcc)).Count != groupedControls.Count)
                                                {
                                                    foreach (var existingChildControlOfParent in sameGroupControls.FindAll(bcc => bcc.ParentId == firstControlInGroup.ParentId && bcc.GroupId != firstControlInGroup.GroupId))
                                                    {
                                                        var childHeadingParaOfParent = existingChildControlOfParent.Control.Range.GoToPrevious(WdGoToItem.wdGoToHeading);
                                                        if (childHeadingParaOfParent == null || (currentParagraph.Start == childHeadingParaOfParent.Start))
                                                        {
                                                            list.Add(existingChildControlOfParent);

                                                        }
                                                    }
                                       
                                                }
                                                list.AddRange(groupedControls);
                                                groupControlsIndentationPerformed.AddRange(list);
                                                IndentOutdentParagraph(list, currentParagraph, false, belongingParentControl);

                                                var childrenNotOutdented = this.FindChildren(groupedControls.FirstOrDefault());
                                                if (childrenNotOutdented.Count != 0 && sameGroupControlGrouped.Count() == 1)
                                                {
                                                    this.FurtherChildrenIndentOutdent(childrenNotOutdented, belongingParentControl);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            this.IndentOutdentParagraph(groupedControls, currentControlRange, false, belongingParentControl);

                                            // Further children
                                            var childrens = this.FindChildren(groupedControls.FirstOrDefault());
                                            if (childrens.Count != 0 && sameGroupControlGrouped.Count() == 1)
                                            {
                                                this.FurtherChildrenIndentOutdent(childrens, belongingParentControl);
                                            }
                                        }
                                    }
                                }
                            }

                        }

                        // Old siblings after the moved group are re-parented without formatting,
                        // using the parent id captured before the change.
                        this.ResetSiblings(sameGroupControls, currentControlPreviousParentId);
                    }
                }
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(this.GetType(), e);
            }
            finally
            {
                if (cacheControls.Count > 0)
                {
                    // lock again the controls that were locked before they were unlocked via cacheControls
                    foreach (var kvp in cacheControls)
                    {
                        try
                        {
                            if (!kvp.Value)
                            {
                                continue;
                            }

                            var baseControl = kvp.Key;
                            if (baseControl != null)
                            {
                                baseControl.LockControl(true);
                            }
                        }
                        catch { }
                    }
                }
            }
        }

        private void FurtherChildrenIndentOutdent(List<BaseContentControl> collectionOfChildrens, BaseContentControl parentControlForCurrentGroup)
        {
            var groups = from bcc in collectionOfChildrens
                         group bcc by bcc.GroupId;

            foreach (var group in groups)
            {
                var baseContentControls = group.ToList();
                // Hidden-field controls are excluded from formatting and from choosing the group's
                // first control.
                var listOfActualControls = baseContentControls.FindAll(cc => !cc.IsHiddenField);
                var first = listOfActualControls.OrderBy(cc => cc.Control.Range.Start).FirstOrDefault();
                // The parent is looked up per group when its ParentId is set; otherwise the value
                // from the previous group, or the caller's, is kept.
                if (first != null && !string.IsNullOrEmpty(first.ParentId))
                {
                    parentControlForCurrentGroup = _repository.GetBaseContentControlForGroupId(first.ParentId);
                }

                if (first != null)
                {
                    bool isHeadingLevel, isBulletLevel;
                    var currentControlRange = first.Control.Range;
                    var currentControlParagraph = currentControlRange.Paragraphs.First;
                    var currentRangeParaLevel = ParagraphHeadingOrBulletLevel(currentControlParagraph, out isBulletLevel, out isHeadingLevel);

                    // A group on an outline heading is outdented from its own paragraph, others
                    // from the heading above them.
                    if (isBulletLevel)
                    {
                        this.IndentOutdentParagraph(listOfActualControls, first.Control.Range, false, parentControlForCurrentGroup);
                    }
                    else
                    {
                        var previousRange = currentControlRange.GoToPrevious(WdGoToItem.wdGoToHeading);
                        this.IndentOutdentParagraph(listOfActualControls, previousRange, false, parentControlForCurrentGroup);
                    }
                }
            }
        }

        private List<BaseContentControl> FindChildren(BaseContentControl baseContentControl)
        {
            // Recursive: for each child group it adds that group's controls and then all of its
            // descendants, depth first, giving the whole subtree below the control.
            var childs = this._repository.GetBaseContentControlForParentId(baseContentControl.GroupId);
            var collection = new List<BaseContentControl>();
            if (childs.Count > 0)
            {
                var groups = from bcc in childs
                             group bcc by bcc.GroupId;
                foreach (var childGroup in groups)
                {
                    collection.AddRange(childGroup);
                    var childrens = this.FindChildren(childGroup.FirstOrDefault());
                    collection.AddRange(childrens);
                }
            }

            return collection;
        }

        private void PressOutdent(Range range)
        {
            var paragraphs = range.Paragraphs;
            if (paragraphs.Count > 0)
            {
                foreach (Paragraph para in paragraphs)
                {
                    try
                    {
                        Style nameLocal = para.get_Style();
                        
                        // Empty paragraphs (text "\r" only) and non-list paragraphs use Word's
                        // paragraph outdent; list items move up one level, and level 1 stays as it
                        // is.
                        if (para.Range.Text == "\r" || para.Range.ListFormat.ListType == WdListType.wdListNoNumbering)
                        {
                            para.Outdent();
                        }
                        else
                        {
                            if (para.Range.ListFormat.ListLevelNumber > 1)
                            {
                                var currentLevel = para.Range.ListFormat.ListLevelNumber;
                                if (nameLocal.NameLocal == "List Paragraph" && para.Range.ListFormat.ListLevelNumber == 1)
                                {
                                    continue;
                                }

                                para.Range.ListFormat.ListLevelNumber = currentLevel - 1;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }

            try
            {
                // AutoFormat runs once over the whole range after all paragraphs are adjusted, and
                // its failure is rethrown to the caller.
                range.AutoFormat();
            }
            catch (Exception)
            {                
                throw;
            }
        }

        private void PressIndent(Range range)
        {
            var paragraphs = range.Paragraphs;
            if (paragraphs.Count > 0)
            {
                foreach (Paragraph para in paragraphs)
                {
                    try
                    {
                        // Same split as PressOutdent: paragraph indent for empty or non-list
                        // paragraphs, one list level deeper for any list item.
                        if (para.Range.Text == "\r" || para.Range.ListFormat.ListType == WdListType.wdListNoNumbering)
                        {
                            para.Indent();
                        }
                        else
                        {
                            if (para.Range.ListFormat.ListLevelNumber > 0)
                            {
                                var currentLevel = para.Range.ListFormat.ListLevelNumber;
                                para.Range.ListFormat.ListLevelNumber = currentLevel + 1;
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                try
                {
                    // Unlike PressOutdent, AutoFormat runs only when the range has paragraphs.
                    range.AutoFormat();
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Validate bullet paragrahs
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        private bool IsBulletParagraphs(Range range)
        {
            // True only when every paragraph has list formatting; a range without paragraphs also
            // gives true.
            bool result = true;
            foreach (Paragraph para in range.Paragraphs)
            {
                if (para.Range.ListFormat.ListType == WdListType.wdListNoNumbering)
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        private void IndentOutdentProcess(Range range, bool fromButton, bool ignoreChild, bool indent = true)
        {
            // Indent or outdent is applied only when fromButton is true; otherwise the method has
            // no effect.
            if (indent)
            {
                if (fromButton)
                {
                    this.PressIndent(range);
                }
            }
            else
            {
                if (fromButton)
                {
                    this.PressOutdent(range);
                }
            }
        }

        private List<BaseContentControl> FindChildControls(Range range)
        {            
            var selectedControls = this._repository.GetBaseContentControls(range);
            // The last control in the selection starts the search; with none, no children are
            // returned.
            var lastControl = selectedControls.LastOrDefault();
            var remainingControls = from cc in this._repository.BaseContentControls
                                    where lastControl != null && (!cc.Deleted && cc.EndRange > lastControl.EndRange)
                                    select cc;

            var childrens = new List<BaseContentControl>();
            if (lastControl != null)
            {
                // Follows the chain of children among controls that end after the last selected
                // one.
                FoundHierarchyParagraph(lastControl.GroupId, childrens, remainingControls.ToList());
            }

            return childrens;
        }

        public int ParagraphHeadingOrBulletLevel(Paragraph para, out bool isHeadingLevel, out bool isBulletLevel)
        {
            if (para == null)
            {
                isHeadingLevel = false;
                isBulletLevel = false;
                return 0;
            }

            // Uses the paragraph's outline level rather than its style name; body text matches
            // none of the nine levels and leaves 0.
            WdOutlineLevel outlineLevel = para.Range.ParagraphFormat.OutlineLevel;
            int result = 0;

            if (outlineLevel == WdOutlineLevel.wdOutlineLevel1)
            {
                result = 1;
            }
            else if (outlineLevel == WdOutlineLevel.wdOutlineLevel2)
            {
                result = 2;
            }
            else if (outlineLevel == WdOutlineLevel.wdOutlineLevel3)
            {
                result = 3;
            }
            else if (outlineLevel == WdOutlineLevel.wdOutlineLevel4)
            {
                result = 4;
            }
            else if (outlineLevel == WdOutlineLevel.wdOutlineLevel5)
            {
                result = 5;
            }
            else if (outlineLevel == WdOutlineLevel.wdOutlineLevel6)
            {
                result = 6;
            }
            else if (outlineLevel == WdOutlineLevel.wdOutlineLevel7)
            {
                result = 7;
            }
            else if (outlineLevel == WdOutlineLevel.wdOutlineLevel8)
            {
                result = 8;
            }
            else if (outlineLevel == WdOutlineLevel.wdOutlineLevel9)
            {
                result = 9;
            }

            // Without an outline level, a list paragraph reports its list level and sets only the
            // second out flag; anything else returns 0 with both flags false.
            if (result == 0)
            {
                // checking for bullet heading
                if (this.IsBulletPara(para.Range) != null)
                {
                    result = para.Range.ListFormat.ListLevelNumber;
                    isBulletLevel = true;
                    isHeadingLevel = false;
                    return result;
                }
            }
            else if (result > 0)
            {
                isHeadingLevel = true;
                isBulletLevel = false;
                return result;
            }

            isHeadingLevel = false;
            isBulletLevel = false;
            return result;
        }

        public int ParagraphHeadingLevel(Paragraph para)
        {
            if (para == null)
            {
                return 0;
            }

            var stylename = para.get_Style() as Style;
            var result = 0;
            if (stylename != null)
            {
                var localName = stylename.NameLocal;
                // For a style name with aliases such as "A,B" only "A" is compared.
                var splitLocalName = localName.Split(',');
                if (splitLocalName.Count() > 1)
                {
                    localName = splitLocalName.FirstOrDefault();
                }

                // The comparison targets are localized heading style names, so the match follows
                // the current culture's resources.
                var headingLocal1 = ResourceReaderUtility.GetCurrentCultureValue("Heading1");
                var headingLocal2 = ResourceReaderUtility.GetCurrentCultureValue("Heading2");
                var headingLocal3 = ResourceReaderUtility.GetCurrentCultureValue("Heading3");
                var headingLocal4 = ResourceReaderUtility.GetCurrentCultureValue("Heading4");
                var headingLocal5 = ResourceReaderUtility.GetCurrentCultureValue("Heading5");
                var headingLocal6 = ResourceReaderUtility.GetCurrentCultureValue("Heading6");
                var headingLocal7 = ResourceReaderUtility.GetCurrentCultureValue("Heading7");
                var headingLocal8 = ResourceReaderUtility.GetCurrentCultureValue("Heading8");
                var headingLocal9 = ResourceReaderUtility.GetCurrentCultureValue("Heading9");

                if (localName == headingLocal1)
                {
                    result = 1;
                }
                else if (localName == headingLocal2)
                {
                    result = 2;
                }
                else if (localName == headingLocal3)
                {
                    result = 3;
                }
                else if (localName == headingLocal4)
                {
                    result = 4;
                }
                else if (localName == headingLocal5)
                {
                    result = 5;
                }
                else if (localName == headingLocal6)
                {
                    result = 6;
                }
                else if (localName == headingLocal7)
                {
                    result = 7;
                }
                else if (localName == headingLocal8)
                {
                    result = 8;
                }
                else if (localName == headingLocal9)
                {
                    result = 9;
                }

                // With no heading style, a list paragraph reports its list level, so a level-2
                // list item and a Heading 2 paragraph both give 2.
                if (result == 0)
                {
                    // checking for bullet heading
                    if (this.IsBulletPara(para.Range) != null)
                    {
                        result = para.Range.ListFormat.ListLevelNumber;
                        return result;
                    }
                }
                else
                {
                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// Same style-name matching as ParagraphHeadingLevel but without the list fallback, so list
        /// items always give 0 here.
        /// </summary>
        public int HeadingLevel(Paragraph para)
        {
            if (para == null)
            {
                return 0;
            }

            var stylename = para.get_Style() as Style;
            var result = 0;
            if (stylename != null)
            {
                var localName = stylename.NameLocal;
                var splitLocalName = localName.Split(',');
                if (splitLocalName.Count() > 1)
                {
                    localName = splitLocalName.FirstOrDefault();
                }

                var headingLocal1 = ResourceReaderUtility.GetCurrentCultureValue("Heading1");
                var headingLocal2 = ResourceReaderUtility.GetCurrentCultureValue("Heading2");
                var headingLocal3 = ResourceReaderUtility.GetCurrentCultureValue("Heading3");
                var headingLocal4 = ResourceReaderUtility.GetCurrentCultureValue("Heading4");
                var headingLocal5 = ResourceReaderUtility.GetCurrentCultureValue("Heading5");
                var headingLocal6 = ResourceReaderUtility.GetCurrentCultureValue("Heading6");
                var headingLocal7 = ResourceReaderUtility.GetCurrentCultureValue("Heading7");
                var headingLocal8 = ResourceReaderUtility.GetCurrentCultureValue("Heading8");
                var headingLocal9 = ResourceReaderUtility.GetCurrentCultureValue("Heading9");

                if (localName == headingLocal1)
                {
                    result = 1;
                }
                else if (localName == headingLocal2)
                {
                    result = 2;
                }
                else if (localName == headingLocal3)
                {
                    result = 3;
                }
                else if (localName == headingLocal4)
                {
                    result = 4;
                }
                else if (localName == headingLocal5)
                {
                    result = 5;
                }
                else if (localName == headingLocal6)
                {
                    result = 6;
                }
                else if (localName == headingLocal7)
                {
                    result = 7;
                }
                else if (localName == headingLocal8)
                {
                    result = 8;
                }
                else if (localName == headingLocal9)
                {
                    result = 9;
                }
            }

            return result;
        }

        public ListFormat IsBulletPara(Range range)
        {
            bool isBulletPara = false;
            // Bullet, picture bullet, simple, outline and mixed numbering qualify; ListNumOnly and
            // no numbering return null. Callers use the non-null result as a yes answer.
            switch (range.ListFormat.ListType)
            {
                case WdListType.wdListBullet:
                    isBulletPara = true;
                    break;
                case WdListType.wdListMixedNumbering:
                    isBulletPara = true;
                    break;
                case WdListType.wdListOutlineNumbering:
                    isBulletPara = true;
                    break;
                case WdListType.wdListPictureBullet:
                    isBulletPara = true;
                    break;
                case WdListType.wdListSimpleNumbering:
                    isBulletPara = true;
                    break;
                case WdListType.wdListListNumOnly:
                    break;
            }

            return isBulletPara ? range.ListFormat : null;
        }

        public string ParagraphNextHeadingStyle(int currentHeadingLevel, Paragraph currentPara)
        {
            // Level 0 returns an empty name; the paragraph is only checked for null.
            if (currentHeadingLevel == 0 || currentPara == null)
            {
                return string.Empty;
            }

            var currentLevel = currentHeadingLevel;

            var headingLocal1 = ResourceReaderUtility.GetCurrentCultureValue("Heading1");
            var headingLocal2 = ResourceReaderUtility.GetCurrentCultureValue("Heading2");
            var headingLocal3 = ResourceReaderUtility.GetCurrentCultureValue("Heading3");
            var headingLocal4 = ResourceReaderUtility.GetCurrentCultureValue("Heading4");
            var headingLocal5 = ResourceReaderUtility.GetCurrentCultureValue("Heading5");
            var headingLocal6 = ResourceReaderUtility.GetCurrentCultureValue("Heading6");
            var headingLocal7 = ResourceReaderUtility.GetCurrentCultureValue("Heading7");
            var headingLocal8 = ResourceReaderUtility.GetCurrentCultureValue("Heading8");
            var headingLocal9 = ResourceReaderUtility.GetCurrentCultureValue("Heading9");

            // Levels outside 1–9, including negatives from outdenting level 1, give an empty
            // string, which IndentOutdentParagraph treats as "keep the style".
            switch (currentLevel)
            {
                case 1:
                    return headingLocal1;
                case 2:
                    return headingLocal2;
                case 3:
                    return headingLocal3;
                case 4:
                    return headingLocal4;
                case 5:
                    return headingLocal5;
                case 6:
                    return headingLocal6;
                case 7:
                    return headingLocal7;
                case 8:
                    return headingLocal8;
                case 9:
                    return headingLocal9;
                default:
                    return string.Empty;
            }
        }

        private void FoundHierarchyParagraph(string groupid, List<BaseContentControl> childFound, List<BaseContentControl> baseContentControls)
        {
            if (baseContentControls.Count > 0)
            {
                // Only the last child found is followed further. Example: A has children B1 and
                // B2, so the next step looks only for children of B2.
                var childrens = baseContentControls.FindAll(cc => cc.ParentId == groupid);
                if (childrens.Count > 0)
                {
                    childFound.AddRange(childrens);
                    this.FoundHierarchyParagraph(childrens.Last().GroupId, childFound, baseContentControls);
                }
            }
        }

        private void SetParent(List<BaseContentControl> selectedControls, BaseContentControl parentCotrol, bool indent, out bool ignoreChild)
        {
            // With no parent, an outdent clears the selection's parents and makes the last
            // selected control the parent of its same-level followers, and ignoreChild becomes
            // true; an indent does nothing.
            if (parentCotrol == null)
            {
                if (!indent)
                {
                    this.ResetParentId(selectedControls.ToList());
                    var lastOrDefault = selectedControls.LastOrDefault();
                    this.SetControlAsParent(lastOrDefault);
                    ignoreChild = true;
                }
                else
                {
                    ignoreChild = false;
                }

                return;
            }

            // A parent without an Element cannot be checked against the schema, so nothing
            // changes.
            if (parentCotrol.Element == null)
            {
                ignoreChild = false;
                return;
            }

            foreach (var selectedControl in selectedControls)
            {
                // The parent's complex type decides which selected controls may become its
                // children; disallowed ones keep their parent.
                if (parentCotrol.Element.ComplexType.AllowedChild(selectedControl.Element.ComplexType))
                {
                    string parentId;
                    if (!indent)
                    {
                        var previousCC = selectedControl.Control.Range.GoToPrevious(WdGoToItem.wdGoToHeading);
                        // On outdent a control without a heading above it, or whose heading
                        // paragraph has empty text, ends the whole method, so later selected
                        // controls are not changed.
                        if (previousCC == null || string.IsNullOrEmpty(previousCC.Paragraphs.First.Range.Text))
                        {
                            ignoreChild = false;
                            return;
                        }
                       ////if previous content control has expected parent, then level was normal
                        ////so blank became parent appropriately. if level is e.g. 1 and
                        ///// parent is 1.1 then previousCC expected control had level 2. which will
                        ////wrongly fix empty CC as parent if blank value not returned
                        parentId = previousCC.Paragraphs.First.Range.ListFormat.ListLevelNumber == 2 ? string.Empty : parentCotrol.GroupId;
                    }
                    else
                    {
                        // On indent a control already deeper in its list than the parent is
                        // skipped and keeps its current parent.
                        if (selectedControl.Control.Range.ListFormat.ListLevelNumber > parentCotrol.Control.Range.ListFormat.ListLevelNumber)
                        {
                            continue;
                        }

                        parentId = parentCotrol.GroupId;
                    }

                    selectedControl.ParentId = parentId;
                    // The new parent is copied to every control of the same group, and on indent
                    // the control's unselected children are moved up to that parent.
                    this.SetParentIdForSameGroupControls(selectedControl, parentId);
                    if (indent)
                    {
                        this.UpdateChilds(selectedControl, selectedControls);
                    }
                }
            }

            ignoreChild = false;
        }

        private void SetParentIdForSameGroupControls(BaseContentControl groupControl, string parentId)
        {
            // Every control in the repository sharing the group gets the same ParentId, so a group
            // always moves as one unit.
            this._repository.BaseContentControls.ForEach(baseCc =>
            {
                if (baseCc.GroupId == groupControl.GroupId)
                {
                    baseCc.ParentId = parentId;
                }
            });
        }

        /// <summary>
        /// Sets the parent for same group controls.
        /// </summary>
        /// <param name="groupControl">the control for which group has to be checked</param>
        /// <param name="parentControl">is the control which will be considered as parent</param>
        /// <param name="makeSub">bool value for whether sub heading</param>
        /// <param name="selectionRange">this range will be obtained from the word application selection in word context. firstofall word gives text </param>
        /// <returns>base content control list</returns>
        private List<BaseContentControl> SetParentForSameGroupControls(BaseContentControl groupControl, BaseContentControl parentControl, bool makeSub, Range selectionRange = null)
        {
            var sameGroupControls = new List<BaseContentControl>();
            var processedParents = new List<BaseContentControl>();

            // Table controls are re-parented first and collected in sameGroupControls, which later
            // steps use to avoid touching them again.
            this.SetParentForTableControls(groupControl, parentControl, makeSub, sameGroupControls);

            // By default the working set is every control of the current group that still has a
            // Word control.
            var validControls = this._repository.BaseContentControls.FindAll(baseCc => baseCc.Control != null&& groupControl != null && baseCc.GroupId == groupControl.GroupId);

            // below condition resolved in case of content ontrols are included in a series
            if (selectionRange != null)
            {
                var baseContentControls = this._repository.GetBaseContentControls(selectionRange);
                if (baseContentControls.Count > 1)
                {
                    var grpBaseCc = baseContentControls.GroupBy(cc => cc.GroupId);
                    // With several groups in the selection the working set becomes the selection's
                    // controls; a group whose parent is also selected, or was already set aside,
                    // is removed and kept unchanged. Example: group 6 under selected group 5 keeps
                    // parent 5 and only group 5 is re-parented.
                    if ((grpBaseCc).Count() > 1)
                    {
                        validControls = baseContentControls;

                        validControls.RemoveAll(sameGroupControls.Contains);

                        foreach (var baseCcGrp in grpBaseCc)
                        {
                            var baseContentControl = baseCcGrp.FirstOrDefault();
                            var parentId = baseContentControl.ParentId;

                            if (validControls.Exists(baseCc => baseCc.GroupId == parentId) || processedParents.Exists(baseCc => baseCc.GroupId == parentId))
                            {
                                var ccsToUpdate = validControls.FindAll(baseCc => baseCc.GroupId == baseContentControl.GroupId);
                                processedParents.AddRange(ccsToUpdate);

                                validControls.RemoveAll(baseCc => baseCc.GroupId == baseContentControl.GroupId);
                            }

                            this._repository.IsHeirarchyChanged = true;
                        }
                    }
                }
                else
                {
                    bool isHeadingLevel, isBulletLevel;
                    // isBulletLevel receives the outline-heading flag: an outline heading selected
                    // without any control extends the working set to the unbroken run of
                    // other-group controls in the current control's list.
                    var rangeParaLevel = ParagraphHeadingOrBulletLevel(selectionRange.Paragraphs.First, out isBulletLevel, out isHeadingLevel);

                    var rangeBaseContentControls = this._repository.GetBaseContentControls(selectionRange);
                    if (isBulletLevel && rangeBaseContentControls.Count == 0)
                    {
                        var listNonIdenticalLevel = this.FindListDifferentGroupControls(groupControl);
                        if (listNonIdenticalLevel != null && listNonIdenticalLevel.Count > 0)
                        {
                            validControls = listNonIdenticalLevel;

                            validControls.RemoveAll(sameGroupControls.Contains);
                        }
                    }
                }
            }

            // For list-formatted groups each group is handled as a unit: its old parent's controls
            // and its own are marked for XML regeneration, and the first qualifying control
            // re-parents the whole group through the repository.
            if (groupControl != null && groupControl.Control.Range.ListFormat.ListType != WdListType.wdListNoNumbering)
            {
                var grpBaseCc = from baseCc in validControls
                                group baseCc by baseCc.GroupId;

                foreach (var cc in grpBaseCc)
                {
                    var first = cc.FirstOrDefault();
                    if (first != null)
                    {
                        this._repository.BaseContentsForGroupId(first.ParentId).ForEach(bcc => bcc.IsXmlGenerated = false);
                    }

                    foreach (var baseCc in cc)
                    {
                        baseCc.IsXmlGenerated = false;

                        if (parentControl != null && parentControl.GroupId != baseCc.GroupId && baseCc.ParentId != parentControl.GroupId && makeSub)
                        {
                            // A control qualifies when it is in the current group or at the same
                            // list level as the current control, so deeper list items keep their
                            // own parents.
                            if (baseCc.GroupId == groupControl.GroupId || baseCc.Control.Range.ListFormat.ListLevelNumber == groupControl.Control.Range.ListFormat.ListLevelNumber)
                            {
                                this._repository.SetParentForSameGroup(baseCc, parentControl.GroupId);
                                sameGroupControls.AddRange(cc);

                                break;
                            }
                        }

                        if (!makeSub)
                        {
                            if (parentControl != null && baseCc.ParentId != parentControl.GroupId)
                            {
                                if (baseCc.GroupId == groupControl.GroupId || baseCc.Control.Range.ListFormat.ListLevelNumber == groupControl.Control.Range.ListFormat.ListLevelNumber)
                                {
                                    this._repository.SetParentForSameGroup(baseCc, parentControl.GroupId);
                                    sameGroupControls.AddRange(cc);

                                    break;
                                }
                            }
                            else
                            {
                                // On outdent with no parent, or when the group already points at
                                // the parent, the group's parent is cleared.
                                if (baseCc.GroupId == groupControl.GroupId || baseCc.Control.Range.ListFormat.ListLevelNumber == groupControl.Control.Range.ListFormat.ListLevelNumber)
                                {
                                    this._repository.SetParentForSameGroup(baseCc, string.Empty);
                                    sameGroupControls.AddRange(cc);

                                    break;
                                }
                            }
                        }
                    }

                    this._repository.IsHeirarchyChanged = true;
                }
            }

            // Groups already handled by the table step or the list loop are removed so the
            // per-control pass below does not change them again.
            validControls.RemoveAll(sameGroupControls.Contains);

            validControls.ForEach(
                basecC =>
                {
                    if (basecC != null)
                    {
                        basecC.IsXmlGenerated = false;
                        this._repository.IsHeirarchyChanged = true;
                        this._repository.BaseContentsForGroupId(basecC.ParentId).ForEach(bcc => bcc.IsXmlGenerated = false);
                    }

                    // Per-control pass: indent attaches each remaining control to the parent
                    // unless it is already there or in the parent's group; outdent either attaches
                    // to the parent or clears ParentId, and every outdent control is returned.
                    if (parentControl != null && parentControl.GroupId != basecC.GroupId && basecC.ParentId != parentControl.GroupId && makeSub)
                    {
                        basecC.ParentId = parentControl.GroupId;
                        sameGroupControls.Add(basecC);
                    }
                    else if (!makeSub)
                    {
                        if (parentControl != null && basecC.ParentId != parentControl.GroupId)
                        {
                            basecC.ParentId = parentControl.GroupId;
                        }
                        else
                        {
                            basecC.ParentId = string.Empty;
                        }

                        sameGroupControls.Add(basecC);
                    }

                    this._repository.IsHeirarchyChanged = true;
                });

            if (processedParents.Count > 0)
            {
                // The set-aside nested groups are returned too, so callers format them with the
                // rest even though their ParentId did not change.
                sameGroupControls.AddRange(processedParents);
            }

            return sameGroupControls;
        }

        private void SetParentForTableControls(BaseContentControl groupControl, BaseContentControl parentControl, bool makeSub, List<BaseContentControl> sameGroupControls)
        {
            if (groupControl != null && groupControl.Control.Range.Information[WdInformation.wdWithInTable])
            {
                // The whole table that holds the group control is scanned, not only the current
                // row.
                var range = groupControl.Control.Range.Tables[1].Range;
                var parentControls = new List<BaseContentControl>();

                var grpBaseCc = from baseCc in _repository.GetBaseContentControls(range)
                                orderby baseCc.StartRange
                                select baseCc;

                grpBaseCc.ToList().ForEach(baseCc =>
                {
                    // Controls are visited in document order, and one whose parent is an earlier
                    // control of this table keeps it. Example: A then B with B under A; on indent
                    // A moves under the new parent and B stays under A.
                    if (parentControl != null && parentControl.GroupId != baseCc.GroupId && baseCc.ParentId != parentControl.GroupId && makeSub && !parentControls.Exists(pControl => pControl.GroupId == baseCc.ParentId))
                    {
                        baseCc.ParentId = parentControl.GroupId;
                        sameGroupControls.Add(baseCc);
                    }
                    else if (!makeSub && !parentControls.Exists(pControl => pControl.GroupId == baseCc.ParentId))
                    {
                        baseCc.ParentId = parentControl != null ? parentControl.GroupId : string.Empty;
                        sameGroupControls.Add(baseCc);
                    }

                    // Every visited control is recorded, including ones left unchanged, so its
                    // in-table children are recognised later.
                    parentControls.Add(baseCc);

                    this._repository.IsHeirarchyChanged = true;
                });
            }
        }

        private void UpdateChilds(BaseContentControl parentControl, List<BaseContentControl> allSelectedControls)
        {
            if (parentControl == null)
            {
                return;
            }

            this._repository.BaseContentControls.ForEach(baseCc =>
            {
                // Called after the control's ParentId is set, so its unselected children move up
                // to that new parent. Example: C moved under P, so C's unselected child D now
                // points at P.
                if (baseCc != parentControl && baseCc.ParentId == parentControl.GroupId && !allSelectedControls.Contains(baseCc))
                {
                    baseCc.ParentId = parentControl.ParentId;
                }
            });
        }

        /// <summary>
        /// Resets the parent id.
        /// </summary>
        /// <param name="baseContentControls">The base content controls.</param>
        private void ResetParentId(List<BaseContentControl> baseContentControls)
        {
            var ccsToReset = new List<BaseContentControl>();
            foreach (var baseContentControl in baseContentControls)
            {
                // A control keeps its parent only if that parent is also in the list and the
                // control is a level-1 list item; all others have their whole group's ParentId
                // cleared.
                if (!baseContentControls.Exists(baseCc => baseCc.GroupId == baseContentControl.ParentId && baseContentControl.Control.Range.ListFormat.ListType != WdListType.wdListNoNumbering && baseContentControl.Control.Range.ListFormat.ListLevelNumber == 1))
                {
                    ccsToReset.Add(baseContentControl);
                }
            }

            ccsToReset.ForEach(baseCc =>
            {
                baseCc.ParentId = string.Empty;
                this._repository.BaseContentControls.FindAll(cC => cC.GroupId == baseCc.GroupId).ForEach(siblingCc => { siblingCc.ParentId = string.Empty; });
            });
        }

        private void SetControlAsParent(BaseContentControl parentControl)
        {
            if (this._repository == null || parentControl == null)
            {
                return;
            }

            // The first control, in repository order, at a shallower list level that starts after
            // the parent ends marks where the parent's run of followers stops.
            BaseContentControl nextControl = this._repository.BaseContentControls.Find(
                delegate(BaseContentControl baseCc)
                {
                    return baseCc != null && (baseCc.Control.Range.ListFormat.ListLevelNumber < parentControl.Control.Range.ListFormat.ListLevelNumber && baseCc.Control.Range.Start > parentControl.Control.Range.End);
                });

            List<BaseContentControl> baseContentControls;

            if (nextControl != null)
            {
                baseContentControls = this._repository.BaseContentControls.FindAll(
                    delegate(BaseContentControl baseCc)
                        {
                            // Every other control at the parent's list level that ends before that
                            // boundary becomes its child. Example: parent at level 2 spanning
                            // 100–120 and a level-1 control at 300, so level-2 controls ending
                            // before 300 adopt the parent.
                            return baseCc != parentControl && baseCc.Control.Range.ListFormat.ListLevelNumber == parentControl.Control.Range.ListFormat.ListLevelNumber && baseCc.Control.Range.End < nextControl.Control.Range.Start;
                        });
            }
            else
            {
                baseContentControls = this._repository.BaseContentControls.FindAll(
                    delegate(BaseContentControl baseCc)
                        {
                            // With no shallower control after it, every same-level control
                            // starting after the parent becomes its child.
                            return baseCc != parentControl && baseCc.Control.Range.ListFormat.ListLevelNumber == parentControl.Control.Range.ListFormat.ListLevelNumber && baseCc.Control.Range.Start > parentControl.Control.Range.Start;
                        });
            }

            baseContentControls.ForEach(
                delegate(BaseContentControl baseCc)
                    {
                        baseCc.ParentId = parentControl.GroupId;
                    });
        }

        private void ResetParentId(BaseContentControl baseContentControl)
        {
            if (baseContentControl == null)
            {
                return;
            }

            // Clears the parent of this single control only; other controls of its group keep
            // theirs.
            baseContentControl.ParentId = string.Empty;
        }
    }
}
