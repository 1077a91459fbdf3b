// Stands in for Microsoft.TeamFoundation.WorkItemTracking.Client: the work item store, projects, work
// item types, field definitions, link types, classification nodes and categories, read from and
// saved to a collection file of the local store (LocalStore.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Local;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public enum SaveFlags
    {
        None = 0,
        MergeLinks = 1,
        MergeAll = 3,
        MergeLastWriterWins = 7
    }

    public enum WorkItemStoreFlags
    {
        None = 0,
        BypassRules = 1
    }

    public enum FieldType
    {
        String,
        Integer,
        DateTime,
        PlainText,
        Html,
        TreePath,
        History,
        Double,
        Guid,
        Boolean,
        Identity
    }

    public enum ReportingType
    {
        None,
        Dimension,
        Detail,
        Measure
    }

    public enum FieldUsage
    {
        None,
        WorkItem,
        WorkItemLink,
        Tree,
        WorkItemTypeExtension
    }

    public enum CoreField
    {
        AreaId = -2,
        AreaPath = -7,
        AssignedTo = 24,
        AttachedFileCount = -31,
        AuthorizedAs = -1,
        ChangedBy = 9,
        ChangedDate = -4,
        CreatedBy = 33,
        CreatedDate = 32,
        Description = 52,
        ExternalLinkCount = -57,
        History = 54,
        HyperLinkCount = -32,
        Id = -3,
        IterationId = -104,
        IterationPath = -105,
        NodeName = -11,
        Reason = 22,
        RelatedLinkCount = -12,
        Rev = 8,
        RevisedDate = -5,
        State = 2,
        TeamProject = -42,
        Title = 1,
        WorkItemType = 25
    }

    public static class CoreFieldReferenceNames
    {
        public const string AreaId = "System.AreaId";
        public const string AreaPath = "System.AreaPath";
        public const string AssignedTo = "System.AssignedTo";
        public const string AttachedFileCount = "System.AttachedFileCount";
        public const string AuthorizedAs = "System.AuthorizedAs";
        public const string ChangedBy = "System.ChangedBy";
        public const string ChangedDate = "System.ChangedDate";
        public const string CreatedBy = "System.CreatedBy";
        public const string CreatedDate = "System.CreatedDate";
        public const string Description = "System.Description";
        public const string ExternalLinkCount = "System.ExternalLinkCount";
        public const string History = "System.History";
        public const string HyperLinkCount = "System.HyperLinkCount";
        public const string Id = "System.Id";
        public const string IterationId = "System.IterationId";
        public const string IterationPath = "System.IterationPath";
        public const string NodeName = "System.NodeName";
        public const string Reason = "System.Reason";
        public const string RelatedLinkCount = "System.RelatedLinkCount";
        public const string Rev = "System.Rev";
        public const string RevisedDate = "System.RevisedDate";
        public const string State = "System.State";
        public const string Tags = "System.Tags";
        public const string TeamProject = "System.TeamProject";
        public const string Title = "System.Title";
        public const string WorkItemType = "System.WorkItemType";
    }

    /// <summary>
    /// The work items of one collection file.
    /// </summary>
    public class WorkItemStore
    {
        public WorkItemStore(TfsTeamProjectCollection teamProjectCollection)
        {
            TeamProjectCollection = teamProjectCollection;
        }

        /// <summary>
        /// The flags are ignored here, so BypassRules changes nothing, unlike the client library,
        /// where it lets saves skip the work item type's rules.
        /// </summary>
        public WorkItemStore(TfsTeamProjectCollection teamProjectCollection, WorkItemStoreFlags flags) : this(teamProjectCollection)
        {
        }

        public WorkItemStore(string teamFoundationServer) : this(new TfsTeamProjectCollection(new Uri(teamFoundationServer)))
        {
        }

        internal CollectionData Data => TeamProjectCollection.Data;

        public TfsTeamProjectCollection TeamProjectCollection { get; private set; }

        public ProjectCollection Projects => new ProjectCollection(Data.Projects.Select(p => new Project(this, p)));

        public FieldDefinitionCollection FieldDefinitions => new FieldDefinitionCollection(Data.FieldDefinitions.Select(f => new FieldDefinition(this, f, null)));

        public WorkItemLinkTypeCollection WorkItemLinkTypes => new WorkItemLinkTypeCollection(Data.LinkTypes.Select(l => new WorkItemLinkType(l)));

        /// <summary>
        /// A fixed list of five names here, unlike the client library, which reads the registered
        /// link types from the server.
        /// </summary>
        public RegisteredLinkTypeCollection RegisteredLinkTypes => new RegisteredLinkTypeCollection(
            new[] { "Workitem", "Hyperlink", "Storyboard", "Fixed in Changeset", "Test Result" }.Select(n => new RegisteredLinkType(n)));

        public string UserDisplayName => (string)Data.CurrentUser?.Attribute("name");

        public string UserIdentityName => (string)Data.CurrentUser?.Attribute("account");

        public Uri ServerUri => TeamProjectCollection.Uri;

        public WorkItem GetWorkItem(int id)
        {
            var element = Data.GetWorkItem(id);
            if (element == null)
            {
                throw new DeniedOrNotExistException("TF26198: The work item does not exist, or you do not have permission to access it. (" + id + ")");
            }

            return new WorkItem(this, element, null);
        }

        public WorkItem GetWorkItem(int id, int revision)
        {
            var element = Data.GetWorkItem(id);
            if (element == null)
            {
                throw new DeniedOrNotExistException("TF26198: The work item does not exist, or you do not have permission to access it. (" + id + ")");
            }

            return new WorkItem(this, element, revision);
        }

        public WorkItem GetWorkItem(int id, DateTime asOf)
        {
            // An id that does not exist ends in a NullReferenceException here, unlike the other
            // overloads and the client library, which throw DeniedOrNotExistException.
            var element = Data.GetWorkItem(id);
            var revision = element.Elements("revision").Where(r => (DateTime)r.Attribute("date") <= asOf.ToUniversalTime()).Select(r => (int)r.Attribute("rev")).DefaultIfEmpty(1).Max();
            return new WorkItem(this, element, revision);
        }

        public WorkItem GetWorkItem(Uri uri)
        {
            return GetWorkItem(int.Parse(uri.ToString().Split('/').Last()));
        }

        public WorkItemCollection Query(string wiql)
        {
            return new Query(this, wiql).RunQuery();
        }

        public WorkItemCollection Query(string wiql, IDictionary context)
        {
            return new Query(this, wiql, context).RunQuery();
        }

        public WorkItemCollection Query(int[] ids, string wiql)
        {
            return new Query(this, wiql, ids).RunQuery();
        }

        /// <summary>
        /// The items of ids, each as of the revision at the same index of revs.
        /// </summary>
        public WorkItemCollection Query(int[] ids, int[] revs, string wiql)
        {
            return new Query(this, wiql, ids, revs).RunQuery();
        }

        public int QueryCount(string wiql)
        {
            return new Query(this, wiql).RunCountQuery();
        }

        public int QueryCount(string wiql, IDictionary context)
        {
            return new Query(this, wiql, context).RunCountQuery();
        }

        public WorkItemLinkInfo[] QueryLinks(string wiql)
        {
            return new Query(this, wiql).RunLinkQuery();
        }

        /// <summary>
        /// Saves every item it can; the items that fail come back as errors.
        /// </summary>
        public BatchSaveError[] BatchSave(WorkItem[] workitems)
        {
            return BatchSave(workitems, SaveFlags.None);
        }

        public BatchSaveError[] BatchSave(WorkItem[] workitems, SaveFlags flags)
        {
            var errors = new List<BatchSaveError>();
            foreach (var workItem in workitems)
            {
                try
                {
                    workItem.Save(flags);
                }
                catch (Exception ex)
                {
                    errors.Add(new BatchSaveError(workItem, ex));
                }
            }

            return errors.ToArray();
        }

        public IEnumerable<WorkItemOperationError> DestroyWorkItems(IEnumerable<int> ids)
        {
            var list = ids.ToList();
            Data.Change(() =>
            {
                Data.WorkItems.Where(w => list.Contains((int)w.Attribute("id"))).Remove();
                Data.Links.Where(l => list.Contains((int)l.Attribute("source")) || list.Contains((int)l.Attribute("target"))).Remove();
                return 0;
            });
            // Always empty here, even for ids that match no item, unlike the client library, which
            // returns an error for each id it could not destroy.
            return new WorkItemOperationError[0];
        }

        /// <summary>
        /// This and the two methods below are empty in this stub, while the client library
        /// refreshes its cached metadata in them.
        /// </summary>
        public void RefreshCache()
        {
        }

        public void RefreshCache(bool forceRefresh)
        {
        }

        public void SyncToCache()
        {
        }

        internal XElement FieldDefinitionElement(string nameOrRef) => Data.FieldDefinition(nameOrRef);
    }

    public class WorkItemOperationError
    {
        public int Id { get; set; }

        public Exception Exception { get; set; }
    }

    /// <summary>
    /// The store's answer for one item that a batch save could not save.
    /// </summary>
    public class BatchSaveError
    {
        public BatchSaveError(WorkItem workItem, Exception exception)
        {
            WorkItem = workItem;
            Exception = exception;
        }

        public WorkItem WorkItem { get; private set; }

        public Exception Exception { get; private set; }
    }

    public abstract class ReadOnlyList<T> : IEnumerable<T>, IEnumerable
    {
        protected readonly List<T> Items;

        protected ReadOnlyList(IEnumerable<T> items)
        {
            Items = items.ToList();
        }

        public int Count => Items.Count;

        public T this[int index] => Items[index];

        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
    }

    public class Project
    {
        internal Project(WorkItemStore store, XElement element)
        {
            Store = store;
            Element = element;
        }

        internal XElement Element { get; private set; }

        public WorkItemStore Store { get; private set; }

        public string Name => (string)Element.Attribute("name");

        /// <summary>
        /// The position in the collection file plus one here, so removing an earlier project
        /// renumbers the rest. The client library gives the server's id.
        /// </summary>
        public int Id => Store.Data.Projects.ToList().IndexOf(Element) + 1;

        /// <summary>
        /// The project's guid, in the form the connection strings carry.
        /// </summary>
        public string Guid => (string)Element.Attribute("id");

        public Uri Uri => new Uri("vstfs:///Classification/TeamProject/" + Guid);

        public WorkItemTypeCollection WorkItemTypes => new WorkItemTypeCollection(Element.Elements("workItemType").Select(t => new WorkItemType(this, t)));

        public CategoryCollection Categories => new CategoryCollection(Element.Elements("category").Select(c => new Category(this, c)));

        public NodeCollection AreaRootNodes => new NodeCollection(Element.Elements("areas").Elements("node").Select(n => new Node(this, n, null, true)));

        public NodeCollection IterationRootNodes => new NodeCollection(Element.Elements("iterations").Elements("node").Select(n => new Node(this, n, null, false)));

        public QueryHierarchy QueryHierarchy => new QueryHierarchy(this);

        public ProjectCollection Projects => Store.Projects;

        public override string ToString() => Name;

        internal Node FindNode(NodeCollection nodes, string path)
        {
            foreach (var node in nodes)
            {
                if (string.Equals(node.Path, path, StringComparison.OrdinalIgnoreCase))
                {
                    return node;
                }

                var found = FindNode(node.ChildNodes, path);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        internal IEnumerable<string> AreaPaths => new[] { Name }.Concat(AreaRootNodes.SelectMany(n => n.AllPaths));

        internal IEnumerable<string> IterationPaths => new[] { Name }.Concat(IterationRootNodes.SelectMany(n => n.AllPaths));
    }

    public class ProjectCollection : ReadOnlyList<Project>
    {
        internal ProjectCollection(IEnumerable<Project> items) : base(items)
        {
        }

        public Project this[string name]
        {
            get
            {
                var project = Items.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                if (project == null)
                {
                    throw new DeniedOrNotExistException("TF26000: The project " + name + " does not exist.");
                }

                return project;
            }
        }

        public bool Contains(string name) => Items.Any(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

        public Project GetById(int id) => Items.FirstOrDefault(p => p.Id == id);
    }

    /// <summary>
    /// A work item type of a project: its fields with their rules, and its states.
    /// </summary>
    public class WorkItemType
    {
        internal WorkItemType(Project project, XElement element)
        {
            Project = project;
            Element = element;
        }

        internal XElement Element { get; private set; }

        public Project Project { get; private set; }

        public WorkItemStore Store => Project.Store;

        public string Name => (string)Element.Attribute("name");

        public string Description => (string)Element.Attribute("description") ?? string.Empty;

        /// <summary>
        /// The fields the type lists, and the computed system fields every type has.
        /// </summary>
        public FieldDefinitionCollection FieldDefinitions
        {
            get
            {
                var listed = Element.Elements("field").Select(f => (string)f.Attribute("ref")).ToList();
                var computed = Store.Data.FieldDefinitions.Where(f => (bool?)f.Attribute("computed") == true && ((string)f.Attribute("ref")).StartsWith("System.", StringComparison.Ordinal)
                                                                      && !listed.Contains((string)f.Attribute("ref"), StringComparer.OrdinalIgnoreCase) && (string)f.Attribute("ref") != "System.Links.LinkType");
                return new FieldDefinitionCollection(listed.Select(r => Store.FieldDefinitionElement(r)).Concat(computed)
                    .Where(f => f != null).Select(f => new FieldDefinition(Store, f, this)));
            }
        }

        public WorkItem NewWorkItem() => new WorkItem(this);

        internal XElement FieldRule(string referenceName) => Element.Elements("field").FirstOrDefault(f => string.Equals((string)f.Attribute("ref"), referenceName, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// The type as a work item type definition document (WITD: its root in the typedef namespace, the rest in none).
        /// </summary>
        public XmlDocument Export(bool includeGlobalListsFlag)
        {
            // includeGlobalListsFlag is ignored and no global lists are ever written. The workflow
            // gets just one transition, from nothing into the first state. The client library
            // exports the type's full definition.
            var fields = new XElement("FIELDS");
            foreach (FieldDefinition definition in FieldDefinitions)
            {
                var field = new XElement("FIELD",
                    new XAttribute("name", definition.Name),
                    new XAttribute("refname", definition.ReferenceName),
                    new XAttribute("type", definition.FieldType.ToString()));
                var rule = FieldRule(definition.ReferenceName);
                if ((bool?)rule?.Attribute("required") == true)
                {
                    field.Add(new XElement("REQUIRED"));
                }

                if (definition.AllowedValues.Count > 0 && definition.ReferenceName != CoreFieldReferenceNames.State)
                {
                    field.Add(new XElement("ALLOWEDVALUES", definition.AllowedValues.Cast<string>().Select(v => new XElement("LISTITEM", new XAttribute("value", v)))));
                }

                if ((string)rule?.Attribute("default") != null)
                {
                    field.Add(new XElement("DEFAULT", new XAttribute("from", "value"), new XAttribute("value", (string)rule.Attribute("default"))));
                }

                fields.Add(field);
            }

            var states = new XElement("STATES", StateNames.Select(s => new XElement("STATE", new XAttribute("value", s))));
            var transitions = new XElement("TRANSITIONS", StateNames.Take(1).Select(s => new XElement("TRANSITION", new XAttribute("from", string.Empty), new XAttribute("to", s))));
            XNamespace typedef = "http://schemas.microsoft.com/VisualStudio/2008/workitemtracking/typedef";
            var document = new XDocument(new XElement(typedef + "WITD", new XAttribute(XNamespace.Xmlns + "witd", typedef),
                new XAttribute("application", "Work item type editor"), new XAttribute("version", "1.0"),
                new XElement("WORKITEMTYPE", new XAttribute("name", Name),
                    new XElement("DESCRIPTION", Description),
                    fields,
                    new XElement("WORKFLOW", states, transitions),
                    new XElement("FORM", new XElement("Layout", FieldDefinitions.Cast<FieldDefinition>().Select(f =>
                        new XElement("Control", new XAttribute("FieldName", f.ReferenceName), new XAttribute("Label", f.Name))))))));
            var xml = new XmlDocument();
            xml.LoadXml(document.ToString());
            return xml;
        }

        internal IEnumerable<string> StateNames => FieldRule(CoreFieldReferenceNames.State)?.Elements("allowed").Select(a => a.Value) ?? Enumerable.Empty<string>();

        public override string ToString() => Name;
    }

    public class WorkItemTypeCollection : ReadOnlyList<WorkItemType>
    {
        internal WorkItemTypeCollection(IEnumerable<WorkItemType> items) : base(items)
        {
        }

        public WorkItemType this[string name]
        {
            get
            {
                var type = Items.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
                if (type == null)
                {
                    throw new WorkItemTypeDeniedOrNotExistException("TF26045: The work item type " + name + " does not exist.");
                }

                return type;
            }
        }

        public bool Contains(string name) => Items.Any(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// A field of the collection; read through a work item type it carries that type's allowed values.
    /// </summary>
    public class FieldDefinition
    {
        internal FieldDefinition(WorkItemStore store, XElement element, WorkItemType type)
        {
            Store = store;
            Element = element;
            WorkItemType = type;
        }

        internal XElement Element { get; private set; }

        internal WorkItemStore Store { get; private set; }

        internal WorkItemType WorkItemType { get; private set; }

        internal XElement Rule => WorkItemType?.FieldRule(ReferenceName);

        public string Name => (string)Element.Attribute("name");

        public string ReferenceName => (string)Element.Attribute("ref");

        /// <summary>
        /// As for projects, the position in the file plus one here rather than the server's id.
        /// </summary>
        public int Id => Store.Data.FieldDefinitions.ToList().IndexOf(Element) + 1;

        public FieldType FieldType => (FieldType)Enum.Parse(typeof(FieldType), (string)Element.Attribute("type") ?? "String");

        public Type SystemType
        {
            get
            {
                switch (FieldType)
                {
                    case FieldType.Integer:
                        return typeof(int);
                    case FieldType.Double:
                        return typeof(double);
                    case FieldType.DateTime:
                        return typeof(DateTime);
                    case FieldType.Boolean:
                        return typeof(bool);
                    case FieldType.Guid:
                        return typeof(Guid);
                    default:
                        return typeof(string);
                }
            }
        }

        /// <summary>
        /// The values the type allows; for the state field its states, for identity fields the users.
        /// </summary>
        public AllowedValuesCollection AllowedValues
        {
            get
            {
                var values = Rule?.Elements("allowed").Select(a => a.Value).ToList() ?? new List<string>();
                if (values.Count == 0 && IsIdentity)
                {
                    values = Store.Data.Identities.Select(i => (string)i.Attribute("name")).ToList();
                }

                if (values.Count == 0 && WorkItemType != null && FieldType == FieldType.TreePath)
                {
                    values = (ReferenceName == CoreFieldReferenceNames.AreaPath ? WorkItemType.Project.AreaPaths : WorkItemType.Project.IterationPaths).ToList();
                }

                return new AllowedValuesCollection(values);
            }
        }

        public AllowedValuesCollection ProhibitedValues => new AllowedValuesCollection(new string[0]);

        public bool IsIdentity => (bool?)Element.Attribute("identity") == true;

        public bool IsUserNameField => IsIdentity;

        public bool IsComputed => (bool?)Element.Attribute("computed") == true;

        public bool IsEditable => !IsComputed && (bool?)Rule?.Attribute("readOnly") != true;

        public bool IsCoreField => ReferenceName.StartsWith("System.", StringComparison.Ordinal);

        /// <summary>
        /// Fixed here, as are IsIndexed, IsUsedInGlobalWorkflow, Usage and ReportingAttributes
        /// below. The client library reads these from the field's definition on the server.
        /// </summary>
        public bool IsQueryable => true;

        public bool IsIndexed => false;

        public bool IsLongText => FieldType == FieldType.Html || FieldType == FieldType.PlainText || FieldType == FieldType.History;

        public bool IsCloneable => !IsComputed && ReferenceName != CoreFieldReferenceNames.State && ReferenceName != CoreFieldReferenceNames.Reason;

        public bool IsUsedInGlobalWorkflow => false;

        public bool CanSortBy => !IsLongText;

        public bool IsReportable => !IsLongText;

        /// <summary>
        /// The allowed values while other fields hold the filters' values: a type rule
        /// <c>&lt;when field=".." value=".."&gt;&lt;allowed&gt;..</c> narrows them; without a matching
        /// rule all allowed values apply.
        /// </summary>
        public AllowedValuesCollection FilteredAllowedValues(FieldFilterList filters)
        {
            var narrowed = Rule?.Elements("when")
                .Where(w => filters.Any(f => string.Equals(f.FieldDefinition.ReferenceName, (string)w.Attribute("field"), StringComparison.OrdinalIgnoreCase)
                                             && string.Equals(Convert.ToString(f.Value, System.Globalization.CultureInfo.InvariantCulture), (string)w.Attribute("value"), StringComparison.OrdinalIgnoreCase)))
                .SelectMany(w => w.Elements("allowed").Select(a => a.Value)).ToList();
            return narrowed != null && narrowed.Count > 0 ? new AllowedValuesCollection(narrowed) : AllowedValues;
        }

        public bool SupportsTextQuery => FieldType == FieldType.String || IsLongText;

        public string HelpText => (string)Rule?.Attribute("help") ?? string.Empty;

        public FieldUsage Usage => FieldUsage.WorkItem;

        public ReportingType ReportingAttributes => ReportingType.None;

        public bool IsRequired => (bool?)Rule?.Attribute("required") == true;

        public string DefaultValue => (string)Rule?.Attribute("default");

        public override string ToString() => Name;
    }

    /// <summary>
    /// A field and the value it holds, for reading another field's allowed values.
    /// </summary>
    public class FieldFilter
    {
        public FieldFilter(FieldDefinition fieldDefinition, object value)
        {
            FieldDefinition = fieldDefinition;
            Value = value;
        }

        public FieldDefinition FieldDefinition { get; private set; }

        public object Value { get; private set; }
    }

    public class FieldFilterList : List<FieldFilter>
    {
    }

    public class FieldDefinitionCollection : ReadOnlyList<FieldDefinition>
    {
        internal FieldDefinitionCollection(IEnumerable<FieldDefinition> items) : base(items)
        {
        }

        public FieldDefinition this[string name]
        {
            get
            {
                var definition = Find(name);
                if (definition == null)
                {
                    throw new FieldDefinitionNotExistException("TF26027: A field definition " + name + " in the work item type definition file does not exist.");
                }

                return definition;
            }
        }

        private FieldDefinition Find(string name)
        {
            return Items.FirstOrDefault(f => string.Equals(f.ReferenceName, name, StringComparison.OrdinalIgnoreCase))
                   ?? Items.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public FieldDefinition this[CoreField field] => this["System." + field];

        public bool Contains(string name) => Find(name) != null;

        public bool TryGetByName(string name, out FieldDefinition definition)
        {
            definition = Find(name);
            return definition != null;
        }

        public FieldDefinition GetById(int id) => Items.FirstOrDefault(f => f.Id == id);

        public void Add(FieldDefinition definition)
        {
            Items.Add(definition);
        }
    }

    public class AllowedValuesCollection : ReadOnlyList<string>
    {
        internal AllowedValuesCollection(IEnumerable<string> items) : base(items)
        {
        }

        public bool Contains(string value) => Items.Any(v => string.Equals(v, value, StringComparison.OrdinalIgnoreCase));

        public int IndexOf(string value) => Items.FindIndex(v => string.Equals(v, value, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// An area or iteration node.
    /// </summary>
    public class Node
    {
        private readonly XElement _element;

        internal Node(Project project, XElement element, Node parent, bool isArea)
        {
            Project = project;
            _element = element;
            ParentNode = parent;
            IsAreaNode = isArea;
        }

        public Project Project { get; private set; }

        public Node ParentNode { get; private set; }

        public bool IsAreaNode { get; private set; }

        public bool IsIterationNode => !IsAreaNode;

        public string Name => (string)_element.Attribute("name");

        /// <summary>
        /// Without an id attribute the id comes from the path's hash code here, so two paths can
        /// share an id. The client library gives the server's node id.
        /// </summary>
        public int Id => (int?)_element.Attribute("id") ?? Math.Abs(Path.GetHashCode() % 100000);

        public string Path => (ParentNode == null ? Project.Name : ParentNode.Path) + "\\" + Name;

        public Uri Uri => new Uri("vstfs:///Classification/Node/" + Id);

        public NodeCollection ChildNodes => new NodeCollection(_element.Elements("node").Select(n => new Node(Project, n, this, IsAreaNode)));

        public bool HasChildNodes => _element.Elements("node").Any();

        internal IEnumerable<string> AllPaths => new[] { Path }.Concat(ChildNodes.SelectMany(c => c.AllPaths));

        public override string ToString() => Name;
    }

    public class NodeCollection : ReadOnlyList<Node>
    {
        internal NodeCollection(IEnumerable<Node> items) : base(items)
        {
        }

        public Node this[string name] => Items.FirstOrDefault(n => string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public class Category
    {
        private readonly XElement _element;

        internal Category(Project project, XElement element)
        {
            Project = project;
            _element = element;
        }

        public Project Project { get; private set; }

        public string Name => (string)_element.Attribute("name");

        public string ReferenceName => (string)_element.Attribute("ref");

        public WorkItemType DefaultWorkItemType => Project.WorkItemTypes[(string)_element.Attribute("default") ?? _element.Elements("type").First().Value];

        public WorkItemTypeCollection WorkItemTypes => new WorkItemTypeCollection(_element.Elements("type").Select(t => Project.WorkItemTypes[t.Value]));

        public override string ToString() => Name;
    }

    public class CategoryCollection : ReadOnlyList<Category>
    {
        internal CategoryCollection(IEnumerable<Category> items) : base(items)
        {
        }

        public Category this[string referenceName] => Items.FirstOrDefault(c => string.Equals(c.ReferenceName, referenceName, StringComparison.OrdinalIgnoreCase) || string.Equals(c.Name, referenceName, StringComparison.OrdinalIgnoreCase));

        public bool Contains(string referenceName) => this[referenceName] != null;

        /// <summary>
        /// The categories as a categories definition document.
        /// </summary>
        public XmlDocument Export()
        {
            var document = new XDocument(new XElement("CATEGORIES", Items.Select(c => new XElement("CATEGORY",
                new XAttribute("refname", c.ReferenceName), new XAttribute("name", c.Name),
                new XElement("DEFAULTWORKITEMTYPE", new XAttribute("name", c.DefaultWorkItemType.Name)),
                c.WorkItemTypes.Where(t => t.Name != c.DefaultWorkItemType.Name).Select(t => new XElement("WORKITEMTYPE", new XAttribute("name", t.Name)))))));
            var xml = new XmlDocument();
            xml.LoadXml(document.ToString());
            return xml;
        }
    }

    public class WorkItemTrackingException : Exception
    {
        public WorkItemTrackingException(string message) : base(message)
        {
        }

        public WorkItemTrackingException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public class DeniedOrNotExistException : WorkItemTrackingException
    {
        public DeniedOrNotExistException(string message) : base(message)
        {
        }
    }

    public class WorkItemTypeDeniedOrNotExistException : DeniedOrNotExistException
    {
        public WorkItemTypeDeniedOrNotExistException(string message) : base(message)
        {
        }
    }

    public class FieldDefinitionNotExistException : WorkItemTrackingException
    {
        public FieldDefinitionNotExistException(string message) : base(message)
        {
        }
    }

    public class ValidationException : WorkItemTrackingException
    {
        public ValidationException(string message) : base(message)
        {
        }
    }

    public class ItemAlreadyUpdatedOnServerException : ValidationException
    {
        public ItemAlreadyUpdatedOnServerException(string message, List<FieldConflict> fieldConflicts = null) : base(message)
        {
            FieldConflicts = fieldConflicts ?? new List<FieldConflict>();
        }

        /// <summary>
        /// The fields changed both here and on the server since the item was read.
        /// </summary>
        public List<FieldConflict> FieldConflicts { get; private set; }
    }

    public class FieldConflict
    {
        public FieldConflict(string fieldReferenceName, object baseValue, object localValue, object serverValue)
        {
            FieldReferenceName = fieldReferenceName;
            BaseValue = baseValue;
            LocalValue = localValue;
            ServerValue = serverValue;
        }

        public string FieldReferenceName { get; private set; }

        public object BaseValue { get; private set; }

        public object LocalValue { get; private set; }

        public object ServerValue { get; private set; }
    }

    public class VerbatimMessageException : WorkItemTrackingException
    {
        public VerbatimMessageException(string message) : base(message)
        {
        }
    }

    public class ServerRejectedChangesException : ValidationException
    {
        public ServerRejectedChangesException(string message) : base(message)
        {
        }
    }
}
