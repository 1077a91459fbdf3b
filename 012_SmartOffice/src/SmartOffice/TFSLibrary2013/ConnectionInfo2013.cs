#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;
using Logging = EVLENO.Utility.LoggingHelper;
using ProjectInfo = SmartOffice.TFSLibrary.ProjectInfo;

#endregion

namespace SmartOffice.TFSLibrary2013
{
    /// <summary>
    /// An Instance of ConnectionInfo will represent VSTS data populated in ST window in MS Word.
    /// This instance can be mapped to only create single connection.
    /// ConnectionInfo type will have following characteristics
    /// 1. Expose required tfs driven information
    /// to host conventional way (Collection of LinkTo's, Active TFS
    /// connection and credentials etc).
    /// 2. Host should be able to decorate Bookmarks in heavy document,
    /// using any of the methodologies available in VSTO word object model.
    /// 3. Host should be able to host TFS driven UI over bookmarks or anywhere
    /// in document (Example: Linkto's and Report)
    /// 4. Should be able to maintain active TFS connection information
    /// 5. LinkTo Collection
    /// 6. Selected Tfs project Information with collection i.e. short description of
    /// selected local workspace
    /// 7. Raise Error and save events via delegates
    /// 8. Connect command (Invocation of may lead to TFS project selection)
    /// </summary>
    public class ConnectionInfo2013 : ConnectionInfo, TFSLibrary2012.ITfsConnection2012
    {
        #region Data Field

        /// <summary>
        /// Collection of project properities - Lazy Loading
        /// </summary>
        public ProjectProperty[] _projectProperties;

        #endregion
        #region Constructors

        /// <summary>
        /// Default constructor of connection info.
        /// </summary>
        public ConnectionInfo2013()
        {
        }

        /// <summary>
        /// Constructor of Connected info presseving TFS connection.
        /// </summary>
        /// <param name="connectionString"></param>
        public ConnectionInfo2013(string connectionString)
            : base(connectionString)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Selected Test project from collection.
        /// </summary>
        public override TestManagementProject SelectedTestProject { get; protected set; }
        /// <summary>
        /// Selected team project from collection.
        /// </summary>
        public override TeamProject SelectedTeamProject { get; protected set; }

        /// <summary>
        /// TFS Project in current object instance.
        /// </summary>
        internal Project SelectedProject { get; set; }
        
        /// <summary>
        /// Provide Active TFS connection in current connection instance.
        /// </summary>
        internal TfsTeamProjectCollection TfsTeamProjectCollection { get; set; }

        Project TFSLibrary2012.ITfsConnection2012.SelectedProject => SelectedProject;
        TfsTeamProjectCollection TFSLibrary2012.ITfsConnection2012.TfsTeamProjectCollection => TfsTeamProjectCollection;

        /// <summary>
        /// Encoded Connection string of the current object instance.
        /// </summary>
        public override string ConnectionString { get; set; }

        /// <summary>
        /// Plain Connection string of the current object instance.
        /// </summary>
        public override string DecodedConnectionString
        {
            get
            {
                // Null or empty is returned unchanged, so callers can rely on the empty check
                // here; otherwise percent-escapes are undone, so "%20" comes back as a space.
                return string.IsNullOrEmpty(ConnectionString) ?
                    ConnectionString : Uri.UnescapeDataString(ConnectionString);
            }
        }

        /// <summary>
        /// Xml schema object instance of the object.
        /// </summary>
        public override System.Xml.Schema.XmlSchema Schema { get; set; }
        public override EVLENO.XSD.Schema EvlenoSchema { get; set; }

        /// <summary>
        /// Connection $status.
        /// </summary>
        public override ConnectionState State { get; protected set; }

        /// <summary>
        /// Users assoicated with selected project folder
        /// </summary>
        public override List<UserIdentity> SelectedProjectUsers { get; set; }

        /// <summary>
        /// Iterations with selected project folder
        /// </summary>
        public override List<string> SelectedProjectIterations { get; set; }

        /// <summary>
        /// Areas with selected project folder
        /// </summary>
        public override List<string> SelectedProjectAreaPaths { get; set; }

        /// <summary>
        /// Work-item types exists in selected project folder.
        /// </summary>
        public override List<string> WorkItemTypes { get; protected set; }        

        public override XDocument QueryHierarchyXml { get; set; }

        /// <summary>
        /// Process Template Name used to create team project
        /// </summary>
        public override string ProcessTemplateName { get; protected set; }
        #endregion

