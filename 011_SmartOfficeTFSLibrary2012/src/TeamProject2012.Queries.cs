/*
 * Turns an XML document tree into unsaved work items and reads work items and project metadata
 * back from the store. BatchCreateWorkItem handles one XML node at a time. It maps the node's leaf
 * elements to fields, records a DataReference for each element, and then recurses into nested
 * elements. Results go into dictionaries the caller passes by ref and that every recursive call
 * shares: items to publish with their children, references per item, and test case steps. The
 * query methods run WIQL either flat or as link/tree queries, and WalkLinks rebuilds the hierarchy
 * from the returned links. The remaining methods open the existing connection and list types, link
 * names, fields or allowed values, returning null when disconnected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Interop;
using System.Xml.Linq;
using Microsoft.TeamFoundation.TestManagement.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;
using EVLENO.Adaptor;
using ConnectionState = SmartOffice.TFSLibrary.ConnectionState;
using EVLENO.Utility;
using EVLENO.XSD;
using DataReference = SmartOffice.TFSLibrary.DataReference;

namespace SmartOffice.TFSLibrary2012
{
    public partial class TeamProject2012 : TeamProject
    {
        /// <summary>
        /// Builds the work item for one XML node and then recurses into its nested nodes. It
        /// returns the new or existing work item, or null when the node is null, empty, has no
        /// resolvable type, or has no leaf children. A new item is added to publishingWorkItems and
        /// workItemsWithRef, and isPublishSuccessful is set to true, but nothing is saved here.
        /// </summary>
        protected WorkItem BatchCreateWorkItem(ConnectionInfo tfsConnection, Project selectedProject,
            XElement workItemDocNode,
            IList<DataReference> dataReferences, TestManagementProject2012 testManager, ref bool isPublishSuccessful,
            ref Dictionary<WorkItem, List<WorkItem>> publishingWorkItems,
            ref List<Field> defaultValuesList,
            ref List<IGrouping<string, XElement>> elementGroupList, ref Dictionary<WorkItem, IList<DataReference>>
                workItemsWithRef, ref Dictionary<WorkItem, TestCaseSteps> testCasesWithSteps)
        {

            if (workItemDocNode == null)
                return null;

            if (IsWorkItemEmpty(workItemDocNode))
                return null;

            // A node whose reference is already known skips all field writing and recursion and
            // just reloads that item from the store.
            if (IsExistingDataReferenceElement(workItemDocNode, dataReferences, out var refInfo))
            {
                // A non-numeric Id leaves wiId at 0, and that 0 is passed to GetWorkItem.
                int.TryParse(refInfo.Id, out var wiId);
                return selectedProject.Store.GetWorkItem(wiId);
            }

            var allElements = workItemDocNode.Nodes().Cast<XElement>();

            // True when at least one direct child is a leaf element, meaning the node holds field
            // values itself and not only nested items. If it is false, currentWorkItem stays null
            // and the node only acts as a container for its children.
            var isTetCaseWorkItem = allElements.Any(e => !e.HasElements);

            var currentWorkItemElements = new List<DataReference>();

            // Elements with the same local name form one group, so repeated elements for one field
            // are handled together.
            var groupedElements = allElements.GroupBy(k => k.Name.LocalName);


            // This replaces the caller's list and recursion overwrites it again. The default-value
            // pass below uses the groups of this node.
            elementGroupList = groupedElements.ToList();


            // An empty or null type name means the node cannot be mapped, so the whole subtree is
            // skipped.
            var wiType = GetWorkItemType(tfsConnection, workItemDocNode);
            if (string.IsNullOrEmpty(wiType))
                return null;
            var wikType = selectedProject.WorkItemTypes[wiType];

            WorkItem currentWorkItem = null;

            if (isTetCaseWorkItem)
                currentWorkItem = new WorkItem(wikType);

            ITestBase createSteps = null;
            FieldCollection fields = null;

            if (currentWorkItem != null)
            {
                // Test case step support is created for every new item; SetTestCaseField below
                // uses it only for fields whose reference names start with Microsoft.VSTS.TCM.
                createSteps = testManager.CreateCompatibleSteps(currentWorkItem);
                fields = currentWorkItem.Fields;
            }

            var childNodes = new List<XElement>();

            var currentWorkItemChildren = new List<WorkItem>();

            foreach (var element in groupedElements)
            {
                Element evlenoElement = null;
                var fieldName = element.Key;

                try
                {
                    var elementInfo =
                        element.Select(element1 => element1).FirstOrDefault();

                    // Only the group's first element decides the case: if it has children, every
                    // element of that name is queued for recursion, not mapped to a field.
                    if (elementInfo != null && elementInfo.HasElements)
                    {
                        childNodes.AddRange(element);
                        continue;
                    }

                    // The element's absolute XPath is looked up in the schema to find the real
                    // field name; when there is no schema match, the XML local name is used as the
                    // field name.
                    var xpath = XmlUtility.GetAbsoluteXPath(elementInfo);
                    evlenoElement = tfsConnection.EvlenoSchema.GetElementByXpathNew(xpath, true);

                    if (evlenoElement != null)
                        fieldName = evlenoElement.FieldName;
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(typeof(DocumentUtility), ex);
                }
                catch
                {
                }
                if (string.IsNullOrEmpty(fieldName)) continue;
                // Names the work item type does not define still get a DataReference, with
                // IsPublished left false, so the element stays tracked in the document.
                if (!fields.Contains(fieldName))
                {
                    foreach (var e in element)
                    {
                        var ctrlId = DocumentData.GetControlId(XmlUtility.GetAbsoluteXPath(e));

                        var dataRef = new DataReference();
                        dataRef.SystemName = "TFS";
                        dataRef.ObjectPath = XmlUtility.GetAbsoluteXPath(e);
                        dataRef.ProjectPath = tfsConnection.TargetNameSpace;
                        dataRef.Name = fieldName;
                        dataRef.ReferenceType = ReferenceType.Field;
                        dataRef.ControlId = ctrlId;
                        dataRef.IsPublished = false;

                        currentWorkItemElements.Add(dataRef);
                    }

                    continue;
                }

                // Both the field instance and its store-wide definition are needed: the instance
                // gives editability, and the definition gives the reference name and the field
                // type.
                var field = fields[fieldName];
                var fieldDef = currentWorkItem.Store.FieldDefinitions[field.Name];


                foreach (var el in element)
                {
                    var controlId = DocumentData.GetControlId(XmlUtility.GetAbsoluteXPath(el));

                    var dataRef = new DataReference();
                    dataRef.SystemName = "TFS";
                    dataRef.ObjectPath = XmlUtility.GetAbsoluteXPath(el);
                    dataRef.ProjectPath = tfsConnection.TargetNameSpace;
                    dataRef.Name = field.Name;
                    dataRef.ReferenceType = ReferenceType.Field;
                    dataRef.ControlId = controlId;

                    currentWorkItemElements.Add(dataRef);


                    var value = el.Value;
                    var isEditableField = true;
                    // For read-only fields the XML element is blanked too, not only the local
                    // value, so the document no longer shows text that will not be published.
                    if (!field.IsEditable)
                    {
                        value = el.Value = string.Empty;
                        isEditableField = false;
                    }

                    // && binds tighter than ||, so the write happens either for a non-empty
                    // editable value or for any schema element that may repeat (MaxOccur not 1).
                    // For example, a repeatable read-only element still enters with an empty
                    // value.
                    if (!string.IsNullOrEmpty(value) && isEditableField || (evlenoElement != null && evlenoElement.MaxOccur != 1))
                    {
                        // Normalises a null value on repeatable elements to an empty string before
                        // it is written.
                        if (evlenoElement != null && evlenoElement.MaxOccur != 1 && string.IsNullOrEmpty(value))
                            value = string.Empty;

                        try
                        {
                            // Test management fields go into the steps object instead of the field
                            // collection, and the reference is tied to the step through its
                            // sequence number.
                            if (fieldDef.ReferenceName.StartsWith("Microsoft.VSTS.TCM") && createSteps != null)
                            {
                                SetTestCaseField(createSteps, field, fieldDef, value);

                                // SequenceNumber is the Id of the last action in createSteps after
                                // the call, which links this element to that step.
                                dataRef.SequenceNumber = ((ITestAction)createSteps.Actions.LastOrDefault()).Id.ToString();

                                dataRef.IsPublished = true;
                                dataRef.IsPublishedWithRefresh = true;
                            }
                            else
                            {
                                if (fieldDef.FieldType == FieldType.Html)
                                {
                                    LoggingHelper.LogDebug(GetType(), "TFS2013 HTML Conversion");
                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        // The HTML is rewritten with one of two conversions chosen
                                        // by server version; an empty value is left unchanged.
                                        if (TFSVersion == Microsoft.TeamFoundation.Build.Client.BuildServerVersion.V3)
                                        {
                                            value = HtmlUtility.ModifiedTelerikControlHtml(value);
                                        }
                                        else
                                        {
                                            value = HtmlUtility.ModifiedTelerikControlHtmlForTfs(value);
                                        }
                                    }
                                }


                                currentWorkItem[field.Name] = value;

                                // History is written but never marked published.
                                if (field.ReferenceName.ToLower() != "system.history")
                                {
                                    dataRef.IsPublished = true;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // A value the field rejects sends the field to the default-value pass,
                            // which copies the item's own value back into the XML.
                            defaultValuesList.Add(field);
                        }
                    }
                    else
                    {
                        // Empty values and skipped read-only values also go to the default-value
                        // pass.
                        defaultValuesList.Add(field);
                    }
                }
            }

            var inValidFields = new ArrayList();

            if (currentWorkItem != null)
                inValidFields = currentWorkItem.Validate();

            // Validate returns the fields that failed validation. For each one, the first
            // DataReference with the same name (compared case-insensitively) is marked
            // unpublished; any other elements with that name keep their flag.
            if (inValidFields.Count > 0)
            {
                foreach (Field fld in inValidFields)
                {
                    var wiRef =
                        currentWorkItemElements.ToList()
                            .Find(dr => dr.Name.ToLower() == fld.Name.ToLower());
                    if (wiRef != null)
                        wiRef.IsPublished = false;
                }
            }

            if (createSteps != null)
            {
                // Only new test cases (Id 0) are registered. A second steps object is stored next
                // to the filled one, and a duplicate key in testCasesWithSteps throws and is
                // swallowed.
                if (currentWorkItem.Id == 0)
                {
                    var validationSteps = testManager.CreateCompatibleSteps(currentWorkItem);
                    try
                    {
                        testCasesWithSteps.Add(currentWorkItem, new TestCaseSteps(createSteps, validationSteps));
                    }
                    catch (Exception)
                    {
                    }
                    // Registered with a null child list; the recursion below fills it in once a
                    // child work item is built.
                    if (!publishingWorkItems.ContainsKey(currentWorkItem))
                    {
                        publishingWorkItems.Add(currentWorkItem, null);
                    }

                    isPublishSuccessful = true;
                }
            }
            else if (currentWorkItem != null)
            {
                if (!publishingWorkItems.ContainsKey(currentWorkItem))
                {
                    publishingWorkItems.Add(currentWorkItem, null);
                }

                isPublishSuccessful = true;
            }

            // Called after all field values are set and before recursion, with the same field
            // collection.
            if (currentWorkItem != null)
                CacheServerValues(currentWorkItem, fields);

            // Child nodes reuse every ref collection, so children, grandchildren and their
            // references all accumulate in the caller's dictionaries. A failure in one child is
            // logged and the loop moves on to the next.
            foreach (var child in childNodes)
            {
                try
                {
                    var childWiRef = BatchCreateWorkItem(tfsConnection, selectedProject, child,
                        dataReferences, testManager, ref isPublishSuccessful, ref publishingWorkItems,
                        ref defaultValuesList, ref elementGroupList, ref workItemsWithRef,
                        ref testCasesWithSteps);

                    if (childWiRef != null)
                    {
                        currentWorkItemChildren.Add(childWiRef);
                        if (currentWorkItem != null)
                        {
                            if (publishingWorkItems.ContainsKey(currentWorkItem))
                            {
                                // The same list object is stored again after each child, so the
                                // entry ends up holding all children of this item.
                                publishingWorkItems[currentWorkItem] = currentWorkItemChildren;
                            }
                        }
                    }
                }
                catch (Exception ex) { LoggingHelper.LogException(typeof(TfsHepler), ex); }
            }

            // defaultValuesList is shared across recursion, so it can hold fields from other
            // nodes. Only groups of this node whose schema field name matches (case-insensitively)
            // are rewritten. Any failure for a field is swallowed and the next field is tried.
            foreach (Field fld in defaultValuesList)
            {
                try
                {
                    foreach (var element in groupedElements)
                    {
                        var xelement = element.FirstOrDefault();
                        if (xelement != null)
                        {
                            var xpath = XmlUtility.GetAbsoluteXPath(xelement);

                            var evlenoElement = tfsConnection.EvlenoSchema.GetElementByXpathNew(xpath, true);

                            if (evlenoElement != null && evlenoElement.FieldName.ToLower().Equals(fld.Name.ToLower()))
                            {
                                foreach (var e in element)
                                {
                                    var val = currentWorkItem[fld.Name];
                                    // The nil attribute is matched by local name only, whatever
                                    // its namespace.
                                    var nilAttr = e.Attributes().FirstOrDefault(att => att.Name.LocalName == "nil");
                                    var value = val == null ? string.Empty : val.ToString();
                                    // With a nil attribute and no value, the element is emptied
                                    // and marked nil. For example, a null default gives empty text
                                    // with nil set to true.
                                    if (nilAttr != null)
                                    {
                                        if (val == null || string.IsNullOrEmpty(value))
                                        {
                                            e.SetValue(string.Empty);
                                            nilAttr.SetValue(true);
                                            continue;
                                        }
                                    }

                                    // Reaching here with a nil attribute means val is non-empty,
                                    // so the value is written and nil is cleared. Without the
                                    // attribute, a null value leaves the element untouched.
                                    if (nilAttr != null)
                                    {
                                        e.SetValue(val);
                                        nilAttr.SetValue(false);
                                    }
                                    else
                                    {
                                        if (val != null)
                                            e.SetValue(val);
                                    }
                                }

                            }
                        }
                    }
                }
                catch
                {
                }
            }

            // From here on, dataReferences refers to this node's references only, and that list is
            // what gets stored against the work item.
            dataReferences = currentWorkItemElements.ToList();

            // An item that is already present keeps the references it was first given.
            if (currentWorkItem != null)
                if (!workItemsWithRef.ContainsKey(currentWorkItem))
                    workItemsWithRef.Add(currentWorkItem, dataReferences);

            return currentWorkItem;
        }

        /// <summary>
        /// Returns null when the connection, project or store is missing, and also when the store
        /// lookup throws.
        /// </summary>
        public override WorkItemWrapper GetWorkItemById(int workItemId)
        {
            try
            {
                if (ConnectionInfo != null && Project != null && Project.Store != null)
                {
                    var workItem = Project.Store.GetWorkItem(workItemId);
                    return new WorkItemWrapper2012(workItem, ConnectionInfo.SelectedTeamProject);
                }
            }
            catch
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// The $$PROJECTNAME$$ token is replaced in the text, and the project name is also supplied
        /// as the "project" query parameter. Flat queries return their rows in order. Link and tree
        /// queries return only the top-level items, with nested items attached through Childrens
        /// and OnlyChildrens.
        /// </summary>
        public override List<WorkItemWrapper> GetWorkItemByQuery(string wiql, int stackLevel = 8)
        {
            var lstWorkItems = new List<WorkItemWrapper>();
            var queryParameters = new Dictionary<string, string>();
            queryParameters.Add("project", Project.Name);

            var newWiql = wiql.Replace("$$PROJECTNAME$$", Project.Name);
            var wiQuery = new Query(Project.Store, newWiql, queryParameters);

            var isLinkQuery = wiQuery.IsLinkQuery;
            var isTreeQuery = wiQuery.IsTreeQuery;
            if (isLinkQuery || isTreeQuery)
            {
                // A link query returns id pairs, not work items, so the distinct target ids are
                // collected and loaded with a second query.
                var workItemLinks = wiQuery.RunLinkQuery();

                var wiLinks = new List<int>();
                foreach (var lnk in workItemLinks)
                {
                    if (!wiLinks.Contains(lnk.TargetId))
                        wiLinks.Add(lnk.TargetId);
                }

                // Builds a flat WIQL statement over the display columns. For two columns this
                // gives "SELECT", "    [System.Id]", "    ,[System.Title]", "FROM WorkItems",
                // which is then run against the collected id array.
                var linkQueryTemp = new StringBuilder();
                linkQueryTemp.AppendLine("SELECT");
                var colFirst = true;
                foreach (FieldDefinition fieldDefinition in wiQuery.DisplayFieldList)
                {
                    linkQueryTemp.Append("    ");
                    if (!colFirst)
                    {
                        linkQueryTemp.Append(",");
                    }
                    linkQueryTemp.AppendLine(string.Format("[{0}]", fieldDefinition.ReferenceName));
                    colFirst = false;
                }
                linkQueryTemp.AppendLine("FROM WorkItems");

                // Tree queries walk stackLevel tiers deep; plain link queries walk only 1 tier
                // below the roots.
                var level = isTreeQuery ? stackLevel : 1;
                foreach (WorkItem workItem in new Query(Project.Store, linkQueryTemp.ToString(), wiLinks.ToArray()).RunQuery())
                {
                    if (workItem != null)
                        lstWorkItems.Add(new WorkItemWrapper2012(workItem, ConnectionInfo.SelectedTeamProject));
                }

                // The forward end of the Hierarchy-Forward link type is looked up once and cached
                // in _childLinkEnd for later calls.
                if (_childLinkEnd == null)
                {
                    var childLink = TFSProject.Store.WorkItemLinkTypes.LinkTypeEnds.FirstOrDefault(le => le.ImmutableName == "System.LinkTypes.Hierarchy-Forward");
                    if (childLink != null)
                    {
                        _childLinkEnd = childLink.LinkType.ForwardEnd;
                    }
                }
                // Tree queries filter links by the child link end id, while link queries pass -9,
                // which means any link type is accepted.
                lstWorkItems = WalkLinks(workItemLinks, null, lstWorkItems, level, isTreeQuery ? _childLinkEnd.Id : -9);
            }
            else
            {
                foreach (WorkItem workItem in wiQuery.RunQuery())
                {
                    if (workItem != null)
                        lstWorkItems.Add(new WorkItemWrapper2012(workItem, ConnectionInfo.SelectedTeamProject));
                }
            }

            return lstWorkItems;
        }

        /// <summary>
        /// Returns the wrappers linked from current, or the roots when current is null (parentId
        /// 0). With a non-zero stackLevel it recurses into each result to fill Childrens and
        /// OnlyChildrens. For example, stackLevel 1 attaches children to the roots, but those
        /// children get no lists of their own because their calls run at level 0.
        /// </summary>
        private List<WorkItemWrapper> WalkLinks(IEnumerable<WorkItemLinkInfo> workItemLinks, WorkItemWrapper current, List<WorkItemWrapper> lstWorkItemWrappers, int stackLevel, int linkType = -9)
        {
            var parentId = 0;
            var parent = current as WorkItemWrapper2012;
            // Each call works on its own copy of the links. Matched links are removed from the
            // copy, not from the sequence being iterated, and only the copy is passed down.
            var updatedLinks = new List<WorkItemLinkInfo>();
            if (workItemLinks != null)
            {
                updatedLinks = workItemLinks.ToList();
            }

            if (current != null)
            {
                parentId = parent.WorkItem.Id;
            }

            var workitems = new List<WorkItemWrapper>();
            WorkItemWrapper wR = null;

            foreach (var linkInfo in workItemLinks)
            {
                // -9 accepts any link type. Each match gets a fresh wrapper around the same work
                // item, so an item reached through several parents gets separate child lists.
                if (linkType == -9)
                {
                    if (linkInfo.SourceId == parentId)
                    {
                        wR = lstWorkItemWrappers.Find(w => w.Id == linkInfo.TargetId);
                        if (wR != null)
                        {
                            var pR = wR as WorkItemWrapper2012;
                            if (pR != null)
                            {
                                wR = new WorkItemWrapper2012(pR.WorkItem, ConnectionInfo.SelectedTeamProject);
                                workitems.Add(wR);
                                updatedLinks.Remove(linkInfo);
                            }
                        }
                    }
                }
                else
                {
                    // Typed matching also accepts links of type 0 when walking the roots. At the
                    // root (parentId 0) this treats entries with link type 0 as top-level rows.
                    if ((linkInfo.SourceId == parentId) && (linkInfo.LinkTypeId == linkType) || (parentId == 0 && linkInfo.LinkTypeId == 0))
                    {
                        wR = lstWorkItemWrappers.Find(w => w.Id == linkInfo.TargetId);
                        if (wR != null)
                        {
                            workitems.Add(wR);
                            updatedLinks.Remove(linkInfo);
                        }
                    }
                }
            }

            if (stackLevel > 0)
            {
                stackLevel--;

                // Childrens is built with any link type and OnlyChildrens with the child link end
                // id, falling back to 2 when no end was found. Both calls use the decremented
                // stackLevel.
                workitems.ForEach(w => w.Childrens = WalkLinks(updatedLinks, w, lstWorkItemWrappers, stackLevel));
                workitems.ForEach(w => w.OnlyChildrens = WalkLinks(updatedLinks, w, lstWorkItemWrappers, stackLevel, _childLinkEnd == null ? 2 : _childLinkEnd.Id));
            }

            return workitems;
        }

        /// <summary>
        /// Loads the given ids in one store call using the Query text. A non-empty columnsList
        /// rewrites the selected columns through GetQueryStringWithColumns; a null or empty list
        /// keeps the default text.
        /// </summary>
        public override List<WorkItemWrapper> GetWorkItemByQuery(int[] idList, List<string> columnsList = null)
        {
            var project = Project;
            string queryString = null;
            queryString = Query;
            if (columnsList != null)
            {
                if (columnsList.Count > 0)
                {
                    queryString = GetQueryStringWithColumns(columnsList, queryString);
                }
            }

            return (from WorkItem wi in project.Store.Query(idList, queryString)
                    select new WorkItemWrapper2012(wi, ConnectionInfo.SelectedTeamProject)).Cast<WorkItemWrapper>().ToList();
        }

        /// <summary>
        /// revWiIds and revIds are passed together to the store, which pairs them by position.
        /// </summary>
        public override List<WorkItemWrapper> GetWorkItemByQueryWithRevIds(int[] revWiIds, int[] revIds)
        {
            var project = Project;
            const string queryString = Query;


            var workItems = project.Store.Query(revWiIds, revIds, queryString);

            var consts = new List<WorkItemWrapper>();
            foreach (WorkItem wi in workItems)
            {
                var workItemwrapper = new WorkItemWrapper2012(wi, ConnectionInfo.SelectedTeamProject);
                consts.Add(workItemwrapper);

                // Reading Attachments and Description runs those getters on each wrapper before
                // the list is returned; the values themselves are discarded.
                var unused1 = workItemwrapper.Attachments;
                var unused2 = workItemwrapper.Description;
            }

            return consts;
        }

        /// <summary>
        /// Uses the same placeholder and parameter handling as the WIQL query method, but returns
        /// only the count of matching items.
        /// </summary>
        public override int GetQueryCount(string wiql)
        {
            var queryParameters = new Dictionary<string, string>();
            queryParameters.Add("project", Project.Name);
            var newWiql = wiql.Replace("$$PROJECTNAME$$", Project.Name);
            var wiQuery = new Query(Project.Store, newWiql, queryParameters);
            var queryCount = wiQuery.RunCountQuery();
            return queryCount;
        }

        /// <summary>
        /// Each metadata method opens the existing connection first. It returns null when the state
        /// is Disconnected, or when an exception is thrown and logged.
        /// </summary>
        public override List<string> GetWorkItemTypes()
        {
            try
            {
                ConnectionInfo.OpenExistingConnection();

                if (ConnectionInfo.State == ConnectionState.Disconnected)
                    return null;

                return ConnectionInfo.WorkItemTypes;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(TfsHepler), ex);
            }
            return null;
        }

        public override List<string> GetWorkItemLinkTypes()
        {
            try
            {
                ConnectionInfo.OpenExistingConnection();

                if (ConnectionInfo.State == ConnectionState.Disconnected)
                    return null;

                var workItemLinks = new List<string>();
                // Both end names of every link type are collected without duplicates, so a type
                // whose two ends share a name adds one entry.
                foreach (WorkItemLinkType ltype in Project.Store.WorkItemLinkTypes)
                {

                    if (!workItemLinks.Contains(ltype.ForwardEnd.Name))
                        workItemLinks.Add(ltype.ForwardEnd.Name);

                    if (!workItemLinks.Contains(ltype.ReverseEnd.Name))
                        workItemLinks.Add(ltype.ReverseEnd.Name);
                }

                return workItemLinks;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(TfsHepler), ex);
            }
            return null;
        }

        public override List<string> GetAllWorkItemsFields()
        {
            try
            {
                ConnectionInfo.OpenExistingConnection();

                if (ConnectionInfo.State == ConnectionState.Disconnected)
                    return null;

                var workItemFields = new List<string>();

                // The result is the union of field display names across all work item types,
                // without duplicates, in first-seen order.
                foreach (WorkItemType wit in Project.WorkItemTypes)
                {
                    foreach (FieldDefinition fieldDef in wit.FieldDefinitions)
                    {
                        if (!workItemFields.Contains(fieldDef.Name))
                            workItemFields.Add(fieldDef.Name);
                    }
                }
                return workItemFields;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(TfsHepler), ex);
            }
            return null;
        }

        public override List<string> GetAllNonRichTextWorkItemsFields()
        {
            try
            {
                ConnectionInfo.OpenExistingConnection();

                if (ConnectionInfo.State == ConnectionState.Disconnected)
                    return null;

                var workItemFields = new List<string>();

                foreach (WorkItemType wit in Project.WorkItemTypes)
                {
                    foreach (FieldDefinition fieldDef in wit.FieldDefinitions)
                    {
                        // Same union as GetAllWorkItemsFields, minus fields of HTML type.
                        if (fieldDef.FieldType != FieldType.Html)
                        {
                            if (!workItemFields.Contains(fieldDef.Name))
                                workItemFields.Add(fieldDef.Name);
                        }
                    }
                }
                return workItemFields;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(TfsHepler), ex);
            }
            return null;
        }

        public override List<string> GetAllowedValues(string fieldName)
        {
            try
            {
                ConnectionInfo.OpenExistingConnection();

                if (ConnectionInfo.State == ConnectionState.Disconnected)
                    return null;

                var fieldValues = new List<string>();

                foreach (WorkItemType wit in Project.WorkItemTypes)
                {
                    foreach (FieldDefinition fieldDef in wit.FieldDefinitions)
                    {
                        // Matches either the display name or the reference name, case-sensitively.
                        // Allowed values from every work item type defining that field are merged
                        // without duplicates. The result is an empty list when nothing matches.
                        if (fieldName.Equals(fieldDef.Name) || fieldName.Equals(fieldDef.ReferenceName))
                        {
                            if (fieldDef.AllowedValues != null && fieldDef.AllowedValues.Count > 0)
                            {
                                foreach (var val in fieldDef.AllowedValues)
                                {
                                    if (!fieldValues.Contains(val.ToString()))
                                        fieldValues.Add(val.ToString());
                                }
                            }
                        }
                    }
                }
                return fieldValues;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(TfsHepler), ex);
            }
            return null;
        }

    }
}
