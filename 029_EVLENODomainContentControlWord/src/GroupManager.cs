/*
 * Assigns group ids and parent ids to Word content controls, so that controls for one occurrence
 * of a schema element share a group number and point at the group of their enclosing element. For
 * a single DataContextTag, position in the document is used: the nearest matching control, table
 * rows and columns, and list levels. For lists of applied or imported controls, the
 * comma-separated ControlTag is used, where field 2 is the control's own id and field 3 its
 * parent's id. Fresh group numbers come from GetMaxGroup, which is the highest numeric GroupId
 * among non-deleted entries of EvlenoProperty.ContentControls plus one. Results are written back
 * to the tag's nullable GroupId and ParentId, or to each control's string GroupId and ParentId.
 */
using Microsoft.Office.Interop.Word;
using System.Collections.Generic;
using System.Linq;
using System;
using SmartWordInterface;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using EVLENO.XSD;
using System.Xml.Linq;
using EVLENO.Domain.ContentControl.Xml;

namespace EVLENO.Domain.ContentControl.Word
{
    /// <summary>
    /// Holds no state of its own; every method reads and writes the tags, controls and repository
    /// passed in.
    /// </summary>
    public class GroupManager
    {
        /// <summary>
        /// Finds the parent group in two stages. First it matches schema codes: it keeps
        /// non-deleted XML entries of another group whose XsdTag contains the parent code but not
        /// the group code and has the same hyphen count as the group code, then takes the nearest
        /// one that starts before the tag. If that gives nothing, it falls back to the document
        /// layout, which is checked against the previous table row.
        /// </summary>
        public static void SetParentId(DataContextTag dataContextTag)
        {
            // Null input, or a repository that is not a ContentControlRepository, leaves the tag
            // unchanged.
            if (dataContextTag == null) return;
            var contentControlRepository = dataContextTag.Repository as ContentControlRepository;
            if (contentControlRepository == null) return;
            var evlenoProps = contentControlRepository.EvlenoProperty;

            string groupCode = dataContextTag.GetGroupCode();
            string parentCode = dataContextTag.GetParentCode();

            // The hyphen count works as a depth check: a group code with two hyphens only accepts
            // XsdTags that also have exactly two hyphens.
            int groupCount = groupCode.Count(chr => chr.Equals('-'));
            // Comparing against the tag's own GroupId string keeps its own group out of the
            // candidates; a tag without a GroupId yields an empty string, so no numbered group is
            // excluded.
            var expectedParentContentControls = evlenoProps.ContentControls.FindAll(cc => (cc.XsdTag != null && (cc.XsdTag.Contains(parentCode) && !cc.XsdTag.Contains(groupCode))) && ((cc.XsdTag.Count(chr => chr.Equals('-'))) == groupCount) && cc.GroupId != dataContextTag.GroupId.ToString() && !cc.Deleted);

            if (expectedParentContentControls.Count > 0)
            {
                // The helper returns 0 when no candidate starts before the tag, and 0 is turned
                // into null here so that the layout fallback below still runs.
                int id = GetMostImidiateParentControlId(expectedParentContentControls, contentControlRepository, dataContextTag.Range);
                dataContextTag.ParentId = id > 0 ? (int?)id : null;
            }

            if (!dataContextTag.ParentId.HasValue)
            {
                // This can set ParentId from preceding controls by list level and table position,
                // or leave it null.
                SetParentIdForDocumentStructure(dataContextTag);

                // While controls are being recorded this consistency check is skipped; otherwise a
                // tag in a table row inherits an empty parent from the previous row.
                if (!contentControlRepository.RecordingControls)
                {
                    if (dataContextTag.ParentId.HasValue && dataContextTag.Range.Information[WdInformation.wdWithInTable])
                    {
                        // The end-row number is 1-based, so with the tag ending in row 3 the
                        // previous row read below is Rows[2]; a tag in row 1 has no previous row
                        // and keeps its parent.
                        int endRowNumber = dataContextTag.Range.Information[WdInformation.wdEndOfRangeRowNumber];

                        if (endRowNumber > 1)
                        {
                            var row = dataContextTag.Range.Tables[1].Rows[endRowNumber - 1];//get Previous Row
                            if (row == null) return;
                            // Picks the control in the previous row whose parent element has the
                            // same XsdTag string as the tag's parent element; if that control has
                            // no parent, the new tag is made parentless too, so the rows agree.
                            BaseContentControl baseCc = contentControlRepository.GetBaseContentControls(row.Range).Find(bcc => bcc.Element.ParentElement.XsdTag.TagString == dataContextTag.Element.ParentElement.XsdTag.TagString);
                            if (baseCc != null && string.IsNullOrEmpty(baseCc.ParentId))// for validation Purpose
                                dataContextTag.ParentId = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes the layout-based candidates from GetPreviousContentControls and drops those of the
        /// tag's own group. It accepts the first one, from the latest-ending backwards, whose
        /// parent element lists a sub-element of the same type as the tag's parent element and
        /// whose GroupId parses as an integer. If nothing qualifies, ParentId is left as it was.
        /// </summary>
        public static void SetParentIdForDocumentStructure(DataContextTag dataContextTag)
        {
            List<BaseContentControl> previousContentControls = GetPreviousContentControls(dataContextTag);
            if (previousContentControls == null) return;
            List<BaseContentControl> bcs = previousContentControls.FindAll(baseCc => baseCc.GroupId != dataContextTag.GroupId.ToString());
            if (bcs.Count == 0) return;
            // Descending EndRange makes the candidate closest before the tag win when several
            // qualify.
            foreach (var sameParentElementBC in bcs.OrderByDescending(baseCc => baseCc.EndRange))
            {
                int parentId;

                if (sameParentElementBC.Element.ParentElement.SubElements.Find(elem => elem.Type == dataContextTag.Element.ParentElement.Type) != null && int.TryParse(sameParentElementBC.GroupId, out parentId))
                {
                    dataContextTag.ParentId = parentId;
                    return;
                }
            }
        }

        /// <summary>
        /// Sets parents for controls just applied from an XML group element. First, a sibling
        /// element whose name is one of the language pack's list names ties all applied controls to
        /// the cached control whose SysRef id equals that element's text. Then, when the applied
        /// controls span more than one group, each nested group is pointed at the group named by
        /// field 3 of its first control's tag.
        /// </summary>
        public static void SetParent(List<BaseContentControl> appliedControls, ContentControlRepository repository, XElement groupXElement)
        {
            var controlsParentList = new Dictionary<string, BaseContentControl>();
            // Returns with nothing changed when there is no repository, no applied controls or no
            // XML element.
            if (repository == null || appliedControls.Count == 0 || groupXElement == null) return;

            if (groupXElement.Parent != null)
            {
                // Both sides are lowercased, so the list element is found regardless of the case
                // of its name.
                var listid = EVLENO.Utility.LanguagePack.GetList(EVLENO.Utility.MyField.List).Select(x => x.ToLower()).Distinct().ToList();
                var listform = groupXElement.Parent.Elements().ToList().Find(elem => listid.Contains(elem.Name.LocalName.ToLower()));
                if (listform != null)
                {
                    var val = listform.Value;
                    if (!string.IsNullOrEmpty(val))
                    {
                        // Only non-deleted cached controls are searched, and the first one
                        // carrying a matching SysRef id decides the list parent.
                        var listcc = repository.CachedControlsForImportProcess().FindAll(cc => !cc.Deleted).Find(cc => cc != null && cc.MetaInfo.SysRef.Exists(sysref => sysref.Id == val));

                        if (listcc != null)
                        {
                            foreach (var cc in appliedControls)
                            {
                                cc.ParentId = listcc.GroupId;
                            }
                        }
                    }
                }
            }

            var appliedControlsGrouped = appliedControls.GroupBy(cC => cC.GroupId);
            // With a single group there is no inner nesting to resolve, so any list parent set
            // above stays as it is.
            if (appliedControlsGrouped.Count() == 1) return;

            // Maps field 2 of each tag to the first control that carries it; later controls with
            // the same id are ignored. A tag "x,y,17,5" registers under "17".
            foreach (var cc in appliedControls)
            {
                var controlTag = cc.ControlTag.Split(',');
                if (controlTag.Length > 2)
                {
                    string tag = controlTag[2];
                    if (!controlsParentList.ContainsKey(tag))
                        controlsParentList.Add(tag, cc);
                }
            }

            // The group element is looked up by the absolute XPath of the XML element, so it
            // describes the outer group and not any nested one.
            Element groupElement = repository.EvlenoSchema.GetElementByXpathNew(groupXElement.GetAbsoluteXPath(), false);

            foreach (var groupControls in appliedControlsGrouped)
            {
                var firstControl = groupControls.FirstOrDefault();
                if (firstControl != null)
                {
                    Element firstElement = repository.EvlenoSchema.GetElementByXsdTag(firstControl.XsdTag);
                    // A group whose first control's element has the outer group's type is the
                    // outer group itself and keeps the parent set above; only nested groups are
                    // re-parented.
                    if (firstElement != null && firstElement.ComplexType != groupElement.Type)
                    {
                        var controlTag = firstControl.ControlTag.Split(',');
                        if (controlTag.Length > 3)
                        {
                            // Field 3 names the parent: for "x,y,17,5" the parent key is "5", and
                            // every control sharing the first control's GroupId gets the GroupId
                            // of the control registered under "5".
                            string parentTag = controlTag[3];

                            BaseContentControl parentControl;
                            controlsParentList.TryGetValue(parentTag, out parentControl);
                            if (parentControl != null)
                            {
                                appliedControls.FindAll(baseCc => baseCc.GroupId == firstControl.GroupId).ForEach(cC =>
                                {
                                    cC.ParentId = parentControl.GroupId;
                                });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives every bucket of related controls a fresh group number. Buckets are formed by field
        /// 2 of ControlTag. A control whose tag has fewer than three fields borrows the split tag
        /// of the first control in the list that has one, and so joins that bucket. When no control
        /// has such a field at all, the controls are bucketed by ParentXsdTag instead. Each
        /// bucket's controls get GetMaxGroup of their repository as a string.
        /// </summary>
        public static void SetGroupId(List<BaseContentControl> contentControls)
        {
            var t = LoggingHelper.LogOperationStart(typeof(GroupManager), "SetGroupId");
            if (contentControls == null || contentControls.Count == 0)
                return;

            var controlIdMap = new Dictionary<string, List<BaseContentControl>>();
            foreach (var cc in contentControls)
            {
                // Errors are caught per control, so one bad tag only drops that control from the
                // buckets; the exception goes to the console.
                try
                {
                    var ccTagSplit = cc.ControlTag.Split(',');

                    if (ccTagSplit.Length <= 2)
                    {
                        // With tags "a,b" and "a,b,9" in the list, the first control borrows
                        // "a,b,9" and lands in bucket "9".
                        var validCC = contentControls.FindAll(con => con.ControlTag.Split(',').Length > 2).FirstOrDefault();
                        if (validCC != null)
                            ccTagSplit = validCC.ControlTag.Split(',');
                        else
                            continue;
                    }

                    var controlId = ccTagSplit[2];
                    if (controlIdMap.ContainsKey(controlId))
                        controlIdMap[controlId].Add(cc);
                    else
                        controlIdMap.Add(controlId, new List<BaseContentControl> { cc });
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }

            // This path runs only when no control had a third tag field, since otherwise every
            // control lands in some bucket.
            if (controlIdMap.Count == 0)
            {
                // Ordering by StartRange before grouping keeps each bucket in document order, and
                // the buckets follow the order of their first control.
                var sortedControls =
                    contentControls.OrderBy(baseCc => baseCc.StartRange).GroupBy(baseCc => baseCc.ParentXsdTag);

                foreach (var bcs in sortedControls)
                {
                    var firstControl = bcs.FirstOrDefault();
                    if (firstControl == null) continue;
                    var repository = firstControl.Repository;
                    if (repository == null) continue;
                    // The max group is recomputed for each bucket, but nothing here assigns to the
                    // properties before the next read. Whether buckets get distinct numbers
                    // therefore depends on MetaInfo.GroupId being reflected in
                    // evlenoProps.ContentControls.
                    var maxGroupId = GetMaxGroup(repository.EvlenoProperty);
                    if (!maxGroupId.HasValue) continue;
                    foreach (var bc in bcs)
                        bc.MetaInfo.GroupId =
                            maxGroupId.ToString();
                }
            }
            else
            {
                // Each id bucket gets its number separately; a bucket whose repository or
                // properties are missing keeps its old GroupId.
                foreach (var kvp in controlIdMap)
                {
                    var firstControl = kvp.Value.FirstOrDefault();
                    if (firstControl == null) continue;
                    var repository = firstControl.Repository;
                    if (repository == null) continue;
                    var evlenoProps = repository.EvlenoProperty;
                    if (evlenoProps == null) continue;
                    // The flag is left off, so LastUniqueMax is neither read nor updated here.
                    var maxGroupId = GroupManager.GetMaxGroup(evlenoProps);
                    if (!maxGroupId.HasValue) continue;
                    foreach (var bc in kvp.Value)
                        bc.MetaInfo.GroupId =
                            maxGroupId.ToString();
                }
            }
            EVLENO.Utility.LoggingHelper.LogOperationEnd(typeof(GroupManager), t, "SetGroupId");
        }


        /// <summary>
        /// Re-links parents from the tags alone. Controls are bucketed by field 2, and those with
        /// fewer than three fields are skipped. For each bucket, field 3 of its first control names
        /// the parent bucket, and every control in the bucket takes the GroupId of that parent
        /// bucket's first control. Example: tags "a,b,3,1" and "a,b,1" put the controls of bucket
        /// "3" under the group of bucket "1". A parent id with no bucket leaves ParentId untouched.
        /// </summary>
        public static void SetParent(List<BaseContentControl> baseContentControls)
        {
            var controlIdMap = new Dictionary<string, List<BaseContentControl>>();
            foreach (var bc in baseContentControls)
            {
                var ccTagSplit = bc.ControlTag.Split(',');
                if (ccTagSplit.Length <= 2) continue;
                var controlId = ccTagSplit[2];
                if (controlIdMap.ContainsKey(controlId))
                    controlIdMap[controlId].Add(bc);
                else
                    controlIdMap.Add(controlId, new List<BaseContentControl> { bc });
            }

            foreach (var kvp in controlIdMap)
            {
                var baseCC = kvp.Value.FirstOrDefault();

                if (baseCC != null)
                {
                    var ccTagSplit = baseCC.ControlTag.Split(',');

                    if (ccTagSplit.Length <= 3) continue;
                    var parentControlId = ccTagSplit[3];
                    if (controlIdMap.ContainsKey(parentControlId))
                    {
                        var mapValue = controlIdMap[parentControlId];
                        var firstParentControl = mapValue.FirstOrDefault();
                        if (firstParentControl != null)
                        {
                            kvp.Value.ForEach(baseCc => baseCc.ParentId = firstParentControl.GroupId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects layout candidates for a tag's parent and tries them in order. The first is
        /// earlier list items outside tables at a lower list level, whose group is not entirely
        /// inside tables. For an unbulleted tag in a table, it is any earlier control whose group
        /// has a member outside tables. Next come earlier numbered controls in the same table cell
        /// position at a lower list level. Last come earlier controls in the same row to the left.
        /// It returns the first non-empty set, or null.
        /// </summary>
        private static List<BaseContentControl> GetPreviousContentControls(DataContextTag dataContextTag)
        {
            var range = dataContextTag.Range;
            var contentControlRepository = dataContextTag.Repository as ContentControlRepository;
            if (contentControlRepository == null) return null;
            var controlContext = new ControlContext();
            bool insideTable = controlContext.InsideTable(range);
            bool isBulleted = controlContext.IsBulleted(range);
            if (!insideTable && isBulleted)
            {
                // A lower ListLevelNumber marks an outer list level, so a level-1 item can be the
                // parent of a level-2 item but not of another level-1 item.
                var pc = contentControlRepository.BaseContentControls.FindAll(baseCc =>
                    baseCc.EndRange < range.Start &&
                    baseCc.Control.Range.ListFormat.ListType !=
                    WdListType.wdListNoNumbering && !IsAllGroupInsideTable(baseCc, contentControlRepository) &&
                    baseCc.Control.Range.ListFormat.ListLevelNumber < range.ListFormat.ListLevelNumber);
                if (pc.Count > 0)
                    return pc;
            }
            if (insideTable)
            {
                if (!isBulleted)
                {
                    var pc =
                        contentControlRepository.BaseContentControls.FindAll(
                            bcc => FindPrevouisNonTabledControl(bcc, dataContextTag));
                    if (pc.Count > 0)
                        return pc;
                }
                // Row and column come from the start of the tag's range, while the candidate tests
                // below compare them with the end of each candidate's range.
                int rowNumber = range.Information[WdInformation.wdStartOfRangeRowNumber];
                int colNumber = range.Information[WdInformation.wdStartOfRangeColumnNumber];
                var table = range.Tables[1];

                var previousContentControls =
                    contentControlRepository.BaseContentControls.FindAll(
                        baseCc =>
                            FindSameColumnControls(baseCc, range, table, rowNumber, colNumber));
                if (previousContentControls.Count != 0)
                {
                    var prevTableControls = new List<BaseContentControl>();
                    // Candidates are visited from the latest-ending backwards, so the returned
                    // list keeps that order.
                    foreach (var bc in previousContentControls.OrderByDescending(baseCc => baseCc.EndRange))
                    {
                        if (bc.Control.Range.ListFormat.ListLevelNumber < range.ListFormat.ListLevelNumber)
                            prevTableControls.Add(bc);
                    }
                    if (prevTableControls.Count > 0)
                        return prevTableControls;
                }

                // As the last resort inside a table, controls in earlier columns of the row where
                // the tag starts are returned.
                var previousColoumnSameRowControls = contentControlRepository.BaseContentControls.FindAll(
                    baseCc => FindPreviousColoumnSameRowControls(baseCc, range, table, rowNumber, colNumber));
                if (previousColoumnSameRowControls.Count > 0) return previousColoumnSameRowControls;
            }
            return null;
        }


        /// <summary>
        /// True for a control that ends before the tag, lies in the same table, ends in the tag's
        /// start row and ends in a column to the left of the tag's start column.
        /// </summary>
        private static bool FindPreviousColoumnSameRowControls(BaseContentControl baseCc, Range range, Table table, int rowNumber, int colNumber)
        {
            return (baseCc.EndRange < range.Start && (baseCc.Control.Range.ListFormat.ListType != WdListType.wdListNoNumbering || baseCc.Control.Range.ListFormat.ListType == WdListType.wdListNoNumbering)
                             && (bool)baseCc.Control.Range.Information[WdInformation.wdWithInTable] && baseCc.Control.Range.Tables[1] == table && baseCc.Control.Range.Information[WdInformation.wdEndOfRangeRowNumber] == rowNumber && baseCc.Control.Range.Information[WdInformation.wdEndOfRangeColumnNumber] < colNumber);
        }

        /// <summary>
        /// True for a numbered control that ends before the tag, in the same table, row and column
        /// where the tag starts.
        /// </summary>
        private static bool FindSameColumnControls(BaseContentControl baseCc, Range range, Table table, int rowNumber, int colNumber)
        {
            return baseCc.EndRange < range.Start && baseCc.Control.Range.ListFormat.ListType != WdListType.wdListNoNumbering &&
                    (bool)baseCc.Control.Range.Information[WdInformation.wdWithInTable] && baseCc.Control.Range.Tables[1] == table && baseCc.Control.Range.Information[WdInformation.wdEndOfRangeRowNumber] == rowNumber && baseCc.Control.Range.Information[WdInformation.wdEndOfRangeColumnNumber] == colNumber;
        }

        /// <summary>
        /// True for a control that ends before the tag and whose group has at least one member
        /// outside a table.
        /// </summary>
        private static bool FindPrevouisNonTabledControl(BaseContentControl baseContentControl, DataContextTag dataContextTag)
        {
            var contentControlRepository = dataContextTag.Repository as ContentControlRepository;
            if (baseContentControl.EndRange < dataContextTag.Range.Start &&
                       (baseContentControl.Control.Range.ListFormat.ListType != WdListType.wdListSimpleNumbering ||
                        (baseContentControl.Control.Range.ListFormat.ListType == WdListType.wdListSimpleNumbering)))
            {
                return !IsAllGroupInsideTable(baseContentControl, contentControlRepository);
            }
            return false;
        }

        /// <summary>
        /// True when every repository control with the same GroupId reports being inside a table;
        /// the callers pass controls taken from the same repository, so the list contains at least
        /// the control itself.
        /// </summary>
        private static bool IsAllGroupInsideTable(BaseContentControl baseContent, ContentControlRepository repository)
        {
            return repository.BaseContentControls.FindAll(baseCc => baseContent.GroupId == baseCc.GroupId).TrueForAll(baseCc => baseCc.Control.Range.Information[WdInformation.wdWithInTable]);
        }

        /// <summary>
        /// Chooses the group for a newly tagged element. A simple or untyped element tries to join
        /// an existing group of its parent's type: it collects the candidate XML entries and base
        /// controls, groups them by GroupId, and picks the control nearest to the tag's start. It
        /// joins that group only when no other group's control lies in between. Otherwise, and
        /// always for complex types, it gets a new number from GetMaxGroup.
        /// </summary>
        public static void SetGroupId(DataContextTag dataContextTag)
        {
            if (dataContextTag == null) return;
            string elementCode = dataContextTag.ElementCode;
            var type = dataContextTag.Element.Type;
            var contentControlRepository = dataContextTag.Repository as ContentControlRepository;
            if (contentControlRepository == null || contentControlRepository.BaseContentControls == null) return;
            var evlenoProps = contentControlRepository.EvlenoProperty;
            if (type == null || type is SimpleType)
            {
                int controlRangeStart = dataContextTag.Range.Start;

                int endRowNumber = -1;
                bool isInTable = dataContextTag.Range.InsideTable();
                Table table = null;
                // Table handling applies only when the tag is not inside another content control.
                isInTable = dataContextTag.Range.ParentContentControl == null && isInTable;

                if (isInTable)
                {
                    endRowNumber = dataContextTag.Range.Information[WdInformation.wdEndOfRangeRowNumber];
                    table = dataContextTag.Range.Tables[1];
                    if (table.Rows.Count > endRowNumber)
                    {
                        Row prevRow = null;
                        try
                        {
                            prevRow = table.Rows[endRowNumber];
                        }
                        catch
                        {
                        }
                        int cellNumber = dataContextTag.Range.Information[WdInformation.wdEndOfRangeColumnNumber];
                        if (cellNumber > 1 && prevRow != null)
                        {
                            Cell cell = prevRow.Cells[cellNumber - 1];
                            bool isFirstColumn = false;
                            try { isFirstColumn = cell.Column.IsFirst; }
                            catch (Exception ex) { LoggingHelper.LogDebug(typeof(GroupManager), ex.Message); }
                            catch { }
                        }
                    }

                }

                string groupCode = dataContextTag.GetGroupCode();
                int groupCount = elementCode.Count(chr => chr.Equals('-'));
                // Element codes with the same hyphen depth as elementCode that start with the
                // group code count as members, together with base controls whose element's complex
                // type is the group element's type.
                Element elt = contentControlRepository.EvlenoSchema.GetElementByXsdTag(groupCode);
                var bccInGroup = contentControlRepository.BaseContentControls.FindAll(bcc => bcc.Element.ComplexType == elt.Type).Select(bcc => bcc.MetaInfo).ToList();
                // IndexOf equal to 0 means the XsdTag starts with the group code; mere containment
                // elsewhere in the string is not enough.
                var xccInGroup = evlenoProps.ContentControls.FindAll(xmlCc => !xmlCc.Deleted).FindAll(xmlCc => (xmlCc.XsdTag != null && (xmlCc.XsdTag.Contains(groupCode) && xmlCc.XsdTag.IndexOf(groupCode) == 0) && ((xmlCc.XsdTag.Count(ch => ch.Equals('-'))) == groupCount)));
                xccInGroup.AddRange(bccInGroup);

                var grouped = xccInGroup.GroupBy(xmlcc => xmlcc.GroupId);
                string closeGroupId = string.Empty;
                string closeParentId = string.Empty;
                var diff = -1;
                BaseContentControl closeBaseCc = null;

                foreach (var group in grouped)
                {
                    // Counts how many entries of this group already carry exactly this element
                    // code.
                    int matchedGroup = group.Count(cc => cc.XsdTag == elementCode);
                    if (matchedGroup > 0)
                    {
                        var matchedGroupControl = group.FirstOrDefault(cc => cc != null && cc.XsdTag == elementCode);
                        if (!contentControlRepository.Contains(matchedGroupControl.Id) && !contentControlRepository.Contains(matchedGroupControl.Id))
                            continue;

                        BaseContentControl sdt = contentControlRepository[matchedGroupControl.Id];
                        if (sdt.Element == null) continue;
                        // A group that already holds this element can take another only while the
                        // count is below MaxOccur and the type has no tabular-columns app info.
                        // Even then, the paragraph before the tag must contain a control with the
                        // same XsdTag, so only a run of consecutive repeats is extended. Full
                        // groups are skipped.
                        bool setmaxoccurValidation = sdt.Element.MaxOccur > matchedGroup && sdt.Element.Type != null && string.IsNullOrEmpty(sdt.Element.Type.AppInfoTabularColumns);
                        if (setmaxoccurValidation)
                        {
                            Range prevRange = dataContextTag.Range.Previous(WdUnits.wdParagraph);
                            if (prevRange != null && (prevRange.ContentControls.Count <= 0 || !contentControlRepository.GetBaseContentControls(prevRange.ContentControls).Exists(cc => cc.XsdTag == sdt.XsdTag)))
                                continue;
                        }
                        if (!setmaxoccurValidation) continue;
                    }


                    foreach (var cc in group)
                    {
                        if (!contentControlRepository.Contains(cc.Id)) continue;
                        var baseCc = contentControlRepository[cc.Id];
                        if (baseCc == null) continue;
                        int endRange = baseCc.EndRange;
                        int startRange = baseCc.StartRange;

                        // A candidate is skipped when some non-deleted control starts after the
                        // tag and ends by the candidate's start, meaning another control sits
                        // between the tag and a following candidate.
                        if (contentControlRepository.BaseContentControls.FindAll(baseCc1 => !baseCc1.Deleted).FindAll(baseCc1 => baseCc1.Control != null && (baseCc1.Control.Range.Start > controlRangeStart && baseCc1.Control.Range.End <= startRange)).Count > 0)
                            continue;
                        // Distance is measured from the candidate's end to the tag's start. With
                        // the tag starting at 100, a candidate ending at 120 scores 20 and one
                        // ending at 90 scores -10, which is negated to 10, so the earlier one
                        // wins.
                        int nearDiff = endRange - controlRangeStart;
                        nearDiff = nearDiff < 0 ? (~nearDiff) + 1 : nearDiff; /* gets Two's complement for negative number in case of expected Control which is in next line*/
                        // A negative diff means no candidate has been scored yet, so the first
                        // distance seen becomes the baseline.
                        diff = diff < 0 ? nearDiff : diff;

                        // Using <= lets a later-visited candidate replace an equally distant
                        // earlier one.
                        if (nearDiff <= diff)
                        {
                            diff = nearDiff;
                            closeGroupId = baseCc.GroupId;
                            closeParentId = baseCc.ParentId;
                            closeBaseCc = baseCc;
                        }
                    }
                }
                int id;
                int closeParentIdInt;
                // Failed parses leave 0, and a group id of 0 counts as no match, so a fresh group
                // is assigned below.
                int.TryParse(closeGroupId, out id);
                int.TryParse(closeParentId, out closeParentIdInt);
                if (id > 0)
                {

                    List<Xml.ContentControl> lcc = evlenoProps.ContentControls.FindAll(xmlCc => !xmlCc.Deleted);
                    // The match is dropped if another group's control starts between the chosen
                    // control's end and the tag's start, because the tag no longer continues that
                    // group.
                    if (!SmartDocsContentControlExistsBetweenRanges(controlRangeStart, closeBaseCc, contentControlRepository, lcc))
                    {
                        dataContextTag.GroupId = id;
                        dataContextTag.ParentId = closeParentIdInt > 0 ? (int?)closeParentIdInt : null;
                    }
                }

                // Reached when no candidate matched or the match was rejected; the tag then opens
                // a new group.
                if (!dataContextTag.GroupId.HasValue)
                    GetMaxGroup(dataContextTag, evlenoProps);

            }
            else
                GetMaxGroup(dataContextTag, evlenoProps);
        }

        /// <summary>
        /// Reports whether any listed XML control maps to a base control of another group that
        /// starts after closeBaseCc ends and before the tag starts. Entries with no base control in
        /// the repository are ignored. Empty input or a missing closeBaseCc gives false.
        /// </summary>
        private static bool SmartDocsContentControlExistsBetweenRanges(int controlRangeStart, BaseContentControl closeBaseCc, ContentControlRepository contentControlRepository, List<Xml.ContentControl> contentControls)
        {
            if (contentControls == null || contentControls.Count == 0) return false;
            if (closeBaseCc == null) return false;
            bool exist = false;
            contentControls.ForEach(contentControl =>
            {
                var baseCc = contentControlRepository[contentControl.Id];
                if (baseCc != null && (baseCc.StartRange > closeBaseCc.EndRange && baseCc.StartRange < controlRangeStart && !baseCc.GroupId.Equals(closeBaseCc.GroupId) && baseCc.Id != closeBaseCc.Id))
                {
                    exist = true;
                }
            });
            return exist;
        }

        /// <summary>
        /// Writes a fresh group number onto the tag. An empty list gives 1. Otherwise it is the
        /// largest numeric GroupId plus one, where deleted or non-numeric entries count as 0. For
        /// "3", "7", a deleted "9" and "x", the result is 8. LastUniqueMax is not consulted here.
        /// </summary>
        private static void GetMaxGroup(DataContextTag dataContextTag, EVLENOProperties evlenoProperties)
        {
            int maxGroupId;
            int groupId;
            if (evlenoProperties.ContentControls.Count == 0)
            {
                dataContextTag.GroupId = 1;
            }
            else
            {
                int maxControlId = evlenoProperties.ContentControls.Max(contentControl =>
                {
                    if (contentControl.Deleted || !int.TryParse(contentControl.GroupId, out groupId))
                        return 0;

                    return groupId;
                });

                maxGroupId = maxControlId + 1;
                dataContextTag.GroupId = maxGroupId;
            }
        }

        /// <summary>
        /// Returns the same next number as the tag overload, or null when there are no properties;
        /// an empty list gives 1. With generateUniqueMax, the result is pushed past LastUniqueMax
        /// and stored there. If the max is 7 and LastUniqueMax is 10, it returns 11 and stores 11,
        /// so repeated calls keep increasing even before new entries are added.
        /// </summary>
        public static int? GetMaxGroup(EVLENOProperties evlenoProperties, bool generateUniqueMax = false)
        {
            if (evlenoProperties == null) return null;
            int maxGroup;
            int maxControlId;
            if (evlenoProperties.ContentControls.Count == 0)
            {
                maxControlId = 0;
            }
            else
            {
                maxControlId = evlenoProperties.ContentControls.Max(contentControl =>
                {
                    int groupId;
                    if (contentControl.Deleted || !int.TryParse(contentControl.GroupId, out groupId))
                        return 0;

                    return groupId;
                });
            }
            maxGroup = maxControlId + 1;
            if (generateUniqueMax)
            {
                if (evlenoProperties.LastUniqueMax >= maxGroup)
                    maxGroup = evlenoProperties.LastUniqueMax + 1;
                evlenoProperties.LastUniqueMax = maxGroup;
            }

            return maxGroup;
        }


        /// <summary>
        /// Finds the candidate that starts closest before the tag. Each candidate found in the
        /// repository and starting before the tag is keyed by its distance, tag start minus
        /// candidate start, and the smallest key wins. Its GroupId must be an integer string, since
        /// int.Parse is used. When no candidate starts before the tag, 0 is returned.
        /// </summary>
        private static int GetMostImidiateParentControlId(IEnumerable<Xml.ContentControl> expectedParentContentControls, ContentControlRepository contentControlRepository, Range controlRange)
        {
            if (expectedParentContentControls == null) return 0;
            var diffMap = new Dictionary<int, BaseContentControl>();
            foreach (Xml.ContentControl parent in expectedParentContentControls)
            {
                BaseContentControl baseParentControl = contentControlRepository[parent.Id];
                if (baseParentControl != null)
                {
                    int parentStart = baseParentControl.StartRange;
                    if (parentStart < controlRange.Start)
                    {
                        int diff = controlRange.Start - parentStart;
                        diffMap.Add(diff, baseParentControl);
                    }
                }
            }

            int minDiff = diffMap.Keys.Count > 0 ? diffMap.Keys.ToList().Min() : 0;
            // Every stored distance is positive, so 0 here only means the map was empty.
            if (minDiff <= 0) return 0;
            int groupId = int.Parse(diffMap[minDiff].GroupId);
            return groupId;
        }

        /// <summary>
        /// Wraps the controls of one group, ordered by start, and answers layout questions about
        /// them. In GetPreviousContentControls it is created empty and only its range helpers,
        /// which read no fields, are used.
        /// </summary>
        private class ControlContext
        {
            private BaseContentControl _firstControl;
            private BaseContentControl _lastControl;

            private Microsoft.Office.Interop.Word.Range _headingRange;
            private List<BaseContentControl> _baseContentControls;
            private bool? _isTabularList = null;
            private bool? _isFormStyleTable = null;
            private bool? _isNonTableFormStyle = null;

            private string _parentId;

            public ControlContext() { }
            /// <summary>
            /// Requires a non-empty list from a single group: null or empty throws
            /// NullReferenceException, and more than one GroupId throws Exception. The first and
            /// last controls are taken by StartRange.
            /// </summary>
            public ControlContext(List<BaseContentControl> baseContentControls)
            {
                _baseContentControls = baseContentControls;
                if (baseContentControls == null || (baseContentControls.Count == 0))
                    throw new NullReferenceException("Zero length or null list not allowed");

                var groupByControlIds = baseContentControls.GroupBy(bcc => bcc.GroupId);
                if (groupByControlIds.Count() > 1)
                    throw new Exception("More than one group controls not allowed");
                var baseControlsOrdered = baseContentControls.OrderBy(baseCc => baseCc.StartRange);
                _firstControl = baseControlsOrdered.FirstOrDefault();
                _lastControl = baseControlsOrdered.LastOrDefault();
            }
            public string GroupId
            {
                get { return _firstControl.GroupId; }
            }

            /// <summary>
            /// Setting a parent id copies it onto every control of the group at once; the getter is
            /// private.
            /// </summary>
            public string ParentId
            {
                private get
                {
                    return _parentId;
                }
                set
                {
                    _parentId = value;
                    SetParentIdForEachControl();
                }
            }

            public bool InsideTable(Range range)
            {
                return range.InsideTable();
            }

            public bool IsBulleted(Range range)
            {
                return (range.ListFormat.ListType) != WdListType.wdListNoNumbering;
            }

            /// <summary>
            /// The table, row and column properties read from the first control's range; outside a
            /// table they give null or -1.
            /// </summary>
            public Table Table
            {
                get
                {
                    if (ExistsInsideTable)
                        return _firstControl.Control.Range.Tables[1];
                    return null;
                }
            }

            public int RowNumber
            {
                get
                {
                    if (ExistsInsideTable)
                        return _firstControl.Control.Range.Information[WdInformation.wdStartOfRangeRowNumber];
                    return -1;
                }
            }

            /// <summary>
            /// True when all controls of the group start in the same table column.
            /// </summary>
            public bool IsOneColoumnEntity
            {
                get
                {
                    return _baseContentControls.GroupBy(baseCc => baseCc.Control.Range.Information[WdInformation.wdStartOfRangeColumnNumber]).Count() == 1;
                }
            }

            public bool ExistsInsideTable
            {
                get
                {
                    return _firstControl.Control.Range.InsideTable();
                }
            }

            public bool Bulleted
            {
                get
                {
                    return (_firstControl.Control.Range.ListFormat.ListType) != WdListType.wdListNoNumbering;
                }
            }

            public int GroupBulletLevel
            {
                get
                {
                    if (ContainsHeading)
                        return _headingRange.ListFormat.ListLevelNumber;
                    return _firstControl.Control.Range.ListFormat.ListLevelNumber;
                }
            }


            public int StartRange
            {
                get
                {
                    return _firstControl.Control.Range.Start;
                }
            }

            public int EndRange
            {
                get
                {
                    return _lastControl.Control.Range.End;
                }
            }

            /// <summary>
            /// Jumps from the first control to the previous heading and reports whether that
            /// heading's text is a lone paragraph mark. It throws when Word returns no range.
            /// </summary>
            public bool ContainsHeading
            {
                get
                {
                    if (_firstControl != null)
                    {
                        var goToPrevious = _firstControl.Control.Range.GoToPrevious(WdGoToItem.wdGoToHeading);
                        if (goToPrevious == null) throw new ArgumentNullException("goToPrevious");
                        return goToPrevious.Text != null && goToPrevious.Text.Equals("\r");
                    }

                    return false;
                }
            }

            public int ColoumnNumber
            {
                get
                {
                    if (ExistsInsideTable)
                        return _firstControl.Control.Range.Information[WdInformation.wdStartOfRangeColumnNumber];
                    return -1;
                }
            }

            public List<BaseContentControl> GroupControls
            {
                get { return _baseContentControls; }
            }

            /// <summary>
            /// Cached after the first read; true when every control starts on the same row number.
            /// </summary>
            public bool IsTabularList
            {
                get
                {
                    if (!_isTabularList.HasValue)
                    {
                        var rowNumbers = _baseContentControls.GroupBy(
                           bcc => bcc.Control.Range.Information[WdInformation.wdStartOfRangeRowNumber]);

                        if (rowNumbers.Count() > 1)
                        {
                            _isTabularList = false;
                            return false;
                        }
                        _isTabularList = true;
                    }
                    return _isTabularList.GetValueOrDefault();
                }
            }

            /// <summary>
            /// Cached; false when IsTabularList holds, and true in every other case.
            /// </summary>
            public bool IsFormStyleTable
            {
                get
                {
                    if (!_isFormStyleTable.HasValue)
                    {
                        if (IsTabularList)
                        {
                            _isFormStyleTable = false;
                            return false;
                        }

                        var rowNumbers = _baseContentControls.GroupBy(
                            bcc => bcc.Control.Range.Information[WdInformation.wdStartOfRangeRowNumber]);

                        if (rowNumbers.Count() > 1)
                        {
                            _isFormStyleTable = true;
                            return true;
                        }
                        _isFormStyleTable = true;
                    }
                    return _isFormStyleTable.GetValueOrDefault();
                }
            }

            public bool IsNonTableFormStyle
            {
                get
                {
                    if (!_isNonTableFormStyle.HasValue)
                    {
                        var inTableControls = _baseContentControls.GroupBy(
                            bcc => bcc.Control.Range.Information[WdInformation.wdWithInTable]);

                        if (inTableControls.Count() > 0)
                        {
                            _isNonTableFormStyle = false;
                            return false;
                        }
                    }
                    return _isNonTableFormStyle.GetValueOrDefault();
                }
            }

            /// <summary>
            /// Called from the ParentId setter, so the group's controls always carry the last value
            /// that was set.
            /// </summary>
            private void SetParentIdForEachControl()
            {
                foreach (BaseContentControl baseCc in _baseContentControls)
                {
                    baseCc.ParentId = _parentId;
                }
            }
        }
    }
}
