using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Runtime.Remoting.Contexts;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.Schema;
using EVLENO.Utility;


namespace SmartOffice.TFSLibrary
{
    /// <summary>
    /// Base for a server connection. It keeps the connection state, the cached project info and a
    /// work-item cache, and reads its limits from app settings.
    /// </summary>
    public abstract class ConnectionInfo
    {
        protected internal const string OutputSchemaName = "GeneratedSchema";
        private System.Runtime.Remoting.Contexts.Context _context;
        protected Dictionary<int, WorkItemWrapper> _workItems = new Dictionary<int, WorkItemWrapper>();
        protected bool _cahching;
        protected int WiLimit;

        protected ConnectionInfo()
        {

            State = ConnectionState.Closed;
            // TryParse leaves WiLimit at 0 when "WILimit" is missing or not an integer.
            int.TryParse(ConfigurationManager.AppSettings.Get("WILimit"), out WiLimit);
        }

        /// <summary>
        /// Chains to the parameterless constructor, so State and WiLimit are set before the
        /// connection string is stored.
        /// </summary>
        protected ConnectionInfo(string connectionString) : this()
        {
            ConnectionString = connectionString;
        }
        public abstract bool StartWorkItemCaching();
        public abstract bool TerminateWorkItemCahching();
        public abstract ConnectionState Open(string connectionString = null, bool isWorkItemStoreRefresh = false, object smartOfficeOperation = null);
        public abstract bool RefreshConnection(bool forcefuly = false);
        protected abstract bool ConnectToTfs(object smartOfficeOperation = null);
        protected abstract bool ConnectToTfs(string connectionString,
            bool isWorkItemStoreRefresh = false,
            /*Added for FORM Caching-When create For the first tTime*/
            object smartOfficeOperation = null);
        protected abstract TeamProject CreateTeamProject(object project);
        protected abstract TestManagementProject CreateTestManagementProject();

        protected abstract void LoadProjectProperties();
        public abstract ConnectionState Close();
        public abstract ProjectInfo GetProjectInfo();
        /// <summary>
        /// This function is added as currently this is used in the Backgroun caching Project in the TFSQueryMaanger for the AdHoc Queries
        /// </summary>
        /// <returns></returns>
        public abstract ICredentials GetCredentials();
        public abstract string GetConnectedUniqueUsername();

        public string TargetNameSpace { get; set; }

        public bool ConnectToVsts
        {
            get
            {
                Boolean connectToVsts;
                // A missing or unparsable setting yields false.
                Boolean.TryParse(ConfigurationManager.AppSettings.Get("ConnectToVSTSOrAzureDevOps"), out connectToVsts);
                return connectToVsts;
            }
        }
        public Uri VstsOrAzureDevOpsCollectionUrl
        {
            get
            {
                // The Uri constructor throws when the setting is missing or is not an absolute
                // URI.
                return new Uri(ConfigurationManager.AppSettings.Get("VSTSOrAzureDevOpsCollectionUrl"));
            }
        }

        /// <summary>
        /// This function Will trigger the Handler And Will Check for the Valdiation For Specific Task List item
        /// This Function Will Be called when TEam Project is Connected
        /// </summary>
        /// <returns></returns>
        public event LicenseValidation ValidLicense;
        public delegate bool LicenseValidation(string userName);

        /// <summary>
        /// Will Return the Specific License Type Information from 
        /// </summary>
        /// <returns>True If Mean the User is Valid User else will return false</returns>
        protected virtual bool IsValidUser(string username)
        {
            // Copies the handler to a local, so an unsubscribe between the null check and the call
            // cannot cause a null invocation.
            var objData = this.ValidLicense;
            if (objData != null)
            {
                return objData(username);
            }

            // With no subscriber, every user is reported as not valid.
            return false;
        }

        /// <summary>
        /// Holds the projects information
        /// </summary>
        private ProjectInfo _projectInformation;

        /// <summary>
        /// Project Information Will be available to Plugins as well so for that priject information
        /// Will be loaded based on Check for the Operattion
        /// </summary>
        public ProjectInfo ProjectInformation
        {
            get
            {
                // Loaded lazily. While GetProjectInfo returns null, every read calls it again, and
                // setting null forces a reload.
                if (_projectInformation == null)
                {
                    _projectInformation = GetProjectInfo();
                }

                return _projectInformation;
            }
            set { _projectInformation = value; }
        }

        public virtual TeamProject SelectedTeamProject { get; protected set; }

        public virtual TfsTeam SelectedTeam { get; protected set; }

        /// <summary>
        /// Gets the Test Management Project currently Connected
        /// </summary>
        public virtual TestManagementProject SelectedTestProject { get; protected set; }

        public virtual string ConnectionString { get; set; }

        public virtual string DecodedConnectionString
        {
            get
            {
                // Null or empty is returned as is. Otherwise percent escapes are decoded, e.g.
                // "a%20b" becomes "a b".
                return string.IsNullOrEmpty(ConnectionString)
                           ? ConnectionString
                           : Uri.UnescapeDataString(ConnectionString);
            }
        }

        public virtual XmlSchema Schema { get; set; }

        public virtual EVLENO.XSD.Schema EvlenoSchema { get; set; }

        public virtual ConnectionState State { get; protected set; }

        public virtual List<UserIdentity> SelectedProjectUsers { get; set; }

        public virtual List<string> SelectedProjectIterations { get; set; }

        public virtual List<string> SelectedProjectAreaPaths { get; set; }

        public virtual List<string> WorkItemTypes { get; protected set; }

        public virtual XDocument QueryHierarchyXml { get; set; }

