// Stands in for Microsoft.TeamFoundation.Client (team project collections, configuration server, the
// project picker, hyperlinks and teams), served from the local store in LocalStore.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Local;
using Microsoft.VisualStudio.Services.Common;

namespace Microsoft.TeamFoundation
{
    public class TeamFoundationServiceUnavailableException : Exception
    {
        public TeamFoundationServiceUnavailableException(string message) : base(message)
        {
        }
    }

    public class TeamFoundationServerUnauthorizedException : Exception
    {
        public TeamFoundationServerUnauthorizedException(string message) : base(message)
        {
        }
    }
}

namespace Microsoft.TeamFoundation.Client
{
    public interface ICredentialsProvider
    {
    }

    public class UICredentialsProvider : ICredentialsProvider
    {
        public UICredentialsProvider()
        {
        }

        /// <summary>
        /// The owner is ignored and no prompt is ever shown; the library's provider asks the user
        /// for credentials in a dialog when a connection needs them.
        /// </summary>
        public UICredentialsProvider(IWin32Window owner)
        {
        }
    }

    public class TfsClientCredentials : VssCredentials
    {
    }

    public abstract class TfsConnection : IServiceProvider, IDisposable
    {
        protected readonly Dictionary<Type, object> Services = new Dictionary<Type, object>();

        protected TfsConnection(Uri uri, ICredentials credentials)
        {
            Uri = uri;
            Credentials = credentials ?? CredentialCache.DefaultCredentials;
        }

        public Uri Uri { get; private set; }

        public ICredentials Credentials { get; set; }

        public VssCredentials ClientCredentials { get; set; }

        public bool HasAuthenticated { get; private set; }

        public abstract string Name { get; }

        public abstract Guid InstanceId { get; }

        public abstract TeamFoundationIdentity AuthorizedIdentity { get; }

        /// <summary>
        /// Runs Authenticate on every call, even after HasAuthenticated is set; the library skips
        /// it once the connection has authenticated.
        /// </summary>
        public virtual void EnsureAuthenticated()
        {
            Authenticate();
        }

        public virtual void Authenticate()
        {
            CheckServer();
            HasAuthenticated = true;
        }

        protected abstract void CheckServer();

        public T GetService<T>()
        {
            return (T)GetService(typeof(T));
        }

