/*
 * Wraps the TFS 2017 work item tracking client for one team project. It runs WIQL queries (flat,
 * link and tree), fetches work items by id or revision, and reads project metadata such as work
 * item types, link types, fields, allowed values, area and iteration paths and the saved query
 * hierarchy. Link and tree results pass through WalkLinks, which rebuilds parent/child nesting
 * from the link rows into the Childrens and OnlyChildrens of each wrapper. Several lookups cache
 * their result: the hierarchy-forward link end in _childLinkEnd, area and iteration lists on the
 * ConnectionInfo, and the query hierarchy XML on ProcessTemplate. The metadata getters first
 * reopen the connection and return null, false or a default when it stays disconnected.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;
using EVLENO.Utility;
using Project = Microsoft.TeamFoundation.WorkItemTracking.Client.Project;

namespace SmartOffice.TFSLibrary2017
{
    /// <summary>
    /// Team project class.
    /// </summary>
    public partial class TeamProject2017 : TFSLibrary2012.TeamProject2012
    {
        #region Public Methods
        /// <summary>
        /// Get work items based on query.
        /// </summary>
        /// <param name="wiql">Query.</param>
        /// <returns>List of work item.</returns>
        public override List<WorkItemWrapper> GetWorkItemByQuery(string wiql, int stackLevel = 8)
        {
            // An empty list is returned when the caller declines to go past the work item limit.
            var result = new List<WorkItemWrapper>();

            // The query is given its project in two ways: the literal $$PROJECTNAME$$ token is
            // replaced in the text, and a "project" context value is passed so @project in the
            // WIQL can be resolved.
            var values = new Dictionary<string, string> { { "project", this.Project.Name } };
            var formattedQuery = wiql.Replace("$$PROJECTNAME$$", this.Project.Name);

            var query = new Query(this.Project.Store, formattedQuery, values);
            // Link and tree queries return link rows instead of work items, so they need the
            // second fetch and the nesting walk below.
            var isLinkQuery = query.IsLinkQuery;
            var istreeQuery = query.IsTreeQuery;

            int queryCount;
            // A failed count becomes 0, so the limit check below passes and the query still runs;
            // GetQueryCount, by contrast, lets the same failure throw.
            try
            {
                queryCount = query.RunCountQuery();
            }
            catch
            {
                queryCount = 0;
            }

            // The limit applies only when it is positive and the count is strictly larger. For
            // example, with a limit of 500 and 800 matches OnLimitCount is asked; false gives an
            // empty result, true goes on with the full query.
            if (this.ConnectionInfo.WiCountLimit > 0 && this.ConnectionInfo.WiCountLimit < queryCount)
            {
                if (!this.OnLimitCount("Limit exceeds from: " + this.ConnectionInfo.WiCountLimit + " workitems"))
                {
                    return result;
                }
            }

            if (isLinkQuery || istreeQuery)
            {
                // Each link row has a SourceId and TargetId; rows for top-level items have a
                // SourceId of 0.
                var links = query.RunLinkQuery();

                // Distinct target ids in first-seen order; an item reached through several links
                // is fetched once.
                var wiIds = new List<int>();
                foreach (var link in links)
                {
                    if (!wiIds.Contains(link.TargetId))
                    {
                        wiIds.Add(link.TargetId);
                    }
                }

                var wiIdArr = wiIds.ToArray();

                // Builds a flat SELECT over the query's display fields, with a comma before every
                // field but the first, e.g. "SELECT", "    [System.Id]", "    ,[System.Title]",
                // "FROM WorkItems". No WHERE clause is needed because the id array passed to the
                // Query constructor limits the rows.
                var dfStr = new StringBuilder();
                dfStr.AppendLine("SELECT");

                var first = true;
                foreach (FieldDefinition fieldDefinition in query.DisplayFieldList)
                {
                    dfStr.Append("    ");
                    if (!first)
                    {
                        dfStr.Append(",");
                    }

                    dfStr.AppendLine("[" + fieldDefinition.ReferenceName + "]");
                    first = false;
                }

                dfStr.AppendLine("FROM WorkItems");

                // Link queries are expanded only one level below their roots; tree queries use
                // stackLevel, 8 by default.
                var nestingLevel = 1;
                if (istreeQuery)
                {
                    nestingLevel = stackLevel;
                }

                var query1 = new Query(this.Project.Store, dfStr.ToString(), wiIdArr);
                var workItemCollection = query1.RunQuery();

                foreach (WorkItem workItem in workItemCollection)
                {
                    if (workItem != null)
                    {
                        result.Add(new WorkItemWrapper2017(workItem, this.ConnectionInfo.SelectedTeamProject));
                    }
                }

                // The hierarchy-forward link end is looked up once and cached in _childLinkEnd for
                // later calls and for WalkLinks.
                if (_childLinkEnd == null)
                {
                    var childWit = TFSProject.Store.WorkItemLinkTypes.LinkTypeEnds.FirstOrDefault(le => le.ImmutableName == "System.LinkTypes.Hierarchy-Forward");

                    if (childWit != null)
                    {
                        _childLinkEnd = childWit.LinkType.ForwardEnd;
                    }
                }

                // -9 tells WalkLinks to match links of any type; tree queries match only the child
                // link type. The flat list built above is replaced by the nested root list.
                result = this.WalkLinks(links, null, result, nestingLevel, istreeQuery ? _childLinkEnd.Id : -9);
            }
            else
            {
                // Flat queries return work items directly; no nesting is built.
                var workItemCollection = query.RunQuery();
                foreach (WorkItem workItem in workItemCollection)
                {
                    if (workItem != null)
                    {
                        result.Add(new WorkItemWrapper2017(workItem, this.ConnectionInfo.SelectedTeamProject));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the items linked under current (the roots when current is null) and, while
        /// stackLevel is above 0, recurses into each of them. With linkType -9 any link whose
        /// SourceId equals the parent id matches, and a fresh wrapper is made so an item linked
        /// under several parents gets separate objects. Otherwise the link type must match too, or,
        /// at root level, the row must have LinkTypeId 0. Childrens is filled by the any-type walk
        /// and OnlyChildrens by the child-link walk. Example: stackLevel 1 fills the roots'
        /// children, and those children are returned with no children of their own.
        /// </summary>
        private List<WorkItemWrapper> WalkLinks(IEnumerable<WorkItemLinkInfo> workItemLinks, WorkItemWrapper current, List<WorkItemWrapper> lstWorkItemWrappers, int stackLevel, int linkType = -9)
        {
            // Top-level link rows have SourceId 0, so a null current matches them.
            var parentId = 0;
            var currentWiw = current as WorkItemWrapper2017;
            // ToList copies the links, so removing matched rows here never alters the caller's
            // sequence.
            var updatedLinks = new List<WorkItemLinkInfo>();

            if (workItemLinks != null)
            {
                updatedLinks = workItemLinks.ToList();
            }

            if (current != null)
            {
                parentId = currentWiw.WorkItem.Id;
            }

            var children = new List<WorkItemWrapper>();
            foreach (var linkInfo in workItemLinks)
            {
                if (linkType == -9)
                {
                    var match = linkInfo.SourceId == parentId;
                    if (match)
                    {
                        var lstChildren = lstWorkItemWrappers.Find(w => w.Id == linkInfo.TargetId);
                        if (lstChildren != null)
                        {
                            var wi = lstChildren as WorkItemWrapper2017;
                            if (wi != null)
                            {
                                lstChildren = new WorkItemWrapper2017(wi.WorkItem, this.ConnectionInfo.SelectedTeamProject);
                                children.Add(lstChildren);
                                // Consumed rows are dropped from the list passed to deeper levels,
                                // so a row matched here is not matched again below.
                                updatedLinks.Remove(linkInfo);
                            }
                        }
                    }
                }
                else
                {
                    var match = (linkInfo.SourceId == parentId && linkInfo.LinkTypeId == linkType) || (parentId == 0 && linkInfo.LinkTypeId == 0);
                    if (match)
                    {
                        var lstChildren = lstWorkItemWrappers.Find(w => w.Id == linkInfo.TargetId);
                        if (lstChildren != null)
                        {
                            children.Add(lstChildren);
                            updatedLinks.Remove(linkInfo);
                        }
                    }
                }
            }

            if (stackLevel > 0)
            {
                // Each level lowers the budget by one; a call made with 0 still finds its children
                // but stops expanding them.
                stackLevel--;

                children.ForEach(w => w.Childrens = this.WalkLinks(updatedLinks, w, lstWorkItemWrappers, stackLevel));

                // Child-link-only nesting, kept apart from Childrens, which holds links of every
                // type.
                children.ForEach(w => w.OnlyChildrens = this.WalkLinks(updatedLinks, w, lstWorkItemWrappers, stackLevel, _childLinkEnd.Id));
            }

            return children;
        }

        /// <summary>
        /// Get work items based on query...
        /// </summary>
        /// <param name="idList">id list...</param>
        /// <returns>List of work items...</returns>
        public override List<WorkItemWrapper> GetWorkItemByQuery(int[] idList, List<string> columnsList = null)
        {
            // Uses the class's base WIQL text, rewritten to select the given columns when any are
            // supplied; the id array then limits the rows.
            var project = this.Project;
            var queryStr = Query;
            if (columnsList != null && columnsList.Count > 0)
            {
                queryStr = GetQueryStringWithColumns(columnsList, queryStr);
            }

            var itemCollection = project.Store.Query(idList, queryStr);
            // Every returned item is wrapped as WorkItemWrapper2017 and exposed through the base
            // wrapper type.
            var wiList = itemCollection.Cast<WorkItem>().Select(wi => new WorkItemWrapper2017(wi, this.ConnectionInfo.SelectedTeamProject)).Cast<WorkItemWrapper>().ToList();

            return wiList;
        }

        /// <summary>
        /// Get historical work items based on revised wo ids and rev ids.
        /// </summary>
        /// <param name="revWiIds">Revised work item ids.</param>
        /// <param name="revIds">Rev Ids.</param>
        /// <returns>Collection of all revised items.</returns>
        public override List<WorkItemWrapper> GetWorkItemByQueryWithRevIds(int[] revWiIds, int[] revIds)
        {
            // revWiIds and revIds are paired by position, so each item is read as it stood at the
            // matching revision.
            var itemCollection = this.Project.Store.Query(revWiIds, revIds, Query);
            var wiList = new List<WorkItemWrapper>();

            foreach (WorkItem wi in itemCollection)
            {
                var wiw = new WorkItemWrapper2017(wi, this.ConnectionInfo.SelectedTeamProject);
                wiList.Add(wiw);
                // Both properties are read on each wrapper right after it is created; the values
                // are not kept.
                var att = wiw.Attachments;
                var des = wiw.Description;
            }

            return wiList;
        }

        /// <summary>
        /// Get query count.
        /// </summary>
        /// <param name="wiql">query.</param>
        /// <returns>Return count.</returns>
        public override int GetQueryCount(string wiql)
        {
            // Same project substitution as GetWorkItemByQuery; here a failing count throws to the
            // caller.
            var values = new Dictionary<string, string> { { "project", this.Project.Name } };
            var formattedQuery = wiql.Replace("$$PROJECTNAME$$", this.Project.Name);
            var query = new Query(this.Project.Store, formattedQuery, values);
            return query.RunCountQuery();
        }

        /// <summary>
        /// Get work item types.
        /// </summary>
        /// <returns>If succeeds List of Work item types else null.</returns>
        public override List<string> GetWorkItemTypes()
        {
            // Null, not an empty list, means the connection could not be opened or an exception
            // was logged.
            try
            {
                this.ConnectionInfo.OpenExistingConnection();

                if (this.ConnectionInfo.State == ConnectionState.Disconnected)
                {
                    return null;
                }

                return this.ConnectionInfo.WorkItemTypes;
            }
            catch (Exception ex)
            {
                // The exception is only logged; the method then returns null.
                LoggingHelper.LogException(typeof(TfsHepler), ex);
            }

            return null;
        }

        /// <summary>
        /// Get work item link types.
        /// </summary>
        /// <returns>If succeeds List of Work item link types else null.</returns>
        public override List<string> GetWorkItemLinkTypes()
        {
            try
            {
                this.ConnectionInfo.OpenExistingConnection();

                if (this.ConnectionInfo.State == ConnectionState.Disconnected)
                {
                    return null;
                }

                var lstwiLinkTypes = new List<string>();

                // Adds both the forward and the reverse end name of every link type; a name shared
                // by two ends is listed once.
                foreach (WorkItemLinkType wiLinkType in this.Project.Store.WorkItemLinkTypes)
                {
                    if (!lstwiLinkTypes.Contains(wiLinkType.ForwardEnd.Name))
                    {
                        lstwiLinkTypes.Add(wiLinkType.ForwardEnd.Name);
                    }

                    if (!lstwiLinkTypes.Contains(wiLinkType.ReverseEnd.Name))
                    {
                        lstwiLinkTypes.Add(wiLinkType.ReverseEnd.Name);
                    }
                }

                return lstwiLinkTypes;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(TfsHepler), ex);
            }

            return null;
        }

        /// <summary>
        /// Gets all workitem fields collection...
        /// </summary>
        /// <returns>Return string collection of all workitem fields name.</returns>
        public override List<string> GetAllWorkItemsFields()
        {
            try
            {
                this.ConnectionInfo.OpenExistingConnection();
                if (this.ConnectionInfo.State == ConnectionState.Disconnected)
                {
                    return null;
                }

                var lstWorkItemTitle = new List<string>();

                // Unions the display names of the fields of every work item type in the project,
                // keeping first-seen order.
                foreach (WorkItemType wit in this.Project.WorkItemTypes)
                {
                    foreach (FieldDefinition fd in wit.FieldDefinitions)
                    {
                        if (!lstWorkItemTitle.Contains(fd.Name))
                        {
                            lstWorkItemTitle.Add(fd.Name);
                        }
                    }
                }

                return lstWorkItemTitle;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(TfsHepler), ex);
            }

            return null;
        }
        
        /// <summary>
        /// Gets all non rich text workitem fields collection...
        /// </summary>
        public override List<string> GetAllNonRichTextWorkItemsFields()
        {
            try
            {
                this.ConnectionInfo.OpenExistingConnection();
                if (this.ConnectionInfo.State == ConnectionState.Disconnected)
                {
                    return null;
                }

                var lstWorkItemTitle = new List<string>();

                foreach (WorkItemType wit in this.Project.WorkItemTypes)
                {
                    foreach (FieldDefinition fd in wit.FieldDefinitions)
                    {
                        // Html fields are left out; any other field type is listed by display
                        // name, once.
                        if (fd.FieldType != FieldType.Html && !lstWorkItemTitle.Contains(fd.Name))
                        {
                            lstWorkItemTitle.Add(fd.Name);
                        }
                    }
                }

                return lstWorkItemTitle;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(TfsHepler), ex);
            }

            return null;
        }

        /// <summary>
        /// Gets list off all the allowed values for specific field name.
        /// </summary>
        /// <param name="fieldName">work item field name.</param>
        /// <returns>Return the list of all the allowed values for given field name.</returns>
        public override List<string> GetAllowedValues(string fieldName)
        {
            try
            {
                this.ConnectionInfo.OpenExistingConnection();
                if (this.ConnectionInfo.State == ConnectionState.Disconnected)
                {
                    return null;
                }

                var lstAllowedValues = new List<string>();

                foreach (WorkItemType wit in this.Project.WorkItemTypes)
                {
                    foreach (FieldDefinition fd in wit.FieldDefinitions)
                    {
                        // A field can be named by its display name or its reference name. Allowed
                        // values from every type that defines the field are merged without
                        // duplicates.
                        if (fieldName.Equals(fd.Name) || fieldName.Equals(fd.ReferenceName))
                        {
                            if (fd.AllowedValues != null && fd.AllowedValues.Count > 0)
                            {
                                foreach (var allowedValue in fd.AllowedValues)
                                {
                                    if (!lstAllowedValues.Contains(allowedValue.ToString()))
                                    {
                                        lstAllowedValues.Add(allowedValue.ToString());
                                    }
                                }
                            }
                        }
                    }
                }

                return lstAllowedValues;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(TfsHepler), ex);
            }

            return null;
        }

        /// <summary>
        /// This method is used for checking the fieldname is enum or not.
        /// </summary>
        /// <param name="name">Workitem field name.</param>
        /// <returns>Returns flag for Enum or not.</returns>
        public override bool IsWorkItemsFieldsIsEnum(string name)
        {
            try
            {
                this.ConnectionInfo.OpenExistingConnection();
                if (this.ConnectionInfo.State == ConnectionState.Disconnected)
                {
                    return false;
                }

                // True as soon as any work item type gives the field a non-empty allowed values
                // list; false when none do, when disconnected, or on error.
                foreach (WorkItemType wit in this.Project.WorkItemTypes)
                {
                    foreach (FieldDefinition fd in wit.FieldDefinitions)
                    {
                        if (name.Equals(fd.Name) || name.Equals(fd.ReferenceName))
                        {
                            if (fd.AllowedValues != null && fd.AllowedValues.Count > 0)
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(TfsHepler), ex);
            }

            return false;
        }

        /// <summary>
        /// Gets specific work item field type.
        /// </summary>
        /// <param name="name">Workitem field name.</param>
        /// <returns>Returns data type of the field.</returns>
        public override WorkItemFieldType GetWorkItemsFieldType(string name)
        {
            try
            {
                this.ConnectionInfo.OpenExistingConnection();
                if (this.ConnectionInfo.State == ConnectionState.Disconnected)
                {
                    return WorkItemFieldType.SingleLineTextBox;
                }

                foreach (WorkItemType wit in this.Project.WorkItemTypes)
                {
                    foreach (FieldDefinition fd in wit.FieldDefinitions)
                    {
                        // The first matching definition decides, and its FieldType is cast by
                        // underlying value to WorkItemFieldType.
                        if (name.Equals(fd.Name) || name.Equals(fd.ReferenceName))
                        {
                            return (WorkItemFieldType)fd.FieldType;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(TfsHepler), ex);
            }

            // Unknown names, a lost connection and errors all fall back to SingleLineTextBox.
            return WorkItemFieldType.SingleLineTextBox;
        }
        
        /// <summary>
        /// This method used for building query hierarchy.
        /// </summary>
        /// <returns>Returns built xml.</returns>
        public override XDocument BuildQueryHierarchy()
        {
            this.ConnectionInfo.OpenExistingConnection();
            if (this.ConnectionInfo == null || this.Project == null || this.ProcessTemplate == null)
            {
                return null;
            }

            XDocument queryHierarchyXml = null;

            // The XML is built once and cached on ProcessTemplate; later calls return the cached
            // document and do not refresh from the server.
            if (this.ProcessTemplate.QueryHierarchyXml != null)
            {
                queryHierarchyXml = this.ProcessTemplate.QueryHierarchyXml;
            }
            else
            {
                var defineQuery = this.Project.QueryHierarchy;
                // Refreshes the server's query tree before it is read.
                defineQuery.Refresh();
                var root = defineQuery;
                var xDoc = new XDocument();
                var rootElement = new XElement("project");
                // The root folder entry is filled by LoadQueries and then recorded in
                // ProcessTemplate.Queries along with the cached XML.
                var rootInfo = new QueryInfo(string.Empty, string.Empty, QueryDefination.Folder, string.Empty, null);
                xDoc.Add(rootElement);
                queryHierarchyXml = this.LoadQueries(root, rootElement, xDoc, rootInfo);

                this.ProcessTemplate.QueryHierarchyXml = queryHierarchyXml;
                this.ProcessTemplate.Queries.Add(rootInfo);
            }

            return queryHierarchyXml;
        }

        /// <summary>
        /// Get Project Area Paths.
        /// </summary>
        /// <param name="currentConnection">Connection Info.</param>
        /// <returns>Area Path list.</returns>
        public override List<string> GetProjectAreaPaths(ConnectionInfo currentConnection)
        {
            // The list cached on the connection is returned as it is; it is built only on the
            // first call.
            if (currentConnection != null && currentConnection.SelectedProjectAreaPaths != null)
            {
                return currentConnection.SelectedProjectAreaPaths;
            }

            // A disconnected connection is reopened once; if it stays disconnected the result is
            // null.
            if (currentConnection != null && currentConnection.State == ConnectionState.Disconnected && currentConnection.Open() == ConnectionState.Disconnected)
            {
                return null;
            }

            var areaPath = new List<string>();

            if (currentConnection != null)
            {
                // The project name is the first entry, and every area node below it is added by
                // FillNodesRecursively with the project name as its path prefix.
                areaPath.Add(this.Project.Name);
                foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.Node node in this.Project.AreaRootNodes)
                {
                    this.FillNodesRecursively(areaPath, node, this.Project.Name);
                }

                currentConnection.SelectedProjectAreaPaths = areaPath;
                return currentConnection.SelectedProjectAreaPaths;
            }

            return null;
        }

        /// <summary>
        /// Get Project Iteration paths.
        /// </summary>
        /// <param name="currentConnection">Connection Info.</param>
        /// <returns>Iterations List.</returns>
        public override List<string> GetProjectIterations(ConnectionInfo currentConnection)
        {
            // Same caching and reconnect rules as GetProjectAreaPaths, stored in
            // SelectedProjectIterations.
            if (currentConnection != null && currentConnection.SelectedProjectIterations != null)
            {
                return currentConnection.SelectedProjectIterations;
            }

            if (currentConnection != null && currentConnection.State == ConnectionState.Disconnected && currentConnection.Open() == ConnectionState.Disconnected)
            {
                return null;
            }

            var iterations = new List<string>();

            if (currentConnection != null)
            {
                // The project name comes first, followed by every iteration node under it.
                iterations.Add(this.Project.Name);
                foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.Node node in this.Project.IterationRootNodes)
                {
                    this.FillNodesRecursively(iterations, node, this.Project.Name);
                }

                currentConnection.SelectedProjectIterations = iterations;
                return currentConnection.SelectedProjectIterations;
            }

            return null;
        }

        /// <summary>
        /// This the method is used to get list of allowed values for fields...
        /// </summary>
        /// <param name="connectionInfo">connection info...</param>
        /// <param name="workItemId">workitem id...</param>
        /// <param name="sourceFieldName">field name...</param>
        /// <param name="value">field value...</param>
        /// <param name="targetFieldName">Target field.</param>
        /// <returns>List of allowed values...</returns>
        public override IList<string> GetAllowedValues(ConnectionInfo connectionInfo, int workItemId, string sourceFieldName, object value = null, string targetFieldName = null)
        {
            if (connectionInfo == null)
            {
                return null;
            }

            // Reopens a disconnected connection once and gives up with null if that fails.
            if (connectionInfo.State == ConnectionState.Disconnected && connectionInfo.Open() == ConnectionState.Disconnected)
            {
                return null;
            }

            // Without a target field, allowed values are computed for the source field itself.
            if (targetFieldName == null)
            {
                targetFieldName = sourceFieldName;
            }

            // Loads the item through the connection's selected team project; only a
            // WorkItemWrapper2017 carries the WorkItem the overload below needs.
            var wir = connectionInfo.SelectedTeamProject.GetWorkItemById(workItemId) as WorkItemWrapper2017;

            if (wir == null)
            {
                return null;
            }

            return this.GetAllowedValues(wir.WorkItem, sourceFieldName, targetFieldName, value);
        }

        /// <summary>
        /// This the method is used to get list of allowed values for fields...
        /// </summary>
        /// <param name="connectionInfo">connection info...</param>
        /// <param name="workItemType">workitem type...</param>
        /// <param name="sourceFieldName">field name...</param>
        /// <param name="value">field value...</param>
        /// <param name="targetFieldName">Target field.</param>
        /// <returns>List of allowed values...</returns>
        public override IList<string> GetAllowedValues(ConnectionInfo connectionInfo, string workItemType, string sourceFieldName, object value = null, string targetFieldName = null)
        {
            if (connectionInfo == null)
            {
                return null;
            }

            if (connectionInfo.State == ConnectionState.Disconnected && connectionInfo.Open() == ConnectionState.Disconnected)
            {
                return null;
            }

            var teamProject = this.Project;

            // A work item type is required; null or empty gives null.
            if (string.IsNullOrEmpty(workItemType))
            {
                return null;
            }

            var wiType = teamProject.WorkItemTypes[workItemType];

            var fdSource = wiType.FieldDefinitions[sourceFieldName];
            FieldDefinition fdTarget = null;

            // An empty or null target reuses the source definition, so allowed values are read for
            // the source field itself.
            if (string.IsNullOrEmpty(targetFieldName))
            {
                fdTarget = fdSource;
            }
            else
            {
                fdTarget = wiType.FieldDefinitions[targetFieldName];
            }

            return this.GetAllowedValues(fdSource, fdTarget, value);
        }

        /// <summary>
        /// Targets the work item in TFS web console.
        /// </summary>
        /// <param name="workItemId">Work item id.</param>
        public override void OpenInWebAccess(int workItemId = 0)
        {
            try
            {
                // Only ConnectionInfo2017 exposes the project collection whose hyperlink service
                // builds web access URLs; other connection types do nothing.
                var modernConnection = this.ConnectionInfo as ConnectionInfo2017;

                if (modernConnection != null)
                {
                    var hyperlinkService = modernConnection.TfsTeamProjectCollection.GetService<TswaClientHyperlinkService>();

                    Uri uri = null;
                    // A positive id opens that work item's editor; 0 or less opens the project's
                    // web home page.
                    if (workItemId > 0)
                    {
                        uri = hyperlinkService.GetWorkItemEditorUrl(workItemId);
                    }
                    else
                    {
                        // Project Link: http://<Server>/<CollectionName>/<ProjectName>
                        uri = hyperlinkService.GetHomeUrl(this.Project.Uri);
                    }

                    if (uri == null)
                    {
                        return;
                    }

                    // Hands the URL to the shell, which opens it with the default handler for web
                    // links.
                    System.Diagnostics.Process.Start(uri.ToString());
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and the method returns without opening anything.
                LoggingHelper.LogException(typeof(TfsHepler), ex);
            }
        }

        /// <summary>
        /// Targets the queries in TFS web console.
        /// </summary>
        /// <param name="queryPath">Query Path.</param>
        public override void OpenQueryEditorOfWebAccess(string queryPath = "")
        {
            try
            {
                var modernConnection = this.ConnectionInfo as ConnectionInfo2017;

                if (modernConnection != null)
                {
                    var hyperlinkService = modernConnection.TfsTeamProjectCollection.GetService<TswaClientHyperlinkService>();

                    // Project Link: http://<Server>/<CollectionName>/<ProjectName>
                    var uri = hyperlinkService.GetHomeUrl(this.Project.Uri);

                    var url = string.Empty;

                    // An empty path opens the project home page; any other path opens the query
                    // editor for that path.
                    if (queryPath == string.Empty)
                    {
                        url = uri.ToString();
                    }
                    else
                    {
                        uri = hyperlinkService.GetWorkItemQueryEditorUrl(this.Project.Uri, queryPath);
                        url = uri.ToString();
                    }

                    if (uri == null || url == string.Empty)
                    {
                        return;
                    }

                    System.Diagnostics.Process.Start(url);
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(TfsHepler), ex);
            }
        }

        /// <summary>
        /// get Work items list based on workitem id's
        /// </summary>
        /// <param name="workItemIdHT">Hash table of workitem ids</param>
        /// <returns>return hash table with key as modelitem and value ad arraylist of workitem</returns>
        public override Hashtable GetWorkItemHTFromWorkItemIdHT(Hashtable workItemIdHT)
        {
            Hashtable ht = new Hashtable();
            if (Project != null && Project.Store != null)
            {
                // Each key is parsed as an integer work item id and its value is expected to be a
                // List<int> of related ids. The result maps a wrapper of the key item to an
                // ArrayList of wrappers for the related items.
                System.Collections.IEnumerator ienum = workItemIdHT.Keys.GetEnumerator();
                while(ienum.MoveNext())
                {
                    int id = Convert.ToInt32(ienum.Current.ToString());
                    var modelItemWi = new WorkItemWrapper2017(Project.Store.GetWorkItem(id), this.ConnectionInfo.SelectedTeamProject);

                    var childrenWiArr = workItemIdHT[id] as List<int>;
                    // The related ids are copied into an array because GetWorkItemListById takes
                    // int[].
                    var modelItemIds = new int[childrenWiArr.Count];
                    childrenWiArr.CopyTo(modelItemIds);

                    var relWiList = GetWorkItemListById(modelItemIds);

                    ht.Add(modelItemWi, relWiList);
                }
            }

            return ht;
        }

        /// <summary>
        /// get Work items list based on workitem id's
        /// </summary>
        /// <param name="idList">Array of workitem ids</param>
        /// <returns>return array list of workitems</returns>
        public override ArrayList GetWorkItemListById(int[] idList)
        {
            ArrayList workItemList = new ArrayList();
            // Reads only id, type and title; the id array passed to the Query constructor limits
            // the rows.
            string query = "SELECT [System.Id], [System.WorkItemType], [System.Title] FROM WorkItems";
            Query idQuery = new Query(Project.Store, query, idList);
            WorkItemCollection wiColl = idQuery.RunQuery();
            for (int i = 0; i < wiColl.Count; i++)
            {
                if (!workItemList.Contains(wiColl[i]))
                {
                    workItemList.Add(new WorkItemWrapper2017(wiColl[i], this.ConnectionInfo.SelectedTeamProject));
                }
            }
            return workItemList;
        }

        /// <summary>
        /// delete workitem link 
        /// </summary>
        /// <param name="wiId">workitem id</param>
        public override void DeleteWorkItemParentLink(int wiId)
        {
            // Finds the item's first link whose end is the reverse (parent) end of the hierarchy
            // link type, removes it and saves at once; any further parent links are left alone.
            var workItem = Project.Store.GetWorkItem(wiId);
            var childWit = TFSProject.Store.WorkItemLinkTypes.LinkTypeEnds.FirstOrDefault(le => le.ImmutableName == "System.LinkTypes.Hierarchy-Forward");

            if (workItem != null)
            {
                for (int wiLinkInd = 0; wiLinkInd < workItem.WorkItemLinks.Count; wiLinkInd++)
                {
                    var wiLink = workItem.WorkItemLinks[wiLinkInd];

                    if (childWit != null && wiLink.LinkTypeEnd == childWit.LinkType.ReverseEnd)
                    {
                        var linkItem = wiLink;
                        workItem.WorkItemLinks.Remove(linkItem);
                        // Save writes the item to the server; the loop stops right after the first
                        // removal.
                        workItem.Save();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// create workitem wrapper from workitem id 
        /// </summary>
        /// <param name="selectedWorkItemId">workitem id</param>
        /// <returns>return workitemwrapper</returns>
        public override WorkItemWrapper GetWorkItemUsingWorkItemId(int selectedWorkItemId)
        {
            // Returns null when no project or store is available.
            if (Project != null && Project.Store != null)
            {
                return new WorkItemWrapper2017(Project.Store.GetWorkItem(selectedWorkItemId), this.ConnectionInfo.SelectedTeamProject);
            }

            return null;
        }
        
        /// <summary>
        /// Is rich text description?
        /// </summary>
        public override bool IsProjectRichTextDescription()
        {
            try
            {
                // Checks whether the store's System.Description field is Html. If no such field
                // exists, Find returns null and the resulting exception is caught, giving false.
                return TFSProject.Store.FieldDefinitions.OfType<FieldDefinition>().ToList().Find(x => x.ReferenceName == "System.Description").FieldType == FieldType.Html;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Get Display Columns.
        /// </summary>
        /// <param name="wiql">query string.</param>
        /// <returns>Column names.</returns>
        public override IList<string> GetDisplayColumns(string wiql)
        {
            // Parses the query only to read its display fields, returned as reference names in
            // display order; the query itself is not run.
            var result = new List<string>();
            var values = new Dictionary<string, string>
            {
                { "project", this.Project.Name }
            };

            var formattedQuery = wiql.Replace("$$PROJECTNAME$$", Project.Name);
            var query = new Query(Project.Store, formattedQuery, values);
            foreach (FieldDefinition fieldDefinition in query.DisplayFieldList)
            {
                result.Add(fieldDefinition.ReferenceName);
            }

            return result;
        }

        #endregion
    }
}
