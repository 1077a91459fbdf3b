// Stands in for the work item of Microsoft.TeamFoundation.WorkItemTracking.Client: fields, rules,
// revisions, links and attachments, saved as a new revision into the collection file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    /// <summary>
    /// Holds a work item's field values in two case-insensitive dictionaries, the current ones and
    /// those read from the last stored revision, and treats any difference between them as a
    /// pending change. A new item starts from its type's defaults and has no XML element until it
    /// is saved. An existing item is loaded from the revision elements of its XML node, up to a
    /// chosen revision when one is given, together with its links and the attachments not yet
    /// removed at that revision. Field and FieldCollection route every read and write through the
    /// owning item, which converts text to the field's type, and Field.Status checks a few rules.
    /// Save validates the item and merges with a newer stored revision when the flags allow, then
    /// appends a new revision element inside the store's Change call, writes new links and
    /// attachments, and reloads the item.
    /// </summary>
    public enum FieldStatus
    {
        Valid,
        InvalidEmpty,
        InvalidNotEmpty,
        InvalidFormat,
        InvalidListValue,
        InvalidOldValue,
        InvalidNotOldValue,
        InvalidEmptyOrOldValue,
        InvalidNotEmptyOrOldValue,
        InvalidValueInOtherField,
        InvalidValueNotInOtherField,
        InvalidDate,
        InvalidTooLong,
        InvalidType,
        InvalidComputedField,
        InvalidPath,
        InvalidCharacters,
        InvalidUnknown
    }

    /// <summary>
    /// A work item: the values of its latest (or a chosen) revision, changed in memory and saved as a
    /// new revision.
    /// </summary>
    public class WorkItem
    {
        private static readonly string[] Computed =
        {
            CoreFieldReferenceNames.Id, CoreFieldReferenceNames.Rev, CoreFieldReferenceNames.ChangedDate, CoreFieldReferenceNames.ChangedBy,
            CoreFieldReferenceNames.CreatedDate, CoreFieldReferenceNames.CreatedBy, CoreFieldReferenceNames.AuthorizedAs,
            CoreFieldReferenceNames.TeamProject, CoreFieldReferenceNames.WorkItemType, CoreFieldReferenceNames.RevisedDate, CoreFieldReferenceNames.NodeName,
            CoreFieldReferenceNames.AreaId, CoreFieldReferenceNames.IterationId, CoreFieldReferenceNames.RelatedLinkCount, CoreFieldReferenceNames.HyperLinkCount,
            CoreFieldReferenceNames.ExternalLinkCount, CoreFieldReferenceNames.AttachedFileCount
        };

        private XElement _element;
        private readonly int? _asOfRevision;
        private Dictionary<string, object> _values;
        private Dictionary<string, object> _original;
        private WorkItemType _type;
        private List<Link> _links;
        private List<Attachment> _attachments;
        private readonly List<int> _removedLinkKeys = new List<int>();

        public WorkItem(WorkItemType type)
        {
            _type = type;
            Store = type.Store;
            _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            _original = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            _links = new List<Link>();
            _attachments = new List<Attachment>();
            foreach (FieldDefinition definition in type.FieldDefinitions)
            {
                if (definition.DefaultValue != null)
                {
                    _values[definition.ReferenceName] = Convert(definition, definition.DefaultValue);
                }
            }

            _values[CoreFieldReferenceNames.WorkItemType] = type.Name;
            _values[CoreFieldReferenceNames.TeamProject] = type.Project.Name;
            if (!_values.ContainsKey(CoreFieldReferenceNames.State))
            {
                var first = type.StateNames.FirstOrDefault();
                if (first != null)
                {
                    _values[CoreFieldReferenceNames.State] = first;
                }
            }

            if (!_values.ContainsKey(CoreFieldReferenceNames.AreaPath))
            {
                _values[CoreFieldReferenceNames.AreaPath] = type.Project.Name;
            }

            if (!_values.ContainsKey(CoreFieldReferenceNames.IterationPath))
            {
                _values[CoreFieldReferenceNames.IterationPath] = type.Project.Name;
            }

            TemporaryId = -Math.Abs(Guid.NewGuid().GetHashCode() % 100000) - 1;
        }

        internal WorkItem(WorkItemStore store, XElement element, int? asOfRevision)
        {
            Store = store;
            _element = element;
            _asOfRevision = asOfRevision;
            Load();
        }

        private void Load()
        {
            var project = Store.Projects[(string)_element.Attribute("project")];
            _type = project.WorkItemTypes[(string)_element.Attribute("type")];
            var revision = RevisionElements.Last();
            _values = ReadValues(revision);
            _original = new Dictionary<string, object>(_values, StringComparer.OrdinalIgnoreCase);
            _values[CoreFieldReferenceNames.History] = string.Empty;
            _original[CoreFieldReferenceNames.History] = string.Empty;
            _links = LoadLinks(Rev).ToList();
            _attachments = _element.Elements("attachment")
                .Where(a => (int)a.Attribute("rev") <= Rev && ((int?)a.Attribute("removedRev") == null || (int)a.Attribute("removedRev") > Rev))
                .Select(a => new Attachment(this, a)).ToList();
            _removedLinkKeys.Clear();
            _values[CoreFieldReferenceNames.RelatedLinkCount] = _original[CoreFieldReferenceNames.RelatedLinkCount] = _links.OfType<RelatedLink>().Count();
            _values[CoreFieldReferenceNames.HyperLinkCount] = _original[CoreFieldReferenceNames.HyperLinkCount] = _links.OfType<Hyperlink>().Count();
            _values[CoreFieldReferenceNames.ExternalLinkCount] = _original[CoreFieldReferenceNames.ExternalLinkCount] = _links.OfType<ExternalLink>().Count();
            _values[CoreFieldReferenceNames.AttachedFileCount] = _original[CoreFieldReferenceNames.AttachedFileCount] = _attachments.Count;
        }

        internal IEnumerable<XElement> RevisionElements => _element.Elements("revision").Where(r => _asOfRevision == null || (int)r.Attribute("rev") <= _asOfRevision);

        internal Dictionary<string, object> ReadValues(XElement revision)
        {
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var field in revision.Elements("field"))
            {
                var reference = (string)field.Attribute("ref");
                var definition = Store.FieldDefinitions.Cast<FieldDefinition>().FirstOrDefault(f => f.ReferenceName == reference);
                values[reference] = definition == null ? field.Value : Convert(definition, field.Value);
            }

            values[CoreFieldReferenceNames.Id] = (int)_element.Attribute("id");
            values[CoreFieldReferenceNames.Rev] = (int)revision.Attribute("rev");
            values[CoreFieldReferenceNames.ChangedDate] = ((DateTime)revision.Attribute("date")).ToLocalTime();
            values[CoreFieldReferenceNames.ChangedBy] = (string)revision.Attribute("by");
            values[CoreFieldReferenceNames.AuthorizedAs] = (string)revision.Attribute("by");
            values[CoreFieldReferenceNames.History] = (string)revision.Element("history") ?? string.Empty;
            var first = _element.Elements("revision").First();
            values[CoreFieldReferenceNames.CreatedDate] = ((DateTime)first.Attribute("date")).ToLocalTime();
            values[CoreFieldReferenceNames.CreatedBy] = (string)first.Attribute("by");
            values[CoreFieldReferenceNames.WorkItemType] = (string)_element.Attribute("type");
            values[CoreFieldReferenceNames.TeamProject] = (string)_element.Attribute("project");
            var next = revision.ElementsAfterSelf("revision").FirstOrDefault();
            values[CoreFieldReferenceNames.RevisedDate] = next == null ? new DateTime(9999, 1, 1) : ((DateTime)next.Attribute("date")).ToLocalTime();
            if (_type != null)
            {
                values[CoreFieldReferenceNames.AreaId] = Project.FindNode(Project.AreaRootNodes, values.ContainsKey(CoreFieldReferenceNames.AreaPath) ? (string)values[CoreFieldReferenceNames.AreaPath] : null)?.Id ?? 0;
                values[CoreFieldReferenceNames.IterationId] = Project.FindNode(Project.IterationRootNodes, values.ContainsKey(CoreFieldReferenceNames.IterationPath) ? (string)values[CoreFieldReferenceNames.IterationPath] : null)?.Id ?? 0;
            }

            values[CoreFieldReferenceNames.NodeName] = ((string)(values.ContainsKey(CoreFieldReferenceNames.AreaPath) ? values[CoreFieldReferenceNames.AreaPath] : null) ?? string.Empty).Split('\\').Last();
            return values;
        }

        internal static object Convert(FieldDefinition definition, string text)
        {
            if (text == null)
            {
                return null;
            }

            switch (definition.FieldType)
            {
                case FieldType.Integer:
                    int i;
                    return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? (object)i : text;
                case FieldType.Double:
                    double d;
                    return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (object)d : text;
                case FieldType.DateTime:
                    DateTime t;
                    return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out t) ? (object)t.ToLocalTime() : text;
                case FieldType.Boolean:
                    bool b;
                    return bool.TryParse(text, out b) ? (object)b : text;
                default:
                    return text;
            }
        }

        internal static string ToText(object value)
        {
            if (value == null)
            {
                return null;
            }

            if (value is DateTime)
            {
                return ((DateTime)value).ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
            }

            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private IEnumerable<Link> LoadLinks(int rev)
        {
            var id = Id;
            foreach (var link in Store.Data.Links)
            {
                if ((int?)link.Attribute("rev") > rev && _asOfRevision != null)
                {
                    continue;
                }

                var typeName = (string)link.Attribute("type");
                var linkType = Store.WorkItemLinkTypes.Cast<WorkItemLinkType>().FirstOrDefault(t => t.ReferenceName == typeName);
                if (linkType == null)
                {
                    continue;
                }

                if ((int)link.Attribute("source") == id)
                {
                    yield return new WorkItemLink(linkType.ForwardEnd, id, (int)link.Attribute("target")) { Comment = (string)link.Attribute("comment") ?? string.Empty, Element = link };
                }
                else if ((int)link.Attribute("target") == id)
                {
                    yield return new WorkItemLink(linkType.ReverseEnd, id, (int)link.Attribute("source")) { Comment = (string)link.Attribute("comment") ?? string.Empty, Element = link };
                }
            }

            foreach (var link in _element.Elements("hyperlink"))
            {
                yield return new Hyperlink((string)link.Attribute("location")) { Comment = (string)link.Attribute("comment") ?? string.Empty, Element = link };
            }

            foreach (var link in _element.Elements("externalLink"))
            {
                yield return new ExternalLink(new RegisteredLinkType((string)link.Attribute("type")), (string)link.Attribute("uri")) { Comment = (string)link.Attribute("comment") ?? string.Empty, Element = link };
            }
        }

        public WorkItemStore Store { get; private set; }

        public WorkItemType Type => _type;

        public Project Project => _type.Project;

        public int Id => _element == null ? 0 : (int)_element.Attribute("id");

        public int TemporaryId { get; private set; }

        public int Rev => _element == null ? 0 : (int)_values[CoreFieldReferenceNames.Rev];

        public int Revision => Rev;

        public bool IsNew => _element == null;

        public bool IsOpen { get; private set; }

        /// <summary>
        /// This stub fixes the value at false, even after PartialOpen is called. In TFS it reports
        /// whether the item was opened for partial modification.
        /// </summary>
        public bool IsPartialOpen => false;

        public bool IsReadOnly => _asOfRevision != null && _asOfRevision < _element.Elements("revision").Count();

        public bool IsReadOnlyOpen => IsReadOnly;

        public Uri Uri => new Uri("vstfs:///WorkItemTracking/WorkItem/" + Id);

        public string DisplayForm => Type.Element.Element("form")?.ToString() ?? string.Empty;

        public string NodeName => (string)this[CoreFieldReferenceNames.AreaPath];

        public bool IsDirty => _values.Any(v => !Equals(v.Value, Original(v.Key))) || _links.Any(l => l.IsNew) || _removedLinkKeys.Count > 0 || _attachments.Any(a => !a.IsSaved) || _removedAttachments.Count > 0;

        private readonly List<Attachment> _removedAttachments = new List<Attachment>();

        internal object Original(string referenceName)
        {
            object value;
            return _original.TryGetValue(referenceName, out value) ? value : null;
        }

        internal object Value(string referenceName)
        {
            object value;
            return _values.TryGetValue(referenceName, out value) ? value : null;
        }

        internal void SetValue(FieldDefinition definition, object value)
        {
            if (value is string && definition.FieldType != FieldType.String && definition.FieldType != FieldType.Html && definition.FieldType != FieldType.PlainText
                && definition.FieldType != FieldType.History && definition.FieldType != FieldType.TreePath)
            {
                value = Convert(definition, (string)value);
            }

            _values[definition.ReferenceName] = value;
        }

        public FieldCollection Fields => new FieldCollection(_type.FieldDefinitions.Cast<FieldDefinition>().Select(d => new Field(this, d)));

        public object this[string name]
        {
            get { return Fields[name].Value; }
            set { Fields[name].Value = value; }
        }

        public object this[CoreField field]
        {
            get { return Fields[CoreName(field)].Value; }
            set { Fields[CoreName(field)].Value = value; }
        }

        private static string CoreName(CoreField field)
        {
            return "System." + field;
        }

        public string Title
        {
            get { return (string)Value(CoreFieldReferenceNames.Title); }
            set { this[CoreFieldReferenceNames.Title] = value; }
        }

        public string Description
        {
            get { return (string)Value(CoreFieldReferenceNames.Description) ?? string.Empty; }
            set { this[CoreFieldReferenceNames.Description] = value; }
        }

        public string State
        {
            get { return (string)Value(CoreFieldReferenceNames.State); }
            set { this[CoreFieldReferenceNames.State] = value; }
        }

        public string Reason
        {
            get { return (string)Value(CoreFieldReferenceNames.Reason) ?? string.Empty; }
            set { this[CoreFieldReferenceNames.Reason] = value; }
        }

        public string History
        {
            get { return (string)Value(CoreFieldReferenceNames.History) ?? string.Empty; }
            set { _values[CoreFieldReferenceNames.History] = value; }
        }

        public string Tags
        {
            get { return (string)Value(CoreFieldReferenceNames.Tags) ?? string.Empty; }
            set { _values[CoreFieldReferenceNames.Tags] = value; }
        }

        public string AreaPath
        {
            get { return (string)Value(CoreFieldReferenceNames.AreaPath); }
            set { this[CoreFieldReferenceNames.AreaPath] = value; }
        }

        public string IterationPath
        {
            get { return (string)Value(CoreFieldReferenceNames.IterationPath); }
            set { this[CoreFieldReferenceNames.IterationPath] = value; }
        }

        public int AreaId => Project.FindNode(Project.AreaRootNodes, AreaPath)?.Id ?? 0;

        public int IterationId => Project.FindNode(Project.IterationRootNodes, IterationPath)?.Id ?? 0;

        public string CreatedBy => (string)Value(CoreFieldReferenceNames.CreatedBy);

        public string ChangedBy => (string)Value(CoreFieldReferenceNames.ChangedBy);

        public DateTime CreatedDate => (DateTime?)Value(CoreFieldReferenceNames.CreatedDate) ?? DateTime.Now;

        public DateTime ChangedDate => (DateTime?)Value(CoreFieldReferenceNames.ChangedDate) ?? DateTime.Now;

        /// <summary>
        /// This stub fixes the value at DateTime.MaxValue, even for an item read as of an older
        /// revision. TFS gives the date on which a later revision replaced that one.
        /// </summary>
        public DateTime RevisedDate => DateTime.MaxValue;

        public DateTime AuthorizedDate => ChangedDate;

        public LinkCollection Links => new LinkCollection(this, _links);

        public WorkItemLinkCollection WorkItemLinks => new WorkItemLinkCollection(this, _links.OfType<WorkItemLink>());

        internal void LinksFromStore()
        {
            if (_element != null)
            {
                _links.RemoveAll(l => !l.IsNew);
                _links.AddRange(LoadLinks(Rev));
            }
        }

        internal IEnumerable<WorkItemLink> WorkItemLinksFromStore()
        {
            if (_element != null)
            {
                _links.RemoveAll(l => l is WorkItemLink && !l.IsNew);
                _links.AddRange(LoadLinks(Rev).OfType<WorkItemLink>());
            }

            return _links.OfType<WorkItemLink>();
        }

        public AttachmentCollection Attachments => new AttachmentCollection(this, _attachments);

        public RevisionCollection Revisions => new RevisionCollection(_element == null
            ? Enumerable.Empty<Revision>()
            : _element.Elements("revision").Select((r, i) => new Revision(this, r, i)));

        public int RelatedLinkCount => _links.OfType<RelatedLink>().Count();

        public int HyperLinkCount => _links.OfType<Hyperlink>().Count();

        public int ExternalLinkCount => _links.OfType<ExternalLink>().Count();

        public int AttachedFileCount => _attachments.Count;

        internal void AddLink(Link link)
        {
            if (_links.Contains(link))
            {
                throw new ValidationException("TF237099: Duplicate work item link.");
            }

            link.IsNew = true;
            link.Owner = this;
            _links.Add(link);
        }

        internal void RemoveLink(Link link)
        {
            if (_links.Remove(link) && link.Element != null)
            {
                _removedLinkKeys.Add(link.Element.GetHashCode());
                _removedLinkElements.Add(link.Element);
            }
        }

        private readonly List<XElement> _removedLinkElements = new List<XElement>();

        internal void AddAttachment(Attachment attachment)
        {
            _attachments.Add(attachment);
        }

        internal void RemoveAttachment(Attachment attachment)
        {
            if (_attachments.Remove(attachment) && attachment.IsSaved)
            {
                _removedAttachments.Add(attachment);
            }
        }

        public enum EditAction
        {
            Edit,
            AddLink,
            DeleteLink
        }

        public class EditActionEntry
        {
            public EditAction Action { get; set; }
        }

        /// <summary>
        /// One change of the item's history: a saved revision, or a link added to it.
        /// </summary>
        public class EditActionSet
        {
            public DateTime ChangedDate { get; set; }

            public string Tag { get; set; }

            public EditActionEntry[] Actions { get; set; }
        }

        /// <summary>
        /// The item's revisions and the links added to it, oldest first (dates in UTC).
        /// </summary>
        public EditActionSet[] GetActionsHistory()
        {
            if (_element == null)
            {
                return new EditActionSet[0];
            }

            var sets = _element.Elements("revision").Select(r => new EditActionSet
            {
                ChangedDate = ((DateTime)r.Attribute("date")).ToUniversalTime(),
                Tag = "Edited by " + (string)r.Attribute("by"),
                Actions = new[] { new EditActionEntry { Action = EditAction.Edit } }
            }).ToList();
            sets.AddRange(Store.Data.Links.Where(l => ((int)l.Attribute("source") == Id || (int)l.Attribute("target") == Id) && l.Attribute("added") != null).Select(l => new EditActionSet
            {
                ChangedDate = ((DateTime)l.Attribute("added")).ToUniversalTime(),
                Tag = "Added link by " + ((string)l.Attribute("by") ?? (string)Store.Data.CurrentUser?.Attribute("name")),
                Actions = new[] { new EditActionEntry { Action = EditAction.AddLink } }
            }));
            return sets.OrderBy(s => s.ChangedDate).ToArray();
        }

        /// <summary>
        /// In this stub, Open and PartialOpen only set IsOpen, because the item's data is already
        /// loaded. In TFS, Open fetches the item's full data from the server.
        /// </summary>
        public void Open()
        {
            IsOpen = true;
        }

        public void PartialOpen()
        {
            IsOpen = true;
        }

        public void Close()
        {
            IsOpen = false;
        }

        /// <summary>
        /// Drops the changes not saved yet.
        /// </summary>
        public void Reset()
        {
            if (_element == null)
            {
                _values = new Dictionary<string, object>(_original, StringComparer.OrdinalIgnoreCase);
                _links.Clear();
                _attachments.Clear();
                return;
            }

            _removedLinkElements.Clear();
            _removedAttachments.Clear();
            Load();
        }

        public void SyncToLatest()
        {
            if (_element != null)
            {
                _element = Store.Data.GetWorkItem(Id);
                _removedLinkElements.Clear();
                _removedAttachments.Clear();
                Load();
            }
        }

        public WorkItem Copy()
        {
            return Copy(_type);
        }

        public WorkItem Copy(WorkItemType targetType)
        {
            var copy = new WorkItem(targetType);
            foreach (Field field in Fields)
            {
                if (field.FieldDefinition.IsCloneable && field.FieldDefinition.ReferenceName != CoreFieldReferenceNames.History && copy.Fields.Contains(field.ReferenceName))
                {
                    copy._values[field.ReferenceName] = field.Value;
                }
            }

            return copy;
        }

        public bool IsValid()
        {
            return Validate().Count == 0;
        }

        /// <summary>
        /// The fields that break a rule of the type (required, allowed values, paths).
        /// </summary>
        public ArrayList Validate()
        {
            return new ArrayList(Fields.Cast<Field>().Where(f => !f.IsValid).ToList());
        }

        public void Save()
        {
            Save(SaveFlags.None);
        }

        /// <summary>
        /// Checks the rules and the revision, then writes the changes as a new revision.
        /// </summary>
        public void Save(SaveFlags flags)
        {
            if (IsReadOnly)
            {
                throw new ValidationException("TF237087: The work item is read-only (historical revision).");
            }

            var invalid = Validate().Cast<Field>().ToList();
            if (invalid.Count > 0)
            {
                var first = invalid[0];
                throw new ValidationException(string.Format("TF237124: Work Item is not ready to save. Field '{0}' is {1}.", first.Name, first.Status));
            }

            if (!IsDirty && !IsNew)
            {
                return;
            }

            foreach (var link in _links.Where(l => l.IsNew))
            {
                link.Check(this);
            }

            var data = Store.Data;
            data.Change(() =>
            {
                var now = DateTime.UtcNow;
                var user = data.CurrentUser;
                var userName = (string)user?.Attribute("name") ?? Environment.UserName;
                var values = _values;
                if (_element == null)
                {
                    _element = new XElement("workItem",
                        new XAttribute("id", data.NextWorkItemId()),
                        new XAttribute("project", Project.Name),
                        new XAttribute("type", _type.Name));
                    data.Root.Element("workItems").Add(_element);
                }
                else
                {
                    var stored = data.GetWorkItem(Id);
                    var storedRev = stored.Elements("revision").Count();
                    if (storedRev != Rev)
                    {
                        // Someone saved since this copy was read: only the fields changed here are
                        // merged onto the server's values, and a field changed on both sides is a
                        // conflict unless the last writer wins.
                        var server = ReadValues(stored.Elements("revision").Last());
                        Func<string, object> serverValue = key => server.ContainsKey(key) ? server[key] : null;
                        var changed = _values.Where(v => !Computed.Contains(v.Key, StringComparer.OrdinalIgnoreCase) && v.Key != CoreFieldReferenceNames.History && !Equals(v.Value, Original(v.Key))).ToList();
                        var conflicts = changed.Where(v => !Equals(serverValue(v.Key), Original(v.Key)) && !Equals(serverValue(v.Key), v.Value))
                            .Select(v => new FieldConflict(v.Key, Original(v.Key), v.Value, serverValue(v.Key))).ToList();
                        var merge = (flags & SaveFlags.MergeAll) == SaveFlags.MergeAll;
                        if (!merge || (conflicts.Count > 0 && flags != SaveFlags.MergeLastWriterWins))
                        {
                            throw new ItemAlreadyUpdatedOnServerException("TF237079: Work item " + Id + " has been updated since it was opened (revision " + storedRev + ").", conflicts);
                        }

                        values = new Dictionary<string, object>(server, StringComparer.OrdinalIgnoreCase);
                        foreach (var change in changed)
                        {
                            values[change.Key] = change.Value;
                        }
                    }

                    _element = stored;
                }

                var rev = _element.Elements("revision").Count() + 1;
                var revision = new XElement("revision", new XAttribute("rev", rev), new XAttribute("by", userName), new XAttribute("date", now));
                foreach (var value in values.Where(v => !Computed.Contains(v.Key, StringComparer.OrdinalIgnoreCase) && v.Key != CoreFieldReferenceNames.History && v.Value != null))
                {
                    revision.Add(new XElement("field", new XAttribute("ref", value.Key), ToText(value.Value)));
                }

                if (!string.IsNullOrEmpty(History))
                {
                    revision.Add(new XElement("history", History));
                }

                _element.Add(revision);
                foreach (var link in _links.Where(l => l.IsNew))
                {
                    link.Write(this, rev);
                }

                foreach (var removed in _removedLinkElements)
                {
                    removed.Remove();
                }

                foreach (var attachment in _attachments.Where(a => !a.IsSaved))
                {
                    attachment.Write(_element, rev);
                    attachment.CopyInto(data.AttachmentFolder);
                }

                foreach (var attachment in _removedAttachments)
                {
                    attachment.Element?.SetAttributeValue("removedRev", rev);
                }

                return rev;
            });

            _removedLinkElements.Clear();
            _removedAttachments.Clear();
            Load();
        }

        public override string ToString() => Id + " " + Title;
    }

    /// <summary>
    /// One field of a work item, checked against the rules of its type.
    /// </summary>
    public class Field
    {
        internal Field(WorkItem workItem, FieldDefinition definition)
        {
            WorkItem = workItem;
            FieldDefinition = definition;
        }

        public WorkItem WorkItem { get; private set; }

        public FieldDefinition FieldDefinition { get; private set; }

        public string Name => FieldDefinition.Name;

        public string ReferenceName => FieldDefinition.ReferenceName;

        public int Id => FieldDefinition.Id;

        public virtual object Value
        {
            get { return WorkItem.Value(ReferenceName); }
            set
            {
                if (!IsEditable)
                {
                    throw new ValidationException("TF26194: The value for field '" + Name + "' cannot be changed.");
                }

                WorkItem.SetValue(FieldDefinition, value);
            }
        }

        public virtual object OriginalValue => WorkItem.Original(ReferenceName);

        public bool IsDirty => !Equals(Value, OriginalValue);

        public bool IsChangedByUser => IsDirty;

        public bool IsChangedInRevision => IsDirty;

        public bool IsEditable => FieldDefinition.IsEditable && !WorkItem.IsReadOnly;

        public bool IsRequired => FieldDefinition.IsRequired;

        public bool IsComputed => FieldDefinition.IsComputed;

        public bool IsLimitedToAllowedValues => FieldDefinition.Rule?.Elements("allowed").Any() == true;

        public AllowedValuesCollection AllowedValues => FieldDefinition.AllowedValues;

        public AllowedValuesCollection ProhibitedValues => FieldDefinition.ProhibitedValues;

        /// <summary>
        /// This stub fixes the value at false, so no pattern rule is ever reported or checked. TFS
        /// reports whether the field carries a pattern-match rule.
        /// </summary>
        public bool HasPatternMatch => false;

        public bool IsValid => Status == FieldStatus.Valid;

        /// <summary>
        /// This stub can only produce Valid, InvalidEmpty, InvalidType, InvalidListValue and
        /// InvalidPath. It does not check prohibited values, length limits or rules that tie the
        /// field to another field, all of which TFS enforces.
        /// </summary>
        public FieldStatus Status
        {
            get
            {
                var value = Value;
                var text = WorkItem.ToText(value);
                if (IsRequired && string.IsNullOrEmpty(text))
                {
                    return FieldStatus.InvalidEmpty;
                }

                if (string.IsNullOrEmpty(text))
                {
                    return FieldStatus.Valid;
                }

                if (FieldDefinition.SystemType != typeof(string) && value is string)
                {
                    return FieldStatus.InvalidType;
                }

                if (IsLimitedToAllowedValues && !AllowedValues.Contains(text))
                {
                    return FieldStatus.InvalidListValue;
                }

                if (FieldDefinition.FieldType == FieldType.TreePath && WorkItem.Type != null
                    && !AllowedValues.Contains(text))
                {
                    return FieldStatus.InvalidPath;
                }

                return FieldStatus.Valid;
            }
        }

        public override string ToString() => Name;
    }

    public class FieldCollection : ReadOnlyList<Field>
    {
        internal FieldCollection(IEnumerable<Field> items) : base(items)
        {
        }

        public Field this[string name]
        {
            get
            {
                var field = Find(name);
                if (field == null)
                {
                    throw new FieldDefinitionNotExistException("TF26026: The field definition '" + name + "' does not exist.");
                }

                return field;
            }
        }

        public Field this[CoreField field] => this["System." + field];

        private Field Find(string name)
        {
            return Items.FirstOrDefault(f => string.Equals(f.ReferenceName, name, StringComparison.OrdinalIgnoreCase))
                   ?? Items.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public bool Contains(string name) => Find(name) != null;

        public bool TryGetByName(string name, out Field field)
        {
            field = Find(name);
            return field != null;
        }

        public Field GetById(int id) => Items.FirstOrDefault(f => f.Id == id);
    }

    /// <summary>
    /// One saved revision of a work item; OriginalValue of its fields is the previous revision's value.
    /// </summary>
    public class Revision
    {
        private readonly Dictionary<string, object> _values;
        private readonly Dictionary<string, object> _previous;

        internal Revision(WorkItem workItem, XElement element, int index)
        {
            WorkItem = workItem;
            Index = index;
            _values = workItem.ReadValues(element);
            var previous = element.ElementsBeforeSelf("revision").LastOrDefault();
            _previous = previous == null ? new Dictionary<string, object>() : workItem.ReadValues(previous);
            Element = element;
        }

        internal XElement Element { get; private set; }

        public WorkItem WorkItem { get; private set; }

        public int Index { get; private set; }

        public FieldCollection Fields => new FieldCollection(WorkItem.Type.FieldDefinitions.Cast<FieldDefinition>().Select(d => new RevisionField(WorkItem, d, this)));

        public object this[string name] => Fields[name].Value;

        internal object ValueOf(string reference)
        {
            object value;
            return _values.TryGetValue(reference, out value) ? value : null;
        }

        internal object PreviousOf(string reference)
        {
            object value;
            return _previous.TryGetValue(reference, out value) ? value : null;
        }

        /// <summary>
        /// This property, and Attachments below, give the work item's current links and attachments
        /// rather than those as of this revision. TFS returns the ones that belonged to the
        /// revision.
        /// </summary>
        public LinkCollection Links => WorkItem.Links;

        public AttachmentCollection Attachments => WorkItem.Attachments;

        public string GetTagLine()
        {
            return string.Format("Edited by {0} ({1})", ValueOf(CoreFieldReferenceNames.ChangedBy), ValueOf(CoreFieldReferenceNames.ChangedDate));
        }
    }

    internal class RevisionField : Field
    {
        private readonly Revision _revision;

        internal RevisionField(WorkItem workItem, FieldDefinition definition, Revision revision) : base(workItem, definition)
        {
            _revision = revision;
        }

        public override object Value => _revision.ValueOf(ReferenceName);

        public override object OriginalValue => _revision.PreviousOf(ReferenceName);
    }

    public class RevisionCollection : ReadOnlyList<Revision>
    {
        internal RevisionCollection(IEnumerable<Revision> items) : base(items)
        {
        }
    }

    /// <summary>
    /// A file attached to a work item; saving copies it into the collection's attachment folder.
    /// </summary>
    public class Attachment
    {
        private readonly string _sourcePath;

        public Attachment(string path) : this(path, string.Empty)
        {
        }

        public Attachment(string path, string comment)
        {
            _sourcePath = path;
            Comment = comment ?? string.Empty;
            var info = new FileInfo(path);
            Name = info.Name;
            Length = info.Exists ? info.Length : 0;
            CreationTimeUtc = info.Exists ? info.CreationTimeUtc : DateTime.UtcNow;
            LastWriteTimeUtc = info.Exists ? info.LastWriteTimeUtc : DateTime.UtcNow;
            AttachedTimeUtc = DateTime.UtcNow;
            FileGuid = Guid.NewGuid().ToString();
        }

        internal Attachment(WorkItem workItem, XElement element)
        {
            Element = element;
            Name = (string)element.Attribute("name");
            Comment = (string)element.Attribute("comment") ?? string.Empty;
            FileGuid = (string)element.Attribute("file");
            Length = (long?)element.Attribute("length") ?? 0;
            AttachedTimeUtc = (DateTime)element.Attribute("added");
            CreationTimeUtc = (DateTime?)element.Attribute("created") ?? AttachedTimeUtc;
            LastWriteTimeUtc = (DateTime?)element.Attribute("written") ?? AttachedTimeUtc;
            Id = (int?)element.Attribute("id") ?? 0;
            StoredPath = Path.Combine(workItem.Store.Data.AttachmentFolder, FileGuid + Path.GetExtension(Name));
            IsSaved = true;
        }

        internal XElement Element { get; private set; }

        internal string StoredPath { get; private set; }

        public string Name { get; set; }

        public string Comment { get; set; }

        public string Extension => Path.GetExtension(Name);

        public string FileGuid { get; private set; }

        public long Length { get; private set; }

        public int Id { get; private set; }

        public bool IsSaved { get; private set; }

        public Uri Uri => StoredPath == null ? null : new Uri(StoredPath);

        public DateTime AttachedTimeUtc { get; private set; }

        public DateTime AttachedTime => AttachedTimeUtc.ToLocalTime();

        public DateTime CreationTimeUtc { get; private set; }

        public DateTime CreationTime => CreationTimeUtc.ToLocalTime();

        public DateTime LastWriteTimeUtc { get; private set; }

        public DateTime LastWriteTime => LastWriteTimeUtc.ToLocalTime();

        internal void Write(XElement workItem, int rev)
        {
            Id = workItem.Elements("attachment").Count() + 1;
            Element = new XElement("attachment",
                new XAttribute("id", Id), new XAttribute("rev", rev), new XAttribute("name", Name), new XAttribute("comment", Comment),
                new XAttribute("file", FileGuid), new XAttribute("length", Length), new XAttribute("added", AttachedTimeUtc),
                new XAttribute("created", CreationTimeUtc), new XAttribute("written", LastWriteTimeUtc));
            workItem.Add(Element);
            PendingCopy = _sourcePath;
        }

        internal string PendingCopy { get; set; }

        internal void CopyInto(string attachmentFolder)
        {
            Directory.CreateDirectory(attachmentFolder);
            StoredPath = Path.Combine(attachmentFolder, FileGuid + Path.GetExtension(Name));
            File.Copy(PendingCopy, StoredPath, true);
            PendingCopy = null;
            IsSaved = true;
        }
    }

    public class AttachmentCollection : IEnumerable<Attachment>, IEnumerable
    {
        private readonly WorkItem _workItem;
        private readonly List<Attachment> _items;

        internal AttachmentCollection(WorkItem workItem, List<Attachment> items)
        {
            _workItem = workItem;
            _items = items;
        }

        public int Count => _items.Count;

        public Attachment this[int index] => _items[index];

        public int Add(Attachment attachment)
        {
            _workItem.AddAttachment(attachment);
            return _items.Count - 1;
        }

        public void Remove(Attachment attachment)
        {
            _workItem.RemoveAttachment(attachment);
        }

        public void RemoveAt(int index)
        {
            _workItem.RemoveAttachment(_items[index]);
        }

        public void Clear()
        {
            foreach (var attachment in _items.ToList())
            {
                _workItem.RemoveAttachment(attachment);
            }
        }

        public bool Contains(Attachment attachment) => _items.Contains(attachment);

        /// <summary>
        /// Reads the saved attachments again from the store.
        /// </summary>
        public void Refresh()
        {
            _workItem.SyncToLatest();
        }

        public IEnumerator<Attachment> GetEnumerator() => _items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
