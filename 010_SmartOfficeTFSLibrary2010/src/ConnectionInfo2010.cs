/*
 * Connects to a Team Foundation Server project collection and selects one team project, either
 * through the interactive TeamProjectPicker or from a stored connection string made of the
 * collection URL, a slash and a project name or id. Open picks the matching ConnectToTfs overload
 * under a lock on the instance, sets State from its result and then calls LoadProjectProperties to
 * read the process template name. Both connect paths fill TfsTeamProjectCollection,
 * SelectedProject, SelectedTeamProject, SelectedTestProject and WorkItemTypes, which the remaining
 * members read. StartWorkItemCaching and TerminateWorkItemCahching toggle _cahching, which gates
 * CacheWorkItem.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;
using EVLENO.Utility;
using EVLENO.XSD;
using UICredentialsProvider = Microsoft.TeamFoundation.Client.UICredentialsProvider;
using System.Xml.Linq;
using EVLENO.Adaptor;
using ConnectionState = SmartOffice.TFSLibrary.ConnectionState;
using ProjectInfo = SmartOffice.TFSLibrary.ProjectInfo;
using System.Threading;
using Microsoft.TeamFoundation.TestManagement.Client;
using System.Linq.Expressions;

#endregion

namespace SmartOffice.TFSLibrary2010
{
    public class ConnectionInfo2010 : ConnectionInfo, TFSLibrary2012.ITfsConnection2012
    {
        /// <summary>
        /// Raw properties of the selected project, filled by LoadProjectProperties and searched
        /// there for the process template entry.
        /// </summary>
        public ProjectProperty[] _projectProperties;

        #region Constructors

        public ConnectionInfo2010()
        {
        }

        public ConnectionInfo2010(String connectionString)
            : base(connectionString)
        {
        }

        #endregion Constructors

        #region Properties

        public override TestManagementProject SelectedTestProject { get; protected set; }
        public override TeamProject SelectedTeamProject { get; protected set; }
        internal Project SelectedProject { get; set; }
        internal TfsTeamProjectCollection TfsTeamProjectCollection { get; set; }
        /// <summary>
        /// Explicit interface members that expose the internal SelectedProject and
        /// TfsTeamProjectCollection through ITfsConnection2012.
        /// </summary>
        Project TFSLibrary2012.ITfsConnection2012.SelectedProject => SelectedProject;
        TfsTeamProjectCollection TFSLibrary2012.ITfsConnection2012.TfsTeamProjectCollection => TfsTeamProjectCollection;
        public override String ConnectionString { get; set; }

        /// <summary>
        /// Returns the stored ConnectionString with percent-escapes removed; a null or empty value
        /// is returned unchanged rather than passed to UnescapeDataString.
        /// </summary>
        public override string DecodedConnectionString
        {
            get
            {
                if (String.IsNullOrEmpty(ConnectionString))
                {
                    return ConnectionString;
                }

                return Uri.UnescapeDataString(ConnectionString);
            }
        }

        public override System.Xml.Schema.XmlSchema Schema { get; set; }

        public override Schema EvlenoSchema { get; set; }

        public override ConnectionState State { get; protected set; }

        public override List<UserIdentity> SelectedProjectUsers { get; set; }

        public override List<String> SelectedProjectIterations { get; set; }

        public override List<String> SelectedProjectAreaPaths { get; set; }

        public override List<String> WorkItemTypes { get; protected set; }
        public override XDocument QueryHierarchyXml { get; set; }

        public override String ProcessTemplateName { get; protected set; }

        /// <summary>
        /// Create TeamProject instance
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        protected override TeamProject CreateTeamProject(Object project)
        {
            // Wraps the store project in the 2010-specific TeamProject type; a non-Project
            // argument becomes null through the as cast.
            return new TeamProject2010(this, project as Project);
        }
        /// <summary>
        /// Create TestManagement Project instance
        /// </summary>
        /// <returns></returns>
        protected override TestManagementProject CreateTestManagementProject()
        {
            return new TestManagementProject2010(this);
        }

        #endregion Properties

        #region Work item methods

        /// <summary>
        /// Initiate work item caching
        /// </summary>
        /// <returns></returns>
        public override bool StartWorkItemCaching()
        {
            // Only sets the flag read by CacheWorkItem and always reports success.
            _cahching = true;
            return true;
        }

        /// <summary>
        /// Terminate work item caching
        /// </summary>
        /// <returns></returns>
        public override bool TerminateWorkItemCahching()
        {
            _cahching = false;
            return true;
        }

        #endregion

        #region Connection state

        /// <summary>
        /// Opens the connection, either through the selection dialogue or from a connection string
        /// </summary>
        /// <returns>Resulting connection state</returns>
        public override ConnectionState Open(String connectionString = null, bool isWorkItemStoreRefresh = false, object smartOfficeOperation = null)
        {
            // The lock serialises concurrent Open calls on the same instance, because both connect
            // paths replace the shared collection and selection properties.
            lock (this)
            {
                long logOperationId = LoggingHelper.LogOperationStart(this.GetType(), "ConnectionOpen");
                try
                {
                    bool connected = false;
                    // The picker dialog is shown only when neither the argument nor the stored
                    // string holds a value; otherwise the argument wins and the decoded stored
                    // string is the fallback.
                    if (string.IsNullOrEmpty(connectionString) && string.IsNullOrEmpty(DecodedConnectionString))
                    {
                        connected = ConnectToTfs(smartOfficeOperation);
                        LoggingHelper.Log(this.GetType(), "connectToTfs :" + connected);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(connectionString))
                        {
                            connectionString = DecodedConnectionString;
                        }
                        // Only the picker path receives smartOfficeOperation; this path passes
                        // null.
                        connected = ConnectToTfs(connectionString, isWorkItemStoreRefresh, null);
                    }
                    State = connected ? ConnectionState.Open : ConnectionState.Closed;
                    // Runs after State is set because LoadProjectProperties returns at once on a
                    // closed connection.
                    LoadProjectProperties();
                }
                catch (TeamFoundationServiceUnavailableException ex)
                {
                    LoggingHelper.LogException(this.GetType(), ex);
                    // Here State is left as it was, unlike the two handlers below, which mark the
                    // connection closed before rethrowing.
                    throw new TFSServiceUnavailableException(ex);
                }
                catch (System.Security.SecurityException ex)
                {
                    LoggingHelper.LogException(this.GetType(), ex);
                    State = ConnectionState.Closed;
                    throw;
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(this.GetType(), ex);
                    State = ConnectionState.Closed;
                    throw ex;
                }
                catch
                {
                    LoggingHelper.LogDebug(this.GetType(), "Unknown Exception occurred in Open() method");
                }
                // Reached only when no exception escapes, so a failed open logs no operation end.
                LoggingHelper.LogOperationEnd(this.GetType(), logOperationId, "ConnectionOpen");
                return State;
            }
        }

        /// <summary>
        /// Re-authenticates the current connection or reopens it
        /// </summary>
        /// <param name="forcefuly"></param>
        /// <returns>True if the connection is open</returns>
        public override bool RefreshConnection(bool forcefuly = false)
        {
            // Without a collection, or when forced, the connection is marked closed and reopened
            // from the stored string; a forced reopen also passes true as isWorkItemStoreRefresh,
            // so the work item store cache is refreshed.
            if (TfsTeamProjectCollection == null || forcefuly)
            {
                State = ConnectionState.Closed;
                if (ConnectionString != null || forcefuly)
                {
                    Open(null, forcefuly, null);
                }
                return State == ConnectionState.Open;
            }

            try
            {
                // With an existing collection only the credentials are renewed; any failure closes
                // the connection and surfaces as TFSServiceUnavailableException.
                TfsTeamProjectCollection.Authenticate();
                State = ConnectionState.Open;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
                State = ConnectionState.Closed;
                throw new TFSServiceUnavailableException(ex);
            }
            return State == ConnectionState.Open;
        }

        #endregion

        /// <summary>
        /// Caches the work item object
        /// </summary>
        /// <param name="workItem">Work item object</param>
        private void CacheWorkItem(WorkItem workItem)
        {
            // Does nothing unless caching was started; entries are keyed by work item Id and an
            // existing entry is never replaced, so the first wrapper cached for an Id stays.
            if (!_cahching || workItem == null)
            {
                return;
            }

            WorkItemWrapper wi;
            int workItemHashTag = workItem.Id;
            if (!_workItems.TryGetValue(workItemHashTag, out wi))
            {
                _workItems[workItemHashTag] = new WorkItemWrapper2010(workItem, SelectedTeamProject);
            }
        }

        #region Connection

        /// <summary>
        /// Displays TFS connection selection dialogue box
        /// </summary>
        /// <returns></returns>
        protected override bool ConnectToTfs(object smartOfficeOperation = null)
        {
            long logOperationId = LoggingHelper.LogOperationStart(this.GetType(), "ConnectToTFS");
            try
            {
                // Single-project mode, so SelectedProjects holds at most one entry and Generate
                // reads only index 0.
                var tfsPicker = new TeamProjectPicker(TeamProjectPickerMode.SingleProject, false, new UICredentialsProvider());

                // Cancelling the dialog returns false with the current collection and project
                // untouched.
                if (tfsPicker.ShowDialog() == DialogResult.Cancel)
                    return false;
                Int64 telemetryStart = LoggingHelper.TelemeteryLogOperationStart();
                string userName = string.Empty;
                try
                {
                    // The account name comes from the identity's Account attribute; an empty value
                    // aborts the connection, while an exception here is swallowed and leaves
                    // userName empty for IsValidUser to judge.
                    userName = tfsPicker.SelectedTeamProjectCollection.AuthorizedIdentity.GetAttribute("Account", string.Empty);
                    if (string.IsNullOrEmpty(userName))
                    {
                        return false;
                    }
                }
                catch { }

                if (!IsValidUser(userName))
                {
                    return false;
                }

                var collectionInfo = new TfsTeamProjectCollection(tfsPicker.SelectedTeamProjectCollection.Uri, tfsPicker.SelectedTeamProjectCollection.Credentials);
                try
                {
                    // Reading Length only probes whether the selection can be read; any exception
                    // turns into a false result.
                    int length = tfsPicker.SelectedProjects.Length;

                }
                catch
                {
                    LoggingHelper.LogDebug(this.GetType(), "Unknown Exception occurred in ConnectToTfs() method");
                    return false;
                }

                if ((tfsPicker.SelectedProjects == null) || (tfsPicker.SelectedProjects.Length <= 0))
                    return false;

                collectionInfo.EnsureAuthenticated();

                // The new collection is installed before Generate and the previous one restored
                // when Generate throws or leaves SelectedProject as the same object, which happens
                // when the picked name is missing from the work item store.
                var previousCollection = TfsTeamProjectCollection;
                var previousProject = SelectedProject;
                TfsTeamProjectCollection = collectionInfo;

                try
                {
                    Generate(tfsPicker, collectionInfo);
                }
                catch
                {
                    TfsTeamProjectCollection = previousCollection;
                    throw;
                }
                if (ReferenceEquals(SelectedProject, previousProject))
                {
                    TfsTeamProjectCollection = previousCollection;
                    return false;
                }
                // TargetNameSpace was set by Generate to the collection URI, a slash and the
                // project id, and its absolute URI becomes the stored connection string used by
                // later Open calls.
                var pi = new Uri(TargetNameSpace);
                ConnectionString = pi.AbsoluteUri;
                var l = new List<object> { 
                         telemetryStart,
                         smartOfficeOperation
                    };
                // Completion of the connection is reported on a separate thread, given the
                // telemetry start value and the operation object in that order.
                new Thread(this.MakingConenctionEnd).Start(l);
            }
            catch (Exception e)
            {
                // Every failure on this path, including the exception rethrown from Generate, is
                // logged and shown in a warning box and yields false instead of propagating to
                // Open.
                LoggingHelper.LogException(typeof(ConnectionInfo), e);
                MessageBox.Show(e.Message, "SmartWord4DevOps", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            catch
            {
                LoggingHelper.LogDebug(this.GetType(), "Unknown Exception occurred in ConnectToTfs() method");
                return false;
            }
            LoggingHelper.LogOperationEnd(this.GetType(), logOperationId, "ConnectToTFS");
            return true;
        }

        protected override bool ConnectToTfs(String connectionString, bool isWorkItemStoreRefresh = false, object smartOfficeOperation = null)
        {
            Uri connectionUri;
            // The string is split at its last slash: for a string ending in /Coll/Alpha, tpcURL
            // keeps everything up to /Coll and strPN is Alpha, taken from the URI's local path.
            connectionUri = new Uri(connectionString);
            string tpcURL = connectionString.Substring(0, connectionString.LastIndexOf("/"));
            string strPN = connectionUri.LocalPath.Substring(connectionUri.LocalPath.LastIndexOf("/") + 1);
            TfsTeamProjectCollection collectionInfo = null;
            try
            {
                // UICredentialsProvider lets the client prompt for credentials when the cached
                // ones are not accepted.
                collectionInfo = TfsTeamProjectCollectionFactory.GetTeamProjectCollection(new Uri(tpcURL),
                    new UICredentialsProvider());

                collectionInfo.EnsureAuthenticated();

                string userName = string.Empty;
                try
                {
                    userName = collectionInfo.AuthorizedIdentity.GetAttribute("Account", string.Empty);
                    if (string.IsNullOrEmpty(userName))
                    {
                        return false;
                    }
                }
                catch { }

                if (!IsValidUser(userName))
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                // Failures while authenticating or reading the account are logged and rethrown, so
                // they reach the handlers in Open.
                LoggingHelper.LogException(this.GetType(), e);
                throw;
            }
            catch
            {
                LoggingHelper.LogDebug(this.GetType(), "Unknown Exception occurred in ConnectToTfs() method");

            }
            Int64 telemetryStart = LoggingHelper.TelemeteryLogOperationStart();
            try
            {
                if (collectionInfo != null)
                {
                    var tfsStore = (WorkItemStore)collectionInfo.GetService(typeof(WorkItemStore));
                    // A forced refresh from RefreshConnection clears the store's cached metadata
                    // before projects are read.
                    if (isWorkItemStoreRefresh)
                        tfsStore.RefreshCache();

                    // These three are assigned before the project lookup, so a later failure in
                    // this block returns false with them already replaced.
                    TargetNameSpace = connectionString;

                    TfsTeamProjectCollection = collectionInfo;
                    this.ConnectionString = connectionString;
                    Guid projectGuid;
                    Project project;
                    // A GUID segment is matched against the end of each project's Uri; a name
                    // segment is looked up directly and the stored string is then rewritten to the
                    // collection URL plus the last segment of the project's Uri, so names are
                    // stored as ids.
                    if (Guid.TryParse(strPN, out projectGuid))
                    {
                        project = tfsStore.Projects.Cast<Project>().FirstOrDefault(prj => prj.Uri.ToString().EndsWith(strPN));
                    }
                    else
                    {
                        project = tfsStore.Projects[strPN];
                        string uri = project.Uri.ToString();
                        int start = uri.LastIndexOf("/", StringComparison.Ordinal) + 1;
                        string pId = uri.Substring(start, uri.Length - start);
                        string tt = tpcURL + "/" + pId;
                        this.ConnectionString = tt;
                    }


                    SelectedProject = project;

                    SelectedTeamProject = CreateTeamProject(project);
                    SelectedTestProject = CreateTestManagementProject();

                    WorkItemTypeCollection workItemTypes = project.WorkItemTypes;
                    // Keeps only the type names, in the order the project's WorkItemTypes
                    // collection yields them.
                    WorkItemTypes = workItemTypes.Cast<WorkItemType>().Select(workItemType => workItemType.Name).ToList();
                }
            }
            catch
            {
                // Any failure in project lookup or setup, including a name not found in the store,
                // yields false.
                return false;
            }
            var l = new List<object> 
                        { 
                            telemetryStart,
                            smartOfficeOperation
                        };
            new Thread(this.MakingConenctionEnd).Start(l);
            return true;
        }
        /// <summary>
        /// Loads the project properties and the process template name
        /// </summary>
        protected override void LoadProjectProperties()
        {
            try
            {
                // Skipped when the connection is closed or no project is selected, leaving
                // ProcessTemplateName as it was.
                if (State == ConnectionState.Closed)
                    return;
                var store = TfsTeamProjectCollection.GetService<ICommonStructureService>();
                if (SelectedProject == null)
                {
                    return;
                }
                String projectName, projectState;
                int templateId;
                store.GetProjectProperties(SelectedProject.Uri.ToString(), out projectName, out projectState, out templateId, out _projectProperties);
                if (_projectProperties != null)
                {
                    // Takes the value of the first property named Process Template; if none exists
                    // the name becomes null.
                    ProcessTemplateName = _projectProperties.Where(pt => pt.Name == "Process Template").Select(pt => pt.Value).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so that a successful Open is not undone by a
                // failed property read.
                LoggingHelper.LogException(this.GetType(), ex);
            }
            catch
            {
                LoggingHelper.LogDebug(this.GetType(), "Unknown Exception occurred in ConnectToTfs() method");
            }
        }

        private void Generate(TeamProjectPicker tfsPp, TfsTeamProjectCollection tfs)
        {
            long logOperationStart = LoggingHelper.LogOperationStart(this.GetType(), "Generate");
            var teamProjectCollectionName = tfs.Uri.ToString();
            var pi = tfsPp.SelectedProjects[0];
            String selectedProjectName = pi.Name;

            // The project id is the text after the last slash of the picked project's Uri, and the
            // target namespace joins it to the collection URI with a slash.
            int start = pi.Uri.LastIndexOf("/", StringComparison.Ordinal) + 1;
            string pId = pi.Uri.Substring(start, pi.Uri.Length - start);

            String targetNamespace = teamProjectCollectionName + "/" + pId;
            try
            {
                WorkItemStore tfsStore = tfs.GetService<WorkItemStore>();
                // When the store lacks the picked name, only an error is logged and the selection
                // stays unchanged, which ConnectToTfs detects and treats as a failed pick.
                if (tfsStore != null && tfsStore.Projects.Contains(selectedProjectName))
                {
                    Project project = tfsStore.Projects[selectedProjectName];
                    SelectedProject = project;
                    SelectedTeamProject = CreateTeamProject(project);
                    SelectedTestProject = CreateTestManagementProject();

                    WorkItemTypeCollection workItemTypes = project.WorkItemTypes;
                    WorkItemTypes = workItemTypes.Cast<WorkItemType>().Select(workItemType => workItemType.Name).ToList();

                    TargetNameSpace = targetNamespace;
                }
                else
                {
                    LoggingHelper.LogError(GetType(),
                                           "Project \"" + selectedProjectName + "\" does not exists in WorkI-tem Store,\nIf Visual Studio 2010 exists on this machine then make sure that its Service Pack is installed.");
                }
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(this.GetType(), e);
                // Rewrapped as a plain Exception carrying only the message, which the caller logs
                // and shows to the user.
                throw new Exception(e.Message);
            }
            LoggingHelper.LogOperationEnd(this.GetType(), logOperationStart, "Generate");
        }

        /// <summary>
        /// Closes connection
        /// </summary>
        /// <returns></returns>
        public override ConnectionState Close()
        {
            // Only the state changes; the collection, the selected projects and the connection
            // string are kept, so RefreshConnection or Open can reconnect from them.
            State = ConnectionState.Closed;

            return State;
        }

        /// <summary>
        /// Returns null when no connection string is stored or when anything fails while building
        /// the result.
        /// </summary>
        public override ProjectInfo GetProjectInfo()
        {
            try
            {
                if (string.IsNullOrEmpty(ConnectionString))
                    return null;

                String userName = String.Empty;
                String projectName = String.Empty;
                if (State == ConnectionState.Closed || TfsTeamProjectCollection == null)
                {
                    // On a closed connection the project name is the text after the last
                    // backslash: for a\b it is b, a string with no backslash is used whole, and a
                    // trailing backslash gives an empty name.
                    int ind = ConnectionString.LastIndexOf("\\", StringComparison.Ordinal);
                    if (ConnectionString.Length > ind + 1)
                    {
                        projectName = ConnectionString.Substring(ind + 1);
                    }
                }
                else
                {
                    // On an open connection the user's display name and the selected project's
                    // name are read live.
                    userName = TfsTeamProjectCollection.AuthorizedIdentity.DisplayName;
                    projectName = SelectedProject.Name;
                }
                return new ProjectInfo(ConnectionString, projectName, State, userName, ProcessTemplateName,
                           SelectedTeamProject != null ? SelectedTeamProject.ProjectCollectionName : string.Empty, SelectedTeamProject != null ? SelectedTeamProject.ServerName : string.Empty);
            }
            catch (Exception)
            {
            }
            return null;
        }


        public override System.Net.ICredentials GetCredentials()
        {
            // Depends on a collection having been set by one of the connect paths.
            return TfsTeamProjectCollection.Credentials;
        }

        #endregion

        /// <summary>
        /// Returns null when no connection string is stored, an empty string when closed,
        /// unconnected, or when the Account attribute is empty or cannot be read, and the account
        /// name otherwise.
        /// </summary>
        public override string GetConnectedUniqueUsername()
        {
            try
            {
                if (string.IsNullOrEmpty(ConnectionString))
                    return null;

                if (State == ConnectionState.Closed || TfsTeamProjectCollection == null)
                {
                    return string.Empty;
                }

                var userName = string.Empty;
                try
                {
                    userName = TfsTeamProjectCollection.AuthorizedIdentity.GetAttribute("Account", string.Empty);
                    if (string.IsNullOrEmpty(userName))
                    {
                        return string.Empty;
                    }
                }
                catch { }

                return userName;
            }
            catch { }

            return string.Empty;
        }
    }
}
