/*
 * Extends the 2012 team-project logic for a 2013 connection: it lists teams, identities and team
 * projects, builds hierarchical XML data from linked work items, and pushes document changes back
 * as work items. Reads start from the connection cast to ConnectionInfo2013 and from the Project
 * store. When that cast fails, the team, update-check and linked-item methods return an empty
 * list, false or null instead of querying. The two hierarchy builders recurse through child work
 * items, appending generated XML under the matching target node until a decrementing stack level
 * reaches zero. CheckForUpdates hands each node straight to UpdateWorkItem or CreateWorkItem.
 * BatchCheckForUpdates instead stages edits in shared ref collections, publishes them in one
 * batch, then rewrites the caller's data references from the results.
 */
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.TeamFoundation.TestManagement.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;
using SmartOffice.TFSLibrary2012;
using PublishWorkItem2013 = SmartOffice.TFSLibrary2012.PublishWorkItem2012;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using EVLENO.Utility;
using Project = Microsoft.TeamFoundation.WorkItemTracking.Client.Project;
using ConnectionInfo = SmartOffice.TFSLibrary.ConnectionInfo;

namespace SmartOffice.TFSLibrary2013
{
    public partial class TeamProject2013 : TFSLibrary2012.TeamProject2012
    {
        #region Public Methods