        #region Methods

        /// <summary>
        /// The argument arrives as object and is cast with "as", so anything that is not a
        /// work-item Project reaches TeamProject2013 as null.
        /// </summary>
        protected override TeamProject CreateTeamProject(object project)
        {
            return new TeamProject2013(this, project as Project);
        }

        protected override TestManagementProject CreateTestManagementProject()
        {
            return new TestManagementProject2013(this);
        }

        /// <summary>
        /// Only sets the flag that CacheWorkItem checks, and always reports success.
        /// </summary>
        public override bool StartWorkItemCaching()
        {
            _cahching = true;
            return true;
        }

        public override bool TerminateWorkItemCahching()
        {
            _cahching = false;
            return true;
        }

        #region Tfs Connection Info

        #region Open Connection
        #region Overloading
        /// <summary>
        /// Open existing connection or Launch TFS project picker for new collection.
        /// Eg. Start SmartOffice4DevOps and add existing tagged workitems.
        /// </summary>
        /// <param name="isWorkItemStoreRefresh">Update the work item store</param>
        /// <returns>The State of the collection.</returns>
        public override ConnectionState Open(string connectionString = null, bool isWorkItemStoreRefresh = false, object smartOfficeOperation = null)
        {
            // Locks on this instance, so concurrent Open calls on the same connection run one at a
            // time and State is never written by two of them at once.
            lock (this)
            {
                #region Variable Declaration

                var key = Logging.LogOperationStart(GetType(), "ConnectionOpen");

                #endregion

                try
                {
                    bool connectToTFS = false;

                    // With no connection string passed in or stored, the user is shown the project
                    // picker; otherwise the given or stored string is reopened without UI.
                    if (System.String.IsNullOrEmpty(connectionString) && System.String.IsNullOrEmpty(DecodedConnectionString))
                    {
                        connectToTFS = ConnectToTfs(smartOfficeOperation);
                        Logging.Log(GetType(), "connectToTfs :" + connectToTFS.ToString());

                    }
                    else
                    {
                        if (System.String.IsNullOrEmpty(connectionString))
                            connectionString = DecodedConnectionString;

                        connectToTFS = ConnectToTfs(connectionString, isWorkItemStoreRefresh);
                    }

                    // Properties load only after State is set, because LoadProjectProperties
                    // returns at once while State is Closed.
                    State = connectToTFS ? ConnectionState.Open : ConnectionState.Closed;
                    LoadProjectProperties();
                }
                catch (Microsoft.TeamFoundation.TeamFoundationServiceUnavailableException ex)
                {
                    Logging.LogException(GetType(), ex);
                    // A service-unavailable error is rethrown wrapped without setting State, so
                    // State keeps whatever value it held before this call.
                    throw new TFSServiceUnavailableException(ex);
                }
                catch (SecurityException ex)
                {
                    Logging.LogException(GetType(), ex);
                    State = ConnectionState.Closed;
                    throw;
                }
                catch (Exception ex)
                {
                    Logging.LogException(GetType(), ex);
                    State = ConnectionState.Closed;
                    throw;
                }
                catch
                {
                    // Reached only for non-CLS exceptions; these are swallowed, and Open returns
                    // the current State.
                    Logging.LogDebug(GetType(), "Unknown Exception occurred in Open() method");
                }

                Logging.LogOperationEnd(GetType(), key, "ConnectionOpen");

                return State;
            }
        }

        #endregion

        public override bool RefreshConnection(bool forcefuly = false)
        {
            // With no live collection, or when forced, the connection is rebuilt through Open
            // rather than re-authenticated.
            if (TfsTeamProjectCollection == null || forcefuly == true)
            {
                State = ConnectionState.Closed;
                #region Reset existing connection

                if (ConnectionString != null || forcefuly == true)
                {
                    if (SelectedTeam != null)
                    {
                        var guid = SelectedTeam.Id;
                        // The team id is passed as the connection string and the force flag goes
                        // to the third parameter, not to isWorkItemStoreRefresh.
                        Open(guid, null, forcefuly);
                    }
                    else
                        Open(null, forcefuly);
                }

                #endregion

                // Returns true only when Open leaves the connection Open; if nothing was reopened,
                // State stays Closed and the result is false.
                return State == ConnectionState.Open;
            }

            try
            {
                //this might throw exception
                TfsTeamProjectCollection.Authenticate();

                // Reaching this line means authentication succeeded, so the existing collection is
                // marked Open again.
                State = ConnectionState.Open;
            }
            catch (Exception ex)
            {
                Logging.LogException(GetType(), ex);
                State = ConnectionState.Closed;
                // Any authentication failure closes the connection and surfaces to callers as a
                // service-unavailable error.
                throw new TFSServiceUnavailableException(ex);
            }

            return State == ConnectionState.Open;
        }

