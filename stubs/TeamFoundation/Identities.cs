// Stands in for the team-server identity and structure services (Microsoft.TeamFoundation.Framework.*,
// Microsoft.TeamFoundation.Server): users, groups, project properties and process templates read from
// the local store.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Common;

namespace Microsoft.TeamFoundation.Framework.Common
{
    public enum MembershipQuery
    {
        None,
        Direct,
        Expanded
    }

    public enum ReadIdentityOptions
    {
        None,
        IncludeReadFromSource,
        ExtendedProperties
    }

    public enum IdentitySearchFactor
    {
        AccountName,
        DisplayName,
        AdministratorsGroup,
        Identifier,
        MailAddress,
        General
    }

    public class IdentityDescriptor
    {
        public IdentityDescriptor(string identityType, string identifier)
        {
            IdentityType = identityType;
            Identifier = identifier;
        }

        public string IdentityType { get; private set; }

        public string Identifier { get; private set; }
    }
}

namespace Microsoft.TeamFoundation.Framework.Client
{
    /// <summary>
    /// A user or group of the store.
    /// </summary>
    public class TeamFoundationIdentity
    {
        internal TeamFoundationIdentity(XElement identity)
            : this((string)identity.Attribute("account"), (string)identity.Attribute("name"), Guid.Parse((string)identity.Attribute("id") ?? Guid.Empty.ToString()))
        {
            MailAddress = (string)identity.Attribute("mail") ?? string.Empty;
        }

        public TeamFoundationIdentity(string uniqueName, string displayName, Guid id)
        {
            UniqueName = uniqueName;
            DisplayName = displayName;
            TeamFoundationId = id;
            // Every identity gets a Windows user descriptor here, groups included; the real
            // service gives groups a descriptor of their own identity type.
            Descriptor = new IdentityDescriptor("System.Security.Principal.WindowsIdentity", uniqueName);
            IsActive = true;
        }

        public string UniqueName { get; private set; }

        public string DisplayName { get; private set; }

        public Guid TeamFoundationId { get; private set; }

        public IdentityDescriptor Descriptor { get; private set; }

        public bool IsActive { get; private set; }

        public bool IsContainer { get; internal set; }

        public string MailAddress { get; private set; }

        public IdentityDescriptor[] Members { get; internal set; }

        /// <summary>
        /// The identity's properties by name (Account, Domain, DisplayName, Mail, Description).
        /// </summary>
        public IEnumerable<KeyValuePair<string, object>> GetProperties()
        {
            var slash = UniqueName.IndexOf('\\');
            yield return new KeyValuePair<string, object>("Account", slash < 0 ? UniqueName : UniqueName.Substring(slash + 1));
            yield return new KeyValuePair<string, object>("Domain", slash < 0 ? string.Empty : UniqueName.Substring(0, slash));
            yield return new KeyValuePair<string, object>("DisplayName", DisplayName);
            yield return new KeyValuePair<string, object>("Mail", MailAddress);
            yield return new KeyValuePair<string, object>("Description", string.Empty);
        }