        public abstract object GetService(Type serviceType);

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A collection file of the local store, reached by its url (http://localhost:8080/tfs/Name).
    /// </summary>
    public class TfsTeamProjectCollection : TfsConnection
    {
        public TfsTeamProjectCollection(Uri uri) : this(uri, (ICredentials)null)
        {
        }

        public TfsTeamProjectCollection(Uri uri, ICredentials credentials) : base(uri, credentials)
        {
        }

        /// <summary>
        /// The provider is dropped, so the connection uses the default credentials and never
        /// prompts.
        /// </summary>
        public TfsTeamProjectCollection(Uri uri, ICredentialsProvider credentialsProvider) : this(uri, (ICredentials)null)
        {
        }

        /// <summary>
        /// These credentials are only kept in ClientCredentials; Credentials stays the default
        /// credentials, which TfsWebClient sends.
        /// </summary>
        public TfsTeamProjectCollection(Uri uri, VssCredentials credentials) : this(uri, (ICredentials)null)
        {
            ClientCredentials = credentials;
        }

        public TfsTeamProjectCollection(Uri uri, ICredentials credentials, ICredentialsProvider credentialsProvider) : this(uri, credentials)
        {
        }

        internal CollectionData Data
        {
            get
            {
                var data = LocalStore.GetCollection(Uri);
                if (data == null)
                {
                    throw new TeamFoundationServiceUnavailableException("TF31002: Unable to connect to this Team Foundation Server: " + Uri);
                }

                return data;
            }
        }

        public override string Name => Data.Name;

        public override Guid InstanceId => Data.Id;

        public string DisplayName => Name;

        public override TeamFoundationIdentity AuthorizedIdentity
        {
            get
            {
                var user = Data.CurrentUser;
                return user == null ? null : new TeamFoundationIdentity(user);
            }
        }

        public TeamFoundationServer TeamFoundationServer => new TeamFoundationServer(this);

        public TfsConfigurationServer ConfigurationServer => new TfsConfigurationServer(new Uri(LocalStore.ServerUrl), Credentials);

        public CatalogNode CatalogNode => new CatalogNode(Data.Name, CatalogResourceTypes.ProjectCollection, Data.Projects.Select(p => new CatalogNode((string)p.Attribute("name"), CatalogResourceTypes.TeamProject, null)));

        protected override void CheckServer()
        {
            var data = Data;
        }

        public override object GetService(Type serviceType)
        {
            lock (Services)
            {
                object service;
                if (!Services.TryGetValue(serviceType, out service))
                {
                    service = CreateService(serviceType);
                    if (service != null)
                    {
                        Services[serviceType] = service;
                    }
                }

                return service;
            }
        }

        private object CreateService(Type serviceType)
        {
            if (serviceType == typeof(WorkItemTracking.Client.WorkItemStore))
            {
                return new WorkItemTracking.Client.WorkItemStore(this);
            }

            if (serviceType == typeof(TestManagement.Client.ITestManagementService))
            {
                return new TestManagement.Client.TestManagementService(this);
            }

            if (serviceType == typeof(TswaClientHyperlinkService))
            {
                return new TswaClientHyperlinkService(this);
            }

            if (serviceType == typeof(Server.IGroupSecurityService) || serviceType == typeof(Server.ICommonStructureService) || serviceType == typeof(Server.IProcessTemplates))
            {
                return new Server.ServerServices(this);
            }

            if (serviceType == typeof(IIdentityManagementService))
            {
                return new IdentityManagementService(this);
            }

            if (serviceType == typeof(TfsTeamService))
            {
                return new TfsTeamService(this);
            }

            if (serviceType == typeof(ProcessConfiguration.Client.TeamSettingsConfigurationService))
            {
                return new ProcessConfiguration.Client.TeamSettingsConfigurationService(this);
            }

            if (serviceType == typeof(Build.Client.IBuildServer))
            {
                return new Build.Client.BuildServer();
            }

            return null;
        }
    }

    public static class TfsTeamProjectCollectionFactory
    {
        /// <summary>
        /// Each call builds a new connection with its own service cache; the library hands back a
        /// cached instance per uri.
        /// </summary>
        public static TfsTeamProjectCollection GetTeamProjectCollection(Uri uri)
        {
            return new TfsTeamProjectCollection(uri);
        }

        public static TfsTeamProjectCollection GetTeamProjectCollection(Uri uri, ICredentialsProvider credentialsProvider)
        {
            return new TfsTeamProjectCollection(uri, credentialsProvider);
        }

        public static TfsTeamProjectCollection GetTeamProjectCollection(Uri uri, VssCredentials credentials)
        {
            return new TfsTeamProjectCollection(uri, credentials);
        }

        public static TfsTeamProjectCollection GetTeamProjectCollection(RegisteredProjectCollection collection)
        {
            return new TfsTeamProjectCollection(collection.Uri);
        }
    }

    public class RegisteredProjectCollection
    {
        public Uri Uri { get; set; }

        public string Name { get; set; }
    }

    public static class CatalogResourceTypes
    {
        public static readonly Guid ProjectCollection = new Guid("26338d9e-d437-44aa-91f2-55880a328b54");
        public static readonly Guid TeamProject = new Guid("48577a4a-801e-412c-b8ae-cf7ef3529616");
    }

    /// <summary>
    /// The older name of the server connection, still reachable from a collection.
    /// </summary>
    public class TeamFoundationServer
    {
        private readonly TfsTeamProjectCollection _collection;

        public TeamFoundationServer(TfsTeamProjectCollection collection)
        {
            _collection = collection;
        }

        public string Name => _collection.Name;

        public Uri Uri => _collection.Uri;

        public string AuthenticatedUserName => _collection.AuthorizedIdentity?.UniqueName;

        public string AuthenticatedUserDisplayName => _collection.AuthorizedIdentity?.DisplayName;
    }

    public enum CatalogQueryOptions
    {
        None,
        ExpandDependencies,
        IncludeParents
    }

    public class CatalogResource
    {
        public CatalogResource(string displayName, Dictionary<string, string> properties)
        {
            DisplayName = displayName;
            Properties = properties;
        }

        public string DisplayName { get; private set; }

        public string Description => DisplayName;

        public IDictionary<string, string> Properties { get; private set; }
    }

    /// <summary>
    /// A node of the server catalog: a collection or a team project.
    /// </summary>
    public class CatalogNode
    {
        private readonly List<CatalogNode> _children;

        public CatalogNode(string name, Guid type, IEnumerable<CatalogNode> children, Guid instanceId = default(Guid))
        {
            ResourceType = type;
            _children = children?.ToList() ?? new List<CatalogNode>();
            var properties = new Dictionary<string, string>();
            if (instanceId != Guid.Empty)
            {
                properties["InstanceId"] = instanceId.ToString();
            }

            Resource = new CatalogResource(name, properties);
        }

        public Guid ResourceType { get; private set; }

        public CatalogResource Resource { get; private set; }

        /// <summary>
        /// The child nodes of the given types; for a collection node of the server, its projects.
        /// </summary>
        public IList<CatalogNode> QueryChildren(IEnumerable<Guid> resourceTypes, bool recurse, CatalogQueryOptions options)
        {
            var types = resourceTypes.ToList();
            var found = new List<CatalogNode>();
            foreach (var child in _children)
            {
                if (types.Contains(child.ResourceType))
                {
                    found.Add(child);
                }

                if (recurse)
                {
                    found.AddRange(child.QueryChildren(types, true, options));
                }
            }

            return found;
        }
    }

    /// <summary>
    /// The whole local server: every collection file in the store folder.
    /// </summary>
    public class TfsConfigurationServer : TfsConnection
    {
        public TfsConfigurationServer(Uri uri) : this(uri, (ICredentials)null)
        {
        }

        public TfsConfigurationServer(Uri uri, ICredentials credentials) : base(uri, credentials)
        {
        }

        public TfsConfigurationServer(Uri uri, VssCredentials credentials) : base(uri, null)
        {
            ClientCredentials = credentials;
        }

        public override string Name => Uri.Host;

        /// <summary>
        /// Always Guid.Empty here, where the library gives the server's own instance id.
        /// </summary>
        public override Guid InstanceId => Guid.Empty;

        public override TeamFoundationIdentity AuthorizedIdentity
        {
            get
            {
                var first = LocalStore.CollectionNames.Select(LocalStore.GetCollection).FirstOrDefault(c => c != null);
                return first?.CurrentUser == null ? null : new TeamFoundationIdentity(first.CurrentUser);
            }
        }

        public CatalogNode CatalogNode => new CatalogNode(Name, CatalogResourceTypes.ProjectCollection,
            LocalStore.CollectionNames.Select(LocalStore.GetCollection).Where(c => c != null)
                .Select(c => new CatalogNode(c.Name, CatalogResourceTypes.ProjectCollection,
                    c.Projects.Select(p => new CatalogNode((string)p.Attribute("name"), CatalogResourceTypes.TeamProject, null)), c.Id)));

        protected override void CheckServer()
        {
            if (!LocalStore.CollectionNames.Any())
            {
                throw new TeamFoundationServiceUnavailableException("TF31002: Unable to connect to this Team Foundation Server: " + Uri);
            }
        }

        public TfsTeamProjectCollection GetTeamProjectCollection(Guid collectionId)
        {
            var data = LocalStore.CollectionNames.Select(LocalStore.GetCollection).FirstOrDefault(c => c != null && c.Id == collectionId);
            return data == null ? null : new TfsTeamProjectCollection(data.Uri, Credentials);
        }

        public override object GetService(Type serviceType)
        {
            if (serviceType == typeof(IIdentityManagementService))
            {
                var first = LocalStore.CollectionNames.FirstOrDefault();
                return first == null ? null : new IdentityManagementService(new TfsTeamProjectCollection(new Uri(LocalStore.ServerUrl + "/" + first)));
            }

            return null;
        }
    }

    public static class TfsConfigurationServerFactory
    {
        public static TfsConfigurationServer GetConfigurationServer(Uri uri)
        {
            return new TfsConfigurationServer(uri);
        }

        public static TfsConfigurationServer GetConfigurationServer(Uri uri, ICredentialsProvider credentialsProvider)
        {
            return new TfsConfigurationServer(uri);
        }
    }

    public enum TeamProjectPickerMode
    {
        NoProject,
        SingleProject,
        MultiProject
    }

    public class ProjectInfo
    {
        public ProjectInfo(string name, string uri)
        {
            Name = name;
            Uri = uri;
        }

        public string Name { get; private set; }

        public string Uri { get; private set; }
    }

    /// <summary>
    /// The project picker: a plain list of the store's collections and, per collection, its projects.
    /// </summary>
    public class TeamProjectPicker : IDisposable
    {
        private readonly TeamProjectPickerMode _mode;

        /// <summary>
        /// allowMultiSelect is ignored: the dialog takes one collection and at most one project,
        /// while the library's picker lets the user pick several projects in MultiProject mode.
        /// </summary>
        public TeamProjectPicker(TeamProjectPickerMode mode, bool allowMultiSelect)
        {
            _mode = mode;
        }

        public TeamProjectPicker(TeamProjectPickerMode mode, bool allowMultiSelect, ICredentialsProvider credentialsProvider) : this(mode, allowMultiSelect)
        {
        }

        public TfsTeamProjectCollection SelectedTeamProjectCollection { get; set; }

        public ProjectInfo[] SelectedProjects { get; private set; }

        public string AcceptButtonText { get; set; }

        public string Text { get; set; }

        public DialogResult ShowDialog()
        {
            return ShowDialog(null);
        }

        public DialogResult ShowDialog(IWin32Window owner)
        {
            using (var form = new Form { Text = Text ?? "Connect to Team Project", Width = 480, Height = 360, StartPosition = FormStartPosition.CenterScreen, ShowInTaskbar = false })
            {
                var collections = new ListBox { Dock = DockStyle.Left, Width = 200 };
                var projects = new ListBox { Dock = DockStyle.Fill };
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
                var ok = new Button { Text = AcceptButtonText ?? "Connect", DialogResult = DialogResult.OK };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                buttons.Controls.Add(cancel);
                buttons.Controls.Add(ok);
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                form.Controls.Add(projects);
                form.Controls.Add(collections);
                form.Controls.Add(buttons);
                collections.SelectedIndexChanged += (s, e) =>
                {
                    projects.Items.Clear();
                    var data = LocalStore.GetCollection((string)collections.SelectedItem);
                    if (data != null && _mode != TeamProjectPickerMode.NoProject)
                    {
                        projects.Items.AddRange(data.Projects.Select(p => (object)(string)p.Attribute("name")).ToArray());
                        if (projects.Items.Count > 0)
                        {
                            projects.SelectedIndex = 0;
                        }
                    }
                };
                collections.Items.AddRange(LocalStore.CollectionNames.Cast<object>().ToArray());
                if (SelectedTeamProjectCollection != null)
                {
                    collections.SelectedItem = collections.Items.Cast<string>().FirstOrDefault(n => string.Equals(n, SelectedTeamProjectCollection.Name, StringComparison.OrdinalIgnoreCase));
                }

                if (collections.SelectedIndex < 0 && collections.Items.Count > 0)
                {
                    collections.SelectedIndex = 0;
                }

                var result = form.ShowDialog(owner);
                if (result == DialogResult.OK && collections.SelectedItem != null)
                {
                    Select((string)collections.SelectedItem, (string)projects.SelectedItem);
                }

                return result;
            }
        }

        /// <summary>
        /// What choosing a collection and a project in the list does.
        /// </summary>
        public void Select(string collectionName, string projectName)
        {
            var data = LocalStore.GetCollection(collectionName);
            SelectedTeamProjectCollection = new TfsTeamProjectCollection(data.Uri);
            var project = data.Projects.FirstOrDefault(p => (string)p.Attribute("name") == projectName);
            SelectedProjects = project == null
                ? new ProjectInfo[0]
                : new[] { new ProjectInfo(projectName, "vstfs:///Classification/TeamProject/" + (string)project.Attribute("id")) };
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Builds web-access urls on this machine for work items and queries.
    /// </summary>
    public class TswaClientHyperlinkService
    {
        private readonly TfsTeamProjectCollection _collection;

        public TswaClientHyperlinkService(TfsTeamProjectCollection collection)
        {
            _collection = collection;
        }

        public Uri GetWorkItemEditorUrl(int workItemId)
        {
            return new Uri(_collection.Uri + "/_workitems/edit/" + workItemId);
        }

        public Uri GetHomeUrl(Uri projectUri)
        {
            return new Uri(_collection.Uri + "/" + Uri.EscapeDataString(ProjectName(projectUri)));
        }

        public Uri GetWorkItemQueryEditorUrl(Uri projectUri, string queryPath)
        {
            return new Uri(_collection.Uri + "/" + Uri.EscapeDataString(ProjectName(projectUri)) + "/_workitems?path=" + Uri.EscapeDataString(queryPath ?? string.Empty));
        }

        public Uri GetNewWorkItemUrl(string projectName, string workItemType)
        {
            return new Uri(_collection.Uri + "/" + Uri.EscapeDataString(projectName) + "/_workitems/create/" + Uri.EscapeDataString(workItemType));
        }

        private string ProjectName(Uri projectUri)
        {
            var id = projectUri.ToString().Split('/').Last();
            var project = _collection.Data.Projects.FirstOrDefault(p => string.Equals((string)p.Attribute("id"), id, StringComparison.OrdinalIgnoreCase));
            return project == null ? id : (string)project.Attribute("name");
        }
    }

    public class TeamFoundationTeam
    {
        internal TeamFoundationTeam(XElement team, Uri projectUri)
        {
            Name = (string)team.Attribute("name");
            Description = (string)team.Attribute("description") ?? string.Empty;
            Identity = new TeamFoundationIdentity(Name, Name, Guid.Parse((string)team.Attribute("id")));
            ProjectUri = projectUri;
            Element = team;
        }

        internal XElement Element { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public TeamFoundationIdentity Identity { get; private set; }

        public Uri ProjectUri { get; private set; }

        /// <summary>
        /// connection and query are ignored, so Direct and Expanded give the same list, each member
        /// with Guid.Empty as id; the library reads identities from the server and expands nested
        /// groups for Expanded.
        /// </summary>
        public TeamFoundationIdentity[] GetMembers(TfsConnection connection, Framework.Common.MembershipQuery query)
        {
            return Element.Elements("member").Select(m => new TeamFoundationIdentity((string)m.Attribute("account"), (string)m.Attribute("account"), Guid.Empty)).ToArray();
        }
    }

    /// <summary>
    /// Teams of a project as the store lists them.
    /// </summary>
    public class TfsTeamService
    {
        private readonly TfsTeamProjectCollection _collection;

        public TfsTeamService(TfsTeamProjectCollection collection)
        {
            _collection = collection;
        }

        private XElement Project(string projectUri)
        {
            var id = projectUri.Split('/').Last();
            return _collection.Data.Projects.FirstOrDefault(p => string.Equals((string)p.Attribute("id"), id, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerable<TeamFoundationTeam> QueryTeams(string projectUri)
        {
            var project = Project(projectUri);
            return project == null
                ? Enumerable.Empty<TeamFoundationTeam>()
                : project.Elements("team").Select(t => new TeamFoundationTeam(t, new Uri("vstfs:///Classification/TeamProject/" + (string)project.Attribute("id")))).ToList();
        }

        public Guid GetDefaultTeamId(string projectUri, IEnumerable<string> propertyNameFilters = null)
        {
            var project = Project(projectUri);
            var team = project?.Elements("team").FirstOrDefault(t => (bool?)t.Attribute("default") == true);
            return team == null ? Guid.Empty : Guid.Parse((string)team.Attribute("id"));
        }

        public TeamFoundationTeam GetDefaultTeam(string projectUri, IEnumerable<string> propertyNameFilters = null)
        {
            var id = GetDefaultTeamId(projectUri, propertyNameFilters);
            return QueryTeams(projectUri).FirstOrDefault(t => t.Identity.TeamFoundationId == id);
        }
    }

    /// <summary>
    /// A web client carrying the collection's credentials.
    /// </summary>
    public class TfsWebClient : WebClient
    {
        public TfsWebClient(TfsConnection connection)
        {
            Credentials = connection.Credentials;
        }
    }
}

namespace Microsoft.VisualStudio.Services.Common
{
    public class VssCredentials
    {
    }

    public class WindowsCredential
    {
        public WindowsCredential(ICredentials credentials)
        {
            Credentials = credentials;
        }

        public ICredentials Credentials { get; private set; }
    }
}

namespace Microsoft.VisualStudio.Services.Client
{
    public class VssClientCredentials : Common.VssCredentials
    {
        public VssClientCredentials()
        {
        }

        /// <summary>
        /// useDefaultCredentials is ignored and nothing is stored; in the library, true means the
        /// logged-on Windows user's credentials.
        /// </summary>
        public VssClientCredentials(bool useDefaultCredentials)
        {
        }
    }
}
