/*
 * Tree node produced by the builders and written out by XmlDirector. It carries a name, a text
 * value, child and attribute lists, and flags that decide how it is written: dummy nodes pass
 * their children to the parent, nillable nodes get xsi:nil, and CData nodes have their children
 * wrapped as CDATA. Children are kept ordered by GroupId unless inserted after a given sibling.
 */
using System.Collections.Generic;
using System.Linq;

namespace EVLENO.DataGenerator
{
    public class Node
    {
        private readonly string _name;

        /// <summary>
        /// Stays null until the first child is added, so ChildNodes can be null for leaf nodes; the
        /// same holds for the attribute list.
        /// </summary>
        private List<Node> _childNodes;
        private readonly int _sequence;
        private List<Node> _attributes;
        private bool _isCustomXml;
        private string _nodeValue;
        private string _contentControlId;
        private bool _nillable = false;

        public Node(string name, string innerText)
        {
            _name = name;
            Value = innerText;
        }

        public Node(string name, string innerText, string sequence, int groupId = 0)
            : this(name, innerText)
        {
            int number;
            // A sequence that does not parse as an integer leaves ControlSeq at 0.
            if (int.TryParse(sequence, out number))
            {
                _sequence = number;
            }
            GroupId = groupId;
        }

        public void AddChild(Node node, Node sibling = null)
        {
            if (_childNodes == null)
            {
                _childNodes = new List<Node>();
            }
            // With a sibling, the node goes directly after it and no sort runs. If the sibling is
            // not in the list, IndexOf gives -1 and the node lands at index 0.
            if (sibling != null)
            {
                var idx = _childNodes.IndexOf(sibling);
                idx++;
                _childNodes.Insert(idx, node);
            }
            else
            {

                _childNodes.Add(node);
                // Children are ordered by GroupId; the sort is stable, so children with equal
                // GroupId keep their relative order on each add.
                SortChildrenByGroup();
            }
        }

        public void AddAttribute(Node node)
        {
            if (_attributes == null)
            {
                _attributes = new List<Node>();
            }
            _attributes.Add(node);
        }

        public void AddRange(List<Node> nodes)
        {
            if (_childNodes == null)
            {
                _childNodes = new List<Node>();
            }
            if (nodes != null)
            {
                // Each AddChild call already re-sorts the whole list, so adding n nodes sorts the
                // list n+1 times.
                for (int i = 0; i < nodes.Count; i++)
                {
                    AddChild(nodes[i]);
                }
            }
            SortChildrenByGroup();
        }

        private void SortChildrenByGroup()
        {
            var sorted = _childNodes.OrderBy(n => n.GroupId).ToList();
            _childNodes.Clear();
            _childNodes.AddRange(sorted);
        }

        public List<Node> GetChildNodes()
        {
            return _childNodes;
        }

        public string Name
        {
            get
            {
                // An unnamed dummy node takes its first child's name, and this lookup repeats
                // through nested unnamed dummies. XmlDirector skips any node whose name stays
                // empty.
                if (string.IsNullOrEmpty(_name) && IsDummy && ChildNodes?.Count > 0)
                {
                    return ChildNodes[0].Name;
                }
                return _name;
            }
        }

        public Node NodeItem
        {
            get { return this; }
        }

        public string Value
        {
            get
            {
                if (_nodeValue == null)
                    return null;
                // Vertical tabs in the stored text are reported as newlines; the stored value
                // itself keeps them.
                return _nodeValue.Replace('\v', '\n');
            }
            set { _nodeValue = value; }
        }

        public bool IsEnum { get; set; }

        public List<Node> ChildNodes
        {
            get { return _childNodes; }
            set { _childNodes = value; }
        }

        public List<Node> Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }

        public bool IsDummy { get; set; }

        public int ControlSeq
        {
            get { return _sequence; }
        }

        public bool IsCustomXML
        {
            get { return _isCustomXml; }
            set { _isCustomXml = value; }
        }

        /// <summary>
        /// Set only by the constructor, and used as the sort key when children are added.
        /// </summary>
        public int GroupId { get; private set; }

        public int ParentId { get; set; }

        public bool IsDirty { get; set; }

        public string ContentControlId
        {
            get { return _contentControlId; }
            set { _contentControlId = value; }
        }
        public bool Nillable
        {
            set { _nillable = value; }
            get { return _nillable; }
        }

        public bool IsCData { get; set; }
    }
}
