using System;
using System.Collections.Generic;
using System.Net;
using System.Xml.Linq;
using System.Xml.Schema;
using EVLENO.XSD;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2019
{
    /// <summary>
    /// Connection of this library: connects and selects projects through the 2017 library's
    /// connection it holds, and hands out this library's team projects (whose connection is that
    /// one).
    /// </summary>
    public class ConnectionInfo2019 : ConnectionInfo
    {
        /// <summary>
        /// Created in the field initialiser, which C# runs before the base constructor. Any
        /// override the base constructor reaches therefore already finds the held connection. The
        /// string constructor hands its string only to the base; the held connection is built
        /// without it.
        /// </summary>
        private readonly Connection _connection = new Connection();

        public ConnectionInfo2019()
        {
            // Hooks this object's IsValidUser to the held connection's license event, as both
            // constructors do.
            _connection.ValidLicense += IsValidUser;
        }

        public ConnectionInfo2019(string connectionString)
            : base(connectionString)
        {
            _connection.ValidLicense += IsValidUser;
        }

        /// <summary>
        /// Lets this assembly read the work item tracking project the held connection has selected.
        /// </summary>
        internal Project SelectedProject => _connection.SelectedProject;

        // The state is the held connection's; it alone sets the protected-set parts.

        public override TestManagementProject SelectedTestProject { get => _connection.SelectedTestProject; protected set { } }
        public override TeamProject SelectedTeamProject { get => _connection.SelectedTeamProject; protected set { } }
        public override TfsTeam SelectedTeam { get => _connection.SelectedTeam; protected set { } }
        public override string ConnectionString { get => _connection.ConnectionString; set => _connection.ConnectionString = value; }
        public override string DecodedConnectionString => _connection.DecodedConnectionString;
        public override XmlSchema Schema { get => _connection.Schema; set => _connection.Schema = value; }
        public override Schema EvlenoSchema { get => _connection.EvlenoSchema; set => _connection.EvlenoSchema = value; }
        public override ConnectionState State { get => _connection.State; protected set { } }
        public override List<UserIdentity> SelectedProjectUsers { get => _connection.SelectedProjectUsers; set => _connection.SelectedProjectUsers = value; }
        public override List<string> SelectedProjectIterations { get => _connection.SelectedProjectIterations; set => _connection.SelectedProjectIterations = value; }
        public override List<string> SelectedProjectAreaPaths { get => _connection.SelectedProjectAreaPaths; set => _connection.SelectedProjectAreaPaths = value; }
        public override List<string> WorkItemTypes { get => _connection.WorkItemTypes; protected set { } }
        public override XDocument QueryHierarchyXml { get => _connection.QueryHierarchyXml; set => _connection.QueryHierarchyXml = value; }
        public override string ProcessTemplateName { get => _connection.ProcessTemplateName; protected set { } }

        public override bool StartWorkItemCaching() => _connection.StartWorkItemCaching();
        public override bool TerminateWorkItemCahching() => _connection.TerminateWorkItemCahching();

        public override ConnectionState Open(string connectionString = null, bool isWorkItemStoreRefresh = false, object smartOfficeOperation = null)
        {
            // The held connection is a separate object with its own TargetNameSpace. This object's
            // value is copied in before opening, and the value after opening is copied back, so a
            // change made while opening shows here too. Dropping either copy lets the two drift
            // apart.
            _connection.TargetNameSpace = TargetNameSpace;
            var state = _connection.Open(connectionString, isWorkItemStoreRefresh, smartOfficeOperation);
            TargetNameSpace = _connection.TargetNameSpace;
            return state;
        }

        public override ConnectionState Open(Guid teamGuid, string connectionString = null, bool isWorkItemStoreRefresh = false, object smartOfficeOperation = null)
        {
            // Same copy in before opening and copy back after as the other Open.
            _connection.TargetNameSpace = TargetNameSpace;
            var state = _connection.Open(teamGuid, connectionString, isWorkItemStoreRefresh, smartOfficeOperation);
            TargetNameSpace = _connection.TargetNameSpace;
            return state;
        }

        public override bool RefreshConnection(bool forcefuly = false) => _connection.RefreshConnection(forcefuly);
        /// <summary>
        /// The held connection's protected members cannot be called from here, because C# allows
        /// protected access only through an instance of the calling class. The nested class's
        /// internal wrappers open them up.
        /// </summary>
        protected override bool ConnectToTfs(object smartOfficeOperation = null) => _connection.Connect(smartOfficeOperation);
        protected override bool ConnectToTfs(string connectionString, bool isWorkItemStoreRefresh = false, object smartOfficeOperation = null) => _connection.Connect(connectionString, isWorkItemStoreRefresh, smartOfficeOperation);
        /// <summary>
        /// Dispatches to the held connection's override, so the project comes out as a
        /// TeamProject2019 bound to the held connection.
        /// </summary>
        protected override TeamProject CreateTeamProject(object project) => _connection.NewTeamProject(project);
        protected override TestManagementProject CreateTestManagementProject() => _connection.NewTestManagementProject();
        protected override void LoadProjectProperties() => _connection.LoadProperties();
        public override ConnectionState Close() => _connection.Close();
        public override ProjectInfo GetProjectInfo() => _connection.GetProjectInfo();
        public override ICredentials GetCredentials() => _connection.GetCredentials();
        public override string GetConnectedUniqueUsername() => _connection.GetConnectedUniqueUsername();

        /// <summary>
        /// The 2017 library's connection, handing out this library's team projects.
        /// </summary>
        private sealed class Connection : TFSLibrary2017.ConnectionInfo2017
        {
            /// <summary>
            /// Any call to CreateTeamProject on the held connection, from the outer class or from
            /// its own base code, lands here. So every project it makes belongs to this library.
            /// </summary>
            protected override TeamProject CreateTeamProject(object project)
            {
                // The project's connection is the held one, not the outer object. An argument that
                // is not a Project becomes null.
                return new TeamProject2019(this, project as Project);
            }

            internal bool Connect(object smartOfficeOperation) => ConnectToTfs(smartOfficeOperation);
            internal bool Connect(string connectionString, bool isWorkItemStoreRefresh, object smartOfficeOperation) => ConnectToTfs(connectionString, isWorkItemStoreRefresh, smartOfficeOperation);
            internal TeamProject NewTeamProject(object project) => CreateTeamProject(project);
            internal TestManagementProject NewTestManagementProject() => CreateTestManagementProject();
            internal void LoadProperties() => LoadProjectProperties();
        }
    }
}
