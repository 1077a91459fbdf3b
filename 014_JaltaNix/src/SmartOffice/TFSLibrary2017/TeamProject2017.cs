/*
 * Wraps one team project of a work item tracking collection for the 2017 connection type, on top
 * of the 2012 project class. The Project field, set by the two-argument constructor, feeds the
 * name properties, new work items, definition export, link types and URLs. The ConnectionInfo2017
 * cast of ConnectionInfo supplies collection services such as hyperlinks and group security.
 * WorkItemValidation runs ValidateWorkItem over each work item element of a document and then
 * reports the fields the client rejects. The user lookups store their result in
 * ConnectionInfo.SelectedProjectUsers, and SelectedProjectUsersTfs2010 returns that stored list on
 * later calls instead of querying again.
 */
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;
using System;
using System.Linq;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Controls;
using Microsoft.VisualStudio.Services.Client;
using System.Xml;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Windows.Forms;
using Microsoft.TeamFoundation.Build.Client;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.TeamFoundation.Server;
using EVLENO.Utility;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.TeamFoundation.Framework.Client;

namespace SmartOffice.TFSLibrary2017
{
    public partial class TeamProject2017 : TFSLibrary2012.TeamProject2012
    {
        /// <summary>
        /// Only the two-argument constructor assigns this, so the one-argument constructor leaves
        /// it null. Every member that reads Project or TFSProject needs an instance built with a
        /// project.
        /// </summary>
        public readonly Project Project;
        private Decimal _parentLinkId;
        private WorkItemLinkTypeEnd _childLinkEnd;
        private TfsWebClient _tfsClient;

        /// <summary>
        /// Query text that selects every column of every work item.
        /// </summary>
        private const string Query = "SELECT * FROM WorkItems";
        #region Events
        public override event ApplyGroup GroupApplied;

        public override event ShowHideProgressBar ShowHide;
        #endregion
        #region Properties

        /// <summary>
        /// Internal alias for Project that the name properties below read through.
        /// </summary>
        internal Project TFSProject
        {
            get { return this.Project; }
        }

        public override string Name
        {
            get {
                return TFSProject.Name;
            }
        }

        public override string ProjectCollectionName
        {
            get { return TFSProject.Store.TeamProjectCollection.Name; }
        }

        public override string ServerName
        {
            // Name of the configuration server above the collection, not of the collection itself.
            get { return TFSProject.Store.TeamProjectCollection.ConfigurationServer.Name; }
        }

        private TfsWebClient TfsClient
        {
            // A new client is built on each read, carrying the collection's current credentials,
            // so no instance is kept between calls.
            get
            {
                var webClient = new TfsWebClient(Project.Store.TeamProjectCollection)
                {
                    Credentials = Project.Store.TeamProjectCollection.Credentials
                };
                return webClient;
            }
        }

        #endregion
        /// <summary>
        /// Raises GroupApplied only when a handler is attached, prefixing the text with the
        /// publishing label. DoEvents then pumps pending window messages so the handler's UI can
        /// repaint during a long import loop.
        /// </summary>
        protected void InvokeImportEvent(string textmsg)
        {
            if (GroupApplied != null)
            {
                GroupApplied("Publishing Work Item :" + textmsg);
                Application.DoEvents();
            }

        }
        #region Constructors

        public TeamProject2017(ConnectionInfo2017 connectionInfo)
            : base(connectionInfo)
        {
        }

        public TeamProject2017(ConnectionInfo2017 connectionInfo, Project project)
            : base(connectionInfo, project)
        {
            this.Project = project;
        }

        /// <summary>
        /// Overrides the base factory so the process template is the 2017 variant, bound to this
        /// project.
        /// </summary>
        protected override ProcessTemplate CreateProcessTemplate()
        {
            return new ProcessTemplate2017(this);
        }


        #endregion
        #region Methods