        #endregion Open Connection
        /// <summary>
        /// Cache work item in memory.
        /// </summary>
        /// <param name="workItem">WorkItem instance to cache</param>
        private void CacheWorkItem(WorkItem workItem)
        {
            // Caching happens only between StartWorkItemCaching and TerminateWorkItemCahching, and
            // null work items are ignored.
            if (!_cahching) return;
            if (workItem == null) return;

            WorkItemWrapper temWorkItemWrapper;

            var caheWorkItemID = workItem.Id;

            // The first wrapper cached for an id is kept, and later calls with the same id leave
            // it unchanged.
            if (!_workItems.TryGetValue(caheWorkItemID, out temWorkItemWrapper))
            {
                _workItems[caheWorkItemID] = new WorkItemWrapper2013(workItem, SelectedTeamProject);
            }
        }
        /// <summary>
        /// Connect to a Team Foundation Server. Used when no connection to TFS is Available.
        /// </summary>
        /// <returns>True if the connection was made, otherwise false</returns>
        protected override bool ConnectToTfs(object smartOfficeOperation = null)
        {
            //Open a new connection
            var key = Logging.LogOperationStart(GetType(), "ConnectToTFS");
            try
            {
                var tfsPp = new TeamProjectPicker(TeamProjectPickerMode.SingleProject, false, new UICredentialsProvider());

                // Cancelling the picker returns false before any state changes, so the previous
                // connection fields stay intact.
                if (tfsPp.ShowDialog() == DialogResult.Cancel)
                {
                    return false;
                }

                long connectionStart = Logging.TelemeteryLogOperationStart();

                var tfs = tfsPp.SelectedTeamProjectCollection;
                var connectedUserName = tfs.AuthorizedIdentity.UniqueName;
                // An empty identity name, or one that IsValidUser rejects, ends the connect with
                // false before any connection field is assigned.
                if (string.IsNullOrEmpty(connectedUserName)) return false;

                if (!IsValidUser(connectedUserName))
                {
                    return false;
                }

                // now make a copy of the tfs connection, using the alternate credentials
                var tfsCopy = new TfsTeamProjectCollection(tfs.Uri, tfs.Credentials);

                try
                {
                    // Reading the length only tests whether SelectedProjects can be read; any
                    // exception here is treated as no selection.
                    var tempCount = tfsPp.SelectedProjects.Length;
                }
                catch
                {
                    return false;
                }

                if (tfsPp.SelectedProjects == null || tfsPp.SelectedProjects.Length == 0)
                {
                    return false;
                }

                // Authentication runs before the copy is stored, so a failure drops into the catch
                // and leaves TfsTeamProjectCollection unchanged.
                tfsCopy.EnsureAuthenticated();

                TfsTeamProjectCollection = tfsCopy;

                // generate namespace
                Generate(tfsPp, tfsCopy);

                // TargetNameSpace is set by Generate; if the project was missing there it keeps
                // its old value, and new Uri throws on null or relative text.
                var absoluteUri = new Uri(TargetNameSpace);

                // The connection string is stored in absolute URI form, with characters escaped,
                // which DecodedConnectionString later reverses.
                ConnectionString = absoluteUri.AbsoluteUri;
                var queryParams = new List<object>();
                queryParams.Add(connectionStart);
                queryParams.Add(smartOfficeOperation);

                // The finishing step runs on its own thread and receives the start timestamp and
                // the operation object as a two-item list, in that order.
                var t1 = new System.Threading.Thread(MakingConenctionEnd);
                t1.Start(queryParams);
            }
            catch (Exception ex)
            {
                Logging.LogException(typeof(ConnectionInfo), ex);
                // Errors are shown to the user and reported as false rather than rethrown, so Open
                // sees only a failed connect.
                MessageBox.Show(ex.Message, "SmartWord4DevOps", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            catch
            {
                Logging.LogDebug(GetType(), "Unknown Exception occurred in ConnectToTfs() method");
                return false;
            }

            Logging.LogOperationEnd(GetType(), key, "ConnectToTFS");

            return true;
        }

        protected override bool ConnectToTfs(string connectionString, bool isWorkItemStoreRefresh = false, Object smartOfficeOperation = null)
        {
            var tfsPpUri = new Uri(connectionString);
            var collectionUri = connectionString.Substring(0, connectionString.LastIndexOf("/"));
            var projectPath = tfsPpUri.LocalPath;
            var strPN = projectPath.Substring(projectPath.LastIndexOf("/") + 1);

            TfsTeamProjectCollection tfs = null;
            try
            {
                tfs = TfsTeamProjectCollectionFactory.GetTeamProjectCollection(new Uri(collectionUri), new UICredentialsProvider());
                tfs.EnsureAuthenticated();

                var connectedUserName = tfs.AuthorizedIdentity.UniqueName;
                if (string.IsNullOrEmpty(connectedUserName)) return false;

                if (!IsValidUser(connectedUserName))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logging.LogException(GetType(), ex);
                throw;
            }
            catch
            {
                Logging.LogDebug(GetType(), "Unknown Exception occurred in ConnectToTfs() method");
            }

            long connectionStart = Logging.TelemeteryLogOperationStart();
            try
            {

                if (tfs != null)
                {
                    var workItemStore = tfs.GetService<WorkItemStore>();
                    if (isWorkItemStoreRefresh)
                    {
                        //This will reload all existing cached Projects in Team Foundation Server.
                        workItemStore.RefreshCache();
                    }
                    
                    // Connection fields are written one by one before the project is resolved, so
                    // a failure further on leaves them partly updated while false is returned.
                    TargetNameSpace = connectionString;
                    TfsTeamProjectCollection = tfs;
                    ConnectionString = connectionString;
                    Project projectToSelect;
                    Guid projGuid;
                    if (Guid.TryParse(strPN, out projGuid))
                    {
                        // The stored last segment may be a GUID, so it is matched against each
                        // project's Guid string; if nothing matches, projectToSelect is null and
                        // the type lookup below fails.
                        projectToSelect = workItemStore.Projects.Cast<Project>().FirstOrDefault(prj => prj.Guid == strPN);
                    }
                    else
                    {
                        //as we dont have guid, we need the pName to fet the collection uri
                        projectToSelect = workItemStore.Projects[strPN];
                        //now that we have the project, we can construct the uri using the Guid
                        var strGUID = projectToSelect.Guid;
                        // A name-based string is rewritten into collection URI plus project GUID,
                        // e.g. "…/Coll/Proj" becomes "…/Coll/{guid}", so the stored string no
                        // longer depends on the project name.
                        var connectionUriString = collectionUri + "/" + strGUID;
                        ConnectionString = connectionUriString;

                    }

                    SelectedProject = projectToSelect;
                    SelectedTeamProject = CreateTeamProject(projectToSelect);

                    SelectedTestProject = CreateTestManagementProject();

                    var workItemTypeCollection = projectToSelect.WorkItemTypes;
                    WorkItemTypes = workItemTypeCollection.Cast<WorkItemType>().Select(workItemType => workItemType.Name).ToList();
                }
            }
            catch
            {
                Logging.LogDebug(GetType(), "Unknown Exception occurred in ConnectToTfs() method");
                return false;
            }

            var queryParams = new List<object>();
            queryParams.Add(connectionStart);
            queryParams.Add(smartOfficeOperation);

            var t1 = new System.Threading.Thread(MakingConenctionEnd);
            t1.Start(queryParams);

            return true;
        }


        protected override void LoadProjectProperties()
        {
            try
            {
                if (State == ConnectionState.Closed)
                    return;

                // The service is fetched before the project check, so a null collection while
                // State is not Closed throws into the catch below.
                var commonStructService = TfsTeamProjectCollection.GetService<ICommonStructureService>();
                if (SelectedProject == null)
                    return;

                String projUri;
                String projName;
                Int32 processId;
                commonStructService.GetProjectProperties(SelectedProject.Uri.ToString(), out projUri, out projName,
                                                         out processId, out _projectProperties);

                if (_projectProperties != null)
                {
                    // Takes the first property named "Process Template"; if none exists,
                    // ProcessTemplateName becomes null.
                    ProcessTemplateName = _projectProperties.Where(pt => pt.Name == "Process Template").Select(pt => pt.Value).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                Logging.LogException(GetType(), ex);
            }
            catch
            {
                Logging.LogDebug(GetType(), "Unknown Exception occurred in Open() method");
            }
        }

        /// <summary>
        /// Create TFS name space for given setting.
        /// </summary>
        /// <param name="tfsPp"></param>
        /// <param name="tfs"></param>
        private void Generate(TeamProjectPicker tfsPp, TfsTeamProjectCollection tfs)
        {
            var key = Logging.LogOperationStart(GetType(), "Generate");

            var uriString = tfs.Uri.ToString();
            var workItemStore = tfs.GetService<WorkItemStore>();
            // Only the first picked project is used; the picker was opened in single-project mode.
            var projectName = tfsPp.SelectedProjects[0].Name;
            //make sure none of the navigation characters are included in this name. by the time we get here no exceptions were seen
            var project = workItemStore.Projects[projectName];
            var strGUID = project.Guid;
            var connectionUriString = uriString + "/" + strGUID;

            try
            {
                if (!workItemStore.Projects.Contains(projectName))
                {
                    Logging.LogError(GetType(), "Project \"" + projectName + "\" does not exists in WorkI-tem Store,\nIf Visual Studio 2012 exists on this machine then make sure that its Service Pack is installed.");
                }
                else
                {
                    SelectedProject = project;
                    SelectedTeamProject = CreateTeamProject(project);
                    SelectedTestProject = CreateTestManagementProject();

                    var workItemTypeCollection = project.WorkItemTypes;
                    WorkItemTypes = workItemTypeCollection.Cast<WorkItemType>().Select(workItemType => workItemType.Name).ToList();

                    TargetNameSpace = connectionUriString;
                }
            }
            catch (Exception ex)
            {
                Logging.LogException(GetType(), ex);
                // The rethrow keeps only the message, so the original exception type and stack
                // trace are lost.
                throw new Exception(ex.Message);
            }

            Logging.LogOperationEnd(GetType(), key, "Generate");
        }

        #endregion

        #region Close Connection
        /// <summary>
        /// Close the connection.
        /// </summary>
        /// <returns>Always returns Closed</returns>
        public override ConnectionState Close()
        {
            // Only State changes; the collection and project fields stay set, so RefreshConnection
            // can re-authenticate the existing collection.
            State = ConnectionState.Closed;
            return State;
        }

        #endregion

        #region Project Info

        /// <summary>
        /// Provides project information of ActiveTfsCollection.
        /// </summary>
        /// <returns>Project information tuple</returns>
        public override ProjectInfo GetProjectInfo()
        {
            try
            {
                if (string.IsNullOrEmpty(ConnectionString)) return null;

                var displayName = String.Empty;
                var projectName = String.Empty;

                if (State == ConnectionState.Closed ||
                    TfsTeamProjectCollection == null)
                {
                    // When offline, the project name is guessed as the text after the last
                    // backslash, and the whole string is used when there is none.
                    var index = ConnectionString.LastIndexOf(@"\", StringComparison.Ordinal);
                    if (ConnectionString.Length > index + 1)
                    {
                        projectName = ConnectionString.Substring(index + 1);
                    }
                }
                else
                {
                    displayName = TfsTeamProjectCollection.AuthorizedIdentity.DisplayName;
                    projectName = SelectedProject.Name;
                }

                return new ProjectInfo(ConnectionString
                    , projectName
                    , State
                    , displayName
                    , ProcessTemplateName
                    , SelectedTeamProject != null ? SelectedTeamProject.ProjectCollectionName : String.Empty
                    , SelectedTeamProject != null ? SelectedTeamProject.ServerName : String.Empty);
            }
            catch
            {
                // Any failure, such as SelectedProject being null while the connection is open,
                // gives a null result.
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Provide Credentails of the connected User
        /// </summary>
        /// <returns>Credentials of the active collection</returns>
        public override System.Net.ICredentials GetCredentials()
        {
            // Throws NullReferenceException when no collection has been connected.
            return TfsTeamProjectCollection.Credentials;
        }

        #region Connected User Info

        public override string GetConnectedUniqueUsername()
        {
            try
            {
                if (string.IsNullOrEmpty(ConnectionString))
                    return null;

                if (State == ConnectionState.Closed ||
                    TfsTeamProjectCollection == null)
                {
                    // Null means no connection string is stored; an empty string means a stored
                    // but closed or unauthenticated connection.
                    return string.Empty;
                }
                                    
                return TfsTeamProjectCollection.AuthorizedIdentity.UniqueName;

            }
            catch
            {
                return string.Empty;
            }
        }
        #endregion
        #endregion




    }
}
