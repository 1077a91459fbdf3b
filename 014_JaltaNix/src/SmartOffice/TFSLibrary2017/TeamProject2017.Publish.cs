/*
 * Publishes document data references to TFS work items and reads back link names, teams, project
 * names and linked work items for a 2017 server, overriding the 2012 team project where the API
 * differs. Update checks load the schema when it is missing, update existing bindings, then turn
 * each third-level element of the binding XML into a new work item. The batch path gathers work
 * items into shared dictionaries, publishes them in one pass, and merges the refreshed data
 * references back into the caller's list. The hierarchy XML builders recurse through linked work
 * items, either by hierarchy links or by nested binding parameters, down to a fixed depth.
 */
using SmartOffice.TFSLibrary;
using SmartOffice.TFSLibrary2012;
using PublishWorkItem2017 = SmartOffice.TFSLibrary2012.PublishWorkItem2012;
using System.Collections.Generic;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using System;
using System.Linq;
using EVLENO.Utility;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Xml;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.TeamFoundation.TestManagement.Client;
using ConnectionInfo = SmartOffice.TFSLibrary.ConnectionInfo;

namespace SmartOffice.TFSLibrary2017
{
    /// <summary>
    /// Class which have methods for operations like Publishing, getting Workitem info etc
    /// </summary>
    public partial class TeamProject2017 : TFSLibrary2012.TeamProject2012
    {
        /// <summary>
        /// This method to get the name of the given LinkType
        /// </summary>
        /// <param name="linkType"></param>
        /// <returns></returns>
        public override string GetWorkItemLinkTypeName(LinkType linkType)
        {
            // Stays null when the requested link type end is not defined in the store, so the
            // caller then gets an empty string rather than null.
            string name = null;
            WorkItemLinkTypeEndCollection workItemLinkTypeEnds = TFSProject.Store.WorkItemLinkTypes.LinkTypeEnds;

            switch (linkType)
            {
                // Parent and Child both look up the hierarchy forward end; Parent takes the name
                // of the link type's reverse end and Child the name of its forward end.
                case LinkType.Parent:
                    var parentLinkTypeEnd = workItemLinkTypeEnds.FirstOrDefault(le => le.ImmutableName == "System.LinkTypes.Hierarchy-Forward");
                    if (parentLinkTypeEnd != null)
                    {
                        name = parentLinkTypeEnd.LinkType.ReverseEnd.Name;
                    }

                    break;
                case LinkType.Child:
                    var childLinkTypeEnd = workItemLinkTypeEnds.FirstOrDefault(le => le.ImmutableName == "System.LinkTypes.Hierarchy-Forward");
                    if (childLinkTypeEnd != null)
                    {
                        name = childLinkTypeEnd.LinkType.ForwardEnd.Name;
                    }
                    break;
                // The related link type is looked up by its forward end, but the name returned is
                // that of its reverse end.
                case LinkType.Related:
                    var relatedLinkTypeEnd = workItemLinkTypeEnds.FirstOrDefault(le => le.ImmutableName == "System.LinkTypes.Related-Forward");
                    if (relatedLinkTypeEnd != null)
                    {
                        name = relatedLinkTypeEnd.LinkType.ReverseEnd.Name;
                    }
                    break;
                // TestBy looks up the TestedBy reverse end by immutable name and returns the name
                // of that link type's reverse end; any other LinkType value falls through with a
                // null name.
                case LinkType.TestBy:
                    var testByLinkTypeEnd = workItemLinkTypeEnds.FirstOrDefault(le => le.ImmutableName == "Microsoft.VSTS.Common.TestedBy-Reverse");
                    if (testByLinkTypeEnd != null)
                    {
                        name = testByLinkTypeEnd.LinkType.ReverseEnd.Name;
                    }
                    break;
            }
            return name ?? string.Empty;
        }
        /// <summary>
        /// This method to get the immutable name of the given link name
        /// </summary>
        /// <param name="linkName"></param>
        /// <returns></returns>
        public override string GetWorkItemLinkTypeEndImmutableName(string linkName)
        {
            // Matches the display name case-insensitively by lowercasing both sides, and returns
            // the immutable name of the first matching end, so linkName must be the name of an end
            // defined in the store.
            return TFSProject.Store.WorkItemLinkTypes.LinkTypeEnds.ToList().Find(x => x.Name.ToLower().Equals(linkName.ToLower())).ImmutableName;

        }
        /// <summary>
        /// Get the teams of the selected project
        /// </summary>
        /// <returns></returns>
        public override List<TfsTeam> GetTfsTeams()
        {
            try
            {
                var tfsTeams = new List<TfsTeam>();

                // Only a ConnectionInfo2017 exposes the team project collection needed for the
                // team service; any other connection yields an empty list, while an exception
                // anywhere below yields null.
                var conn = ConnectionInfo as ConnectionInfo2017;
                if (conn == null) return tfsTeams;
                
                var teamServce = conn.TfsTeamProjectCollection.GetService<TfsTeamService>();
                IEnumerable<TeamFoundationTeam> teams = teamServce.QueryTeams(TFSProject.Guid.ToString());
                // The default team is matched by comparing string forms of GUIDs, so exactly those
                // teams whose identity id equals this id are flagged as default.
                Guid defaultTeam = teamServce.GetDefaultTeamId(TFSProject.Uri.ToString());

                foreach (var team in teams)
                {
                    bool isDefault = team.Identity.TeamFoundationId.ToString() == defaultTeam.ToString();
                    TfsTeam newTeam = new TeamFoundationTeam2017(team, conn, isDefault);
                    tfsTeams.Add(newTeam);
                }
                return tfsTeams;
                
            }
            catch (Exception)
            {
                    // ignored
            }
            return null;

        }
        /// <summary>
        /// Get the projects of TFS server based on logged user
        /// </summary>
        /// <returns></returns>
        public List<string> GetTeamProjects()
        {
            List<string> projects = new List<string>();
            // Without a 2017 connection that has an authorized identity, the URL stays empty and
            // constructing a Uri from it throws, so this method expects an authenticated
            // connection.
            var conn = ConnectionInfo as ConnectionInfo2017;
            string tfsServerUrL = string.Empty;

            if (conn != null && conn.TfsTeamProjectCollection.AuthorizedIdentity != null)
                    tfsServerUrL = conn.TfsTeamProjectCollection.ConfigurationServer.Uri.AbsoluteUri;

            TfsConfigurationServer configurationServer = TfsConfigurationServerFactory.GetConfigurationServer(new Uri(tfsServerUrL));

            // Queries one level of project collections under the configuration server, then one
            // level of team projects under each collection.
            var catalogNodes = configurationServer.CatalogNode
                .QueryChildren(new[] { CatalogResourceTypes.ProjectCollection }, false, CatalogQueryOptions.None);
            foreach (var catalogNode in catalogNodes)
            {
                var collectionId = new Guid(catalogNode.Resource.Properties["InstanceId"]);
               configurationServer.GetTeamProjectCollection(collectionId);
                var tpcNodes =
                    catalogNode.QueryChildren(new Guid[] {CatalogResourceTypes.TeamProject}, false,
                        CatalogQueryOptions.None);
                foreach (var node in tpcNodes)
                {
                    // Display names from every collection go into one flat list with no duplicate
                    // removal, so projects with the same name in different collections appear more
                    // than once.
                    projects.Add(node.Resource.DisplayName);
                }
            }
            return projects;
        }