        /// <summary>
        /// Writes each work item type definition of the project as its own XML file, creating the
        /// folder first when it is missing.
        /// </summary>
        public override void ExportProjectWorkItemDefinitions(string folderPath)
        {
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            var projectWorkItemTypeDefinitions = GetWorkItemTypeDefinitions(Project);
            foreach (XmlDocument workItemTypeDefinition in projectWorkItemTypeDefinitions)
            {
                // The file name comes from the name attribute of the WORKITEMTYPE element. A
                // definition without that attribute is skipped and produces no file.
                var nameNode = workItemTypeDefinition.SelectSingleNode("//WORKITEMTYPE/@name");
                if (nameNode != null)
                {
                    // For folder C:\defs and type Bug the file is C:\defs\Bug.xml. An existing
                    // file of that name is replaced.
                    workItemTypeDefinition.Save(folderPath + "\\" + nameNode.Value + ".xml");
                }
            }
        }

        public override WorkItemWrapper GetNewWorkItemWrapper(string workItemType)
        {
            // Looks the type up by name in the project's type collection and wraps a new unsaved
            // work item of it, together with the connection's selected team project.
            return new WorkItemWrapper2017(Project.WorkItemTypes[workItemType].NewWorkItem(), base.ConnectionInfo.SelectedTeamProject);
        }
        /// <summary>
        /// Returns true only when the connection is open, the project is set, the connection is the
        /// 2017 type, no element threw during ValidateWorkItem and no collected work item has
        /// invalid fields. The invalid-field check comes first, so its warning appears even when
        /// some elements also failed.
        /// </summary>
        public override bool WorkItemValidation(DocumentData documentData, bool supportHierarchySchema = true, List<DataReference> listDataReferences = null, List<XElement> invalidElement = null)
        {
            if (ConnectionInfo == null || ConnectionInfo.State != ConnectionState.Opened)
                return false;
            var conn = ConnectionInfo;
            var project = Project;
            // The schema is loaded on first use only. An existing schema is reused and
            // supportHierarchySchema is not consulted again.
            if (conn.Schema == null)
            {
                GetSchemaTfs(ConnectionInfo, supportHierarchySchema);
            }
            if (project == null)
            {
                return false;
            }
            var connectionInfo = conn as ConnectionInfo2017;
            if (connectionInfo != null)
            {
                // Stored on the instance before the loop, so ValidateWorkItem and the other
                // members can read the document currently being checked.
                DocumentData = documentData;

                connectionInfo.TfsTeamProjectCollection.GetService<Microsoft.TeamFoundation.TestManagement.Client.ITestManagementService>()
                    .GetTeamProject(Project.Name);
                var selectedTestProject = connectionInfo.SelectedTestProject as TestManagementProject2017;
                var newWorkItems = new List<WorkItem>();
                var invalidFields = new List<WorkItem>();
                var elementFailed = false;

                // Each third-level element of the data XML is one work item. A failure while
                // validating one element is logged and marks it invalid; the remaining elements are still checked.
                foreach (var wiXElement in documentData.DataXml.XPathSelectElements("/*/*/*"))// /Data/Element
                {
                    try
                    {
                        ValidateWorkItem(ConnectionInfo, project, wiXElement, selectedTestProject, newWorkItems, invalidFields, listDataReferences, invalidElement);

                    }
                    catch (Exception e)
                    {
                        LoggingHelper.LogException(GetType(), e);
                        elementFailed = true;
                        // Each failed element is added to the caller's list at most once, and only
                        // when a list was passed.
                        if (invalidElement != null && !invalidElement.Contains(wiXElement))
                        {
                            invalidElement.Add(wiXElement);
                        }
                    }
                }
                var boulder = new StringBuilder();
                // invalidFields is filled by ValidateWorkItem. When it is non-empty the method
                // shows a warning and returns false before elementFailed is looked at.
                if (invalidFields.Count > 0)
                {
                    boulder.AppendLine("Following field(s) have invalid values" + Environment.NewLine);


                    // Validate on each work item returns an ArrayList of the fields that fail
                    // their rules. The lists are flattened so the message has one field name per
                    // line; two items failing on the same field list that name twice.
                    foreach (var workItem in invalidFields.Select(workItem => workItem.Validate()).SelectMany(arrayList => arrayList.Cast<Field>()))
                    {
                        boulder.AppendLine(workItem.Name);
                    }
                    MessageBox.Show(boulder.ToString(), "SmartWord4DevOps", MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    return false;
                }
                if (elementFailed)
                {
                    return false;
                }

            }
            else
                return false;
            return true;
        }

        /// <summary>
        /// Names every end of every link type in the store: all forward ends first, then all
        /// reverse ends. With link types L1 and L2 the result is L1 forward, L2 forward, L1
        /// reverse, L2 reverse, and repeated names are kept.
        /// </summary>
        public override List<string> GetAllLinkTypes()
        {
            var leftList = Project.Store.WorkItemLinkTypes.Select(workItemLinkType => workItemLinkType.ForwardEnd.Name).ToList();
            var rightList = Project.Store.WorkItemLinkTypes.Select(workItemLinkType => workItemLinkType.ReverseEnd.Name).ToList();
            leftList.AddRange(rightList);
            return leftList;
        }

        /// <summary>
        /// Id 0 gives null, a positive id gives the work item editor URL, and a negative id gives
        /// the project's home URL. A connection that is not the 2017 type, or any exception (which
        /// is logged), also gives null.
        /// </summary>
        public override Uri CreateWorkitemUri(int workitemId)
        {
            try
            {
                var collection = ConnectionInfo as ConnectionInfo2017;
                if (collection != null)
                {
                    if (workitemId == 0)
                        return null;
                    TswaClientHyperlinkService hyperlinkService = collection.TfsTeamProjectCollection.GetService<TswaClientHyperlinkService>();

                    return workitemId > 0 ? hyperlinkService.GetWorkItemEditorUrl(workitemId) : hyperlinkService.GetHomeUrl(Project.Uri);
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            return null;
        }

        /// <summary>
        /// Builds users from the allowed values of the Assigned To field, using the field
        /// definition of the project's first work item type. That needs at least one type, and a
        /// list-based allowed-values set for the field to yield anyone.
        /// </summary>
        public override List<UserIdentity> GetProjectUsers()
        {
            List<UserIdentity> users = new List<UserIdentity>();
            try
            {

                var connectionInfo = ConnectionInfo as ConnectionInfo2017;
                if (connectionInfo != null)
                {
                    if (connectionInfo.SelectedProject != null)
                    {
                        var assignedTo = connectionInfo.SelectedProject.WorkItemTypes[0].FieldDefinitions[CoreField.AssignedTo].AllowedValues;

                        if (assignedTo != null)
                        {
                            assignedTo.Cast<string>().ToList().ForEach(ifv =>
                            {
                                users.Add(new UserIdentity2017(ifv));
                            });
                        }
                    }
                }

                // The list is stored even when empty, for example when the connection is another
                // type or no project is selected.
                ConnectionInfo.SelectedProjectUsers = users;
                return users;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            catch
            {
                LoggingHelper.Log(GetType(), "Unhandled exception in project user");
            }
            return null;
        }



        /// <summary>
        /// Collects users through the group security service, starting from the expanded members of
        /// the Everyone application group. The result is stored on the connection and reused on
        /// later calls.
        /// </summary>
        private List<UserIdentity> SelectedProjectUsersTfs2010()
        {
            bool skipFetchingUsers;
            var configValue = ConfigurationManager.AppSettings.Get("SkipFetchingUsers");
            // A missing or unparsable setting leaves skipFetchingUsers false. When it parses as
            // true, an empty list is stored, and the next check returns it at once.
            bool.TryParse(configValue, out skipFetchingUsers);
            if (skipFetchingUsers && ConnectionInfo != null)
            {
                ConnectionInfo.SelectedProjectUsers = new List<UserIdentity>();
            }
            if (ConnectionInfo != null && ConnectionInfo.SelectedProjectUsers != null)
            {
                return ConnectionInfo.SelectedProjectUsers;
            }
            // A closed connection gets one attempt to open. If it is still closed afterwards, the
            // method returns null.
            if (ConnectionInfo != null && ConnectionInfo.State == ConnectionState.Closed)
            {
                if (ConnectionInfo.Open() == ConnectionState.Closed)
                {
                    return null;
                }
            }
            if (ConnectionInfo != null)
            {
                var connectionInfo2010 = ConnectionInfo as ConnectionInfo2017;
                if (connectionInfo2010 != null)
                {
                    LoggingHelper.LogDebug(GetType(), "connectionInfo2010.TfsTeamProjectCollection.GetService<IGroupSecurityService>()");
                    var gss = connectionInfo2010.TfsTeamProjectCollection.GetService<IGroupSecurityService>();
                    if (gss == null)
                    {
                        return null;
                    }
                    LoggingHelper.LogDebug(GetType(), "gss.ReadIdentity(SearchFactor.EveryoneApplicationGroup, null,QueryMembership.Direct)");
                    // The SIDs in Members are the expanded membership of the Everyone group. They
                    // are resolved to identities in the next call.
                    var sids = gss.ReadIdentity(SearchFactor.EveryoneApplicationGroup, null,
                        QueryMembership.Expanded);
                    if (sids == null) { return null; }
                    LoggingHelper.LogDebug(GetType(), "gss.ReadIdentities(SearchFactor.Sid, sids.Members, QueryMembership.None)");
                    var testvalues =
                        gss.ReadIdentities(SearchFactor.Sid, sids.Members,
                            QueryMembership.None);
                    List<Identity> users = new List<Identity>();
                    if (testvalues == null)
                    {
                        return null;
                    }
                    // When the project URI contains visualstudio.com, only identities whose Domain
                    // equals the full project URI string are kept.
                    if (Project != null && Project.Uri != null && Project.Uri.ToString().Contains("visualstudio.com"))
                    {
                        testvalues = testvalues.Where(u => u.Domain == this.Project.Uri.ToString()).ToArray();
                    }
                    foreach (var group in testvalues)
                    {
                        Console.WriteLine(group.DisplayName);
                        LoggingHelper.LogDebug(GetType(), "gss.ReadIdentity(SearchFactor.Sid, @group.Sid, QueryMembership.Expanded)");
                        // Each identity is treated as a group, and its expanded members are read.
                        // Identities with no members add nothing.
                        var subSids = gss.ReadIdentity(SearchFactor.Sid, @group.Sid,
                            QueryMembership.Expanded);
                        if (subSids != null)
                        {
                            if (subSids.Members != null)
                            {
                                if (subSids.Members.Length > 0)
                                {
                                    LoggingHelper.LogDebug(GetType(), "gss.ReadIdentities(SearchFactor.Sid, subSids.Members,QueryMembership.None)");
                                    var users1 = gss.ReadIdentities(SearchFactor.Sid, subSids.Members,
                                           QueryMembership.None);

                                    if (users1 != null)
                                    {
                                        var regex = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$");
                                        var emailAddresses = subSids.Members.ToList()
                                            .FindAll(u => regex.IsMatch(u));
                                        if (emailAddresses.Count > 0)
                                        {
                                            foreach (var item in emailAddresses)
                                            {
                                                LoggingHelper.LogDebug(GetType(), "gss.ReadIdentities(SearchFactor.Sid, new[] {id}, QueryMembership.Direct).ToList().FindAll(usr => usr != null)");
                                                var testusers = gss
                                                    .ReadIdentities(SearchFactor.Sid,
                                                        new[] { item },
                                                        QueryMembership.Direct)
                                                    .ToList()
                                                    .FindAll(usr => usr != null);
                                                users.AddRange(testusers);

                                            }
                                        }
                                        users.AddRange(users1);
                                    }
                                }
                            }
                        }
                    }
                    if (Project != null && Project.Uri != null && Project.Uri.ToString().Contains("visualstudio.com"))
                    {
                        // For projects whose URI contains visualstudio.com, only Windows users and
                        // Windows groups are kept from here on.
                        users = users.FindAll(id => id != null && (id.Type == IdentityType.WindowsGroup || id.Type == IdentityType.WindowsUser));
                    }
                    IEqualityComparer<Identity> comparer = new UserComparer();
                    // Drops nulls and security groups, keeps identities in the project's domain or
                    // of a Windows user or group type, removes duplicates as UserComparer decides,
                    // sorts by display name, and wraps each as a UserIdentity2017.
                    var finalValue = users.ToArray().Where(u => u != null && u.SecurityGroup == false && (u.Domain == this.Project.Uri.ToString() || u.Type == IdentityType.WindowsGroup || u.Type == IdentityType.WindowsUser)).Distinct(comparer).OrderBy(u => u.DisplayName).ToList().Select(id => new UserIdentity2017(id)).Cast<UserIdentity>().ToList();
                    base.ConnectionInfo.SelectedProjectUsers = finalValue;
                    return finalValue;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns every identity in the filtered list unless the connection string's host ends
        /// with visualstudio.com. In that case build accounts, service identities whose unique name
        /// begins with a GUID, and the anonymous identity are removed.
        /// </summary>
        private List<TeamFoundationIdentity> TeamFoundationIdentities(FilteredIdentitiesList filtered, ConnectionInfo2017 connectionInfo2017)
        {
            List<TeamFoundationIdentity> identities = filtered.Items.ToList();
            try
            {
                if (!string.IsNullOrEmpty(connectionInfo2017.ConnectionString))
                {
                    // A connection string that is not a valid absolute URI throws here. The catch
                    // below then returns the full, unfiltered list.
                    Uri uri = new Uri(connectionInfo2017.ConnectionString);
                    if (uri.Host.ToLower().EndsWith("visualstudio.com"))
                    {
                        // Unique names starting with build\ are dropped, with case ignored.
                        identities = filtered.Items.ToList().FindAll(fi => !fi.UniqueName.ToLower().StartsWith("build\\"));
                        var newIdentitie = identities.FindAll(fi =>
                        {
                            {
                                // An identity is dropped only when its display name starts with
                                // the services prefix and the part of its unique name before the
                                // first @ parses as a GUID. For example, a GUID followed by @ and
                                // a domain is removed; a readable account name is kept.
                                var displayName = fi.DisplayName.StartsWith("Microsoft.VisualStudio.Services");
                                var uniqueName = fi.UniqueName;
                                if (displayName && uniqueName.Contains("@"))
                                {
                                    var indexOfEmail = uniqueName.IndexOf('@');
                                    Guid guidValue;
                                    if (Guid.TryParse(uniqueName.Substring(0, indexOfEmail), out guidValue))
                                    {
                                        return false;
                                    }
                                }
                            }
                            return true;
                        });
                        // Only team foundation\ identities are checked against the
                        // anonymous-identity properties below.
                        var teamFoundationIdentitiesNotBelongToProject = newIdentitie.FindAll(fi => fi.UniqueName.ToLower().StartsWith("team foundation\\"));
                        if (teamFoundationIdentitiesNotBelongToProject.Count > 0)
                        {
                            foreach (var teamFoundationIdentity in teamFoundationIdentitiesNotBelongToProject)
                            {
                                var properties = teamFoundationIdentity.GetProperties().ToList();
                                if (properties.Count() > 0)
                                {
                                    // An identity is removed only when all three properties match
                                    // exactly: Account, Domain and the unauthenticated-requests
                                    // Description. Removing from newIdentitie is possible here
                                    // because the loop runs over a separate list.
                                    if (properties.FindAll(pr => (pr.Key == "Account" && (string)pr.Value == "Anonymous"))
                                        .Count > 0)
                                    {
                                        if (properties.FindAll(pr => (pr.Key == "Domain" && (string)pr.Value == "TEAM FOUNDATION"))
                                         .Count > 0)
                                        {
                                            if (properties.FindAll(pr => (pr.Key == "Description" && (string)pr.Value == "This identity is assigned to requests performed by unauthenticated users."))
                                                .Count > 0)
                                            {
                                                newIdentitie.Remove(teamFoundationIdentity);
                                            }
                                        }

                                    }
                                }
                            }
                        }
                        identities = newIdentitie;
                    }
                }


            }
            catch (Exception ex)
            {
                // On an exception the method returns whatever identities held at that point. That
                // is the full list if the failure came before the build filter, and the
                // build-filtered list if it came after.
                Console.WriteLine(ex);
            }
            return identities;
        }

        #endregion
    }
}
