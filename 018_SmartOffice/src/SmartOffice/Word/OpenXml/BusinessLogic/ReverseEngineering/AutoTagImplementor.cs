using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.Office.Interop.Word;
using SmartOffice.Word.BusinessLogic;
using SmartWordInterface;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using OP = DocumentFormat.OpenXml.Packaging;
namespace SmartOffice.Word.OpenXml.BusinessLogic.ReverseEngineering
{
    /// <summary>
    /// All methods related to implementing Auto tag element in the document.
    /// </summary>
    public class AutoTagImplementor
    {
        /// <summary>
        /// Event raised when action required.
        /// </summary>
        public event ActionRaised Implementor_ActionRaised;

        /// <summary>
        /// ActionRaised delegate used to import ActionRaised
        /// event from Word.BusinessLogic assembly
        /// </summary>
        /// <param name="autoTagContext"></param>
        public delegate void ActionRaised(AutoTagContext autoTagContext);

        /// <summary>
        /// ApplyGroup delegate.
        /// </summary>
        /// <param name="message"></param>
        public delegate void ApplyGroup(string message);

        /// <summary>
        /// Event raised when group is tagged.
        /// </summary>
        public event ApplyGroup GroupTagged;
        

        /// <summary>
        /// Raise changed event when group is tagged.
        /// </summary>
        /// <param name="message"></param>
        protected virtual void OnGroupTagged(string message)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot cause a null reference.
            var handler = this.GroupTagged;
            if (handler != null)
            {
                handler(message);
            }
        }

        /// <summary>
        /// Contains auto tag context.
        /// </summary>
        private AutoTagContext autoTagContext;

        /// <summary>
        /// Reference of document reader.
        /// </summary>
        private readonly DocumentReader documentReader;

        /// <summary>
        /// List of groups.
        /// </summary>
        private List<Group> groupsList;

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoTagImplementor"/> class.
        /// </summary>
        /// <param name="_documentReader">
        /// The _document Reader.
        /// </param>
        public AutoTagImplementor(ref DocumentReader _documentReader)
        {
            this.documentReader = _documentReader;
        }

        /// <summary>
        /// To execute auto tagging.
        /// </summary>
        /// <returns>
        /// Success or failure
        /// </returns>
        public bool ExecuteAutoTagging()
        {
            // Every operation is bracketed by a start and end log entry sharing this id, and the
            // end is written in finally so it appears even after an exception.
            long operationID = LoggingHelper.LogOperationStart(this.GetType(), "ExecuteAutoTagging");
            try
            {
                bool insertedContent = false;
                // Group ids start at 1, and each template step that tags content adds one, so
                // comparing against the starting value later tells whether anything was tagged.
                int groupId = 1;
                this.groupsList = new List<Group>();
                this.autoTagContext = this.documentReader.autoTagContext;
                // Recording is turned on before any template runs so that controls created during
                // tagging are captured, and the finally block below always turns it off again,
                // even after a failure.
                this.autoTagContext.contentControlRepository.RecordNewControls(true);

                // Form and table tagging are separate checks, and only the one matching
                // TaggingType runs; advanced tagging (the dialog's) walks the headings as forms,
                // trying a heading's table where it is no form.
                if (this.autoTagContext.TaggingType == TaggingTypes.Form || this.autoTagContext.TaggingType == TaggingTypes.Advanced)
                {
                    insertedContent = this.ApplyFormTemplate(ref groupId);
                }

                if (this.autoTagContext.TaggingType == TaggingTypes.Table)
                {
                    insertedContent = this.ApplyTableTamplate(ref groupId);
                }



                // Every cached control with meta info is marked new, including those tagged by
                // earlier runs, and controls without meta info are skipped.
                this.autoTagContext.contentControlRepository.CachedControls().ForEach(cc =>
                    {
                        if (cc.MetaInfo != null)
                        {
                            cc.MetaInfo.IsNew = true;
                        }
                    });

                // create group relations.
                this.groupsList = this.CreateGroupRelations();
                this.SetRelationsOnControls();


                // A failure inside the try is logged and not rethrown, so a caller sees the same
                // false here as when nothing was tagged.
                return insertedContent;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
            }
            finally
            {
                this.autoTagContext.contentControlRepository.TerminateRecordingControls();
                LoggingHelper.LogOperationEnd(this.GetType(), operationID, "ExecuteAutoTagging");
            }

            return false;
        }

