using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.VisualStudio.Services.Client;
using SmartOffice.TFSLibrary;
using EVLENO.Utility;
using Uri = System.Uri;
using ProjectInfo = SmartOffice.TFSLibrary.ProjectInfo;
using EVLENO.XSD;
using System.Security.Permissions;
using System.Threading;

namespace SmartOffice.TFSLibrary2017
{
    /// <summary>
    /// TFS 2017 connection that binds the add-in to one team project, either through the project
    /// picker dialog or through a saved address whose last path segment is the project name or
    /// GUID.
    /// </summary>
    public class ConnectionInfo2017 : ConnectionInfo, TFSLibrary2012.ITfsConnection2012
    {

        public ProjectProperty[] _projectProperties;
        public ConnectionInfo2017() { }

        public ConnectionInfo2017(string connectionString) : base(connectionString) { }

        public override TestManagementProject SelectedTestProject
        {
            get;
            protected set;
        }

        public override TeamProject SelectedTeamProject
        {
            get;
            protected set;
        }

        internal Microsoft.TeamFoundation.WorkItemTracking.Client.Project SelectedProject { get; set; }

        internal TfsTeamProjectCollection TfsTeamProjectCollection { get; set; }

        Microsoft.TeamFoundation.WorkItemTracking.Client.Project TFSLibrary2012.ITfsConnection2012.SelectedProject => SelectedProject;
        TfsTeamProjectCollection TFSLibrary2012.ITfsConnection2012.TfsTeamProjectCollection => TfsTeamProjectCollection;

        public override string ConnectionString { get; set; }

        /// <summary>
        /// Saved addresses are kept percent-escaped, so callers that parse or connect should use
        /// this form; null or empty is passed through unchanged.
        /// </summary>
        public override string DecodedConnectionString
        {
            get
            {
                if (string.IsNullOrEmpty(this.ConnectionString))
                {
                    return this.ConnectionString;
                }

                return Uri.UnescapeDataString(ConnectionString);
            }
        }

        public override System.Xml.Schema.XmlSchema Schema { get; set; }

        public override Schema EvlenoSchema { get; set; }

        public override ConnectionState State { get; protected set; }

        public override List<UserIdentity> SelectedProjectUsers { get; set; }

        public override List<string> SelectedProjectIterations { get; set; }

        public override List<string> SelectedProjectAreaPaths { get; set; }

        public override List<string> WorkItemTypes { get; protected set; }

        public override XDocument QueryHierarchyXml { get; set; }

        public override string ProcessTemplateName { get; protected set; }

        protected override TeamProject CreateTeamProject(object project)
        {
            return new TeamProject2017(this, project as Microsoft.TeamFoundation.WorkItemTracking.Client.Project);
        }

        protected override TestManagementProject CreateTestManagementProject()
        {
            return new TestManagementProject2017(this);
        }
        public override bool StartWorkItemCaching()
        {
            this._cahching = true;
            return true;
        }

        public override bool TerminateWorkItemCahching()
        {
            this._cahching = false;
            return true;
        }

        /// <summary>
        /// Opens connection to TFS. If not previously connected, then user will be asked with logon dialog.
        /// </summary>
        /// <exception cref="System.Security.SecurityException">
        /// The user cancelled a logon dialog. Or any trial of connection failed.
        /// </exception>
        public override ConnectionState Open(string connectionString = null, bool isWorkItemStoreRefresh = false, object smartOfficeOperation = null)
        {
            // Serializes concurrent opens on the same instance so State, TfsTeamProjectCollection
            // and the selected project are replaced together.
            lock (this)
            {
                long timeTelemetry = LoggingHelper.LogOperationStart(this.GetType(), "ConnectionOpen");
                try
                {
                    bool connectResult = false;
                    // The picker dialog is shown only when neither an argument nor a saved address
                    // exists; otherwise the saved address fills in a missing argument.
                    if (string.IsNullOrEmpty(connectionString) && string.IsNullOrEmpty(this.DecodedConnectionString))
                    {
                        connectResult = this.ConnectToTfs(smartOfficeOperation);
                        LoggingHelper.Log(this.GetType(), "connectToTfs :" + connectResult);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(connectionString))
                        {
                            connectionString = this.DecodedConnectionString;
                        }

                        connectResult = this.ConnectToTfs(connectionString, isWorkItemStoreRefresh, null);
                    }

                    this.State = connectResult ? ConnectionState.Open : ConnectionState.Failed;

                    // Runs even when the connection failed; LoadProjectProperties returns early
                    // for a Failed state.
                    LoadProjectProperties();
                }
                catch (TeamFoundationServiceUnavailableException ex)
                {
                    LoggingHelper.LogException(this.GetType(), ex);
                    // Service-unavailable errors are rethrown as the add-in's own exception type,
                    // and State is left as it was before this call.
                    throw new TFSServiceUnavailableException(ex);
                }
                catch (System.Security.SecurityException ex)
                {
                    LoggingHelper.LogException(this.GetType(), ex);
                    this.State = ConnectionState.Failed;
                    throw;
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(this.GetType(), ex);
                    this.State = ConnectionState.Failed;
                    throw;
                }
                catch
                {
                    LoggingHelper.LogDebug(this.GetType(), "Unknown Exception occurred in Open() method");
                }
                LoggingHelper.LogOperationEnd(this.GetType(), timeTelemetry, "ConnectionOpen");
                return this.State;
            }
        }

