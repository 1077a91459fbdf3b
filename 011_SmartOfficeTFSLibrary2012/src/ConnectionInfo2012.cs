/*
 * Wraps a Team Foundation Server 2012 client connection to one team project. The connection is
 * opened either from a stored URI connection string or from the interactive project picker, and it
 * exposes the selected project, its work item types, the process template name and the user
 * identity. Open is the entry point: under a lock it picks one of the two ConnectToTfs paths, sets
 * State from the result and then calls LoadProjectProperties, which reads State, so that order
 * matters. Once the project is resolved, both connect paths fill TfsTeamProjectCollection,
 * SelectedProject, SelectedTeamProject, SelectedTestProject and WorkItemTypes, then pass the
 * telemetry ticks to MakingConenctionEnd on a new thread. RefreshConnection, GetProjectInfo and
 * GetConnectedUniqueUsername read this shared state afterwards, falling back to the connection
 * string text or to empty values when the connection is inactive. Work item wrappers are cached by
 * id only while caching is switched on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;
using EVLENO.Utility;
using EVLENO.XSD;
using ConnectionState = SmartOffice.TFSLibrary.ConnectionState;
using File = System.IO.File;
using ProjectInfo = SmartOffice.TFSLibrary.ProjectInfo;
using XmlSchema = System.Xml.Schema.XmlSchema;

namespace SmartOffice.TFSLibrary2012
{
    /// <summary>
    /// Encapsulates the connection information with Team Foundation Server for a particular project.
    /// </summary>
    public class ConnectionInfo2012 : ConnectionInfo, ITfsConnection2012
    {
        /// <summary>
        /// Store ProjectProperties
        /// </summary>
        public ProjectProperty[] _projectProperties = null;

        /// <summary>
        /// Initializes an instance of the ConnectionInfo class.
        /// </summary>
        public ConnectionInfo2012()
        {
        }

        /// <summary>
        /// Initializes an instance of the ConnectionInfo class with an uri based connection string, parsing this string if possible.
        /// </summary>
        /// <param name="connectionString">Connection string</param>
        public ConnectionInfo2012(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// Gets or sets Test Management project related to this connection.
        /// </summary>
        public override TestManagementProject SelectedTestProject{ get; protected set; }

        /// <summary>
        /// Gets TFS Project that relates to this connection.
        /// </summary>
        public override TeamProject SelectedTeamProject { get; protected set; }

        /// <summary>
        /// Gets or sets the current Project that has been selected.
        /// </summary>
        internal Project SelectedProject { get; set; }

        /// <summary>
        /// Gets or sets task-oriented interface which allows users to browse and select multiple Team Projects on one 
        /// or more Team Foundation Servers.
        /// </summary>
        internal TfsTeamProjectCollection TfsTeamProjectCollection { get; set; }

        /// <summary>
        /// Explicit interface members expose the internal SelectedProject and
        /// TfsTeamProjectCollection to callers that hold an ITfsConnection2012, without making them
        /// public on the class.
        /// </summary>
        Project ITfsConnection2012.SelectedProject => SelectedProject;
        TfsTeamProjectCollection ITfsConnection2012.TfsTeamProjectCollection => TfsTeamProjectCollection;

        /// <summary>
        /// Gets or sets the connection string.
        /// </summary>
        public override string ConnectionString {get;set;}

        /// <summary>
        /// Get the decoded ConnectionString
        /// </summary>
        public override string DecodedConnectionString
        {
            get
            {
                // A null or empty connection string is returned unchanged, so callers can test the
                // decoded value with string.IsNullOrEmpty just as they would the raw one.
                if (string.IsNullOrEmpty(ConnectionString))
                {
                    return ConnectionString;
                }
                else
                {
                    return Uri.UnescapeDataString(ConnectionString);
                }
            }
        }

        /// <summary>
        /// Gets or sets an XML Schema (XSD).
        /// </summary>
        public override XmlSchema Schema { get; set; }

        /// <summary>
        /// Gets or sets an XML Schema (XSD).
        /// </summary>
        public override Schema EvlenoSchema { get; set; }

        /// <summary>
        /// Gets or sets the current state of the connection.
        /// </summary>
        public override ConnectionState State { get; protected set; }

        /// <summary>
        /// Gets or sets current project membership list.
        /// </summary>
        public override List<UserIdentity> SelectedProjectUsers { get; set; }

        /// <summary>
        /// Gets or sets current project iteration paths list.
        /// </summary>
        public override List<string> SelectedProjectIterations { get; set; }

        /// <summary>
        /// Gets or sets current project AreasPath paths.
        /// </summary>
        public override List<string> SelectedProjectAreaPaths { get; set; }

        /// <summary>
        /// Gets WorkItem Type list for current project.
        /// </summary>
        public override List<string> WorkItemTypes { get; protected set; }

        /// <summary>
        /// Gets or sets query hierarchy structure.  Includes both personal and shared queries.
        /// </summary>
        public override XDocument QueryHierarchyXml { get; set; }

        /// <summary>
        /// Gets Process Template Name for current Project
        /// </summary>
        public override string ProcessTemplateName { get; protected set; }

        /// <summary>
        /// Creates the TFS Project used by the wrapper.
        /// </summary>
        /// <param name="project">The TFS project object.</param>
        /// <returns>Team Project with a filled TeamProject Object</returns>
        protected override TeamProject CreateTeamProject(object project)
        {
            // The argument is cast with as, so anything that is not a Project reaches
            // TeamProject2012 as null.
            return new TeamProject2012(this, project as Project);
        }

        protected override TestManagementProject CreateTestManagementProject()
        {
            // Both connect paths call this right after SelectedProject and SelectedTeamProject
            // have been assigned.
            return new TestManagementProject2012(this);
        }

        /// <summary>
        /// Method to start the Work Item Caching.
        /// </summary>
        /// <returns>true if fires SUCCESS</returns>
        public override bool StartWorkItemCaching()
        {
            // Sets the flag that CacheWorkItem checks; until this is called, CacheWorkItem returns
            // without storing anything.
            _cahching = true;
            return true;
        }

        /// <summary>
        /// Method to terminate the Work Item Caching.
        /// </summary>
        /// <returns>true if fires SUCCESS</returns>
        public override bool TerminateWorkItemCahching()
        {
            // Clearing the flag stops new entries but leaves wrappers already held in _workItems
            // in place.
            _cahching = false;
            return true;
        }
 
        /// <summary>
        /// Opens the connection using the attribute values or a connection string.
        /// </summary>
        /// <param name="connectionString">Connection String</param>
        /// <param name="isWorkItemStoreRefresh">IsWorkItemStoreRefresh</param>
        /// <param name="smartOfficeOperation">SmartOfficeOperation</param>
        /// <returns>The state of the connection after opening</returns>
        public override ConnectionState Open(string connectionString = null, bool isWorkItemStoreRefresh = false,
            object smartOfficeOperation=null)
        {
            // Locks on the instance so that concurrent Open calls on the same object run one at a
            // time.
            lock (this)
            {
                long cncOpenTicks = LoggingHelper.LogOperationStart(this.GetType(), "ConnectionOpen");
                try
                {
                    bool connectResult = false;
                    // The picker dialog is used only when neither the argument nor a stored
                    // connection string is available; otherwise the argument wins and the stored
                    // decoded string is the fallback.
                    if (string.IsNullOrEmpty(connectionString) && string.IsNullOrEmpty(DecodedConnectionString))
                    {
                        connectResult = ConnectToTfs(smartOfficeOperation);
                        LoggingHelper.Log(GetType(), "connectToTfs :" + connectResult);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(connectionString))
                        {
                            connectionString = DecodedConnectionString;
                        }

                        connectResult = ConnectToTfs(connectionString, isWorkItemStoreRefresh);
                    }

                    // State must be set before LoadProjectProperties, which returns at once when
                    // State is Inactive.
                    State = connectResult ? ConnectionState.Active : ConnectionState.Inactive;
                    LoadProjectProperties();
                }
                catch (TeamFoundationServiceUnavailableException tEx)
                {
                    LoggingHelper.LogException(this.GetType(), tEx);
                    // This case wraps the exception in TFSServiceUnavailableException and leaves
                    // State as it was, whereas the two cases below set Inactive before rethrowing.
                    throw new TFSServiceUnavailableException(tEx);
                }
                catch (SecurityException ex)
                {
                    LoggingHelper.LogException(this.GetType(), ex);
                    State = ConnectionState.Inactive;
                    throw;
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(this.GetType(), ex);
                    State = ConnectionState.Inactive;
                    throw ex;
                }
                catch
                {
                    LoggingHelper.LogDebug(this.GetType(), "Unknown Exception occurred in Open() method");
                }

                // The end marker is logged only on paths that do not throw.
                LoggingHelper.LogOperationEnd(this.GetType(), cncOpenTicks, "ConnectionOpen");
                return State;
            }
        }

        

        /// <summary>
        /// Refreshes the connection.
        /// </summary>
        /// <param name="forcefuly">if a force refresh is desired, ignoring caches/refresh permissions</param>
        /// <returns>true, if the connection was refreshed correctly</returns>
        public override bool RefreshConnection(bool forcefuly = false)
        {
            // With no collection yet, or when forced, the connection is rebuilt through Open
            // instead of just being re-authenticated.
            if (TfsTeamProjectCollection == null || forcefuly)
            {
                // State is cleared first, so if no Open is attempted because ConnectionString is
                // null, the method reports false.
                State = ConnectionState.Inactive;

                if (ConnectionString != null || forcefuly)
                {
                    if (SelectedTeam != null)
                    {
                        Guid teamProjCollectionGUID = SelectedTeam.Id;
                        // When a team is selected, the Open overload taking the team's Id Guid is
                        // called, with forcefuly passed through.
                        Open(teamProjCollectionGUID, null, forcefuly);
                    }
                    else
                    {
                        // Calls this class's Open with no connection string and with forcefuly as
                        // isWorkItemStoreRefresh. A forced refresh therefore also refreshes the
                        // work item store cache, and it connects through DecodedConnectionString
                        // or, if that is empty, through the picker dialog.
                        Open(null, forcefuly);
                    }
                }

                return State == ConnectionState.Active;
            }
            
            try
            {
                // An existing collection is only re-authenticated; any failure marks the
                // connection inactive and surfaces as TFSServiceUnavailableException.
                TfsTeamProjectCollection.Authenticate(); //should succeed    
                State = ConnectionState.Active;
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(this.GetType(), e);

                State = ConnectionState.Inactive;
                throw new TFSServiceUnavailableException(e);
            }

            return State == ConnectionState.Active;
        }


        /// <summary>
        /// Cahce a single Work Item
        /// </summary>
        /// <param name="workItem"></param>
        private void CacheWorkItem(WorkItem workItem)
        {
            // Nothing is cached unless StartWorkItemCaching has set the flag, and null items are
            // ignored.
            if (!_cahching || workItem == null)
                return;
            WorkItemWrapper wrapper;
            int wit = workItem.Id;
            // A duplicate id keeps the wrapper stored first; a later WorkItem object with the same
            // id is not wrapped again.
            if (!_workItems.TryGetValue(wit, out wrapper))
            {
                _workItems[wit] = new WorkItemWrapper2012(workItem, SelectedTeamProject);
            }
        }


        /// <summary>
        /// Connect to the TFS project using the Connect form.
        /// </summary>
        protected override bool ConnectToTfs(object smartOfficeOperation = null)
        {
            // Returns false on cancel, an empty or rejected user, no selected project, or any
            // exception; for an exception, its message is first shown in a message box.
            long cncTfsTicks = LoggingHelper.LogOperationStart(this.GetType(), "ConnectToTFS");
            try
            {

                // Single project mode with multi-select off, which matches Generate reading only
                // SelectedProjects[0].
                TeamProjectPicker tfsPp = new TeamProjectPicker(TeamProjectPickerMode.SingleProject, allowMultiSelect: false,
                    credentialsProvider: new UICredentialsProvider());
                if (tfsPp.ShowDialog() == DialogResult.Cancel)
                {
                    return false;
                }
                // The telemetry start is taken only after the dialog closes, so time spent in the
                // dialog is not counted.
                long telemetryTicks = LoggingHelper.TelemeteryLogOperationStart();

                string connectedUser = tfsPp.SelectedTeamProjectCollection.AuthorizedIdentity.UniqueName;
                if (string.IsNullOrEmpty(connectedUser))
                {
                    return false;
                }
                // IsValidUser is checked before any instance state changes, so a rejected user
                // leaves the previous connection untouched.
                if (!IsValidUser(connectedUser))
                    return false;
                // A fresh collection object is built from the picker's URI and credentials rather
                // than reusing the picker's own collection.
                TfsTeamProjectCollection tfs =
                    new TfsTeamProjectCollection(tfsPp.SelectedTeamProjectCollection.Uri,
                        tfsPp.SelectedTeamProjectCollection.Credentials);
                try
                {
                    // Reading SelectedProjects inside its own try turns any failure of that
                    // property into a plain false result.
                    int selectedCount = tfsPp.SelectedProjects.Length;
                } 
                catch
                {
                    LoggingHelper.LogDebug(this.GetType(), "Unknown Exception occurred in ConnectToTfs() method");
                    return false;
                }

                if (tfsPp.SelectedProjects == null || tfsPp.SelectedProjects.Length == 0)
                {
                    return false;
                }


                // Authentication runs before the swap, so a failure here leaves
                // TfsTeamProjectCollection unchanged.
                tfs.EnsureAuthenticated();
                var previousCollection = TfsTeamProjectCollection;
                // Generate needs the new collection in place; if Generate throws, the previous
                // collection is restored before the exception is rethrown.
                TfsTeamProjectCollection = tfs;

                try
                {
                    Generate(tfsPp, tfs);
                }
                catch
                {
                    TfsTeamProjectCollection = previousCollection;
                    throw;
                }

                // Generate sets TargetNameSpace to the collection URL, a slash and the project
                // Guid; normalizing it through Uri.AbsoluteUri gives the stored connection string.
                // If Generate did not find the project, TargetNameSpace keeps its earlier value.
                Uri targetNsUri = new Uri(TargetNameSpace);
                ConnectionString = targetNsUri.AbsoluteUri;

                // Thread.Start takes a single object, so the telemetry ticks and the operation are
                // packed into a list, in that order, for MakingConenctionEnd.
                List<object> lst = new List<object>();
                lst.Add(telemetryTicks);
                lst.Add(smartOfficeOperation);
                var mthread = new Thread(MakingConenctionEnd);
                mthread.Start(lst);
                  
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(ConnectionInfo), ex);
                // Errors here are shown to the user and reported as false rather than rethrown,
                // unlike in the string-based overload.
                MessageBox.Show(ex.Message, "SmartWord4DevOps",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
                return false;
            }
            catch
            {
                LoggingHelper.LogDebug(this.GetType(), "Unknown Exception occurred in ConnectToTfs() method");
                return false;
            }
            
            // Reached only when the connection succeeded.
            LoggingHelper.LogOperationEnd(this.GetType(), cncTfsTicks, "ConnectToTFS");
           
            return true;
        }

        /// <summary>
        /// Connect to TFS using the connection string.
        /// </summary>
        /// <param name="connectionString">Connection String</param>
        /// <param name="isWorkItemStoreRefresh">Whether the work item store cache is refreshed</param>
        /// <param name="smartOfficeOperation">SmartOffice Operation Object</param>
        /// <returns>true, if connection was established</returns>
        protected override bool ConnectToTfs(string connectionString, bool isWorkItemStoreRefresh = false,
            object smartOfficeOperation=null)
        {
            Uri uri = new Uri(connectionString);
            string teamCollectionUrl = connectionString.Substring(0, connectionString.LastIndexOf("/",System.StringComparison.Ordinal));
            string strPN = uri.LocalPath.Substring(uri.LocalPath.LastIndexOf("/",System.StringComparison.Ordinal) + 1);
            TfsTeamProjectCollection tfs = null;
            
            try
            {
                // The UI credentials provider lets the factory prompt the user for credentials
                // when needed.
                tfs = TfsTeamProjectCollectionFactory.GetTeamProjectCollection(new Uri(teamCollectionUrl),
                    new UICredentialsProvider());
                tfs.EnsureAuthenticated(); //should succeed    
                string connectedUser = tfs.AuthorizedIdentity.UniqueName;
                if (string.IsNullOrEmpty(connectedUser))
                {
                    return false;
                }
                // An empty or rejected user returns false before any instance state is changed.
                if (!IsValidUser(connectedUser))
                    return false;
            }
            catch (Exception ex) 
            {
                LoggingHelper.LogException(this.GetType(), ex);
                // Authentication errors propagate to Open, which logs them and either sets State
                // to Inactive or wraps a service-unavailable exception.
                throw;
            }
            catch
            {
                LoggingHelper.LogDebug(this.GetType(), "Unknown Exception occurred in ConnectToTfs() method");
            }

            long Ticks = LoggingHelper.TelemeteryLogOperationStart();
                
            try
            {
                if (tfs != null)
                {

                    WorkItemStore workItemstore = (WorkItemStore)tfs.GetService(typeof(WorkItemStore));

                    if (isWorkItemStoreRefresh)
                    {
                        // The work item store cache is refreshed only on request;
                        // RefreshConnection requests it through Open when forced.
                        workItemstore.RefreshCache();
                    }

                    // These three are assigned before the project lookup, so if the lookup below
                    // fails, the method returns false with them already updated.
                    TargetNameSpace = connectionString;
                    TfsTeamProjectCollection = tfs;
                    ConnectionString = connectionString;

                    Project prj;
                    Guid guid;
                    if (Guid.TryParse(strPN, out guid))
                    {
                        // A Guid segment is matched against each project's Guid string by plain
                        // string equality, and the connection string is kept as given.
                        prj = workItemstore.Projects.Cast<Project>().FirstOrDefault(p => p.Guid == strPN);
                    }
                    else
                    {
                        // A name is looked up through the store's indexer, and the connection
                        // string is rewritten as the collection URL, a slash and the project Guid,
                        // so later opens use the Guid form.
                        prj = workItemstore.Projects[strPN];
                        string projectId = prj.Guid;
                        string connectionStringWithProjectId = teamCollectionUrl + "/" + projectId;
                        this.ConnectionString = connectionStringWithProjectId;
                    }

                    // Same order as in Generate: the project and team project are set before the
                    // test management project is created.
                    this.SelectedProject = prj;
                    this.SelectedTeamProject = this.CreateTeamProject(prj);
                    this.SelectedTestProject = this.CreateTestManagementProject();

                    WorkItemTypeCollection workItemTypeCollection = prj.WorkItemTypes;

                    // WorkItemTypes holds only the type names, in the order the project's type
                    // collection enumerates them.
                    this.WorkItemTypes =
                        workItemTypeCollection.Cast<WorkItemType>().Select(
                            workItemType => workItemType.Name).ToList();
                    
                }
            }
            catch
            {
                // Any failure while resolving the project, including an unknown project name, is
                // logged and returns false.
                LoggingHelper.LogDebug(this.GetType(), "Unknown Exception occurred in ConnectToTfs() method");
                return false;
            }

            List<object> lst = new List<object>();
            lst.Add(Ticks);
            lst.Add(smartOfficeOperation);
            var mthread = new Thread(MakingConenctionEnd);
            mthread.Start(lst);
          
            return true;
        }

        /// <summary>
        /// Method to load the Project Properties
        /// </summary>
        protected override void LoadProjectProperties()
        {
            try
            {
                // Returns without querying when Inactive, which is why Open sets State first.
                if (this.State == ConnectionState.Inactive)
                    return;

                ICommonStructureService css =
                    TfsTeamProjectCollection.GetService<ICommonStructureService>();
                if (SelectedProject == null)
                    return;
                string strRefName;
                string strToken;
                int iTimestamp;
                // The service writes the property array straight into the public
                // _projectProperties field; the other outputs are discarded.
                css.GetProjectProperties
                    (SelectedProject.Uri.ToString(),
                        out strRefName,
                        out strToken,
                        out iTimestamp,
                        out _projectProperties);

                if (_projectProperties != null)
                {
                    // Takes the value of the first property named "Process Template", or null when
                    // none matches; if the array is null, the previous ProcessTemplateName is
                    // kept.
                    ProcessTemplateName =
                        _projectProperties.Where(pt => pt.Name == "Process Template")
                            .Select(pt =>
                            {
                                return pt.Value;
                            })
                            .FirstOrDefault();
                }
            }

            catch (Exception ex)
            {
                // Failures are logged and swallowed, so Open still returns the connection state
                // when properties cannot be read.
                LoggingHelper.LogException(this.GetType(), ex);
            }
            catch
            {
                LoggingHelper.LogDebug(this.GetType(), "Unknown Exception occurred in ConnectToTfs() method");
            }
        }
        /// <summary>
        /// Generated the configuration for a mapped TFS project.
        /// </summary>
        /// <param name="tfsPp">POject Picker Instance by TFS Client Dll</param>
        /// <param name="tfs">TFS Instance by TFS Client Dll</param>
        private void Generate(TeamProjectPicker tfsPp, TfsTeamProjectCollection tfs)
        {
            long Ticks = LoggingHelper.LogOperationStart(this.GetType(), "Generate");
            WorkItemStore workItemstore = tfs.GetService<WorkItemStore>();

            string collectionUrl = tfs.Uri.ToString();

            // Only the first selected project is used.
            string teamProjectFriendlyName = tfsPp.SelectedProjects[0].Name;

            Project prj = workItemstore.Projects[teamProjectFriendlyName];
            string projectId = prj.Guid;
            // The collection URL, a slash and the project Guid form the connection string later
            // stored via TargetNameSpace, identifying the project by Guid rather than by its name.
            string connectionStringWithProjectId = collectionUrl + "/" + projectId;

            try
            {
                // When the name is in the store, the selected project state is filled and
                // TargetNameSpace is set; otherwise only an error is logged and TargetNameSpace
                // keeps its previous value.
                if (workItemstore.Projects.Contains(teamProjectFriendlyName))
                {
                    SelectedProject = prj;
                   SelectedTeamProject = this.CreateTeamProject(prj);
                   SelectedTestProject = this.CreateTestManagementProject();
                   WorkItemTypeCollection workItemTypeCollection = prj.WorkItemTypes;

                   this.WorkItemTypes = workItemTypeCollection.Cast<WorkItemType>().Select(workItemType => workItemType.Name).ToList();

                   TargetNameSpace = connectionStringWithProjectId;
                }
                else
                {
                    LoggingHelper.LogError(this.GetType(), "Project \"" + teamProjectFriendlyName +
                                               "\" does not exists in WorkI-tem Store,\nIf Visual Studio 2012 exists on this machine then make sure that its Service Pack is installed.");
                }
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(this.GetType(), e);
                // The exception is rethrown as a plain Exception carrying only the message, which
                // ConnectToTfs catches, logs and shows to the user.
                throw new Exception(e.Message);
            }
            LoggingHelper.LogOperationEnd(this.GetType(), Ticks, "Generate");
        }

        /// <summary>
        /// Closes a connection.
        /// </summary>
        /// <returns>Returns the inactive connection state.</returns>
        public override ConnectionState Close()
        {
            //We simply make it inactive, TFS handles connections...
            State = ConnectionState.Inactive;
            // Only State changes; the collection and selected project remain, so a non-forced
            // RefreshConnection just re-authenticates the existing collection.
            return State;
        }

        /// <summary>
        /// Gets a wrapper with project and connection state information of the current connection object.
        /// </summary>
        /// <returns>The project info</returns>
        public override ProjectInfo GetProjectInfo()
        {
            try
            {
                // Without a connection string there is nothing to describe, so null is returned.
                if (string.IsNullOrEmpty(this.ConnectionString))
                {
                    return null;
                }

                string userName = string.Empty;
                string projectName =string.Empty;

                if (State == ConnectionState.Inactive
                    || TfsTeamProjectCollection == null)
                {
                    var startPoint = this.ConnectionString.LastIndexOf("\\", StringComparison.Ordinal);
                    if (this.ConnectionString.Length > startPoint + 1)
                    {
                        projectName = this.ConnectionString.Substring(startPoint + 1);
                    }
                }
                else
                {
                    // When active, the user and project name come from the live collection and
                    // SelectedProject.
                    userName = TfsTeamProjectCollection.AuthorizedIdentity.DisplayName;

                    projectName = SelectedProject.Name;
                }

                return new ProjectInfo(
                        ConnectionString,
                        projectName,
                        State,
                        userName,
                        this.ProcessTemplateName,
                        this.SelectedTeamProject != null ? this.SelectedTeamProject.ProjectCollectionName : string.Empty,
                        this.SelectedTeamProject != null ? this.SelectedTeamProject.ServerName : string.Empty);
            }
            catch
            {
                // Any failure, for example a null SelectedProject while active, yields null
                // instead of an exception.
                return null;
            }
        }

        /// <summary>
        /// Get credentials to connect
        /// </summary>
        /// <returns>ICredentials which contain information about User</returns>
        public override ICredentials GetCredentials()
        {
            // Requires a collection to have been set; the property is read directly from it.
            return TfsTeamProjectCollection.Credentials;
        }

        /// <summary>
        /// Returns null when there is no connection string, and an empty string when inactive, when
        /// there is no collection, or on any failure. Otherwise it returns the authorized
        /// identity's unique name.
        /// </summary>
        public override string GetConnectedUniqueUsername()
        {
            try
            {
                if (string.IsNullOrEmpty(this.ConnectionString))
                {
                    return null;
                }
                
                if (State == ConnectionState.Inactive
                    || TfsTeamProjectCollection == null)
                {
                     return string.Empty;
                }
                else
                {
                    return TfsTeamProjectCollection.AuthorizedIdentity.UniqueName;
                }
            }
            catch
            {
                return string.Empty;
            }
        }

    }
}
