// Stands in for the links of Microsoft.TeamFoundation.WorkItemTracking.Client: work item links and their
// types, hyperlinks and external links, kept in the collection file's links section.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public enum BaseLinkType
    {
        RelatedLink,
        ExternalLink,
        Hyperlink
    }

    public class RegisteredLinkType
    {
        public RegisteredLinkType(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class RegisteredLinkTypeCollection : ReadOnlyList<RegisteredLinkType>
    {
        internal RegisteredLinkTypeCollection(IEnumerable<RegisteredLinkType> items) : base(items)
        {
        }

        public RegisteredLinkType this[string name] => Items.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// A link type of the collection, with its forward and reverse ends.
    /// </summary>
    public class WorkItemLinkType
    {
        public enum Topology
        {
            Network,
            DirectedNetwork,
            Dependency,
            Tree
        }

        internal WorkItemLinkType(XElement element)
        {
            ReferenceName = (string)element.Attribute("ref");
            Name = (string)element.Attribute("name") ?? ReferenceName;
            LinkTopology = (Topology)Enum.Parse(typeof(Topology), (string)element.Attribute("topology") ?? "Network");
            var id = (int)element.Attribute("id");
            ForwardEnd = new WorkItemLinkTypeEnd(this, (string)element.Attribute("forward"), true, id);
            ReverseEnd = IsDirectional ? new WorkItemLinkTypeEnd(this, (string)element.Attribute("reverse"), false, -id) : ForwardEnd;
        }

        public string ReferenceName { get; private set; }

        public string Name { get; private set; }

        public Topology LinkTopology { get; private set; }

        public bool IsDirectional => LinkTopology != Topology.Network;

        public bool IsActive => true;

        public bool CanDelete => true;

        public bool CanEdit => true;

        public bool IsOneToMany => LinkTopology == Topology.Tree;

        public bool IsNonCircular => LinkTopology == Topology.Tree || LinkTopology == Topology.Dependency;

        public WorkItemLinkTypeEnd ForwardEnd { get; private set; }

        public WorkItemLinkTypeEnd ReverseEnd { get; private set; }

        public override bool Equals(object obj) => (obj as WorkItemLinkType)?.ReferenceName == ReferenceName;

        public override int GetHashCode() => ReferenceName.GetHashCode();

        public override string ToString() => ReferenceName;
    }

    public class WorkItemLinkTypeEnd
    {
        internal WorkItemLinkTypeEnd(WorkItemLinkType linkType, string name, bool isForward, int id)
        {
            LinkType = linkType;
            Name = name;
            IsForwardLink = isForward;
            Id = id;
        }

        public WorkItemLinkType LinkType { get; private set; }

        public string Name { get; private set; }

        public int Id { get; private set; }

        public bool IsForwardLink { get; private set; }

        public string ImmutableName => LinkType.ReferenceName + (LinkType.IsDirectional ? (IsForwardLink ? "-Forward" : "-Reverse") : string.Empty);

        public WorkItemLinkTypeEnd OppositeEnd => IsForwardLink ? LinkType.ReverseEnd : LinkType.ForwardEnd;

        public override bool Equals(object obj)
        {
            var other = obj as WorkItemLinkTypeEnd;
            return other != null && other.Id == Id && other.LinkType.Equals(LinkType);
        }

        public override int GetHashCode() => ImmutableName.GetHashCode();

        public static bool operator ==(WorkItemLinkTypeEnd left, WorkItemLinkTypeEnd right) => ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);

        public static bool operator !=(WorkItemLinkTypeEnd left, WorkItemLinkTypeEnd right) => !(left == right);

        public override string ToString() => Name;
    }

    public class WorkItemLinkTypeCollection : ReadOnlyList<WorkItemLinkType>
    {
        internal WorkItemLinkTypeCollection(IEnumerable<WorkItemLinkType> items) : base(items)
        {
        }

        public WorkItemLinkType this[string referenceName]
        {
            get
            {
                var type = Items.FirstOrDefault(t => string.Equals(t.ReferenceName, referenceName, StringComparison.OrdinalIgnoreCase));
                if (type == null)
                {
                    throw new WorkItemTrackingException("TF237022: The link type " + referenceName + " does not exist.");
                }

                return type;
            }
        }

        public bool Contains(string referenceName) => Items.Any(t => string.Equals(t.ReferenceName, referenceName, StringComparison.OrdinalIgnoreCase));

        public bool TryGetByName(string referenceName, out WorkItemLinkType linkType)
        {
            linkType = Items.FirstOrDefault(t => string.Equals(t.ReferenceName, referenceName, StringComparison.OrdinalIgnoreCase));
            return linkType != null;
        }

        public WorkItemLinkTypeEndCollection LinkTypeEnds => new WorkItemLinkTypeEndCollection(Items.SelectMany(t => t.IsDirectional ? new[] { t.ForwardEnd, t.ReverseEnd } : new[] { t.ForwardEnd }));
    }

    /// <summary>
    /// Link type ends, found by display name, immutable name or id.
    /// </summary>
    public class WorkItemLinkTypeEndCollection : ReadOnlyList<WorkItemLinkTypeEnd>
    {
        internal WorkItemLinkTypeEndCollection(IEnumerable<WorkItemLinkTypeEnd> items) : base(items)
        {
        }

        private WorkItemLinkTypeEnd Find(string name)
        {
            return Items.FirstOrDefault(e => string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase))
                   ?? Items.FirstOrDefault(e => string.Equals(e.ImmutableName, name, StringComparison.OrdinalIgnoreCase));
        }

        public WorkItemLinkTypeEnd this[string name]
        {
            get
            {
                var end = Find(name);
                if (end == null)
                {
                    throw new WorkItemTrackingException("TF237022: The link type end " + name + " does not exist.");
                }

                return end;
            }
        }

        public bool Contains(string name) => Find(name) != null;

        public bool TryGetByName(string name, out WorkItemLinkTypeEnd end)
        {
            end = Find(name);
            return end != null;
        }

        public WorkItemLinkTypeEnd GetById(int id) => Items.FirstOrDefault(e => e.Id == id);

        public bool TryGetById(int id, out WorkItemLinkTypeEnd end)
        {
            end = GetById(id);
            return end != null;
        }
    }

    public abstract class Link
    {
        public abstract BaseLinkType BaseType { get; }

        public virtual RegisteredLinkType ArtifactLinkType => new RegisteredLinkType(BaseType == BaseLinkType.RelatedLink ? "Workitem" : BaseType.ToString());

        public string Comment { get; set; }

        public bool IsLocked { get; set; }

        public bool IsNew { get; internal set; }

        internal WorkItem Owner { get; set; }

        internal XElement Element { get; set; }

        internal abstract void Write(WorkItem owner, int rev);

        /// <summary>
        /// Throws when the store would refuse the link; runs before anything is written.
        /// </summary>
        internal virtual void Check(WorkItem owner)
        {
        }
    }

    /// <summary>
    /// A link to another work item of the collection, seen from one end.
    /// </summary>
    public class RelatedLink : Link
    {
        public RelatedLink(int relatedWorkItemId)
        {
            RelatedWorkItemId = relatedWorkItemId;
            Comment = string.Empty;
        }

        public RelatedLink(WorkItemLinkTypeEnd linkTypeEnd, int relatedWorkItemId) : this(relatedWorkItemId)
        {
            LinkTypeEnd = linkTypeEnd;
        }

        public override BaseLinkType BaseType => BaseLinkType.RelatedLink;

        public int RelatedWorkItemId { get; private set; }

        public WorkItemLinkTypeEnd LinkTypeEnd { get; internal set; }

        public DateTime AddedDate { get; internal set; }

        public DateTime ChangedDate => AddedDate;

        public override bool Equals(object obj)
        {
            var other = obj as RelatedLink;
            return other != null && other.RelatedWorkItemId == RelatedWorkItemId
                   && (other.LinkTypeEnd == null || LinkTypeEnd == null || other.LinkTypeEnd == LinkTypeEnd);
        }

        public override int GetHashCode() => RelatedWorkItemId;

        internal override void Check(WorkItem owner)
        {
            var end = LinkTypeEnd ?? owner.Store.WorkItemLinkTypes["System.LinkTypes.Related"].ForwardEnd;
            if (owner.Store.Data.GetWorkItem(RelatedWorkItemId) == null)
            {
                throw new ValidationException("TF201036: The link target " + RelatedWorkItemId + " does not exist.");
            }

            if (!owner.IsNew && RelatedWorkItemId == owner.Id)
            {
                throw new ValidationException("TF201036: A work item cannot be linked to itself.");
            }

            // Of the topology rules, this stub checks only that a tree child has a single parent.
            // The real server also refuses links that would close a cycle in tree and dependency
            // link types, and such links pass here.
            var child = end.IsForwardLink ? RelatedWorkItemId : owner.Id;
            if (end.LinkType.LinkTopology == WorkItemLinkType.Topology.Tree
                && owner.Store.Data.Links.Any(l => (string)l.Attribute("type") == end.LinkType.ReferenceName && (int)l.Attribute("target") == child))
            {
                throw new ValidationException("TF201036: Work item " + child + " already has a parent.");
            }
        }

        internal override void Write(WorkItem owner, int rev)
        {
            var end = LinkTypeEnd ?? owner.Store.WorkItemLinkTypes["System.LinkTypes.Related"].ForwardEnd;
            LinkTypeEnd = end;
            var source = end.IsForwardLink ? owner.Id : RelatedWorkItemId;
            var target = end.IsForwardLink ? RelatedWorkItemId : owner.Id;
            AddedDate = DateTime.Now;
            Element = new XElement("link", new XAttribute("type", end.LinkType.ReferenceName), new XAttribute("source", source), new XAttribute("target", target),
                new XAttribute("comment", Comment ?? string.Empty), new XAttribute("rev", rev), new XAttribute("added", DateTime.UtcNow),
                new XAttribute("by", (string)owner.Store.Data.CurrentUser?.Attribute("name") ?? string.Empty));
            owner.Store.Data.LinksElement.Add(Element);
            IsNew = false;
        }
    }

    public class WorkItemLink : RelatedLink
    {
        public WorkItemLink(WorkItemLinkTypeEnd linkTypeEnd, int sourceId, int targetId) : base(linkTypeEnd, targetId)
        {
            SourceId = sourceId;
        }

        public int SourceId { get; private set; }

        public int TargetId => RelatedWorkItemId;

        /// <summary>
        /// Always empty in this stub, although Write stores the current user in the link's "by"
        /// attribute; the real link gives the user who added it.
        /// </summary>
        public string AddedBy => string.Empty;
    }

    public class Hyperlink : Link
    {
        public Hyperlink(string location)
        {
            Location = location;
            Comment = string.Empty;
        }

        public string Location { get; private set; }

        public override BaseLinkType BaseType => BaseLinkType.Hyperlink;

        public override bool Equals(object obj) => string.Equals((obj as Hyperlink)?.Location, Location, StringComparison.OrdinalIgnoreCase);

        public override int GetHashCode() => (Location ?? string.Empty).ToLowerInvariant().GetHashCode();

        internal override void Write(WorkItem owner, int rev)
        {
            Element = new XElement("hyperlink", new XAttribute("location", Location), new XAttribute("comment", Comment ?? string.Empty), new XAttribute("rev", rev));
            owner.Store.Data.GetWorkItem(owner.Id).Add(Element);
            IsNew = false;
        }
    }

    public class ExternalLink : Link
    {
        private readonly RegisteredLinkType _type;

        public ExternalLink(RegisteredLinkType registeredLinkType, string artifactUri)
        {
            _type = registeredLinkType;
            LinkedArtifactUri = artifactUri;
            Comment = string.Empty;
        }

        public string LinkedArtifactUri { get; private set; }

        public override bool Equals(object obj) => string.Equals((obj as ExternalLink)?.LinkedArtifactUri, LinkedArtifactUri, StringComparison.OrdinalIgnoreCase);

        public override int GetHashCode() => (LinkedArtifactUri ?? string.Empty).ToLowerInvariant().GetHashCode();

        public override BaseLinkType BaseType => BaseLinkType.ExternalLink;

        public override RegisteredLinkType ArtifactLinkType => _type;

        internal override void Write(WorkItem owner, int rev)
        {
            Element = new XElement("externalLink", new XAttribute("type", _type?.Name ?? string.Empty), new XAttribute("uri", LinkedArtifactUri), new XAttribute("comment", Comment ?? string.Empty), new XAttribute("rev", rev));
            owner.Store.Data.GetWorkItem(owner.Id).Add(Element);
            IsNew = false;
        }
    }

    public class LinkCollection : IEnumerable<Link>, IEnumerable
    {
        private readonly WorkItem _workItem;
        private readonly List<Link> _items;

        internal LinkCollection(WorkItem workItem, List<Link> items)
        {
            _workItem = workItem;
            _items = items;
        }

        public int Count => _items.Count;

        public Link this[int index] => _items[index];

        public int Add(Link link)
        {
            _workItem.AddLink(link);
            return _items.Count - 1;
        }

        public void Remove(Link link)
        {
            _workItem.RemoveLink(link);
        }

        public void RemoveAt(int index)
        {
            _workItem.RemoveLink(_items[index]);
        }

        public void Clear()
        {
            foreach (var link in _items.ToList())
            {
                _workItem.RemoveLink(link);
            }
        }

        public bool Contains(Link link) => _items.Contains(link);

        /// <summary>
        /// Reads the saved links again from the store; links not saved yet stay.
        /// </summary>
        public void Refresh()
        {
            _workItem.LinksFromStore();
        }

        public IEnumerator<Link> GetEnumerator() => _items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class WorkItemLinkCollection : IEnumerable<WorkItemLink>, IEnumerable
    {
        private readonly WorkItem _workItem;
        private readonly List<WorkItemLink> _items;

        internal WorkItemLinkCollection(WorkItem workItem, IEnumerable<WorkItemLink> items)
        {
            _workItem = workItem;
            _items = items.ToList();
        }

        public int Count => _items.Count;

        public WorkItemLink this[int index] => _items[index];

        public int Add(WorkItemLink link)
        {
            _workItem.AddLink(link);
            _items.Add(link);
            return _items.Count - 1;
        }

        public void Remove(WorkItemLink link)
        {
            _workItem.RemoveLink(link);
            _items.Remove(link);
        }

        public void RemoveAt(int index)
        {
            Remove(_items[index]);
        }

        public bool Contains(WorkItemLink link) => _items.Contains(link);

        /// <summary>
        /// Reads the links again from the store.
        /// </summary>
        public void Refresh()
        {
            _items.Clear();
            _items.AddRange(_workItem.WorkItemLinksFromStore());
        }

        public IEnumerator<WorkItemLink> GetEnumerator() => _items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct WorkItemLinkInfo
    {
        public int SourceId { get; set; }

        public int TargetId { get; set; }

        public int LinkTypeId { get; set; }

        public bool IsLocked { get; set; }
    }
}