        /// <summary>
        /// Returns the identities to offer as users. Every item of the filtered list comes back
        /// unchanged when the connection string is empty or its host is not a visualstudio.com
        /// host. On such a host it drops build\\ accounts, services identities whose name before
        /// '@' is a GUID, and the anonymous Team Foundation identity. Any exception is written to
        /// the console, and the list as filtered so far is returned.
        /// </summary>
        private List<TeamFoundationIdentity> TeamFoundationIdentities(FilteredIdentitiesList filtered,
            ConnectionInfo2013 connectionInfo2013)
        {
            // Default result: all items, used when the host checks below do not apply.
            var list = filtered.Items.ToList();
            try
            {
                //Condition Is: Hide the users that are builtin for user profile
                if (!string.IsNullOrEmpty(connectionInfo2013.ConnectionString))
                {

                    // Only the lower-cased host name is compared, so the URL path does not matter.
                    // A malformed string throws here and is caught below, which leaves the
                    // unfiltered list.
                    if (new Uri(connectionInfo2013.ConnectionString).Host.ToLower().EndsWith("visualstudio.com"))
                    {
                        // First pass: unique names starting with build\\ are removed, compared
                        // case-insensitively.
                        list = filtered.Items.ToList().FindAll(fi =>
                        {

                            return !(fi.UniqueName.ToLower().StartsWith("build\\"));

                        });
                        // Second pass keeps every identity except those whose display name starts
                        // with the services prefix and whose unique name has a GUID before '@'.
                        var list1 = list.FindAll(fi =>
                        {
                            var isStartWith = fi.DisplayName.StartsWith("Microsoft.VisualStudio.Services");
                            var containsDomainId = fi.UniqueName;
                            if (isStartWith)
                            {
                                // Only the text before the first '@' is parsed, so a name without
                                // '@' is never removed by this pass.
                                if (containsDomainId.Contains("@"))
                                {
                                    var index = containsDomainId.IndexOf('@');
                                    var handleNotOwners = Guid.TryParse(containsDomainId.Substring(0, index), out var guid);
                                    if (handleNotOwners)
                                        return false;
                                }
                            }
                            return true;
                        });



                        // Third pass only inspects identities under the team foundation\\ prefix.
                        // Matches are removed from list1 itself, so iterating the separate users
                        // list is not disturbed by the removals.
                        var users = list1.FindAll(fi =>
                        {
                            return fi.UniqueName.ToLower().StartsWith("team foundation\\");
                        });

                        if (users.Count > 0)
                        {
                            foreach (var u in users)
                            {
                                var properties = u.GetProperties().ToList();

                                if (properties.Count() > 0)
                                {
                                    // An identity is removed only when all three properties match
                                    // exactly: Account is Anonymous, Domain is TEAM FOUNDATION and
                                    // Description is the unauthenticated-requests text. A missing
                                    // or differently cased value keeps it.
                                    var isAccountAnonumous = properties.FindAll(pr => pr.Key == "Account" && (string)pr.Value == "Anonymous");
                                    if (isAccountAnonumous.Count > 0)
                                    {
                                        var isDomainAreTeamFoundation = properties.FindAll(pr => pr.Key == "Domain" && (string)pr.Value == "TEAM FOUNDATION");
                                        if (isDomainAreTeamFoundation.Count > 0)
                                        {
                                            var isDescriptionReq = properties.FindAll(pr => pr.Key == "Description" && (string)pr.Value == "This identity is assigned to requests performed by unauthenticated users.");
                                            if (isDescriptionReq.Count > 0)
                                            {
                                                list1.Remove(u);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Assigned only after all passes succeed. An exception in the second or
                        // third pass leaves list holding the first-pass result.
                        list = list1;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return list;
        }

        #endregion

        /// <summary>
        /// Builds a TfsTeam for each team of the current project and flags the one whose identity
        /// id equals the project's default team id. Returns an empty list when the connection is
        /// not a 2013 connection and null if any service call throws, so callers must handle both.
        /// </summary>
        public override List<TfsTeam> GetTfsTeams()
        {
            try
            {
                var tfsTeams = new List<TfsTeam>();

                if (!(ConnectionInfo is ConnectionInfo2013 connectionInfo2013))
                {
                    return tfsTeams;
                }

                var teamService = connectionInfo2013.TfsTeamProjectCollection.GetService<TfsTeamService>();
                var teams = teamService.QueryTeams(TFSProject.Guid);
                // The default team is looked up by project URI, then compared as a string against
                // each team's TeamFoundationId.
                var defaultTeamId = teamService.GetDefaultTeamId(TFSProject.Uri.ToString());
                foreach (var team in teams)
                {
                    var isDefaultTeam = team.Identity.TeamFoundationId.ToString() ==
                                        defaultTeamId.ToString();
                    TfsTeam tfsTeam = new TeamFoundationTeam2013(team, connectionInfo2013, isDefaultTeam);
                    tfsTeams.Add(tfsTeam);
                }

                return tfsTeams;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Lists the display names of the team projects in every project collection on the
        /// connection's configuration server, as one flat list in catalog order. Names from
        /// different collections are not told apart, so the same name can appear twice.
        /// </summary>
        public List<string> GetTeamProjects()
        {
            var tfsProjectCollections = new List<string>();
            var connection = ConnectionInfo as ConnectionInfo2013;

            var connectionString = string.Empty;
            if (connection?.TfsTeamProjectCollection.ConfigurationServer != null)
                connectionString = connection.TfsTeamProjectCollection.ConfigurationServer.Uri.ToString();
            var tfs = TfsConfigurationServerFactory.GetConfigurationServer(new Uri(connectionString));
            // Passing false for recursion reads only direct children: the collections under the
            // server node, then the team projects under each collection.
            foreach (var collection in tfs.CatalogNode.QueryChildren(
                new[] { CatalogResourceTypes.ProjectCollection }, false, CatalogQueryOptions.None))
            {
                // The collection's InstanceId catalog property holds its GUID as a string.
                var instanceid = new Guid(collection.Resource.Properties["InstanceId"]);
                tfs.GetTeamProjectCollection(instanceid);
                foreach (var project in collection.QueryChildren(new[] { CatalogResourceTypes.TeamProject },
                    false, CatalogQueryOptions.None))
                {
                    tfsProjectCollections.Add(project.Resource.DisplayName);
                }
            }

            return tfsProjectCollections;
        }

        /// <summary>
        /// Walks linked work items level by level, generating XML for each item's linked children
        /// and merging it into targetDataXml under that item's id. commulitiveList is shared across
        /// the recursion, so items already gathered are carried along. stackLevel is decremented
        /// before use: the default 0 becomes -1 and no recursion happens, while passing 3 gives the
        /// top call plus two nested levels.
        /// </summary>
        protected override void CreateHierarchyDataXml(ConnectionInfo tfsConnection,
            List<WorkItemWrapper> commulitiveList, IEnumerable<WorkItemWrapper> list, XmlDocument targetDataXml,
            bool hierarchy, int stackLevel = 0, Dictionary<string, List<string>> serverfieldsfiltered = null)
        {
            stackLevel -= 1;
            foreach (var workItem in list)
            {
                var wi = GetLinkedWorkItem(workItem, commulitiveList, hierarchy);
                // Items with no new linked work items contribute nothing and are skipped.
                if (wi == null || wi.Count == 0) continue;
                var xmlOfWorkItems = GenerateData(tfsConnection, wi, serverfieldsfiltered);

                if (!(workItem is WorkItemWrapper2013 workItemWrapperObject))
                    return;
                UpdateTargetDataXml(targetDataXml, workItemWrapperObject.WorkItem.Id, xmlOfWorkItems);
                if (stackLevel > 0)
                    CreateHierarchyDataXml(tfsConnection, commulitiveList, wi, targetDataXml,
                        hierarchy, stackLevel, serverfieldsfiltered);
            }
        }

        /// <summary>
        /// Second builder, driven by pre-collected GetWorkItemParameters rather than by live links.
        /// Each work item in list is matched by id to its parameter entry; the entry's child list
        /// is then fetched, rendered and appended under the item's node. With the default
        /// stackLevel of 8 the calls nest at most eight deep: 8 becomes 7, and recursion continues
        /// until a call receives 1 and decrements it to 0.
        /// </summary>
        protected override void CreateHierarchyDataXml(ConnectionInfo tfsConnection, IEnumerable<WorkItemWrapper> list,
            XmlDocument targetDataXml, List<GetWorkItemParameters> listForGetWorkItem, XmlElement targetElement = null,
            int stackLevel = 8, Dictionary<string, List<string>> serverfieldsfiltered = null)
        {
            stackLevel -= 1;
            foreach (var workItem in list)
            {
                // Parameter ids are strings, so they are converted before the comparison;
                // Convert.ToInt32 throws on a non-numeric id.
                var item =
                    listForGetWorkItem.FirstOrDefault(w => Convert.ToInt32(w.WorkItemId) == workItem.Id);
                if (!(workItem is WorkItemWrapper2013) || item == null || item.ListForGetWorkItem == null) continue;
                // At the top level the node is searched from the document element. In nested calls
                // it is searched under the parent element just filled in, with true passed as the
                // extra GetTargetNode argument.
                var childElement = (targetElement == null)
                    ? GetTargetNode(targetDataXml.DocumentElement, workItem.Id) as XmlElement
                    : GetTargetNode(targetElement, workItem.Id, true) as XmlElement;
                if (childElement == null) continue;
                // Splits the child entries into ids fetched at their current state and ids paired
                // with revision numbers, which are fetched at that revision. Both result sets are
                // merged into one list before XML generation.
                GetWorkItemIdsAndTheirRevisionIds(item.ListForGetWorkItem, out var arrayIdOnly,
                    out var arrayIdInpath, out var arrayRevision);
                var wrappedWorkItems = GetWorkItemByQuery(arrayIdOnly);
                var wrappedWorkItemsInpath = GetWorkItemByQueryWithRevIds(arrayIdInpath, arrayRevision);
                wrappedWorkItems.AddRange(wrappedWorkItemsInpath);
                var nodes = GenerateData(tfsConnection, wrappedWorkItems, serverfieldsfiltered);
                // Only nodes three levels below the root are copied; the root and its direct
                // children are not.
                var matchingNodeList = nodes.SelectNodes("/*/*/*");
                if (matchingNodeList != null)
                {
                    foreach (XmlNode fetchedNode in matchingNodeList)
                    {
                        // Each node is re-parsed through a fragment of targetDataXml because a
                        // node owned by another XmlDocument cannot be appended directly;
                        // AppendChild would reject the foreign document context.
                        var documentFragment = targetDataXml.CreateDocumentFragment();
                        documentFragment.InnerXml += fetchedNode.OuterXml;
                        childElement.AppendChild(documentFragment);
                    }

                    // The recursion passes the fetched items as the new list, the same child
                    // parameter list for the id lookup, and childElement as the new search root.
                    if (stackLevel > 0)
                        CreateHierarchyDataXml(tfsConnection, wrappedWorkItems, targetDataXml, item.ListForGetWorkItem,
                            childElement, stackLevel, serverfieldsfiltered);
                }
            }
        }

        /// <summary>
        /// Returns the not-yet-seen work items joined to workitem by forward hierarchy links,
        /// wrapped for 2013, and appends them to commulitiveList. Returns null when workitem is not
        /// a 2013 wrapper, when no new ids remain, or on any exception, which is logged.
        /// </summary>
        private List<WorkItemWrapper> GetLinkedWorkItem(WorkItemWrapper workitem, List<WorkItemWrapper> commulitiveList,
            List<GetWorkItemParameters> listForGetWorkItem)
        {
            try
            {
                var linkIds = new List<int>();
                if (!(workitem is WorkItemWrapper2013 wrapper2013)) return null;
                var linksEnum = wrapper2013.WorkItem.WorkItemLinks;
                var links = linksEnum.Cast<WorkItemLink>().ToList();
                // If the store has no link end with this immutable name, linkTypeEnd stays null,
                // the filter below keeps no links, and the method returns null.
                var linkTypeEnd = TFSProject.Store.WorkItemLinkTypes.LinkTypeEnds.FirstOrDefault(le =>
                    le.ImmutableName == "System.LinkTypes.Hierarchy-Forward");
                var wiLinks = links
                    .FindAll(wil => linkTypeEnd != null && wil.LinkTypeEnd == linkTypeEnd.LinkType.ForwardEnd);
                // Both ends of every matching link are collected, so the result does not depend on
                // which side the current item sits on; the item's own id is removed afterwards.
                var linkIdsSourceIds = wiLinks.Select(wil => wil.SourceId);
                var linkIdsTargetIds = wiLinks.Select(wil => wil.TargetId);
                linkIds.AddRange(linkIdsSourceIds);
                linkIds.AddRange(linkIdsTargetIds);
                var distinctLinkIds = linkIds.Distinct().ToList();
                // Example: item 10 with forward links to 11 and 12 yields {10, 11, 12}. Dropping
                // 10 leaves {11, 12}, and if 11 is already in commulitiveList, only 12 is fetched.
                // This exclusion stops loops between mutually linked items.
                distinctLinkIds.RemoveAll(id => id == workitem.Id);
                distinctLinkIds.RemoveAll(id => commulitiveList.Exists(wi => wi.Id == id));
                if (distinctLinkIds.Count == 0)
                {
                    return null;
                }

                // listForGetWorkItem decides which ids are queried at their latest state and which
                // at a stored revision; both store queries pass the same Query member.
                GetWorkItemIdsAndTheirRevisionIds(listForGetWorkItem, distinctLinkIds, out var arrayIdonly, out var arrayIdInpath, out var arrayRevision);
                var wic = wrapper2013.WorkItem.Project.Store.Query(arrayIdonly, Query);
                var wicRevId = wrapper2013.WorkItem.Project.Store.Query(arrayIdInpath, arrayRevision, Query);

                var wis = wic.Cast<WorkItem>().ToList();
                wis.AddRange(wicRevId.Cast<WorkItem>().ToList());
                var wrappedWorkItems = wis.Select(wi => new WorkItemWrapper2013(wi, ConnectionInfo.SelectedTeamProject))
                    .Cast<WorkItemWrapper>().ToList();
                // Adding to the shared list here is what lets later calls exclude these ids.
                commulitiveList.AddRange(wrappedWorkItems);
                return wrappedWorkItems;
            }

            catch (Exception e)
            {
                LoggingHelper.LogException(typeof(TfsHepler), e);
            }

            return null;
        }

        /// <summary>
        /// Writes document changes back per node. Returns false without doing anything when the
        /// connection is missing or not connected, when Project is null, or when the connection is
        /// not a 2013 connection; if the connection has no schema, it is loaded first. Existing
        /// data references are updated before new work items are created for the elements at depth
        /// three. The return value is the dirty flag that those calls set by reference.
        /// </summary>
        public override bool CheckForUpdates(ConnectionInfo connection, IList<DataReference> dataReferences,
            XDocument xDocument, bool supportHierarchySchema = true)
        {
            if (connection == null || connection.State != ConnectionState.Connected)
            {
                return false;
            }

            var dirty = false;

            var tfsConnection = connection;
            var project = Project;

            if (tfsConnection.Schema == null)
            {
                GetSchemaTfs(connection, supportHierarchySchema);
            }

            if (project == null)
            {
                return false;
            }

            if (tfsConnection is ConnectionInfo2013 conninfo2013)
            {
                conninfo2013.TfsTeamProjectCollection.GetService<ITestManagementService>()
                    .GetTeamProject(conninfo2013.SelectedProject.Name);

                var testMan = conninfo2013.SelectedTestProject as TestManagementProject2013;

                //Update the data for provided data references
                if (dataReferences.Count > 0)
                {
                    UpdateWorkItem(tfsConnection, project, dataReferences, xDocument, testMan, ref dirty);
                }

                //Create new work item for nodes without data reference
                foreach (var xNodeItem in xDocument.XPathSelectElements("/*/*/*"))
                {
                    // A failure on one node does not stop the others: VerbatimMessageException is
                    // passed on to the caller, and every other exception is swallowed.
                    try
                    {
                        CreateWorkItem(tfsConnection, project, xNodeItem, dataReferences, testMan, ref dirty);
                    }
                    catch (VerbatimMessageException ve)
                    {
                        throw ve;
                    }
                    catch
                    {
                    }
                }
            }

            return dirty;
        }

        /// <summary>
        /// Batch form of CheckForUpdates with the same early exits. The update and create steps
        /// only stage work items into the shared collections passed by ref. Everything is then
        /// published in one BatchPublisingProcess call, with smartOfficeOperation passed through,
        /// and the caller's dataReferences list is rewritten from the outcome.
        /// </summary>
        public override bool BatchCheckForUpdates(ConnectionInfo connection, IList<DataReference> dataReferences,
            XDocument xDocument, bool supportHierarchySchema = true, object smartOfficeOperation = null)
        {
            if (connection == null || connection.State != ConnectionState.Connected)
            {
                return false;
            }

            var dirty = false;

            var tfsConnection = connection;
            var project = Project;

            if (tfsConnection.Schema == null)
            {
                GetSchemaTfs(connection, supportHierarchySchema);
            }

            if (project == null)
            {
                return false;
            }

            if (!(tfsConnection is ConnectionInfo2013 conninfo2013)) return false;
            conninfo2013.TfsTeamProjectCollection.GetService<ITestManagementService>()
                .GetTeamProject(conninfo2013.SelectedProject.Name);

            var testMan = conninfo2013.SelectedTestProject as TestManagementProject2013;
            var xElements = xDocument.XPathSelectElements("/*/*/*");

            // Keys are the staged work items to publish; values are lists of related work items
            // whose ids are filtered after publishing.
            var fieldsMappedUnMappedValues =
                new Dictionary<WorkItem, List<WorkItem>>();

            var fieldsMappedUnMapped = new List<Field>();

            var mappedDataReferencesFields = new List<IGrouping<string, XElement>>();

            // Per work item, the data references whose IsPublished flags are set from the publish
            // result.
            var workItemDataReferences =
                new Dictionary<WorkItem, IList<DataReference>>();

            var propTestSteps =
                new Dictionary<WorkItem, TestCaseSteps>();

            //Update the data for provided data references
            if (dataReferences.Count > 0)
            {
                BatchUpdateWorkItem(tfsConnection, project, dataReferences, xDocument, testMan, ref dirty,
                    ref fieldsMappedUnMappedValues, ref fieldsMappedUnMapped,
                    ref mappedDataReferencesFields, ref workItemDataReferences, ref propTestSteps);
            }

            foreach (var xNodeItem in xElements)
            {
                // Errors are logged and the node skipped, except VerbatimMessageException, which
                // is rethrown unchanged.
                try
                {
                    BatchCreateWorkItem(tfsConnection, project, xNodeItem, dataReferences, testMan, ref dirty,
                        ref fieldsMappedUnMappedValues, ref fieldsMappedUnMapped,
                        ref mappedDataReferencesFields, ref workItemDataReferences, ref propTestSteps);
                }
                catch (VerbatimMessageException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    LoggingHelper.LogException(GetType(), exception);
                }
            }
            var store = project.Store;

            var wipublising = fieldsMappedUnMappedValues.Keys
                .ToList().Select(wi => new PublishWorkItem2013(wi, false)).ToList();
            // A null result returns the dirty flag without touching dataReferences.
            var publishedWorkItems = BatchPublisingProcess(wipublising, store, connection, smartOfficeOperation);
            if (publishedWorkItems == null)
            {
                return dirty;
            }

            var updatedList = new List<WorkItem>();
            foreach (var item in publishedWorkItems)
            {
                if (item.IsPublished == true)
                {
                    updatedList.Add(item.WorkItem);

                    // Looked up with the same WorkItem object that was staged as a key during the
                    // update and create steps.
                    var itemlist = workItemDataReferences[item.WorkItem];

                    if (itemlist != null && item.Fields != null && item.Fields.Count > 0)
                    {
                        foreach (var dref in itemlist)
                        {
                            // item.Fields maps names to the value copied into IsPublished. A
                            // reference name is tried as is, then with spaces removed: for
                            // example, Assigned To misses, AssignedTo is present, and that entry's
                            // value is used.
                            var indexValuePairs = item.Fields;
                            var pattern = dref.Name;
                            if (!string.IsNullOrEmpty(pattern))
                            {
                                var isMatch = indexValuePairs.ContainsKey(pattern);
                                if (!isMatch && pattern.Contains(" "))
                                {
                                    var withouSpace = pattern.Replace(" ", string.Empty);
                                    var isMatchWithoutSpace = indexValuePairs.ContainsKey(withouSpace);
                                    if (isMatchWithoutSpace)
                                    {
                                        isMatch = isMatchWithoutSpace;
                                        pattern = withouSpace;
                                    }
                                }

                                if (isMatch)
                                {
                                    dref.IsPublished = indexValuePairs[pattern];
                                }
                            }
                        }
                    }
                }
                else if (dataReferences.Count > 0)
                {
                    // When publishing fails, every reference with that work item's id is dropped.
                    // Iterating a ToList copy lets Remove act on dataReferences without breaking
                    // the enumeration.
                    dataReferences.ToList().ForEach(dr =>
                    {
                        if (dr.Id == item.WorkItem.Id.ToString())
                        {
                            dataReferences.Remove(dr);
                        }
                    });
                }
            }

            var publishedDataReferences = new List<DataReference>();
            foreach (var wi in updatedList)
            {
                // Only work items that hold a positive id after publishing get new data
                // references.
                if (wi.Id > 0)
                {
                    if (fieldsMappedUnMappedValues.ContainsKey(wi))
                    {
                        var originallist = fieldsMappedUnMappedValues[wi];
                        if (originallist != null)
                        {
                            // Related items still at id 0 are excluded before the references are
                            // built.
                            originallist = originallist.FindAll(li => li.Id != 0);
                        }

                        var itemlist = workItemDataReferences[wi];
                        SetDataReferencesOfPublishedWorkItems(tfsConnection, project, publishedDataReferences, ref dirty,
                            wi, wi.Fields,
                            originallist, fieldsMappedUnMapped, mappedDataReferencesFields,
                            itemlist.ToList(),
                            xDocument, testMan, propTestSteps);
                    }
                }
            }

            // A new reference with the same ObjectPath and Id as an existing one replaces it: the
            // old one is removed and the new one added at the end of the list. Unmatched
            // references are simply appended.
            foreach (var reference in publishedDataReferences)
            {
                if (dataReferences.Count > 0)
                {
                    var dataReferenceTobeRemoved = dataReferences.ToList().Find(d =>
                        d.ObjectPath == reference.ObjectPath && d.Id == reference.Id);
                    if (dataReferenceTobeRemoved != null)
                    {
                        dataReferences.Remove(dataReferenceTobeRemoved);
                        dataReferences.Add(reference);
                        continue;
                    }
                }

                dataReferences.Add(reference);
            }

            return dirty;
        }

        /// <summary>
        /// Returns an empty string for null or empty input; otherwise returns the TFS-adjusted HTML
        /// from HtmlUtility.
        /// </summary>
        public override string NormalizedHtml(string html)
        {
            LoggingHelper.LogDebug(GetType(), "TFS2013 HTML Conversion");
            if (string.IsNullOrEmpty(html)) return string.Empty;
            return HtmlUtility.ModifiedTelerikControlHtmlForTfs(html);
        }

        /// <summary>
        /// Wraps the store's work item for the given id with the selected team project. Returns
        /// null when the connection, project or store is missing, or when the lookup throws.
        /// </summary>
        public override WorkItemWrapper GetWorkItemById(int workItemId)
        {
            try
            {
                if (ConnectionInfo != null && Project != null && Project.Store != null)
                {
                    return new WorkItemWrapper2013(Project.Store.GetWorkItem(workItemId),
                        ConnectionInfo.SelectedTeamProject);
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