        public string GetAttribute(string name, string defaultValue)
        {
            var value = GetProperties().FirstOrDefault(p => p.Key == name).Value as string;
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    /// <summary>
    /// Identities picked out of a larger list.
    /// </summary>
    public class FilteredIdentitiesList
    {
        public FilteredIdentitiesList(IEnumerable<TeamFoundationIdentity> items)
        {
            Items = items.ToArray();
        }

        public TeamFoundationIdentity[] Items { get; private set; }

        /// <summary>
        /// Always false in this stub; the real list reports whether the server held back further
        /// matches.
        /// </summary>
        public bool HasMoreItems => false;

        public int TotalItems => Items.Length;
    }

    public interface IIdentityManagementService
    {
        TeamFoundationIdentity ReadIdentity(IdentitySearchFactor factor, string factorValue, MembershipQuery queryMembership, ReadIdentityOptions readOptions);

        TeamFoundationIdentity[][] ReadIdentities(IdentitySearchFactor factor, string[] factorValues, MembershipQuery queryMembership, ReadIdentityOptions readOptions);

        TeamFoundationIdentity[] ReadIdentities(IdentityDescriptor[] descriptors, MembershipQuery queryMembership, ReadIdentityOptions readOptions);
    }

    internal class IdentityManagementService : IIdentityManagementService
    {
        private readonly TfsTeamProjectCollection _collection;

        public IdentityManagementService(TfsTeamProjectCollection collection)
        {
            _collection = collection;
        }

        private IEnumerable<TeamFoundationIdentity> All => _collection.Data.Identities.Select(i => new TeamFoundationIdentity(i));

        /// <summary>
        /// The membership query and read options are ignored, so Members stays unset; the real
        /// service fills Members for Direct and Expanded queries.
        /// </summary>
        public TeamFoundationIdentity ReadIdentity(IdentitySearchFactor factor, string factorValue, MembershipQuery queryMembership, ReadIdentityOptions readOptions)
        {
            return ReadIdentities(factor, new[] { factorValue }, queryMembership, readOptions)[0].FirstOrDefault();
        }

        public TeamFoundationIdentity[][] ReadIdentities(IdentitySearchFactor factor, string[] factorValues, MembershipQuery queryMembership, ReadIdentityOptions readOptions)
        {
            return factorValues.Select(v => All.Where(i => Matches(i, factor, v)).ToArray()).ToArray();
        }

        public TeamFoundationIdentity[] ReadIdentities(IdentityDescriptor[] descriptors, MembershipQuery queryMembership, ReadIdentityOptions readOptions)
        {
            return descriptors.Select(d => All.FirstOrDefault(i => string.Equals(i.UniqueName, d.Identifier, StringComparison.OrdinalIgnoreCase))).ToArray();
        }

        private static bool Matches(TeamFoundationIdentity identity, IdentitySearchFactor factor, string value)
        {
            switch (factor)
            {
                case IdentitySearchFactor.DisplayName:
                    return string.Equals(identity.DisplayName, value, StringComparison.OrdinalIgnoreCase);
                case IdentitySearchFactor.MailAddress:
                    return string.Equals(identity.MailAddress, value, StringComparison.OrdinalIgnoreCase);
                case IdentitySearchFactor.General:
                    return string.Equals(identity.DisplayName, value, StringComparison.OrdinalIgnoreCase) || string.Equals(identity.UniqueName, value, StringComparison.OrdinalIgnoreCase);
                // AccountName, Identifier and AdministratorsGroup all compare against the unique
                // name here; the real service resolves AdministratorsGroup to the collection's
                // administrators group.
                default:
                    return string.Equals(identity.UniqueName, value, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}

namespace Microsoft.TeamFoundation.Server
{
    public enum SearchFactor
    {
        Sid,
        AccountName,
        DistinguishedName,
        AdministrativeApplicationGroup,
        ServiceApplicationGroup,
        EveryoneApplicationGroup
    }

    public enum QueryMembership
    {
        None,
        Direct,
        Expanded
    }

    public enum IdentityType
    {
        InvalidIdentity,
        WindowsUser,
        WindowsGroup,
        ApplicationGroup
    }

    /// <summary>
    /// A user or group; the "everyone" group holds every user of the store.
    /// </summary>
    public class Identity
    {
        public string Sid { get; set; }

        public string DisplayName { get; set; }

        public string AccountName { get; set; }

        public string Domain { get; set; }

        public string MailAddress { get; set; }

        public string Description { get; set; }

        public IdentityType Type { get; set; }

        public bool SecurityGroup { get; set; }

        public bool Deleted { get; set; }

        public string[] Members { get; set; }

        public string[] MemberOf { get; set; }
    }

    public class ProjectProperty
    {
        public ProjectProperty(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public string Value { get; set; }
    }

    public class ProjectInfo
    {
        public string Name { get; set; }

        public string Uri { get; set; }

        public ProjectState Status { get; set; }
    }

    public enum ProjectState
    {
        New,
        WellFormed,
        Deleting
    }

    public class NodeInfo
    {
        public string Name { get; set; }

        public string Path { get; set; }

        public string Uri { get; set; }

        public string StructureType { get; set; }
    }

    public interface IGroupSecurityService
    {
        Identity ReadIdentity(SearchFactor factor, string factorValue, QueryMembership queryMembership);

        Identity[] ReadIdentities(SearchFactor factor, string[] factorValues, QueryMembership queryMembership);
    }

    public interface ICommonStructureService
    {
        void GetProjectProperties(string projectUri, out string name, out string state, out int templateId, out ProjectProperty[] properties);

        ProjectInfo GetProjectFromName(string projectName);

        ProjectInfo[] ListAllProjects();

        NodeInfo[] ListStructures(string projectUri);
    }

    public class TemplateHeader
    {
        public TemplateHeader(int templateId, string name, string description)
        {
            TemplateId = templateId;
            Name = name;
            Description = description;
        }

        public int TemplateId { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public string State => "visible";

        public int Rank => TemplateId;
    }

    public interface IProcessTemplates
    {
        TemplateHeader[] TemplateHeaders();

        int GetTemplateIndex(string name);

        string GetTemplateData(int templateId);
    }

    internal class ServerServices : IGroupSecurityService, ICommonStructureService, IProcessTemplates
    {
        private const string EveryoneSid = "S-1-9-1551374245-Everyone";
        private readonly TfsTeamProjectCollection _collection;

        public ServerServices(TfsTeamProjectCollection collection)
        {
            _collection = collection;
        }

        private IEnumerable<XElement> Users => _collection.Data.Identities;

        private static Identity ToIdentity(XElement user)
        {
            var account = (string)user.Attribute("account");
            var slash = account.IndexOf('\\');
            return new Identity
            {
                Sid = (string)user.Attribute("sid"),
                DisplayName = (string)user.Attribute("name"),
                AccountName = slash < 0 ? account : account.Substring(slash + 1),
                Domain = slash < 0 ? string.Empty : account.Substring(0, slash),
                MailAddress = (string)user.Attribute("mail") ?? string.Empty,
                Type = IdentityType.WindowsUser,
                Members = new string[0],
                MemberOf = new[] { EveryoneSid }
            };
        }

        private Identity Everyone => new Identity
        {
            Sid = EveryoneSid,
            DisplayName = "Project Collection Valid Users",
            AccountName = "Project Collection Valid Users",
            Domain = _collection.Data.Name,
            Type = IdentityType.ApplicationGroup,
            SecurityGroup = true,
            Members = Users.Select(u => (string)u.Attribute("sid")).ToArray(),
            MemberOf = new string[0]
        };

        /// <summary>
        /// The membership query is ignored, and Members and MemberOf are always filled; the real
        /// service fills them only for Direct and Expanded queries.
        /// </summary>
        public Identity ReadIdentity(SearchFactor factor, string factorValue, QueryMembership queryMembership)
        {
            if (factor == SearchFactor.EveryoneApplicationGroup || factorValue == EveryoneSid)
            {
                return Everyone;
            }

            return ReadIdentities(factor, new[] { factorValue }, queryMembership).FirstOrDefault();
        }

        public Identity[] ReadIdentities(SearchFactor factor, string[] factorValues, QueryMembership queryMembership)
        {
            return (factorValues ?? new string[0]).Select(v =>
            {
                if (v == EveryoneSid)
                {
                    return Everyone;
                }

                var user = Users.FirstOrDefault(u => factor == SearchFactor.AccountName
                    ? string.Equals((string)u.Attribute("account"), v, StringComparison.OrdinalIgnoreCase)
                    : (string)u.Attribute("sid") == v);
                return user == null ? null : ToIdentity(user);
            }).ToArray();
        }

        private XElement Project(string projectUri)
        {
            var id = projectUri.Split('/').Last();
            return _collection.Data.Projects.FirstOrDefault(p => string.Equals((string)p.Attribute("id"), id, StringComparison.OrdinalIgnoreCase)
                                                                  || (string)p.Attribute("name") == id);
        }

        public void GetProjectProperties(string projectUri, out string name, out string state, out int templateId, out ProjectProperty[] properties)
        {
            var project = Project(projectUri);
            name = (string)project.Attribute("name");
            // Always WellFormed in this stub; the real service reports the project's actual state,
            // such as New or Deleting.
            state = ProjectState.WellFormed.ToString();
            templateId = GetTemplateIndex((string)project.Attribute("processTemplate"));
            properties = new[]
            {
                new ProjectProperty("Process Template", (string)project.Attribute("processTemplate")),
                new ProjectProperty("Create Date", (string)project.Attribute("created") ?? string.Empty)
            };
        }

        public ProjectInfo GetProjectFromName(string projectName)
        {
            return ListAllProjects().FirstOrDefault(p => p.Name == projectName);
        }

        public ProjectInfo[] ListAllProjects()
        {
            return _collection.Data.Projects.Select(p => new ProjectInfo
            {
                Name = (string)p.Attribute("name"),
                Uri = "vstfs:///Classification/TeamProject/" + (string)p.Attribute("id"),
                Status = ProjectState.WellFormed
            }).ToArray();
        }

        public NodeInfo[] ListStructures(string projectUri)
        {
            var project = Project(projectUri);
            var name = (string)project.Attribute("name");
            return new[]
            {
                new NodeInfo { Name = "Area", Path = "\\" + name + "\\Area", StructureType = "ProjectModelHierarchy", Uri = projectUri + "/Area" },
                new NodeInfo { Name = "Iteration", Path = "\\" + name + "\\Iteration", StructureType = "ProjectLifecycle", Uri = projectUri + "/Iteration" }
            };
        }

        private List<string> TemplateNames => _collection.Data.Projects.Select(p => (string)p.Attribute("processTemplate")).Where(n => n != null).Distinct().ToList();

        public TemplateHeader[] TemplateHeaders()
        {
            return TemplateNames.Select((n, i) => new TemplateHeader(i + 1, n, n + " process template")).ToArray();
        }

        public int GetTemplateIndex(string name)
        {
            return TemplateNames.IndexOf(name) + 1;
        }

        /// <summary>
        /// Writes the template as a zip in the process template layout: WorkItem Tracking/WorkItems.xml
        /// listing the type definitions, categories and queries of the first project that uses it.
        /// </summary>
        public string GetTemplateData(int templateId)
        {
            var name = TemplateNames[templateId - 1];
            var project = _collection.Data.Projects.First(p => (string)p.Attribute("processTemplate") == name);
            var store = _collection.GetService<WorkItemTracking.Client.WorkItemStore>();
            var wiProject = store.Projects[(string)project.Attribute("name")];
            var zipPath = Path.Combine(Path.GetTempPath(), "ProcessTemplate_" + Guid.NewGuid().ToString("N") + ".zip");
            using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                Action<string, Action<Stream>> write = (entry, content) =>
                {
                    using (var stream = zip.CreateEntry(entry).Open())
                    {
                        content(stream);
                    }
                };
                var types = new XElement("WORKITEMTYPES");
                foreach (WorkItemTracking.Client.WorkItemType type in wiProject.WorkItemTypes)
                {
                    var fileName = type.Name.Replace(" ", string.Empty) + ".xml";
                    types.Add(new XElement("WORKITEMTYPE", new XAttribute("fileName", "WorkItem Tracking\\TypeDefinitions\\" + fileName)));
                    write("WorkItem Tracking/TypeDefinitions/" + fileName, stream => type.Export(false).Save(stream));
                }

                write("WorkItem Tracking/Categories.xml", stream => wiProject.Categories.Export().Save(stream));
                var queries = new XElement("QUERIES");
                AddQueries(wiProject.QueryHierarchy, queries, write);
                var workItems = new XDocument(new XElement("tasks",
                    new XElement("task", new XAttribute("id", "WITs"), new XElement("taskXml", types)),
                    new XElement("task", new XAttribute("id", "Categories"), new XElement("taskXml", new XElement("CATEGORIES", new XAttribute("fileName", "WorkItem Tracking\\Categories.xml")))),
                    new XElement("task", new XAttribute("id", "Queries"), new XElement("taskXml", queries))));
                write("WorkItem Tracking/WorkItems.xml", stream => workItems.Save(stream));
                var template = new XDocument(new XElement("ProcessTemplate",
                    new XElement("metadata", new XElement("name", name), new XElement("description", name + " process template")),
                    new XElement("groups", new XElement("group", new XAttribute("id", "WorkItemTracking"),
                        new XElement("taskList", new XAttribute("filename", "WorkItem Tracking\\WorkItems.xml"))))));
                write("ProcessTemplate.xml", stream => template.Save(stream));
            }

            return zipPath;
        }

        private static void AddQueries(WorkItemTracking.Client.QueryFolder folder, XElement parent, Action<string, Action<Stream>> write)
        {
            foreach (var item in folder)
            {
                var subFolder = item as WorkItemTracking.Client.QueryFolder;
                if (subFolder != null)
                {
                    var element = new XElement("QueryFolder", new XAttribute("name", subFolder.Name));
                    parent.Add(element);
                    AddQueries(subFolder, element, write);
                    continue;
                }

                var query = (WorkItemTracking.Client.QueryDefinition)item;
                var fileName = query.Name.Replace(" ", string.Empty) + ".wiq";
                parent.Add(new XElement("Query", new XAttribute("name", query.Name), new XAttribute("fileName", "WorkItem Tracking\\Queries\\" + fileName)));
                var wiq = new XDocument(new XElement("WorkItemQuery", new XAttribute("Version", "1"),
                    new XElement("TeamFoundationServer", "$$SERVER$$"), new XElement("TeamProject", "$$PROJECTNAME$$"), new XElement("Wiql", query.QueryText)));
                write("WorkItem Tracking/Queries/" + fileName, stream => wiq.Save(stream));
            }
        }
    }
}

namespace Microsoft.TeamFoundation.Build.Client
{
    public enum BuildServerVersion
    {
        V1 = 1,
        V2 = 2,
        V3 = 3,
        V4 = 4,
        V5 = 5,
        V6 = 6,
        V7 = 7
    }

    public interface IBuildServer
    {
        BuildServerVersion BuildServerVersion { get; }
    }

    internal class BuildServer : IBuildServer
    {
        /// <summary>
        /// Always V7 in this stub; the real service reports the version of the server it is
        /// connected to.
        /// </summary>
        public BuildServerVersion BuildServerVersion => BuildServerVersion.V7;
    }
}