        /// <summary>
        /// This method to create hierarchy xml with multiple dr bindings
        /// </summary>
        /// <param name="commulitiveList"></param>
        /// <param name="list"></param>
        /// <param name="targetDataXml"></param>
        /// <param name="stackLevel"></param>
        /// <param name="serverfieldsfiltered">Key: workItemTypeName, Value: List<fieldRefName></param>
        protected override void CreateHierarchyDataXml(ConnectionInfo tfsConnection, List<WorkItemWrapper> commulitiveList, IEnumerable<WorkItemWrapper> list, XmlDocument targetDataXml, bool hierarchy, int stackLevel = 0, Dictionary<string, List<string>> serverfieldsfiltered = null)
        {
            // Decrementing before the loop means recursion only continues while the reduced level
            // is still positive; with the default of 0 the level becomes -1 and only the first
            // level of links is written, while a level of 3 writes three levels.
            stackLevel--;
            foreach (var workItem in list)
            {
                // The cumulative list holds every work item already placed, so items reached again
                // through another parent are not fetched or written twice.
                var linkedWorkItemList = GetLinkedWorkItem(workItem, commulitiveList, hierarchy);
                if (linkedWorkItemList == null || linkedWorkItemList.Count == 0) continue;
                var hierarchyXml = GenerateData(tfsConnection, linkedWorkItemList, serverfieldsfiltered);
                var wiwrapper = workItem as WorkItemWrapper2017;
                // A wrapper that is not the 2017 type ends the whole loop here rather than
                // skipping to the next item.
                if (wiwrapper == null) return;
                // Attaches the generated XML for the linked items under the node of the parent
                // work item identified by its id.
                UpdateTargetDataXml(targetDataXml, wiwrapper.WorkItem.Id, hierarchyXml);
                if (stackLevel > 0)
                {
                    CreateHierarchyDataXml(tfsConnection, commulitiveList, linkedWorkItemList, targetDataXml, hierarchy, stackLevel, serverfieldsfiltered);
                }
            }

        }
        /// <summary>
        /// This method to create hierarchy xml with single dr bindings
        /// </summary>
        /// <param name="commulitiveList"></param>
        /// <param name="list"></param>
        /// <param name="targetDataXml"></param>
        /// <param name="stackLevel"></param>
        /// <param name="serverfieldsfiltered">Key: workItemTypeName, Value: List<fieldRefName></param>
        protected override void CreateHierarchyDataXml(ConnectionInfo tfsConnection, IEnumerable<WorkItemWrapper> list, XmlDocument targetDataXml, List<GetWorkItemParameters> listForGetWorkItem, XmlElement targetElement, int stackLevel = 8, Dictionary<string, List<string>> serverfieldsfiltered = null)
        {
            // With the default of 8, the decrement before the loop allows up to eight nested
            // levels of child bindings below the starting list.
            stackLevel--;
            foreach (WorkItemWrapper workItem in list)
            {
                // Each work item is paired with the binding parameters whose WorkItemId, parsed as
                // an integer, equals the item's id; items with no parameters or no nested list are
                // skipped.
                GetWorkItemParameters ChildDrBindings = listForGetWorkItem.FirstOrDefault(w => Convert.ToInt32(w.WorkItemId) == workItem.Id);
                if ((!(workItem is WorkItemWrapper2017)) || (ChildDrBindings == null || ChildDrBindings.ListForGetWorkItem == null)) continue;

                // At the top level the item's node is searched from the document root; on deeper
                // levels the search starts from the parent's element and the flag passed to
                // GetTargetNode is true instead of false.
                var ChildNode = targetElement == null ? GetTargetNode(targetDataXml.DocumentElement, workItem.Id, false) as XmlElement : GetTargetNode(targetElement, workItem.Id, true) as XmlElement;
                if (ChildNode == null) continue;

                int[] linkedWorkitemsIds, linkedWorkitemsRevIds, completeWorkitemIds;
                // Splits the nested binding parameters into ids to fetch at their latest state and
                // ids paired with the revisions they were bound to, so the child list mixes both
                // kinds.
                GetWorkItemIdsAndTheirRevisionIds(ChildDrBindings.ListForGetWorkItem, out completeWorkitemIds, out linkedWorkitemsIds, out linkedWorkitemsRevIds);
                var childWorkitemList = GetWorkItemByQuery(completeWorkitemIds, null);
                var updatedChildWorkitemList = GetWorkItemByQueryWithRevIds(linkedWorkitemsIds, linkedWorkitemsRevIds);
                childWorkitemList.AddRange(updatedChildWorkitemList);

                // The path selects the third level of the generated document, which is where the
                // work item elements sit under the root and its collection element.
                XmlNodeList nodes = GenerateData(tfsConnection, childWorkitemList, serverfieldsfiltered).SelectNodes(@"/*/*/*");
                if (nodes == null) continue;

                foreach (XmlNode node in nodes)
                {
                    // Each element goes through a fragment created on the target document so the
                    // copied markup belongs to that document before it is appended.
                    XmlDocumentFragment fragment = targetDataXml.CreateDocumentFragment();
                    fragment.InnerXml += node.OuterXml;
                    ChildNode.AppendChild(fragment);
                }
                if (stackLevel > 0)
                {
                    // The just-filled child node becomes the target for the next level, so
                    // grandchildren are written inside their parent's element.
                    CreateHierarchyDataXml(tfsConnection, childWorkitemList, targetDataXml, ChildDrBindings.ListForGetWorkItem, ChildNode, stackLevel, serverfieldsfiltered);
                }

            }
        }
        /// <summary>
        /// This method to get hierarchy linked workitem
        /// </summary>
        /// <param name="workitem"></param>
        /// <param name="commulitiveList"></param>
        /// <returns></returns>
        private List<WorkItemWrapper> GetLinkedWorkItem(WorkItemWrapper workitem, List<WorkItemWrapper> commulitiveList, List<GetWorkItemParameters> listForGetWorkItem)
        {
            try
            {
                List<int> linkedIds = new List<int>();
                // Only 2017 wrappers carry the client work item whose links are read here; other
                // wrappers give null.
                if (!(workitem is WorkItemWrapper2017)) return null;
                var wiwrapper = workitem as WorkItemWrapper2017;

                var workItemLinks = wiwrapper.WorkItem.WorkItemLinks.Cast<WorkItemLink>().ToList();

                var workItemLinkTypeEnd = TFSProject.Store.WorkItemLinkTypes.LinkTypeEnds.FirstOrDefault(e => e.ImmutableName == "System.LinkTypes.Hierarchy-Forward");
                // Keeps only links whose end is the hierarchy forward end, i.e. links to child
                // items; if the store has no hierarchy end, no link matches.
                List<WorkItemLink> links = workItemLinks.FindAll(wil => workItemLinkTypeEnd != null && wil.LinkTypeEnd == workItemLinkTypeEnd.LinkType.ForwardEnd);
                IEnumerable<int> sourceLinks = links.Select(wil => wil.SourceId);
                IEnumerable<int> targetLinks = links.Select(wil => wil.TargetId);
                // Both ends of each link are collected and then deduplicated, and the item's own
                // id is removed afterwards, so only the other end of each link remains.
                linkedIds.AddRange(sourceLinks);
                linkedIds.AddRange(targetLinks);
                var ids = linkedIds.Distinct().ToList();
                ids.RemoveAll((int id) => { return id == workitem.Id; });
                // Ids already in the cumulative list are dropped, which stops cycles and repeated
                // children; when nothing is left the method returns null instead of an empty list.
                ids.RemoveAll((int id) => { return commulitiveList.Exists((WorkItemWrapper wi) => { return wi.Id == id; }); });
                if (ids.Count == 0) return null;

                int[] linkedWorkitemsIds, linkedWorkitemsRevIds, completeWorkitemIds;
                // Uses the binding parameters to decide which linked ids are loaded at their
                // latest revision and which at a stored revision, and both sets are queried with
                // the same Query text.
                GetWorkItemIdsAndTheirRevisionIds(listForGetWorkItem, ids, out completeWorkitemIds, out linkedWorkitemsIds, out linkedWorkitemsRevIds);

                WorkItemCollection receivedWorkitems = wiwrapper.WorkItem.Project.Store.Query(completeWorkitemIds, Query);
                WorkItemCollection updatedWorkitems = wiwrapper.WorkItem.Project.Store.Query(linkedWorkitemsIds, linkedWorkitemsRevIds, Query);

                List<WorkItem> linkedWorkitems = receivedWorkitems.Cast<WorkItem>().ToList();
                linkedWorkitems.AddRange(updatedWorkitems.Cast<WorkItem>().ToList());
                var workitems = linkedWorkitems.Select<WorkItem, WorkItemWrapper2017>((WorkItem wi) => { return new WorkItemWrapper2017(wi, ConnectionInfo.SelectedTeamProject); }).Cast<WorkItemWrapper>().ToList();
                // Adding the new wrappers to the shared cumulative list is what keeps later calls
                // from returning these items again.
                commulitiveList.AddRange(workitems);
                return workitems;
            }
            catch (Exception ex)
            {
                // Any failure while reading links or querying is logged and reported to the caller
                // as null, the same result as having no linked items.
                LoggingHelper.LogException(typeof(TfsHepler), ex);
            }
            return null;
        }
        /// <summary>
        /// Checks for each workitem for each drbinding whether new versions are available or not.
        /// From this method individual workitems/drs are not getting synchronized. User may or
        /// may not update all workitems that are available. Here we need to identify exactly
        /// which drbinding is being updated and update accordingly.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="dataReferences"></param>
        /// <param name="xDocument"></param>
        /// <param name="supportHierarchySchema"></param>
        /// <returns></returns>
        public override bool CheckForUpdates(ConnectionInfo connection, IList<DataReference> dataReferences, XDocument xDocument, bool supportHierarchySchema = true)
        {
            // A missing or unsuccessful connection means no update is attempted and false is
            // returned.
            if ((connection == null) || (connection.State != ConnectionState.Success))
                return false;

            var refreshByBinding = false;
            var tConnection = connection;
            var project = Project;
            // The schema is loaded lazily from the server on the first check for this connection.
            if (tConnection.Schema == null)
                GetSchemaTfs(connection, supportHierarchySchema);

            if (project == null)
                return false;

            ConnectionInfo2017 con = tConnection as ConnectionInfo2017;

            if (con != null)
            {
                ITestManagementTeamProject testManagementProject = con.TfsTeamProjectCollection.GetService<ITestManagementService>().GetTeamProject(con.SelectedProject.Name);
                TestManagementProject2017 testProject = con.SelectedTestProject as TestManagementProject2017;
                // Existing bindings are updated before new ones are created, and both steps can
                // set refreshByBinding through its ref parameter.
                if (dataReferences.Count > 0)
                {
                    UpdateWorkItem(tConnection, project, dataReferences, xDocument, testProject, ref refreshByBinding);
                }

                // Every third-level element of the binding XML is offered to CreateWorkItem as a
                // possible new data reference.
                var newDataReferences = xDocument.XPathSelectElements(@"/*/*/*");
                foreach (XElement node in newDataReferences)
                {
                    try
                    {
                        CreateWorkItem(tConnection, project, node, dataReferences, testProject, ref refreshByBinding);
                    }
                    catch (VerbatimMessageException exception)
                    {
                        // Only VerbatimMessageException reaches the caller; every other failure
                        // for a single node is swallowed so the remaining nodes are still
                        // processed.
                        throw exception;  //exception will be caught in 'WebContent, TfsSoapEndPoint, SynchronizeContent'
                    }
                    catch
                    { }
                }
            }

            return refreshByBinding;
        }

