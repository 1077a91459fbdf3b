/*
 * Wraps one work item tracking project behind the shared team project abstraction so that the
 * add-in can export type definitions, download images, validate document data, resolve link names
 * and list project users. Name, collection and server are all read through the wrapped project's
 * work item store, and every operation needs the project passed to the two-argument constructor.
 * Validation walks the document's XML elements and hands each one to ValidateWorkItem, which fills
 * the invalid lists that decide the result. Both user lookups store their result in
 * ConnectionInfo.SelectedProjectUsers, which acts as a cache that later calls read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.TestManagement.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

using SmartOffice.TFSLibrary;

using EVLENO.Utility;

namespace SmartOffice.TFSLibrary2013
{
    public partial class TeamProject2013 : TFSLibrary2012.TeamProject2012
    {
        private const string Query = @"SELECT * FROM WorkItems";
        /// <summary>
        /// Assigned only by the two-argument constructor, so it stays null when the single-argument
        /// constructor is used.
        /// </summary>
        public readonly Project Project;

        public override event ApplyGroup GroupApplied;
        public override event ShowHideProgressBar ShowHide;

        internal Project TFSProject
        {
            get { return Project; }
        }

        public override string Name
        {
            get { return TFSProject.Name; }
        }

        public override string ProjectCollectionName
        {
            get
            {
                // The collection is reached through the project's work item store, so these
                // properties need a loaded Project.
                return TFSProject.Store.TeamProjectCollection.Name;
            }
        }
        public override string ServerName
        {
            get
            {
                return TFSProject.Store.TeamProjectCollection.ConfigurationServer.Name;
            }
        }

        private decimal _parentLinkId;
        private WorkItemLinkTypeEnd _childLinkEnd;

        private TfsWebClient _tfsClient;

        /// <summary>
        /// Each read builds a new web client carrying the collection's credentials, so a download
        /// uses the same identity as the open connection.
        /// </summary>
        private TfsWebClient TfsClient
        {
            get
            {
                TfsWebClient tfsClient = new TfsWebClient(Project.Store.TeamProjectCollection) { Credentials = Project.Store.TeamProjectCollection.Credentials };
                return tfsClient;
            }
        }

        protected void InvokeImportEvent(string textmsg)
        {
            // With no subscribers the method returns early and skips the message pump as well.
            if (GroupApplied == null) return;
            GroupApplied.Invoke("Publishing Work Item :" + textmsg);
            // Pumping the message queue lets the UI repaint the progress text while a long publish
            // runs on the same thread.
            Application.DoEvents();
        }

        #region Constructors

        public TeamProject2013(ConnectionInfo2013 connectionInfo)
            : base(connectionInfo)
        {
        }

        public TeamProject2013(ConnectionInfo2013 connectionInfo, Project project)
            : base(connectionInfo, project)
        {
            Project = project;
        }

        #endregion Constructors

        #region Overrides

        protected override ProcessTemplate CreateProcessTemplate()
        {
            return new ProcessTemplate2013(this);
        }

        public override void ExportProjectWorkItemDefinitions(string folderPath)
        {
            // Directory.CreateDirectory also creates any missing parent folders, so a nested
            // target path works.
            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);
            
            foreach (XmlDocument wiTypeDef in GetWorkItemTypeDefinitions(Project))
            {
                // Definitions whose WORKITEMTYPE element has no name attribute are skipped rather
                // than saved.
                var nav = wiTypeDef.SelectSingleNode("//WORKITEMTYPE/@name");
                if (nav != null)
                {
                    // The file is named after the type, so a type called "Bug" is written to
                    // folderPath\Bug.xml, and two definitions with the same name would overwrite
                    // each other.
                    wiTypeDef.Save(folderPath + "\\" + nav.Value + ".xml");
                }
            }
        }

        public override bool GetImage(Uri uri, string imagePath)
        {
            try
            {
                // The downloaded bytes are decoded as an image and written to imagePath, so
                // content that is not an image lands in the catch block.
                Image.FromStream(new MemoryStream(TfsClient.DownloadData(uri))).Save(imagePath);
                // A sibling marker file records the outcome; for "c:\img\a.png" it is
                // "c:\img\a.png.Success".
                File.Create(imagePath + ".Success");
                return true;
            }
            catch
            {
                try
                {
                    // On any failure a ".Fail" marker is written instead, and an error while
                    // creating it is swallowed so the method still returns false.
                    File.Create(imagePath + ".Fail");
                }
                catch (Exception)
                {
                }
                return false;
            }
        }

        public override WorkItemWrapper GetNewWorkItemWrapper(string workItemType)
        {
            // The type is looked up by name through the WorkItemTypes indexer, and the new,
            // unsaved work item is wrapped together with the connection's selected team project.
            return new WorkItemWrapper2013(Project.WorkItemTypes[workItemType].NewWorkItem(), ConnectionInfo.SelectedTeamProject);
        }
        public override string GetWorkItemLinkTypeEndImmutableName(string linkName)
        {
            // Both names are lowercased before comparison, so "parent" matches an end named
            // "Parent"; the first match's immutable name is returned.
            var workItemLinkName = TFSProject.Store.WorkItemLinkTypes.LinkTypeEnds.ToList().Find(x => x.Name.ToLower().Equals(linkName.ToLower()));
            return workItemLinkName.ImmutableName;
        }
        /// <summary>
        /// Returns false when the connection is not open, when there is no project, or when the
        /// connection is not a 2013 connection. It returns true only when no field is invalid and
        /// no element threw.
        /// </summary>
        public override bool WorkItemValidation(DocumentData documentData, bool supportHierarchySchema = true,
            List<DataReference> listDataReferences = null, List<XElement> invalidElement = null)
        {
            if (ConnectionInfo == null || ConnectionInfo.State != ConnectionState.Opened)
            {
                return false;
            }
            var connInfo = ConnectionInfo;
            var project = Project;
            if (connInfo.Schema == null)
            {
                // The schema is fetched once, when absent, before any element is validated against
                // it.
                GetSchemaTfs(ConnectionInfo, supportHierarchySchema);
            }
            if (project == null)
            {
                return false;
            }
            var connInfo2013 = connInfo as ConnectionInfo2013;
            if (connInfo2013 != null)
            {
                // The document is stored on the instance before the element loop runs.
                DocumentData = documentData;
                var testManagementService = connInfo2013.TfsTeamProjectCollection.GetService<ITestManagementService>();
                var testManagementTeamProject = testManagementService.GetTeamProject(Project.Name);
                var testProject = connInfo2013.SelectedTestProject as TestManagementProject2013;
                var invalidElements = new List<WorkItem>();
                var invalidFields = new List<WorkItem>();
                var elementFailed = false;
                // Third-level elements of the document XML are the work item nodes. A failure on
                // one element is logged and marks it invalid; the remaining elements are still validated.
                foreach (var element in documentData.DataXml.XPathSelectElements("/*/*/*"))
                {
                    try
                    {
                        ValidateWorkItem(ConnectionInfo, project, element, testProject, invalidElements, invalidFields, listDataReferences, invalidElement);
                    }
                    catch (Exception e)
                    {
                        LoggingHelper.LogException(GetType(), e);
                        elementFailed = true;
                        if (invalidElement != null && !invalidElement.Contains(element))
                        {
                            invalidElement.Add(element);
                        }
                    }
                }
                var invalidMessageBuilder = new StringBuilder();
                if (invalidFields.Count > 0)
                {
                    invalidMessageBuilder.AppendLine("Following field(s) have invalid values" + Environment.NewLine);
                    // Each work item with bad values is validated again; Validate returns the
                    // failing fields, and their names make up the warning text.
                    foreach (var field in invalidFields.Select(workItem => workItem.Validate()).SelectMany(arrayList => arrayList.Cast<Field>()))
                    {
                        invalidMessageBuilder.AppendLine(field.Name);
                    }
                    MessageBox.Show(invalidMessageBuilder.ToString(), "SmartWord4DevOps", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // Field errors are reported and returned first, so an element exception is
                    // only reflected in the result when no field was invalid.
                    return false;
                }
                if (elementFailed)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        public override List<string> GetAllLinkTypes()
        {
            // Forward end names come first and reverse end names follow, so each link type
            // contributes two entries and repeated names are not removed.
            List<string> linkTypes = Project.Store.WorkItemLinkTypes.Select(workItemLinkType => workItemLinkType.ForwardEnd.Name).ToList();
            List<string> tempLinkTypes = Project.Store.WorkItemLinkTypes.Select(workItemLinkType => workItemLinkType.ReverseEnd.Name).ToList();
            linkTypes.AddRange(tempLinkTypes);
            return linkTypes;
        }

        public override Uri CreateWorkitemUri(int workitemId)
        {
            try
            {
                var conn = ConnectionInfo as ConnectionInfo2013;
                if (conn != null)
                {
                    // An id of 0 yields no URI, a positive id yields that item's editor URL, and a
                    // negative id falls through to the project's home page URL.
                    if (workitemId == 0)
                        return null;
                    var serv = conn.TfsTeamProjectCollection.GetService<TswaClientHyperlinkService>();
                    return workitemId > 0 ? serv.GetWorkItemEditorUrl(workitemId) : serv.GetHomeUrl(Project.Uri);
                }
            }
            catch (Exception e)
            {
                // Failures are logged and yield null, which is also the result for a connection
                // that is not a 2013 connection.
                LoggingHelper.LogException(GetType(), e);
            }
            return null;
        }

        /// <summary>
        /// Maps the add-in's link kinds to the display names defined on the server by looking up
        /// fixed immutable names, so localized or renamed ends still resolve.
        /// </summary>
        public override string GetWorkItemLinkTypeName(LinkType linkType)
        {
            string linkName = null;
            WorkItemLinkTypeEndCollection linkTypeEnds = TFSProject.Store.WorkItemLinkTypes.LinkTypeEnds;

            switch (linkType)
            {
                case LinkType.LinkType_Parent:
                    // Parent and Child both use the hierarchy link type: Parent takes its reverse
                    // end name and Child its forward end name.
                    var parentLink = linkTypeEnds.FirstOrDefault(le => le.ImmutableName == "System.LinkTypes.Hierarchy-Forward");
                    if (parentLink != null)
                    {
                        linkName = parentLink.LinkType.ReverseEnd.Name;
                    }
                    break;
                case LinkType.LinkType_Child:
                    var childLink = linkTypeEnds.FirstOrDefault(le => le.ImmutableName == "System.LinkTypes.Hierarchy-Forward");
                    if (childLink != null)
                    {
                        linkName = childLink.LinkType.ForwardEnd.Name;
                    }
                    break;
                case LinkType.LinkType_Associated:
                    var associatedLink = linkTypeEnds.FirstOrDefault(le => le.ImmutableName == "System.LinkTypes.Related-Forward");
                    if (associatedLink != null)
                    {
                        linkName = associatedLink.LinkType.ReverseEnd.Name;
                    }
                    break;
                case LinkType.LinkType_TestedBy:
                    // The TestedBy case finds the reverse end first and then reads its link type's
                    // reverse end name.
                    var testedByLink = linkTypeEnds.FirstOrDefault(le => le.ImmutableName == "Microsoft.VSTS.Common.TestedBy-Reverse");
                    if (testedByLink != null)
                    {
                        linkName = testedByLink.LinkType.ReverseEnd.Name;
                    }
                    break;
            }
            // An unmapped link kind, or an end missing on the server, gives an empty string
            // instead of null.
            return linkName ?? string.Empty;
        }

        public override List<UserIdentity> GetProjectUsers()
        {
            var tfsUsers = new List<UserIdentity>();
            try
            {
                var currentConnection = ConnectionInfo as ConnectionInfo2013;
                if (currentConnection != null && currentConnection.SelectedProject != null)
                {
                    // Users come from the AssignedTo allowed values of the first work item type,
                    // and each value is wrapped as an identity.
                    var allowedValues = currentConnection.SelectedProject.WorkItemTypes[0].FieldDefinitions[CoreField.AssignedTo].AllowedValues;
                    if (allowedValues != null)
                    {
                        allowedValues.Cast<string>().ToList().ForEach(ifv => tfsUsers.Add(new UserIdentity2013(ifv)));
                    }
                }
                // The list is cached on the connection even when it is empty because no project
                // was selected.
                ConnectionInfo.SelectedProjectUsers = tfsUsers;
                return tfsUsers;

            }
            catch (Exception e)
            {
                // Any exception is logged and the method returns null, leaving the cache
                // unchanged.
                LoggingHelper.LogException(GetType(), e);
            }
            catch
            {
                LoggingHelper.Log(GetType(), "Unhandled exception in project user");
            }
            return null;
        }

        private List<UserIdentity> SelectedProjectUsersTfs2010()
        {
            bool isbypass;
            // A missing or unparsable SkipFetchingUsers setting parses as false.
            bool.TryParse(System.Configuration.ConfigurationManager.AppSettings.Get("SkipFetchingUsers"), out isbypass);
            if (isbypass && ConnectionInfo != null)
            {
                // Setting an empty list makes the cache check below return it, so no server calls
                // are made.
                ConnectionInfo.SelectedProjectUsers = new List<UserIdentity>();
            }
            if (ConnectionInfo != null && ConnectionInfo.SelectedProjectUsers != null)
                return ConnectionInfo.SelectedProjectUsers;

            if (ConnectionInfo != null && ConnectionInfo.State == ConnectionState.Closed)
            {
                // A closed connection is reopened once; if it stays closed the method returns
                // null.
                if (ConnectionInfo.Open() == ConnectionState.Closed)
                {
                    return null;
                }
            }
            if (ConnectionInfo != null)
            {
                var connectionInfo2010 = ConnectionInfo as ConnectionInfo2013;
                if (connectionInfo2010 != null)
                {
                    LoggingHelper.LogDebug(GetType(),
                        "connectionInfo2010.TfsTeamProjectCollection.GetService<IGroupSecurityService>()");
                    IGroupSecurityService gss =
                        connectionInfo2010.TfsTeamProjectCollection.GetService<IGroupSecurityService>();
                    if (gss == null)
                        return null;

                    LoggingHelper.LogDebug(GetType(),
                        "gss.ReadIdentity(SearchFactor.EveryoneApplicationGroup, null,QueryMembership.Direct)");
                    // The Everyone group is read with expanded membership so that its Members
                    // array holds the SIDs of every member.
                    Identity tfsEveryOneGroup = gss.ReadIdentity(SearchFactor.EveryoneApplicationGroup, null,
                        QueryMembership.Expanded);
                    if (tfsEveryOneGroup == null)
                        return null;

                    LoggingHelper.LogDebug(GetType(),
                        "gss.ReadIdentities(SearchFactor.Sid, sids.Members, QueryMembership.None)");
                    Identity[] allTfsUsers = gss.ReadIdentities(SearchFactor.Sid, tfsEveryOneGroup.Members,
                        QueryMembership.None);
                    var usersList = new List<Identity>();



                    if (allTfsUsers == null)
                        return null;
                    // For a project URI on the hosted service, only identities whose Domain equals
                    // the project URI are kept.
                    if (Project != null && Project.Uri != null && Project.Uri.ToString().Contains("visualstudio.com"))
                    {
                        allTfsUsers = (allTfsUsers.Where(u => u.Domain == Project.Uri.ToString()).ToArray());
                    }
                    foreach (dynamic @group in allTfsUsers)
                    {
                        Console.WriteLine(@group.DisplayName);
                        LoggingHelper.LogDebug(GetType(),
                            "gss.ReadIdentity(SearchFactor.Sid, @group.Sid, QueryMembership.Expanded)");
                        // Each identity is read again with expanded membership so that nested
                        // members can be resolved.
                        Identity subSids = gss.ReadIdentity(SearchFactor.Sid, @group.Sid, QueryMembership.Expanded);
                        if (subSids != null && subSids.Members != null && subSids.Members.Length > 0)
                        {
                            LoggingHelper.LogDebug(GetType(),
                                "gss.ReadIdentities(SearchFactor.Sid, subSids.Members,QueryMembership.None)");
                            var identities = gss.ReadIdentities(SearchFactor.Sid, subSids.Members,
                                QueryMembership.None);
                            if (identities != null)
                            {
                                var emails = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$");
                                var matches = subSids.Members.ToList().FindAll(emails.IsMatch);
                                if (matches.Count > 0)
                                {
                                    foreach (var id in matches)
                                    {
                                        LoggingHelper.LogDebug(GetType(),
                                            "gss.ReadIdentities(SearchFactor.Sid, new[] {id}, QueryMembership.Direct).ToList().FindAll(usr => usr != null)");
                                        List<Identity> users = gss.ReadIdentities(SearchFactor.Sid, new[] { id },
                                            QueryMembership.Direct).ToList().FindAll(usr => usr != null);
                                        usersList.AddRange(users);
                                    }
                                }
                                // The resolved members are added after any e-mail matches, so the
                                // same person can appear twice until the Distinct step below.
                                usersList.AddRange(identities);
                            }
                        }

                    }
                    if (Project != null && Project.Uri != null && Project.Uri.ToString().Contains("visualstudio.com"))
                    {
                        // Hosted projects further narrow the list to Windows users and groups.
                        usersList = usersList.FindAll(id => id != null &&
                                                            (id.Type == IdentityType.WindowsGroup || id.Type == IdentityType.WindowsUser));
                    }
                    var comparer = new UserComparer();
                    // Security groups are dropped, duplicates are removed with UserComparer, and
                    // the rest are sorted by display name before wrapping. For example, two
                    // entries for the same person named "Ann" collapse to one.
                    var projectUsers = usersList.Where(
                            u => u != null && u.SecurityGroup == false &&
                                    (u.Domain == Project.Uri.ToString() ||
                                     (u.Type == IdentityType.WindowsGroup || u.Type == IdentityType.WindowsUser))
                        ).ToArray().Distinct(comparer).OrderBy(
                        u => u.DisplayName
                        ).ToList().Select(id => new UserIdentity2013(id)).Cast<UserIdentity>().ToList();
                    // Caching the result means the next call returns it at the earlier check
                    // without querying the server.
                    ConnectionInfo.SelectedProjectUsers = projectUsers;
                    return projectUsers;
                }
            }
            return null;
        }

        #endregion Overrides
    }
}