        /// <summary>
        /// Method to set group id relations on content controls.
        /// </summary>
        private void SetRelationsOnControls()
        {
            long operationId = LoggingHelper.LogOperationStart(this.GetType(), "SetRelationsOnControls");

            try
            {
                var evleno = this.autoTagContext.contentControlRepository.EvlenoProperty;
                int maxGroupId = 0;
                if (evleno.ContentControls.Count > 0)
                {
                    // The highest numeric group id among live controls is the base for new ids;
                    // deleted, null or empty-id controls count as 0. For example, ids "3", "" and
                    // a deleted "9" give 3. A non-numeric GroupId makes int.Parse throw, which
                    // skips all mapping.
                    maxGroupId = evleno.ContentControls.Max(contentControl => contentControl != null && contentControl.Deleted == false ? contentControl.GroupId == string.Empty ? 0 : int.Parse(contentControl.GroupId) : 0);
                }

                // New groups are numbered upward from the current maximum so they never reuse an
                // id held by a live control.
                this.MapGroupsInActiveDocument(this.groupsList, ref maxGroupId, 0);

                // LastUniqueMax is updated only when at least one root group exists; otherwise the
                // stored value stays as it was.
                if (this.groupsList.LastOrDefault() != null)
                {
                    evleno.LastUniqueMax = maxGroupId;
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(this.GetType(), operationId, "SetRelationsOnControls");
            }
        }

        /// <summary>
        /// Map group relations in active document.
        /// </summary>
        /// <param name="groups">
        /// List of groups.
        /// </param>
        /// <param name="maxGroupId">
        /// Maximum group id.
        /// </param>
        /// <param name="parentId">
        /// Parent id.
        /// </param>
        /// <returns>
        /// Max group id value.
        /// </returns>
        private int MapGroupsInActiveDocument(IEnumerable<Group> groups, ref int maxGroupId, int parentId)
        {
            long operationId = LoggingHelper.LogOperationStart(this.GetType(), "MapGroupsInActiveDocument");

            try
            {
                foreach (Group group in groups)
                {
                    // check whether group is not inserted.
                    bool groupAddedAlready = group.IsTagged && group.ActualGroupId > 0;

                    // if not add it group id and update parent id.
                    if (!groupAddedAlready)
                    {
                        // The id is incremented before use, so with a maximum of 3 the first new
                        // group gets 4.
                        maxGroupId++;
                        this.SetControlProperties(group, ref maxGroupId, parentId);
                    }
                    else
                    {
                        this.SetAlreadyTagControlProperties(group.ActualGroupId, parentId);
                    }

                    // check for child groups.
                    if (group.ChildGroups != null && group.ChildGroups.Count > 0)
                    {
                        // Children hang under the existing id of a kept group, or under the id
                        // just assigned to a new one. The call passes maxGroupId by ref, so ids
                        // used in the subtree are never handed out again at this level.
                        this.MapGroupsInActiveDocument(
                            group.ChildGroups,
                            ref maxGroupId,
                            groupAddedAlready ? group.ActualGroupId : maxGroupId);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(this.GetType(), operationId, "MapGroupsInActiveDocument");
            }

            return maxGroupId;
        }

        /// <summary>
        /// Set control properties of already tagged controls.
        /// </summary>
        /// <param name="controlGouopId">
        /// Control group id.
        /// </param>
        /// <param name="parentId">
        /// Parent id.
        /// </param>
        private void SetAlreadyTagControlProperties(int controlGouopId, int parentId)
        {
            long operationId = LoggingHelper.LogOperationStart(this.GetType(), "SetAlreadyTagControlProperties");

            try
            {
                // The string check can never be true for an int, so only a parent id of 0 (a root
                // group) leaves the controls as they are.
                if (string.IsNullOrEmpty(controlGouopId.ToString()) || parentId == 0)
                {
                    return;
                }

                string controlId = controlGouopId.ToString(CultureInfo.InvariantCulture);
                // All controls sharing the group id get the parent, since a group can span several
                // controls.
                var contentControls = this.autoTagContext.contentControlRepository.BaseContentControls.FindAll(gCc => gCc.GroupId == controlId);
                foreach (var conentControl in contentControls)
                {
                    conentControl.ParentId = parentId.ToString();
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(this.GetType(), operationId, "SetAlreadyTagControlProperties");
            }
        }

        /// <summary>
        /// Set control properties on content controls.
        /// </summary>
        /// <param name="group">
        /// Associated group.
        /// </param>
        /// <param name="groupId">
        /// Group id.
        /// </param>
        /// <param name="parentId">
        /// Parent id.
        /// </param>
        private void SetControlProperties(Group group, ref int groupId, int parentId)
        {
            long operationId = LoggingHelper.LogOperationStart(this.GetType(), "SetControlProperties");

            try
            {
                foreach (var id in group.ControlIds)
                {
                    // A null id or one without a value stops the whole group at this point, not
                    // just this control, so controls listed after it keep their old group id.
                    if (id == null || !id.Val.HasValue)
                    {
                        return;
                    }

                    string controlId = id.Val.Value.ToString(CultureInfo.InvariantCulture);
                    GenericContentControl cc = this.autoTagContext.contentControlRepository.BaseContentControls.FirstOrDefault(gCc => gCc.Id == controlId);
                    if (cc != null)
                    {
                        cc.MetaInfo.GroupId = groupId.ToString(CultureInfo.InvariantCulture);
                        // The parent id is written only for groups that were linked to a parent;
                        // root groups keep whatever parent id they had.
                        if (group.TemporaryParentId > 0)
                        {
                            cc.MetaInfo.ParentId = parentId.ToString(CultureInfo.InvariantCulture);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(this.GetType(), operationId, "SetControlProperties");
            }
        }

        /// <summary>
        /// Make Relations between groups.
        /// </summary>
        /// <param name="childGroup">
        /// Child group.
        /// </param>
        /// <param name="parentGroup">
        /// Parent group.
        /// </param>
        private static void MakeRelation(Group childGroup, Group parentGroup)
        {
            long operationId = LoggingHelper.LogOperationStart(typeof(AutoTagImplementor), "MakeRelation");

            try
            {
                // A group gets no parent when the candidate parent is missing, is a list or is not
                // a form. A TemporaryParentId of 0 marks it as a root.
                if (parentGroup == null || parentGroup.IsList || !parentGroup.isForm)
                {
                    childGroup.TemporaryParentId = 0;
                }
                else
                {
                    // A child must be strictly deeper than its parent and must not be a list. When
                    // returning here, TemporaryParentId is left as it was, so the group is a root
                    // only if it already held 0.
                    if (parentGroup.Level >= childGroup.Level || childGroup.IsList)
                    {
                        return;
                    }

                    childGroup.TemporaryParentId = parentGroup.TemporaryId;
                    parentGroup.ChildGroups.Add(childGroup);
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(AutoTagImplementor), ex);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(typeof(AutoTagImplementor), operationId, "MakeRelation");
            }
        }

        /// <summary>
        /// Create Group relations.
        /// </summary>
        /// <returns>
        /// List of groups.
        /// </returns>
        private List<Group> CreateGroupRelations()
        {
            long operationId = LoggingHelper.LogOperationStart(this.GetType(), "CreateGroupRelations");

            try
            {
                Stack<Group> groupStack = new Stack<Group>();
                foreach (Group group in this.groupsList)
                {
                    // Groups for empty headings get -1, so they never become roots in the list
                    // returned below and never sit on the stack as a parent for later groups.
                    if (this.documentReader.autoTagContext.EmptyHeadingParagraphs.Contains(group.HeadingElement))
                    {
                        group.TemporaryParentId = -1;
                        continue;
                    }

                    // Groups at the same or a shallower level are popped, which leaves the nearest
                    // preceding deeper-nested ancestor on top. For example, levels 1, 2, 2 give
                    // both level-2 groups the level-1 group as parent.
                    while (groupStack.Count > 0 && group.Level <= groupStack.Peek().Level)
                    {
                        groupStack.Pop();
                    }

                    MakeRelation(group, groupStack.Count > 0 ? groupStack.Peek() : null);
                    groupStack.Push(group);
                }

                // Only roots are returned; nested groups stay reachable through their parents'
                // ChildGroups.
                return this.groupsList.FindAll(x => x.TemporaryParentId == 0).ToList();
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(this.GetType(), operationId, "CreateGroupRelations");
            }

            // Null is returned only after an exception, and ExecuteAutoTagging assigns it to
            // groupsList.
            return null;
        }

        /// <summary>
        /// Function to auto tag form template.
        /// </summary>
        /// <param name="groupId">
        /// Group id.
        /// </param>
        /// <returns>
        /// success / failure
        /// </returns>
        private bool ApplyFormTemplate(ref int groupId)
        {
            long operationId = LoggingHelper.LogOperationStart(this.GetType(), "ApplyFormTemplate");

            try
            {
                Dictionary<OpenXmlElement, int> headingParagraphDictionary = this.autoTagContext.HeadingParagraphsLevels;
                // This keeps the starting id so the method can tell afterwards whether
                // ProcessHeading tagged anything.
                int actualGroupCount = groupId;
                List<OpenXmlElement> allHeadingParagraphs = headingParagraphDictionary.Keys.ToList();
                // The selection bounds are read before any changes are made, because this is the
                // span that InsertContentInDocument replaces.
                int contentControlStart = this.autoTagContext.UserSelectedRange.Start;
                int contentControlEnd = this.autoTagContext.UserSelectedRange.End;

                // check for prohibited headings.
                if(this.autoTagContext.UnTaggableHeadings.Any())
                {
                    // raise event to notify UI.
                    this.autoTagContext.tagIrrelevantData = true;
                    // If untaggable headings exist, tagging goes ahead only when a handler has
                    // cleared nothing, that is, left tagIrrelevantData true. With no handler
                    // attached, the method stops here.
                    if (this.Implementor_ActionRaised != null)
                    {
                        this.Implementor_ActionRaised(this.autoTagContext);
                        if (this.autoTagContext.tagIrrelevantData == false)
                        {
                            return false;
                        }
                        else
                        {
                            // The flag is reset so that later handler calls do not see a request
                            // that has already been answered.
                            this.autoTagContext.tagIrrelevantData = false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                // Iterate over all headings in the dictionary.
                foreach (KeyValuePair<OpenXmlElement, int> headingParagraphKvp in
                    headingParagraphDictionary)
                {
                    // get a heading paragraph
                    OpenXmlElement headingParagraph = headingParagraphKvp.Key;
                    // Headings are added to TaggedParagraphs whether or not processing tags them.
                    this.autoTagContext.TaggedParagraphs.Add(headingParagraph);

                    // The next heading marks where this heading's content ends; the last heading
                    // gets null. The key order matches the dictionary's enumeration order.
                    int currentHeadingParagraphIndex = allHeadingParagraphs.IndexOf(headingParagraph);

                    // get the next heading paragraph
                    OpenXmlElement nextHeadingParagraph = currentHeadingParagraphIndex < allHeadingParagraphs.Count - 1 ? allHeadingParagraphs[currentHeadingParagraphIndex + 1] : null;

                    // proceess heading.
                    this.ProcessHeading(ref groupId, headingParagraphKvp, nextHeadingParagraph, headingParagraph);
                }

                // no heading is tagged.
                if (actualGroupCount == groupId)
                {
                    // When nothing was tagged, the document is neither saved nor replaced.
                    return false;
                }

                // save changes to document.
                this.savingDocument();

                // finally insert content in selected range.
                return this.InsertContentInDocument(contentControlStart, contentControlEnd);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
                return false;
            }
            finally
            {
                LoggingHelper.LogOperationEnd(this.GetType(), operationId, "ApplyFormTemplate");
            }
        }

      

        /// <summary>
        /// Function to auto tag Table Template.
        /// </summary>
        /// <param name="groupId">
        /// Group id.
        /// </param>
        /// <returns>
        /// success/failure.
        /// </returns>
        private bool ApplyTableTamplate(ref int groupId)
        {
            // The log names here differ from the method name and must match the name passed to
            // LogOperationEnd below.
            long operationId = LoggingHelper.LogOperationStart(this.GetType(), "ApplyingTagbleAutoTagging");
            try
            {
                // Declare variables.
                int actualGroupCount = groupId;
                List<Table> listOfTables = this.autoTagContext.TableList;
                Microsoft.Office.Interop.Word.Document activeDocument = this.autoTagContext.Application.ActiveDocument;
                object lowRange = this.autoTagContext.UserSelectedRange.Start;
                object uppRange = this.autoTagContext.UserSelectedRange.End;

                // if there is no table between active document range.
                if (activeDocument.Range(ref lowRange, ref uppRange).Tables.Count < 1)
                {
                    return false;
                }

                int contentControlStart = this.autoTagContext.UserSelectedRange.Start;
                // The start is clamped to DocRangeStart, unlike in the form path.
                if (contentControlStart < this.autoTagContext.DocRangeStart)
                {
                    contentControlStart = this.autoTagContext.DocRangeStart;
                }

                int contentControlEnd = this.autoTagContext.UserSelectedRange.End;

                // raise event to notify UI.
                bool contentVerified = true;

                // iterate over all tables.
                foreach (Table table in listOfTables)
                {
                    // Every table is processed even after verification fails, so groups may
                    // already be collected before the user is asked about them.
                    this.ProcessTable(ref groupId, table, ref contentVerified);
                }

                if (contentVerified == false)
                {
                    // The handler signals consent by leaving tagIrrelevantData true, and a cleared
                    // flag cancels the run. Without a handler the method stops here.
                    this.autoTagContext.tagIrrelevantData = true;
                    if (this.Implementor_ActionRaised != null)
                    {
                        this.Implementor_ActionRaised(this.autoTagContext);
                        if (this.autoTagContext.tagIrrelevantData == false)
                        {
                            return false;
                        }
                        else
                        {
                            this.autoTagContext.tagIrrelevantData = false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                // no tables are tagged.
                if (actualGroupCount == groupId)
                {
                    return false;
                }

                // save document.
                this.savingDocument();

                // finally insert content in selected range.
                return this.InsertContentInDocument(contentControlStart, contentControlEnd);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
                return false;
            }
            finally
            {
                LoggingHelper.LogOperationEnd(this.GetType(), operationId, "ApplyingTagbleAutoTagging");
            }
        }

      

        /// <summary>
        /// method to process the table in the document.
        /// </summary>
        /// <param name="groupId">
        /// Group id.
        /// </param>
        /// <param name="table">
        /// Table instance.
        /// </param>
        /// <param name="contentVerified">
        /// Boolean value if content verified.
        /// </param>
        private void ProcessTable(ref int groupId, Table table, ref bool contentVerified)
        {
            try
            {
                TableTemplate tableTemplate = 
                    new TableTemplate(this.documentReader);


                // VerifyTable runs before content verification, and contentVerified stays false
                // once any table fails.
                bool isTable = tableTemplate.VerifyTable(table, groupId);

                // verify table properties.
                if (contentVerified)
                {
                    contentVerified = tableTemplate.Verifycontent();
                }

                // if not table then skip rest of the processing.
                if (!isTable)
                {
                    return;
                }

                // check if table has any rows.
                if (!tableTemplate.tableRows.Any())
                {
                    return;
                }

                // apply template
                bool verified = tableTemplate.Apply();
                if (!verified)
                {
                    return;
                }
                
                List<Group> tableGroups = tableTemplate.Groups;

                // add the group in groups list.
                this.groupsList.AddRange(tableGroups);
                // The shared id moves up only after a table has been fully applied and its groups
                // added.
                groupId = groupId + 1;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
            }
        }

        /// <summary>
        /// method to process the heading paragarph in the document.
        /// </summary>
        /// <param name="groupId">
        /// Group id.
        /// </param>
        /// <param name="headingParagraphKvp">
        /// heading paragraph as openxmlelement.
        /// </param>
        /// <param name="nextHeadingParagraph">
        /// next heading paragraph.
        /// </param>
        /// <param name="headingParagraph">
        /// heading paragraph.
        /// </param>
        private void ProcessHeading(ref int groupId, KeyValuePair<OpenXmlElement, int> headingParagraphKvp, OpenXmlElement nextHeadingParagraph, OpenXmlElement headingParagraph)
        {
            long operationId = LoggingHelper.LogOperationStart(this.GetType(), "ProcessHeading");

            try
            {
                // get the heading paragraph
                AbstractTemplate formTemplate =
                  new FormTemplate(this.documentReader);

                // try to tag it as a form template. If not, try to tag it as a table template.
                bool taggedAsTemplate = formTemplate.Verify(headingParagraphKvp.Key, nextHeadingParagraph, groupId);

                // If the form template rejects the heading, the table template is tried on the
                // same span with the same group id.
                if (taggedAsTemplate == false)
                {
                    formTemplate = new TableTemplate(this.documentReader);
                    taggedAsTemplate = formTemplate.Verify(headingParagraphKvp.Key, nextHeadingParagraph, groupId);
                }

                var tagableGroups = formTemplate.Groups;

                // if tagged, check if it is a form group.
                if (taggedAsTemplate == false || tagableGroups == null)
                {
                    return;
                }

                this.groupsList.AddRange(tagableGroups);
                // First throws on an empty list, and ProcessHeading logs that failure. Groups are
                // added to the list before this point, even if Apply is skipped or fails.
                Group firstGroup = tagableGroups.First();

                // group not a form or not tagged, and not empty heading paragraph.
                if (firstGroup.isForm == false || firstGroup.IsTagged == false)
                {
                    // Empty headings are never applied, so they are never given an id.
                    if (this.documentReader.autoTagContext.EmptyHeadingParagraphs.Contains(headingParagraph) == false)
                    {
                        taggedAsTemplate = formTemplate.Apply();
                        if (taggedAsTemplate)
                        {
                            groupId = groupId + 1;
                        }
                    }
                }

                // Progress is reported for every heading that yields groups, whether or not Apply
                // ran.
                this.OnGroupTagged("Auto Tagging In Process.");
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(this.GetType(), operationId, "ProcessHeading");
            }
        }

        /// <summary>
        /// Insert content in the document.
        /// </summary>
        /// <param name="startRange">
        /// range start.
        /// </param>
        /// <param name="endRange">
        /// range end.
        /// </param>
        /// <returns>
        /// success/failure.
        /// </returns>
        private bool InsertContentInDocument(int startRange, int endRange)
        {
            long operationId = LoggingHelper.LogOperationStart(this.GetType(), "InsertContentInDocument");
            bool retValue = true;
            Microsoft.Office.Interop.Word.Paragraph extraPara = null;

            try
            {
                // track changes
                if (this.autoTagContext.Application.ActiveDocument.TrackRevisions)
                {
                    this.autoTagContext.trackChanges = true;
                    if (this.Implementor_ActionRaised != null)
                    {
                        this.Implementor_ActionRaised(this.autoTagContext);
                        if (this.autoTagContext.trackChanges)
                        {
                            return false;
                        }
                        else
                        {
                            this.autoTagContext.trackChanges = false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                // get open xml from the document
                string openXml = XmlUtility.GetOpenXmlUsingDocument(this.autoTagContext.WordprocessingDocument, this.autoTagContext.contentControlRepository.OfficeVersion);

                // get the word range
                Microsoft.Office.Interop.Word.Range range = this.autoTagContext.Application.ActiveDocument.Range(startRange, endRange);

                // log it
                long loggingId = LoggingHelper.LogOperationStart(this.GetType(), "AutoTaggingInsertXml");

                // set insertion flag to true
                this.autoTagContext.insertingData = true;

                if (this.Implementor_ActionRaised != null)
                {
                    this.Implementor_ActionRaised(this.autoTagContext);
                    this.autoTagContext.insertingData = false;

                    // again to avoid the previous runtime style issue in normal reverse engineering.
                    try
                    {
                        // The range is replaced through a temporary file. If that fails, the XML
                        // is inserted directly, possibly after the range was already deleted.
                        range.Delete(Type.Missing, Type.Missing);
                        string tempFileLocation = XmlUtility.WriteToFile(openXml);
                        range.InsertFile(tempFileLocation, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                    }
                    catch (Exception)
                    {
                        range.InsertXML(openXml, Type.Missing);
                    }

                    LoggingHelper.LogOperationEnd(this.GetType(), loggingId, "AutoTaggingInsertXml");
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
                retValue = false;
            }
            finally
            {
                // extraPara is never assigned in this method, so this cleanup does not run.
                if (extraPara != null)
                {
                    extraPara.Range.Delete(Type.Missing, Type.Missing);
                }

                LoggingHelper.LogOperationEnd(this.GetType(), operationId, "InsertContentInDocument");
            }

            return retValue;
        }

        /// <summary>
        /// Insert extra paragraph.
        /// </summary>
        /// <param name="startRange">
        /// Range start.
        /// </param>
        /// <param name="endRange">
        /// Range end.
        /// </param>
        /// <returns>
        /// Paragraph.
        /// </returns>
        private Microsoft.Office.Interop.Word.Paragraph InsertExtraPara(int startRange, ref int endRange)
        {
            // add extra paragraph to avoid issue that data after table and before document end is not subscribed.
            Microsoft.Office.Interop.Word.Paragraph extraPara = null;
            try
            {
                // When the next table starts exactly at the end of the range, an empty paragraph
                // is added before it and the end moves back by one.
                Microsoft.Office.Interop.Word.Range range = this.autoTagContext.Application.ActiveDocument.Range(endRange - 1, endRange - 1);
                range = range.GoToNext(WdGoToItem.wdGoToTable);
                if (endRange == range.Start)
                {
                    Microsoft.Office.Interop.Word.Range rangeEx = this.autoTagContext.Application.ActiveDocument.Range(range.Start - 1, range.Start - 1);
                    Microsoft.Office.Interop.Word.Paragraphs paras = rangeEx.Paragraphs;
                    extraPara = paras.Add(rangeEx);
                    endRange--;
                }
            }
            catch
            {
                // add extra paragraph to avoid issue that cell of last few lines of last table cell are not subscribed.
                try
                {
                    // This fallback runs only if the first attempt threw. It adds a paragraph when
                    // a table follows the range, and any error inside it is swallowed.
                    int endOfDoc = this.autoTagContext.Application.ActiveDocument.Range().End;
                    Microsoft.Office.Interop.Word.Range range = this.autoTagContext.Application.ActiveDocument.Range(endRange + 1, endOfDoc);
                    if (range.Paragraphs.First.Range.Tables.Count > 0)
                    {
                        endRange = endRange + 1;
                        this.autoTagContext.Application.ActiveDocument.Range(endRange - 2, endRange - 1).InsertParagraphAfter();
                        range = this.autoTagContext.Application.ActiveDocument.Range(endRange, endRange);
                        extraPara = range.Paragraphs.Last;
                        range.Text = string.Empty;
                        endRange--;
                    }
                }
                catch
                {
                }
            }

            return extraPara;
        }
        
        /// <summary>
        /// Function to save changes to the document.
        /// </summary>
        private void savingDocument()
        {
            long operationId = LoggingHelper.LogOperationStart(this.GetType(), "savingDocument");
            try
            {
                this.autoTagContext.WordprocessingDocument.MainDocumentPart.Document.Save();
                // The numbering and style parts are optional, so they are saved only when present.
                if (this.autoTagContext.WordprocessingDocument.MainDocumentPart.NumberingDefinitionsPart != null)
                {
                    this.autoTagContext.WordprocessingDocument.MainDocumentPart.NumberingDefinitionsPart.Numbering.Save();
                }
                if (this.autoTagContext.WordprocessingDocument.MainDocumentPart.StyleDefinitionsPart != null)
                {
                    this.autoTagContext.WordprocessingDocument.MainDocumentPart.StyleDefinitionsPart.Styles.Save();
                }

                // The glossary part is assumed to exist; if it is missing, this throws and the
                // exception is logged. The main document has already been saved by then.
                this.autoTagContext.WordprocessingDocument.MainDocumentPart.GlossaryDocumentPart.GlossaryDocument.Save();
                this.autoTagContext.WordprocessingDocument.MainDocumentPart.GlossaryDocumentPart.StyleDefinitionsPart.Styles.Save();
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(this.GetType(), operationId, "savingDocument");
            }
        }
    }
}