        /// <summary>
        /// Reconnects through Open when there is no collection or when forced; otherwise only
        /// re-authenticates the existing collection.
        /// </summary>
        public override bool RefreshConnection(bool forcefuly = false)
        {
            // Non-short-circuit OR: both operands are always evaluated, which is harmless here
            // because neither has side effects.
            if (this.TfsTeamProjectCollection == null | forcefuly)
            {
                this.State = ConnectionState.Failed;
                if (this.ConnectionString != null | forcefuly)
                {
                    // Reopens for the selected team when one is set, so the team selection
                    // survives the reconnect.
                    if (this.SelectedTeam != null)
                    {
                        Guid id = this.SelectedTeam.Id;
                        this.Open(id, null, forcefuly, null);
                    }
                    else
                    {
                        this.Open(null, forcefuly, null);
                    }
                }

                return this.State == ConnectionState.Open;
            }

            try
            {
                TfsTeamProjectCollection.Authenticate();
                this.State = ConnectionState.Open;
            }
            catch (System.Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
                this.State = ConnectionState.Failed;
                throw new TFSServiceUnavailableException(ex);
            }

            return this.State == ConnectionState.Open;
        }

        /// <summary>
        /// Adds a work item to the cache only while caching is on; an id already cached keeps its
        /// first wrapper and is not replaced.
        /// </summary>
        private void CacheWorkItem(WorkItem workItem)
        {
            if (!this._cahching || workItem == null)
            {
                return;
            }

            WorkItemWrapper cachedWorkItem;

            int workItemId = workItem.Id;
            if (!_workItems.TryGetValue(workItemId, out cachedWorkItem))
            {
                _workItems[workItemId] = new WorkItemWrapper2017(workItem, this.SelectedTeamProject);
            }
        }

