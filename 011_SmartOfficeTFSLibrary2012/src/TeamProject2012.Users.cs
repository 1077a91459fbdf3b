/*
 * Collects the users of the selected team project, lists the project's teams and the server's team
 * projects, and writes linked work items into a hierarchy of XML data. SelectedProjectUsersTfs2010
 * walks Everyone-group membership through IGroupSecurityService and caches its result in
 * ConnectionInfo.SelectedProjectUsers, so later calls return the cached list without going back to
 * the server. TeamFoundationIdentities is a separate filter for identity lists from hosted
 * servers. The two CreateHierarchyDataXml overloads recurse level by level, fetching linked or
 * listed work items, turning them into XML with GenerateData and placing that XML under each
 * parent's node in the shared target document.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2012
{
    public partial class TeamProject2012: TeamProject
    {
        /// <summary>
        /// Returns the cached list when there is one, null when the connection cannot be opened or
        /// a security-service read returns null, and otherwise a new list sorted by display name,
        /// which is stored on ConnectionInfo before it is returned.
        /// </summary>
        List<UserIdentity> SelectedProjectUsersTfs2010()
        {
            // A missing or unparsable setting leaves flag false; "true" (any case) sets it.
            bool flag; bool.TryParse(ConfigurationManager.AppSettings.Get("SkipFetchingUsers"), out flag);
            if (flag && ConnectionInfo != null)
            {
                // Caching an empty list makes the next line return it, so users are never fetched
                // while the setting is on.
                ConnectionInfo.SelectedProjectUsers = new List<UserIdentity>();
            }
            if (ConnectionInfo != null && ConnectionInfo.SelectedProjectUsers != null) return ConnectionInfo.SelectedProjectUsers;
            if (ConnectionInfo != null && ConnectionInfo.State == ConnectionState.Disconnected)
            {
                if (ConnectionInfo.Open() == ConnectionState.Disconnected) return null;
            }
            

            if (ConnectionInfo != null)
            {
                var connectionInfo2010 = ConnectionInfo as ITfsConnection2012;
                if (connectionInfo2010 != null)
                {
                    EVLENO.Utility.LoggingHelper.LogDebug(this.GetType(), "connectionInfo2010.TfsTeamProjectCollection.GetService<IGroupSecurityService>()");
                    var gss = connectionInfo2010.TfsTeamProjectCollection.GetService<IGroupSecurityService>();
                    if (gss == null)
                        return null;
                    EVLENO.Utility.LoggingHelper.LogDebug(this.GetType(), "gss.ReadIdentity(SearchFactor.EveryoneApplicationGroup, null,QueryMembership.Direct)");
                    // Expanded membership makes Members hold the SIDs of every member of the
                    // Everyone group, and these are then read back as identities.
                    var @group = gss.ReadIdentity(SearchFactor.EveryoneApplicationGroup, null,
                                                  QueryMembership.Expanded);
                    if (@group == null) return null;
                    EVLENO.Utility.LoggingHelper.LogDebug(this.GetType(), "gss.ReadIdentities(SearchFactor.Sid, sids.Members, QueryMembership.None)");
                    var user = gss.ReadIdentities(SearchFactor.Sid, @group.Members, QueryMembership.None);
                    var userslist = new List<Identity>();
                    if (user == null) return null;
                    // For hosted servers only identities whose Domain equals the project URI text
                    // are kept before the subgroup walk.
                    if (Project != null && Project.Uri != null && Project.Uri.ToString().Contains("visualstudio.com"))
                    {
                        user = user.Where(u => u.Domain == Project.Uri.ToString()).ToArray();
                    }
                    // Each top-level identity is read again with expanded membership; only the
                    // members of identities that have members go into userslist, and the top-level
                    // identities themselves are never added.
                    foreach (var id in user)
                    {
                        Console.WriteLine(id.DisplayName);
                        EVLENO.Utility.LoggingHelper.LogDebug(this.GetType(), "gss.ReadIdentity(SearchFactor.Sid, @group.Sid, QueryMembership.Expanded)");
                        var subGroup = gss.ReadIdentity(SearchFactor.Sid, id.Sid, QueryMembership.Expanded);
                        if (subGroup != null && subGroup.Members != null && subGroup.Members.Length > 0)
                        {
                            EVLENO.Utility.LoggingHelper.LogDebug(this.GetType(), "gss.ReadIdentities(SearchFactor.Sid, subSids.Members,QueryMembership.None)");
                            var subMembers = gss.ReadIdentities(SearchFactor.Sid, subGroup.Members,
                                                                QueryMembership.None);
                            if (subMembers != null)
                            {
                                Regex reg = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$");
                                // Member entries that fit the pattern are read one at a time with
                                // direct membership, null results are dropped, and the rest are
                                // added along with the subgroup's members below.
                                var strAlist = subGroup.Members.ToList().FindAll(reg.IsMatch);
                                if (strAlist.Count > 0)
                                {
                                    foreach (var s in strAlist)
                                    {
                                        EVLENO.Utility.LoggingHelper.LogDebug(this.GetType(), "gss.ReadIdentities(SearchFactor.Sid, new[] {id}, QueryMembership.Direct).ToList().FindAll(usr => usr != null)");
                                        var usessss = gss.ReadIdentities(SearchFactor.Sid, new[] { s }, QueryMembership.Direct).ToList().FindAll(usr=>usr!=null);
                                        
                                        userslist.AddRange(usessss);
                                    }
                                }
                                userslist.AddRange(subMembers);
                            }
                        }
                    }
                    if (Project != null && Project.Uri != null && Project.Uri.ToString().Contains("visualstudio.com"))
                    {
                        // On hosted servers only Windows users and Windows groups survive this
                        // step, and null entries are removed too.
                        userslist = userslist.FindAll(id => id != null && (id.Type == IdentityType.WindowsGroup || id.Type == IdentityType.WindowsUser));
                    }
                    var comparer = new UserComparer();
                    // Security groups are dropped, duplicates are removed by UserComparer and the
                    // order is by display name before each identity is wrapped in
                    // UserIdentity2012.
                    var users = userslist
                        .Where(u => u != null && u.SecurityGroup == false && (u.Domain == Project.Uri.ToString() || u.Type == IdentityType.WindowsGroup || u.Type == IdentityType.WindowsUser)).ToArray().Distinct(comparer)
                        .OrderBy(u => u.DisplayName)
                        .ToList()
                        .Select(id => new UserIdentity2012(id))
                        .Cast<UserIdentity>()
                        .ToList();

                    ConnectionInfo.SelectedProjectUsers = users;
                    return users;
                }
            }

            return null;
        }

        /// <summary>
        /// Takes the filtered TFS members into account in order to consider that TF Anonymous cannot be added to a list 
        /// (being a member of it will prevent him to view the items which will be a new restriction preventing him from adding to the list and entering
        /// and infinite loop)
        /// </summary>
        /// <param name="filtered"></param>
        /// <param name="connectionInfo2012"></param>
        /// <returns></returns>
        List<TeamFoundationIdentity> TeamFoundationIdentities(FilteredIdentitiesList filtered,
                                                              ITfsConnection2012 connectionInfo2012)
        {
            // Starts from every filtered identity, so this unchanged list is returned when the
            // connection string is empty, names a host that does not end with visualstudio.com, or
            // fails to parse as a URI.
            List<TeamFoundationIdentity> teamFoundationIdentities = filtered.Items.ToList();
            try
            {
                if (!string.IsNullOrEmpty(connectionInfo2012.ConnectionString))
                {
                    var tfsUriHost = new Uri(connectionInfo2012.ConnectionString).Host.ToLower();
                    if (tfsUriHost.EndsWith("visualstudio.com"))
                    {
                        // Identities whose unique name begins with "build\" in any case are
                        // removed.
                        teamFoundationIdentities =
                            filtered.Items.ToList().FindAll(
                                fi =>
                                !fi.UniqueName.ToLower().StartsWith("build\\"));

                        // An identity is dropped only when its display name starts with
                        // "Microsoft.VisualStudio.Services" and the text before the first '@' in
                        // its unique name parses as a Guid; names without '@' or with a non-Guid
                        // prefix are kept.
                        List<TeamFoundationIdentity> notAFoundationIdentities = teamFoundationIdentities.FindAll(fi =>
                        {
                            bool isMicrosoftService = fi.DisplayName.StartsWith("Microsoft.VisualStudio.Services");
                            string uniqueName = fi.UniqueName;
                            if (isMicrosoftService)
                            {
                                if (uniqueName.Contains("@"))
                                {
                                    int indxofA = uniqueName.IndexOf('@');
                                    Guid gd;
                                    if (Guid.TryParse(uniqueName.Substring(0, indxofA), out gd))
                                    {
                                        return false;
                                    }
                                }
                            }
                            return true;
                        });
                        // Only identities under the "team foundation\" prefix are checked against
                        // the anonymous-user properties below.
                        List<TeamFoundationIdentity> teamFoundationIds = notAFoundationIdentities.FindAll(fi => fi.UniqueName.ToLower().StartsWith("team foundation\\"));

                        //TFS Adapter will automatically check if a TeamFoundationIdentity is member of a list every time the SPList.LoadConfiguration is called. 
                        //In order to avoid the error when adding a TeamFoundtioIdentity as a user that has a TF Service Identity
                        //later we remove from the list the TF Service Identity that refers to anonymous TF users
                        if (teamFoundationIds.Count > 0)
                        {
                            foreach (TeamFoundationIdentity tfi in teamFoundationIds)
                            {
                                List<KeyValuePair<string, object>> properties = tfi.GetProperties().ToList();
                                if (properties.Count() > 0)
                                {
                                    // Removal needs all three properties to match exactly, namely
                                    // Account, Domain and Description; an identity that matches
                                    // only one or two of them stays in the list.
                                    if (
                                        properties.FindAll(
                                            pr => pr.Key == "Account" && (string) pr.Value == "Anonymous").Count > 0)
                                    {
                                        if (
                                            properties.FindAll(
                                                pr => pr.Key == "Domain" && (string) pr.Value == "TEAM FOUNDATION").
                                                Count > 0)
                                        {
                                            if (
                                                properties.FindAll(
                                                    pr =>
                                                    pr.Key == "Description" &&
                                                    (string) pr.Value ==
                                                    "This identity is assigned to requests performed by unauthenticated users.")
                                                    .Count > 0)
                                            {
                                                notAFoundationIdentities.Remove(tfi);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Any exception before this point leaves teamFoundationIdentities as last
                        // assigned, so a failure after the build filter returns the build-filtered
                        // list with no other filtering applied.
                        teamFoundationIdentities = notAFoundationIdentities;
                    }
                }

                    
            }
            catch (Exception ex)
            {
                // Errors are only written to the console and are not passed to the caller.
                Console.WriteLine(ex);
            }
            return teamFoundationIdentities;
        }

        /// <summary>
        /// Returns an empty list when the connection is not an ITfsConnection2012, and null when any
        /// server call fails.
        /// </summary>
        public override List<TfsTeam> GetTfsTeams()
        {
            try
            {
                List<TfsTeam> teams = new List<TfsTeam>();
                var connectionInfo2010 = ConnectionInfo as ITfsConnection2012;
                if (connectionInfo2010 == null) return teams;
                var tfsService = connectionInfo2010.TfsTeamProjectCollection.GetService<TfsTeamService>();
                // Teams are queried by the project's Guid, while the default team is looked up by
                // the project URI.
                var teamarr = tfsService.QueryTeams(TFSProject.Guid);
                var defaultTeamid = tfsService.GetDefaultTeamId(TFSProject.Uri.ToString());
                foreach (TeamFoundationTeam ts in teamarr)
                {
                    
                    // A team is flagged as default when the string form of its TeamFoundationId
                    // equals the default team id's string form.
                    bool isDefault = ts.Identity.TeamFoundationId.ToString() == defaultTeamid.ToString();
                    TfsTeam team = new TeamFoundationTeam2012(ts, connectionInfo2010,isDefault);
                    teams.Add(team);
                }
                return teams;
            }

            catch (Exception)
            {

            }
            // Reached only after an exception, which the empty catch block swallows.
            return null;
        }

        /// <summary>
        /// Builds the server address from the collection's scheme, host and port followed by the
        /// configuration server's virtual directory, then lists every project in every collection. If the
        /// connection is not an ITfsConnection2012, uri stays empty and the Uri constructor throws.
        /// </summary>
        public List<string> GetTeamProjects()
        {
            List<string> TeamProjects = new List<string>();
            var connectionInfo2010 = ConnectionInfo as ITfsConnection2012;
            var uri = String.Empty;
            if (connectionInfo2010 != null && connectionInfo2010.TfsTeamProjectCollection.TeamFoundationServer != null)
                uri = String.Concat(connectionInfo2010.TfsTeamProjectCollection.Uri.Scheme, "://",
                                    connectionInfo2010.TfsTeamProjectCollection.Uri.Host, ":",
                                    connectionInfo2010.TfsTeamProjectCollection.Uri.Port, "/",
                                    connectionInfo2010.TfsTeamProjectCollection.ConfigurationServer.
                                        Uri.AbsolutePath.TrimStart('/'));

            TfsConfigurationServer configurationServer = TfsConfigurationServerFactory.GetConfigurationServer(new Uri(uri));
            // Each project collection under the configuration server's catalog node is visited,
            // and then each team project under that collection; the display names are appended in
            // catalog order, and a name found in two collections appears twice.
            foreach (CatalogNode collectionNode in configurationServer.CatalogNode.QueryChildren(
                    new[] { CatalogResourceTypes.ProjectCollection },
                    false, CatalogQueryOptions.None))
            {
                // The collection is looked up by the Guid held in its catalog resource's
                // InstanceId property.
                Guid collectionId = new Guid(collectionNode.Resource.Properties["InstanceId"]);
                configurationServer.GetTeamProjectCollection(collectionId);
                foreach (CatalogNode project in collectionNode.QueryChildren(new[] { CatalogResourceTypes.TeamProject },false, CatalogQueryOptions.None))
                {
                    TeamProjects.Add(project.Resource.DisplayName);
                }
            }


            return TeamProjects;
        }

        /// <summary>
        /// Writes linked children under each item's node in targetDataXml, descending one more
        /// level for each step of stackLevel.
        /// </summary>
        protected override void CreateHierarchyDataXml(ConnectionInfo tfsConnection, List<WorkItemWrapper> commulitiveList, IEnumerable<WorkItemWrapper> list, XmlDocument targetDataXml, bool hierarchy, int stackLevel = 0, Dictionary<string, List<string>> serverfieldsfiltered = null)
        {
            // Decrementing first means a call with stackLevel 3 recurses with 2 and then 1, giving
            // three levels of children, while the default 0 gives one level and no recursion.
            stackLevel--;
            foreach (WorkItemWrapper item in list)
            {
                List<WorkItemWrapper> items = GetLinkedWorkItem(item, commulitiveList, hierarchy);
                // Items without linked work items are skipped and get no child XML.
                if (items == null || items.Count == 0) continue;
                XmlDocument tempXml = GenerateData(tfsConnection, items,serverfieldsfiltered);
                WorkItemWrapper2012 item2010 = item as WorkItemWrapper2012;
                // A non-2012 wrapper ends the whole loop, so the items after it in the list are
                // not processed.
                if (item2010 == null) return;
                // create children
                UpdateTargetDataXml(targetDataXml, item2010.WorkItem.Id, tempXml);

                if (stackLevel > 0)
                {
                    // The linked items just written become the parents for the next level, and the
                    // same cumulative list is passed down.
                    CreateHierarchyDataXml(tfsConnection, commulitiveList, items, targetDataXml, hierarchy, stackLevel,serverfieldsfiltered);
                }
            }
        }

        /// <summary>
        /// Places the work items listed in each item's GetWorkItemParameters under that item's
        /// node, with the default depth of 8 giving eight nested levels.
        /// </summary>
        protected override void CreateHierarchyDataXml(ConnectionInfo tfsConnection, IEnumerable<WorkItemWrapper> list, XmlDocument targetDataXml, List<GetWorkItemParameters> listForGetWorkItem, XmlElement targetElement, int stackLevel = 8, Dictionary<string, List<string>> serverfieldsfiltered = null)
        {
            // As in the other overload, the decrement comes before the stackLevel > 0 test, so the
            // call made with 1 processes its items but does not recurse.
            stackLevel--;
            foreach (WorkItemWrapper workItem in list)
            {

                // Parameters are matched by converting WorkItemId to an int and comparing it with
                // the item's Id; the first match wins.
                GetWorkItemParameters workGetWorkItemParameters =
                    listForGetWorkItem.FirstOrDefault(w => (Convert.ToInt32(w.WorkItemId) == workItem.Id));
                // Unlike the other overload, an unusable item is skipped with continue rather than
                // ending the loop.
                if (workItem as WorkItemWrapper2012 == null || workGetWorkItemParameters == null
                    || workGetWorkItemParameters.ListForGetWorkItem == null) continue;
                // At the top level the node is searched from the document element; in nested calls
                // it is searched within the parent's element, which limits the match to that
                // subtree.
                var targetNode = targetElement == null
                                     ? GetTargetNode(targetDataXml.DocumentElement, workItem.Id) as XmlElement
                                     : GetTargetNode(targetElement, workItem.Id, true) as XmlElement;
                if (targetNode == null) continue;

                int[] wiids;
                int[] wirevids;
                int[] wids;
                // The base method splits the parameter list into plain ids and id/revision pairs,
                // so both plain work items and specific revisions are fetched and then merged.
                base.GetWorkItemIdsAndTheirRevisionIds(workGetWorkItemParameters.ListForGetWorkItem, out wids, out wiids,
                                                       out wirevids);
                List<WorkItemWrapper> listForGetWorkItems = GetWorkItemByQuery(wids);
                List<WorkItemWrapper> ListForGetWorkItemByQueryWithRevIds = GetWorkItemByQueryWithRevIds(wiids,
                                                                                                         wirevids);
                listForGetWorkItems.AddRange(ListForGetWorkItemByQueryWithRevIds);
                var tempXml = GenerateData(tfsConnection, listForGetWorkItems,serverfieldsfiltered);

                //updted to avoid inner xml
                XmlNodeList tempNodeList = tempXml.SelectNodes("/*/*/*");
                if (tempNodeList != null)
                {
                    foreach (XmlNode tempnode in tempNodeList)
                    {
                        // A fragment created from targetDataXml lets the XML text from the
                        // temporary document be parsed into nodes owned by the target document,
                        // which AppendChild needs.
                        XmlDocumentFragment docfrag = targetDataXml.CreateDocumentFragment();
                        // The new fragment starts empty, so this sets its content to the copied
                        // node's markup.
                        docfrag.InnerXml = docfrag.InnerXml + tempnode.OuterXml;
                        targetNode.AppendChild(docfrag);
                    }

                    // create children
                    if (stackLevel > 0)
                    {
                        // The same ListForGetWorkItem is passed down with the fetched items and
                        // their new node, so the next level looks up its parameters in that list.
                        CreateHierarchyDataXml(tfsConnection, listForGetWorkItems, targetDataXml, workGetWorkItemParameters.ListForGetWorkItem, targetNode, stackLevel, serverfieldsfiltered);
                    }
                }
            }
        }
    }
}