        public virtual string ProcessTemplateName { get; protected set; }
        /// <summary>
        /// Overloaded function the general function will be Same. 
        /// But in some cases need to Connect to specific Team
        /// </summary>
        /// <param name="teamGuid"></param>
        /// <param name="connectionString"></param>
        /// <param name="isWorkItemStoreRefresh"></param>
        /// <returns></returns>
        public virtual ConnectionState Open(Guid teamGuid, string connectionString = null, bool isWorkItemStoreRefresh = false, object smartOfficeOperation = null)
        {
            // Taken before Open runs, so it reflects the state on entry: true only when neither
            // the argument nor the stored string holds a connection string.
            bool isConnected = string.IsNullOrEmpty(connectionString) && string.IsNullOrEmpty(DecodedConnectionString);

            var result = Open(connectionString, isWorkItemStoreRefresh, smartOfficeOperation);
            if (result != ConnectionState.Open)
                return result;

            // Reached only after a successful Open, which is relied on to have set
            // SelectedTeamProject.
            var teams = SelectedTeamProject.GetTfsTeams();
            // With no teams, SelectedTeam is left untouched.
            if (teams == null || teams.Count == 0)
            {
                return result;
            }

            // Null when no team is flagged as default.
            var defaultTeam = teams.FirstOrDefault(t => t.IsDefault);
            // With a single team there is no prompt and no Guid lookup, and only the default
            // fallback below applies.
            if (teams.Count > 1)
            {
                // The picker is shown only when no team Guid is given and no connection string
                // exists on either side.
                if (teamGuid == Guid.Empty && isConnected)
                {
                    var teamslist = new TfsTeamsUc(teams, SelectedTeamProject) { Dock = DockStyle.Fill };
                    var teamForm = new Form
                    {
                        Size = new System.Drawing.Size(650, 360),
                        MinimumSize = new System.Drawing.Size(650, 360),
                        ShowIcon = false,
                        ShowInTaskbar = false,
                        Text = ("Select Team"),
                        MaximizeBox = false,
                        MinimizeBox = false,
                        StartPosition = FormStartPosition.CenterScreen,
                        AcceptButton = teamslist.AcceptButton,
                        Controls = { teamslist }
                    };
                    // Cancelling keeps the previous SelectedTeam. If that is null, the default
                    // team is used below.
                    if (teamForm.ShowDialog() == DialogResult.OK)
                    {
                        SelectedTeam = teamslist.SelectedTeam;
                    }
                }
                else if (teamGuid != Guid.Empty && !isConnected)
                {
                    // An unknown Guid yields null, which then falls back to the default team.
                    SelectedTeam = teams.FirstOrDefault(t => t.Id == teamGuid);
                }
            }

            // A team chosen by an earlier Open is kept; the fallback applies only when none is
            // set.
            if (SelectedTeam == null)
            {
                SelectedTeam = defaultTeam;
            }

            return result;
        }

        /// <summary>
        /// The Conenction can Be already Opened from the "SmartOfficeConnectionInfo"
        /// In this case we should Connect And Initalize the store for the team project Common Object
        /// </summary>
        public virtual void OpenExistingConnection()
        {
            // Opens only when closed and a connection string is stored, and calls Open with all
            // defaults.
            if (this.State == ConnectionState.Closed && !string.IsNullOrEmpty(ConnectionString))
            {
                this.Open();
            }
        }

        /// <summary>
        /// Holds the WI count Lmit.
        /// This is needed as there are cases where we may run into issue
        /// </summary>
        public int WiCountLimit
        {
            get { return WiLimit; }
        }

        public bool IsConnectedToProcessTemplate
        {
            get
            {
                var start = ConnectionString.IndexOf("//", StringComparison.Ordinal) + 2;
                var end = ConnectionString.IndexOf("/", start, StringComparison.Ordinal);
                if (ConnectionString.LastIndexOf(":", StringComparison.Ordinal) > end)
                {
                    return true;
                }

                return false;
            }
        }


        /// <summary>
        /// Only stores the string; it does not open a connection and always returns true.
        /// </summary>
        public virtual bool SetAutoconnectConnectionString(string connectionString)
        {
            ConnectionString = connectionString;
            return true;
        }
        /// <summary>
        /// This function is created to Process the telemetery data for the Open connection
        /// </summary>
        /// <param name="paramList"></param>
        protected virtual void MakingConenctionEnd(object paramList)
        {
            // Any exception here is swallowed, so telemetry never fails the caller.
            try
            {
                long connectionTime = 0;
                object outPutToken = null;
                var passedInfo = paramList as List<object>;
                // Expects [0] to be a boxed long elapsed time and [1] the token. Any other shape
                // throws inside the try.
                if (passedInfo != null && passedInfo.Count > 0)
                {
                    connectionTime = (long)passedInfo[0];
                    outPutToken = passedInfo[1];
                }

                Dictionary<string, string> dicDATOperationProperties = new Dictionary<string, string>();
                Dictionary<string, double> dicDATOperationMetrics = new Dictionary<string, double>();

                // Stored as "True" or "False". A null TargetNameSpace throws into the catch.
                dicDATOperationProperties["IsVSO"] = TargetNameSpace.ToLower().EndsWith("visualstudio.com").ToString();
                string language = SelectedTeamProject.ProcessTemplate.GetProcessTemplateLanguage();
                dicDATOperationProperties["ProcessTemplateLanguage"] = language;

                LoggingHelper.TelemeteryLogOperationEnd(connectionTime, outPutToken, dicDATOperationProperties, dicDATOperationMetrics);
                EVLENO.Utility.LoggingHelper.Log(GetType(), "Process Template Language " + language);
            }
            catch (System.Exception)
            {
            }
        }
    }
}