        /// <summary>
        /// Connects to the selected TFS server.
        /// </summary>
        protected override bool ConnectToTfs(object smartOfficeOperation = null)
        {
            TeamProjectPicker tfsPp;
            long timeTelemetry = LoggingHelper.LogOperationStart(this.GetType(), "ConnectToTFS");

            try
            {
                TfsTeamProjectCollection tfs = null;

                // For the hosted service the collection is authenticated before the picker opens,
                // so the picker starts on that collection instead of prompting for a server.
                if (ConnectToVsts)
                {
                    tfs = new TfsTeamProjectCollection(VstsOrAzureDevOpsCollectionUrl, new VssClientCredentials());
                    tfs.Authenticate();
                }

                var credentialsProvider = new UICredentialsProvider();
                if (tfs != null)
                {
                    tfsPp = new TeamProjectPicker(TeamProjectPickerMode.SingleProject, false) { SelectedTeamProjectCollection = tfs };
                }
                else
                {
                    tfsPp = new TeamProjectPicker(TeamProjectPickerMode.SingleProject, false, credentialsProvider);
                }

                if (tfsPp.ShowDialog() == DialogResult.Cancel)
                {
                    return false;
                }

                long timeTelemetryAddin = LoggingHelper.TelemeteryLogOperationStart();

                // An empty identity name or a user rejected by IsValidUser ends the connect with
                // false before any state is changed.
                string uniqueName = tfsPp.SelectedTeamProjectCollection.AuthorizedIdentity.UniqueName;

                if (string.IsNullOrEmpty(uniqueName))
                {
                    return false;
                }

                if (!this.IsValidUser(uniqueName))
                {
                    return false;
                }

                TfsTeamProjectCollection newTFS = new TfsTeamProjectCollection(tfsPp.SelectedTeamProjectCollection.Uri,
                    tfsPp.SelectedTeamProjectCollection.Credentials);

                // Reading SelectedProjects can throw when nothing was chosen, so a throw is
                // treated the same as an empty selection.
                try
                {
                    int selectedProjectCount = tfsPp.SelectedProjects.Length;
                }
                catch
                {
                    return false;
                }

                if (tfsPp.SelectedProjects == null || tfsPp.SelectedProjects.Length == 0)
                {
                    return false;
                }

                newTFS.EnsureAuthenticated();

                // The collection is assigned before Generate, which relies on it to build the team
                // and test projects.
                TfsTeamProjectCollection = newTFS;

                Generate(tfsPp, newTFS);
                // Generate sets TargetNameSpace to "<collection url>/<project guid>", and that
                // absolute URI becomes the saved address used for later direct connects.
                Uri targetNameSpaceURI = new Uri(this.TargetNameSpace);
                ConnectionString = targetNameSpaceURI.AbsoluteUri;

                List<dynamic> asyncParam = new List<dynamic>();
                asyncParam.Add(timeTelemetryAddin);
                asyncParam.Add(smartOfficeOperation);
                // Completion is reported on a separate thread with the telemetry start time and
                // the caller's operation, so the connect returns without waiting for it.
                Thread t = new Thread(MakingConenctionEnd);
                t.Start(asyncParam);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(ConnectionInfo), ex);
                // Failures are shown to the user and reported as false; the error is not thrown to
                // Open.
                MessageBox.Show(ex.Message, "SmartWord4DevOps", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            catch
            {
                LoggingHelper.LogDebug(this.GetType(), "Unknown Exception occurred in ConnectToTfs() Method");
                return false;
            }

            LoggingHelper.LogOperationEnd(this.GetType(), timeTelemetry, "ConnectToTFS");
            return true;
        }

        /// <summary>
        /// Connects to the TFS using a connection string.
        /// </summary>
        /// <param name="connectionString">String used for direct connection to Tfs TeamProject.</param>
        /// <param name="isWorkItemStoreRefresh">To refresh the Workitem store cache</param>
        protected override bool ConnectToTfs(string connectionString, bool isWorkItemStoreRefresh = false, object smartOfficeOperation = null)
        {
            var uri = new Uri(connectionString);

            var collectionUrlStr = connectionString.Substring(0, connectionString.LastIndexOf("/"));
            var projectName = uri.LocalPath.Substring(uri.LocalPath.LastIndexOf("/") + 1);

            TfsTeamProjectCollection tfs = null;

            try
            {
                tfs = TfsTeamProjectCollectionFactory.GetTeamProjectCollection(new Uri(collectionUrlStr),
                    new VssClientCredentials());
                tfs.Authenticate();

                var uniqueName = tfs.AuthorizedIdentity.UniqueName;

                if (string.IsNullOrEmpty(uniqueName))
                {
                    return false;
                }

                if (!this.IsValidUser(uniqueName))
                {
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
                // Connection and authentication errors propagate to Open, which sets State to
                // Failed and rethrows.
                throw;
            }
            catch
            {
                LoggingHelper.LogDebug(this.GetType(), "Unknown Exception occurred in ConnectToTfs() method");
            }

            long timeTelemetry = LoggingHelper.TelemeteryLogOperationStart();
            try
            {

                if (tfs != null)
                {
                    var workItemStore = (WorkItemStore)tfs.GetService(typeof(WorkItemStore));

                    if (isWorkItemStoreRefresh)
                    {
                        workItemStore.RefreshCache();
                    }

                    this.TargetNameSpace = connectionString;
                    TfsTeamProjectCollection = tfs;
                    ConnectionString = connectionString;

                    Project tfspj;

                    Guid guid;
                    // A GUID segment is looked up by GUID. A name segment is resolved and the
                    // saved address rewritten to the GUID form, so it remains valid after a
                    // project rename.
                    if (Guid.TryParse(projectName, out guid))
                    {
                        tfspj = workItemStore.Projects.Cast<Project>().FirstOrDefault(prj => prj.Guid.ToString() == projectName);
                    }
                    else
                    {
                        tfspj = workItemStore.Projects[projectName];

                        string projectId = tfspj.Guid.ToString();
                        string connectionString1 = collectionUrlStr + "/" + projectId;
                        ConnectionString = connectionString1;
                    }

                    this.SelectedProject = tfspj;
                    this.SelectedTeamProject = this.CreateTeamProject(tfspj);
                    this.SelectedTestProject = this.CreateTestManagementProject();


                    var wit = tfspj.WorkItemTypes;
                    this.WorkItemTypes =
                        wit.Cast<WorkItemType>()
                            .Select(workItemType => workItemType.Name)
                            .ToList();
                }
            }
            catch
            {
                LoggingHelper.LogDebug(this.GetType(), "Unknown Exception occurred in ConnectToTfs() method");
                return false;
            }

            List<dynamic> asyncParam = new List<dynamic>();
            asyncParam.Add(timeTelemetry);
            asyncParam.Add(smartOfficeOperation);
            Thread t = new Thread(MakingConenctionEnd);
            t.Start(asyncParam);

            return true;
        }

        protected override void LoadProjectProperties()
        {
            try
            {
                if (State == ConnectionState.Failed)
                {
                    return;
                }

                var commonStructureService = TfsTeamProjectCollection.GetService<ICommonStructureService>();

                if (SelectedProject == null)
                {
                    return;
                }

                string projectName, projectState;
                int os;
                commonStructureService.GetProjectProperties(SelectedProject.Uri.ToString(), out projectName, out projectState, out os, out this._projectProperties);

                if (this._projectProperties != null)
                {
                    // Reads the process template name from the project property named "Process
                    // Template"; it is null when that property is absent.
                    this.ProcessTemplateName = this._projectProperties.Where(pt => pt.Name == "Process Template")
                        .Select(pt => pt.Value).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
            }
            catch
            {
                LoggingHelper.LogDebug(this.GetType(), "Unknown Exception occurred in LoadProjectProperties() method");
            }
        }

        private void Generate(TeamProjectPicker tfsPp, TfsTeamProjectCollection tfs)
        {


            long timeTelemetry = LoggingHelper.LogOperationStart(this.GetType(), "Generate");
            var url = tfs.Uri.ToString();
            var workItemStore = tfs.GetService<WorkItemStore>();
            var projectName = tfsPp.SelectedProjects[0].Name;
            Microsoft.TeamFoundation.WorkItemTracking.Client.Project project = workItemStore.Projects[projectName];

            var projectId = project.Guid.ToString();
            var connectionString = url + "/" + projectId;

            try
            {
                // Projects[projectName] is read before this check, so an unknown name throws there
                // and reaches the catch below rather than this log.
                if (!workItemStore.Projects.Contains(projectName))
                {
                    LoggingHelper.LogError(this.GetType(), "Project \"" + projectName + "\" does not exists in WorkI-tem Store,\nIf Visual Studio 2012 exists on this machine then make sure that its Service Pack is installed.");
                }
                else
                {
                    this.SelectedProject = project;
                    this.SelectedTeamProject = this.CreateTeamProject(project);
                    this.SelectedTestProject = this.CreateTestManagementProject();

                    var wit = project.WorkItemTypes;
                    this.WorkItemTypes =
                        wit.Cast<WorkItemType>()
                            .Select(workItemType => workItemType.Name)
                            .ToList();
                    this.TargetNameSpace = connectionString;
                }

            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
                // Rethrown as a plain Exception carrying only the message; the original type and
                // stack trace are lost.
                throw new System.Exception(ex.Message);
            }
            LoggingHelper.LogOperationEnd(this.GetType(), timeTelemetry, "Generate");
        }

        public override ConnectionState Close()
        {
            // Closing only marks the state Failed; the collection and the selected project are
            // kept, so a refresh can reopen them.
            this.State = ConnectionState.Failed;
            return this.State;
        }

        public override ProjectInfo GetProjectInfo()
        {
            try
            {
                if (string.IsNullOrEmpty(this.ConnectionString))
                {
                    return null;
                }

                var userName = string.Empty;
                var projectName = string.Empty;

                if (State == ConnectionState.Failed || this.TfsTeamProjectCollection == null)
                {
                    // With no live connection the project name is taken after the last backslash;
                    // a saved address with no backslash yields the whole string.
                    var indexofBackSlash = this.ConnectionString.LastIndexOf("\\", StringComparison.Ordinal);

                    if (this.ConnectionString.Length > indexofBackSlash + 1)
                    {
                        projectName = this.ConnectionString.Substring(indexofBackSlash + 1);
                    }
                }
                else
                {
                    userName = TfsTeamProjectCollection.AuthorizedIdentity.DisplayName;
                    projectName = this.SelectedProject.Name;
                }

                return new ProjectInfo(
                    this.ConnectionString,
                    projectName,
                    this.State,
                    userName,
                    this.ProcessTemplateName,
                    this.SelectedTeamProject != null ? this.SelectedTeamProject.ProjectCollectionName : string.Empty,
                    this.SelectedTeamProject != null ? this.SelectedTeamProject.ServerName : string.Empty);
            }
            catch (System.Exception ex)
            {
                return null;
            }
        }

        public override System.Net.ICredentials GetCredentials()
        {
            return this.TfsTeamProjectCollection.Credentials;
        }

        public override string GetConnectedUniqueUsername()
        {
            try
            {
                if (string.IsNullOrEmpty(this.ConnectionString))
                {
                    return null;
                }

                // Returns null when no address is saved and an empty string when an address exists
                // but is not connected.
                if (State == ConnectionState.Failed || this.TfsTeamProjectCollection == null)
                {
                    return string.Empty;
                }

                return TfsTeamProjectCollection.AuthorizedIdentity.UniqueName;
            }
            catch (System.Exception ex)
            {
                return string.Empty;
            }
        }

      
    }
}