        /// <summary>
        /// Synchronize DRs to TFS.The DRs are published to TFS in two steps.
        /// Step1:Creates workitems in temporary state to TFS server and publish other fields to TFS.
        /// Here the DRs are not visible in TFS.
        /// Step2:After publishing, when there is no sevm published we do Save and Publish process otherwise we
        /// do Update process.With this step the published workitems are visible in TFS.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="dataReferences"></param>
        /// <param name="xDocument"></param>
        /// <param name="supportHierarchySchema"></param>
        /// <param name="smartOfficeOperation"></param>
        /// <returns></returns>
        public override bool BatchCheckForUpdates(ConnectionInfo connection, IList<DataReference> dataReferences, XDocument xDocument, bool supportHierarchySchema = true, object smartOfficeOperation = null)
        {
            // The guard, the lazy schema load and the project check follow the same rules as
            // CheckForUpdates, but a connection that is not ConnectionInfo2017 also returns false
            // here.
            if ((connection == null) || (connection.State != ConnectionState.Success))
                return false;

            var refreshByBinding = false;
            var tConnection = connection;
            var project = Project;
            if (tConnection.Schema == null)
                GetSchemaTfs(connection, supportHierarchySchema);

            if (project == null)
                return false;

            ConnectionInfo2017 con = tConnection as ConnectionInfo2017;
            if (con == null) return false;
            con.TfsTeamProjectCollection.GetService<ITestManagementService>().GetTeamProject(con.SelectedProject.Name);
            TestManagementProject2017 testProject = con.SelectedTestProject as TestManagementProject2017;//For test cases

            #region Declarations
            var newDataReferences = xDocument.XPathSelectElements(@"/*/*/*");

            //Key=WorkItem, value=List of hierarchy workitems
            Dictionary<WorkItem, List<WorkItem>> csWorkItemHierarchyMap = new Dictionary<WorkItem, List<WorkItem>>();

            //List of fields of hierarchy workitems
            List<Field> hierarchyFields = new List<Field>();

            //Key=workItemType, value=xml nodes of hierarchy workitems
            List<IGrouping<string, XElement>> hierarchyNodes = new List<IGrouping<string, XElement>>();

            //for existing and present workitems
            Dictionary<WorkItem, IList<DataReference>> workItemCreationCollection = new Dictionary<WorkItem, IList<DataReference>>();

            //for testcase steps
            Dictionary<WorkItem, TestCaseSteps> workItemTestCaseStepsCollection = new Dictionary<WorkItem, TestCaseSteps>();
            #endregion

            // Existing bindings are batch updated first, then each new node is batch created, so
            // all pending work items are collected before anything is published.
            if (dataReferences.Count > 0)
            {
                //Batch updating the workitem DRs.
                BatchUpdateWorkItem(connection, project, dataReferences, xDocument, testProject, ref refreshByBinding, ref csWorkItemHierarchyMap, ref hierarchyFields, ref hierarchyNodes, ref workItemCreationCollection, ref workItemTestCaseStepsCollection);
            }

            foreach (XElement node in newDataReferences)
            {
                try
                {
                    //Batch create the workitems to save the data into TFS
                    BatchCreateWorkItem(connection, project, node, dataReferences, testProject, ref refreshByBinding, ref csWorkItemHierarchyMap, ref hierarchyFields, ref hierarchyNodes, ref workItemCreationCollection, ref workItemTestCaseStepsCollection);
                }
                catch (VerbatimMessageException)
                {
                    throw;  //exception will be caught in 'WebContent, TfsSoapEndPoint, SynchronizeContent'
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(GetType(), ex);
                }
            }

            var WorkItemStore = project.Store;
            // Only the keys of the hierarchy map are published, so a work item must have been
            // added to that map by the update or create step to be saved.
            var itemsToPublish = csWorkItemHierarchyMap.Keys.ToList().Select(workItem => new PublishWorkItem2017(workItem, false)).ToList();
            var result = BatchPublisingProcess(itemsToPublish, WorkItemStore, connection, smartOfficeOperation);

            // A null result from the publishing process leaves the data references untouched and
            // returns the flag gathered so far.
            if (result == null) return refreshByBinding;
            
            List<WorkItem> publishResultList = new List<WorkItem>();
            foreach (var item in result)
            {
                if (item.IsPublished)
                {
                    publishResultList.Add(item.WorkItem);
                    // The published work item is used as a key into the creation collection, so
                    // each published item must have been registered there by the update or create
                    // step.
                    var workItemStatus = workItemCreationCollection[item.WorkItem];
                    if (workItemStatus != null && item.Fields != null && item.Fields.Count > 0)
                    {
                        foreach (DataReference dr in workItemStatus)
                        {
                            Dictionary<string, bool> itemFields = item.Fields;
                            string drName = dr.Name;
                            if (string.IsNullOrEmpty(drName)) continue;
                            var isExists = itemFields.ContainsKey(drName);
                            // A field result can be stored under a name without spaces; for
                            // example, a reference named "Assigned To" with no exact entry is
                            // matched against "AssignedTo" and takes that entry's published flag.
                            if (!isExists && drName.Contains(" "))
                            {
                                var newDrName = drName.Replace(" ", string.Empty);
                                var isNewDrExists = itemFields.ContainsKey(newDrName);
                                if (isNewDrExists)
                                {
                                    isExists = isNewDrExists;
                                    drName = newDrName;
                                }
                            }
                            if (isExists) dr.IsPublished = itemFields[drName];
                        }
                    }
                }
                else
                {
                    // For a work item that failed to publish, every data reference whose Id equals
                    // that item's id is removed; iterating over a copy from ToList lets the
                    // removal happen during the loop.
                    if (dataReferences.Count > 0)
                    {
                        dataReferences.ToList().ForEach(dr =>
                        {
                            if (dr.Id == item.WorkItem.Id.ToString())
                            {
                                dataReferences.Remove(dr);
                            }
                        });
                    }
                }
            }

            List<DataReference> updatedDataReferences = new List<DataReference>();

            #region Set DataReferences, csWorkItemsLinksMap
            foreach (WorkItem sevm in publishResultList)
            {
                // Items without a positive id or not present in the hierarchy map are not turned
                // into data references.
                if (sevm.Id <= 0 || !csWorkItemHierarchyMap.ContainsKey(sevm)) continue;
                List<WorkItem> changeSetWorkItemHierarchyMappings = csWorkItemHierarchyMap[sevm];
                if (changeSetWorkItemHierarchyMappings != null)
                {
                    // Hierarchy entries whose id is still 0 are dropped, so only items that have
                    // received an id are linked to their parent.
                    changeSetWorkItemHierarchyMappings = changeSetWorkItemHierarchyMappings.FindAll((WorkItem li) => { return li.Id != 0; });
                }
                var sevmDrs = workItemCreationCollection[sevm];
                // Fills updatedDataReferences for the saved work item from its fields, its
                // hierarchy items and its original data references, and may set refreshByBinding.
                SetDataReferencesOfPublishedWorkItems(connection, project, updatedDataReferences, ref refreshByBinding,
                    sevm, sevm.Fields, changeSetWorkItemHierarchyMappings, hierarchyFields, hierarchyNodes, sevmDrs.ToList(), xDocument, testProject, workItemTestCaseStepsCollection);
            }
            #endregion

            #region Update DataReferences values
            foreach (var reference in updatedDataReferences)
            {
                if (dataReferences.Count > 0)
                {
                    // A refreshed reference replaces an existing one with the same ObjectPath and
                    // Id; the replacement is appended, so it moves to the end of the list, and
                    // references without a match are simply added.
                    var d = dataReferences.ToList().Find(dr => dr.ObjectPath == reference.ObjectPath && dr.Id == reference.Id);
                    if (d != null)
                    {
                        dataReferences.Remove(d);
                        dataReferences.Add(reference);
                        continue;
                    }
                }
                dataReferences.Add(reference);
            }
            #endregion

            return refreshByBinding;
        }

        /// <summary>
        /// This method to cleanup Tfs Normalized Html
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        public override string NormalizedHtml(string html)
        {
            LoggingHelper.LogDebug(GetType(), "TFS2017 HTML Conversion");
            // Null or empty HTML returns an empty string without calling the converter.
            if (string.IsNullOrEmpty(html))
                return string.Empty;

            // Non-empty HTML is passed through HtmlUtility's TFS conversion and returned as that
            // method produces it.
            html = HtmlUtility.ModifiedTelerikControlHtmlForTfs(html);

            return html;
        }

        /// <summary>
        /// Wraps the work item with the selected team project, returning null when the connection,
        /// project or store is missing or when GetWorkItem throws.
        /// </summary>
        public override WorkItemWrapper GetWorkItemById(int workItemId)
        {
            try
            {
                if (ConnectionInfo != null && Project != null && Project.Store != null)
                {
                    return new WorkItemWrapper2017(Project.Store.GetWorkItem(workItemId), ConnectionInfo.SelectedTeamProject);
                }
            }
            catch
            {
                return null;
            }

            return null;
        }
    }
}
