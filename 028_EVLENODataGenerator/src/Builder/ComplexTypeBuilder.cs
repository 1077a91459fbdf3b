/*
 * Turns a complex schema element into a Node tree in two ways. Construct() builds an empty
 * template from the element's sequence, all or choice children and its attributes, and caches it.
 * Construct(cclist) builds a filled tree from content controls: each sub-element at position i
 * gets the controls whose tag segment at this builder's index equals i, and its own ElementBuilder
 * builds their nodes. Leaf and complex builders often return a dummy node holding one node per
 * control. The Insert methods unpack these into group nodes named after this element, matched by
 * GroupId and ParentId through depth-first searches, and mark the result as dummy so a parent
 * builder unpacks it in turn.
 */
using System.Collections.Generic;
using System.Linq;
using EVLENO.Utility;
using EVLENO.XSD;

namespace EVLENO.DataGenerator.Builder
{
    /// <summary>
    ///     Builder for a complex types
    /// </summary>
    public class ComplexTypeBuilder : AbstractTypeBuilder
    {
        #region Constructor

        /// <summary>
        ///     Class constructor
        /// </summary>
        /// <param name="element"> The <see cref="Element" /> instance</param>
        /// <param name="index">index</param>
        public ComplexTypeBuilder(Element element, int index) : base(element)
        {
            // Selects which dash-separated tag segment Filter reads for this element's
            // sub-elements; BuilderFactory passes it already raised by one unless the type is an
            // enumeration with no complex sub-elements.
            _index = index;
            // BuilderFactory creates this builder only for elements whose type is a ComplexType,
            // so on that path the cast yields the type object.
            _complexType = element.Type as ComplexType;
        }

        #endregion Constructor

        #region Private Fields

        /// <summary>
        /// Cached result of Construct(); later calls return this same instance.
        /// </summary>
        private Node _node;

        private readonly ComplexType _complexType;
        /// <summary>
        /// Both builder lists are created on first use and then reused; each stays null when the
        /// schema gives no attributes or no child list.
        /// </summary>
        private IEnumerable<AttributeBuilder> _attributeBuilders;
        private List<ElementBuilder> _builders;
        private readonly int _index;

        #endregion Private Fields

        #region Private Properties

        private IEnumerable<ElementBuilder> InnerBuilders
        {
            get
            {
                if (_builders == null)
                {
                    // Only one content model is used: a sequence is taken over all, and all over
                    // choice.
                    List<Element> elements = _complexType.Sequence ?? _complexType.All ?? _complexType.Choice;
                    if (elements != null)
                    {
                        // ToList keeps one ElementBuilder per child, so each child's cached
                        // template node is created once; all children share this builder's index.
                        _builders =
                            elements.Select(element => new ElementBuilder(element, _index)).ToList();
                    }
                }
                return _builders;
            }
        }

        private IEnumerable<AttributeBuilder> AttributeBuilders
        {
            get
            {
                List<Attribute> attributes = ((ComplexType) XsdElement.Type).Attributes;
                if (_attributeBuilders != null)
                {
                    return _attributeBuilders;
                }

                if (attributes != null)
                {
                    // Materialised for the same reason as the element builders: each
                    // AttributeBuilder caches its own node.
                    _attributeBuilders =
                        attributes.Select(element => new AttributeBuilder(element)).ToList();
                }
                return _attributeBuilders;
            }
        }

        #endregion Private Properties

        #region Implements AbstractTypeBuilder

        /// <summary>
        ///     Override method of the <see cref="AbstractTypeBuilder" /> type
        /// </summary>
        /// <returns>Returns new instance of the Node type</returns>
        public override Node Construct()
        {
            // The template is built once; repeated calls return the same node, including any
            // changes callers have made to it.
            if (_node != null)
            {
                return _node;
            }
            _node = new Node(XsdElement.Name, string.Empty);

            if (InnerBuilders != null)
            {
                // A child whose type is the same object as this element's type gets a plain empty
                // node named after this element instead of its own Construct call, which stops a
                // type that directly contains itself from recursing without end.
                _node.ChildNodes =
                    InnerBuilders.Select(
                        builder =>
                        builder.XsdElement.Type != XsdElement.Type
                            ? builder.Construct()
                            : new Node(XsdElement.Name, string.Empty)).ToList();
            }

            if (AttributeBuilders != null)
            {
                _node.Attributes =
                    AttributeBuilders.Select(builder => builder.Construct()).ToList();
            }
            return _node;
        }

        /// <summary>
        ///     Override method of the <see cref="AbstractTypeBuilder" /> type
        /// </summary>
        /// <returns>Returns new instance of the Node type</returns>
        public override Node Construct(List<ContentControlEx> cclist)
        {
            var stamp = LoggingHelper.LogOperationStart(typeof(ComplexTypeBuilder), "Construct");
            // Unlike Construct(), nothing here is cached; each call returns a new node.
            var node = new Node(XsdElement.Name, string.Empty);

            var nodes = new List<Node>();

            var elements = XsdElement.SubElements;
            if (elements != null)
            {
                for (int i = 0; i < elements.Count; i++)
                {
                    Element element = elements[i];
                    // Keeps the controls whose tag segment at _index parses to i; for example,
                    // with _index 1, a control tagged 0-2-1 goes to the sub-element at position 2.
                    List<ContentControlEx> innerText = Filter.FilterContentControls(cclist, i, _index);

                    // A sub-element with no matching control produces no node at all.
                    if (innerText.Count == 0)
                    {
                        continue;
                    }
                    // A nested complex sub-element gets its own raised index from BuilderFactory,
                    // so it reads the next tag segment.
                    Node innerCcNode = new ElementBuilder(element, _index).Construct(innerText);

                    // Since single element could have different content controls inside and each content control need separate node,
                    // than ContentControlBuilder could return dummy node with list of its child nodes.
                    // Child nodes have to be inserted into main node directly, instead of dummy node.
                    if (innerCcNode.IsDummy && (element.Type is SimpleType || element.Type == null || element.Type.IsEnum) 
                        )
                    {
                        // A single-occurrence leaf holds at most one value per group. A dummy
                        // result with children is spread into groups that lack that name; a dummy
                        // without children falls through and is added as it is.
                        if (element.MaxOccur == 1)
                        {
                            if (innerCcNode.ChildNodes != null)
                            {
                                InsertUniquesNodesIntoGroupNode(innerCcNode, node);
                                continue;
                            }
                        }
                        else
                        {
                            // A repeatable leaf may appear several times in one group, so its
                            // values are gathered by GroupId alone.
                            InsertNonUniqueLeafNodesIntoGroupNode(innerCcNode, node);
                            continue;
                        }

                    }

                    // Dummy results of complex sub-elements are grouped by ParentId instead of by
                    // name.
                    if (innerCcNode.IsDummy && (element.Type is ComplexType) && innerCcNode.ChildNodes != null)
                    {
                        InsertNonUniqueNodesIntoGroupNode(innerCcNode, node);
                        continue;
                    }
                    // Everything else, including non-dummy results, is appended after the loop, so
                    // it follows any nodes the Insert methods have already placed into node.
                    nodes.Add(innerCcNode);

                }
                node.AddRange(nodes);
            }
            LoggingHelper.LogOperationEnd(typeof(ComplexTypeBuilder), stamp, "Construct");
            return node;
        }

        /// <summary>
        /// Places each child of node into a group beneath dummyNode, which is the node being built.
        /// It reuses a group with the same GroupId that does not yet hold a child of that name, and
        /// creates a new group otherwise. Example: leaves A and B from group 3 share one group,
        /// while a second A from group 3 opens a new group.
        /// </summary>
        private void InsertUniquesNodesIntoGroupNode(Node node, Node dummyNode)
        {        
            var stamp = LoggingHelper.LogOperationStart(typeof(ComplexTypeBuilder),
                "InsertUniquesNodesIntoGroupNode");
            if (node.ChildNodes != null)
            {
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    Node childNode = node.ChildNodes[i];
                    // Marking the target as dummy makes a parent ComplexTypeBuilder unpack its
                    // children, as it does with leaf builders' dummy nodes.
                    dummyNode.IsDummy = true;
                    Node groupNode = null;

                    if (dummyNode.ChildNodes != null)
                    {
                        // Depth-first search over the existing groups for the first node that has
                        // the child's GroupId, already has children and has no child of the same
                        // name.
                        groupNode =
                            dummyNode.ChildNodes.Select(obj => FindSameGroup(obj, childNode))
                                .FirstOrDefault(n => n != null);

                        //
                        // Checking, if node already has child with the same name as the node it contains
                        //
                        if (groupNode != null && groupNode.ChildNodes != null &&
                            groupNode.ChildNodes.Find(node1 => node1.Name == childNode.Name) != null)
                        {
                            groupNode = null;
                        }
                    }

                    if (groupNode == null)
                    {
                        // A child with its own children gets a group with GroupId 0. A plain
                        // leaf's group copies the leaf's GroupId and ParentId, so later leaves of
                        // that group can find it.
                        if (childNode.ChildNodes != null && childNode.ChildNodes.Count > 0)
                        {
                            groupNode = new Node(XsdElement.Name, string.Empty, string.Empty, 0);
                        }
                        else
                        {
                            groupNode = new Node(XsdElement.Name, string.Empty, string.Empty,
                                                 childNode.GroupId)
                            {
                                ParentId = childNode.ParentId
                            };
                        }

                        if (dummyNode.ChildNodes != null)
                        {
                            // The new group is nested under the first node whose GroupId equals
                            // the group's ParentId; if none exists, it is placed directly beneath
                            // dummyNode.
                            Node parentNode =
                                dummyNode.ChildNodes.Select(
                                    parentNode1 => FindSameParent(parentNode1, groupNode)).
                                    FirstOrDefault(n => n != null);

                            if (parentNode != null)
                            {
                                parentNode.AddChild(groupNode, null);
                            }
                            else
                            {
                                dummyNode.AddChild(groupNode, null);
                            }
                        }
                        else
                        {
                            dummyNode.AddChild(groupNode, null);
                        }
                    }

                    Node prevNode = null;

                    // For sequence types, the nearest earlier sibling already in the group is
                    // passed to AddChild as the reference node; all other cases pass null.
                    if (XsdElement.ComplexType != null && XsdElement.ComplexType.Sequence != null &&
                        groupNode.ChildNodes != null)
                    {
                        int indexOf =
                            XsdElement.SubElements.FindIndex(elem => elem.Name == childNode.Name);
                        // Position 0 has no predecessor, and -1 means the child's name is not one
                        // of the sub-elements.
                        if (indexOf > 0)
                        {
                            prevNode = GetPreviousNode(indexOf, groupNode);
                        }
                    }

                    groupNode.AddChild(childNode, prevNode);
                }
            }
            LoggingHelper.LogOperationEnd(typeof(ComplexTypeBuilder), stamp,
                                          "InsertUniquesNodesIntoGroupNode");
        }

        /// <summary>
        /// Walks back from position indexOf-1 toward 0 and returns the first group child named
        /// after that sub-element. Example: with sub-elements A, B, C and a group holding only A,
        /// for C (position 2) B is missing, so the search repeats and returns A. It returns null
        /// when no earlier sibling is present.
        /// </summary>
        private Node GetPreviousNode(int indexOf, Node groupNode)
        {
            indexOf--;
            Element prevElement = XsdElement.SubElements.ElementAt(indexOf);
            if (groupNode.ChildNodes != null)
            {
                Node prevNode = groupNode.ChildNodes.Find(n => n.Name == prevElement.Name);
                if (prevElement != null && prevNode == null && indexOf > 0)
                {
                    prevNode = GetPreviousNode(indexOf, groupNode);
                }
                return prevNode;
            }
            return null;
        }

        /// <summary>
        /// Like InsertUniquesNodesIntoGroupNode, but a group is reused whenever its GroupId
        /// matches, even if it already holds a node of that name, so repeated values of a leaf
        /// collect in one group. New groups always copy the leaf's GroupId and ParentId.
        /// </summary>
        private void InsertNonUniqueLeafNodesIntoGroupNode(Node node, Node dummyNode)
        {
            var stamp = LoggingHelper.LogOperationStart(typeof(ComplexTypeBuilder),
                "InsertNonUniqueLeafNodesIntoGroupNode");
            if (node.ChildNodes != null)
            {
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    Node childNode = node.ChildNodes[i];
                    dummyNode.IsDummy = true;
                    Node groupNode = null;

                    if (dummyNode.ChildNodes != null)
                    {
                        groupNode =
                            dummyNode.ChildNodes.Select(
                                obj => FindSameGroupForNonUniqueLeaf(obj, childNode)).
                                FirstOrDefault(n => n != null);
                    }
                    if (groupNode == null)
                    {
                        groupNode = new Node(XsdElement.Name, string.Empty, string.Empty,
                                             childNode.GroupId)
                        {
                            ParentId = childNode.ParentId
                        };

                        if (dummyNode.ChildNodes != null)
                        {
                            Node parentNode =
                                dummyNode.ChildNodes.Select(
                                    parentNode1 => FindSameParent(parentNode1, groupNode)).
                                    FirstOrDefault(n => n != null);
                            if (parentNode != null)
                            {
                                parentNode.AddChild(groupNode, null);
                            }
                            else
                            {
                                dummyNode.AddChild(groupNode, null);
                            }
                        }
                        else
                        {
                            dummyNode.AddChild(groupNode, null);
                        }
                    }

                    // No reference node is given, so sequence position is not considered here.
                    groupNode.AddChild(childNode, null);
                }
            }
            LoggingHelper.LogOperationEnd(typeof(ComplexTypeBuilder), stamp,
                                          "InsertNonUniqueLeafNodesIntoGroupNode");
        }

        /// <summary>
        /// Pre-order search that returns node itself when it matches, otherwise the first match
        /// among its descendants. A node without children never matches, so only group nodes
        /// qualify.
        /// </summary>
        private static Node FindSameGroup(Node node, Node childNode)
        {
            if ((node.GroupId == childNode.GroupId) && node.ChildNodes != null &&
                (!node.ChildNodes.Exists(node1 => node1.Name == childNode.Name)))
            {
                return node;
            }
            if (node.ChildNodes != null)
            {
                return node.ChildNodes.Select(obj => FindSameGroup(obj, childNode)).
                    FirstOrDefault(n => n != null);
            }
            return null;
        }

        /// <summary>
        /// Same pre-order search as FindSameGroup, but without the condition on names.
        /// </summary>
        private static Node FindSameGroupForNonUniqueLeaf(Node node, Node childNode)
        {
            var stamp = LoggingHelper.LogOperationStart(typeof(ComplexTypeBuilder),
                "FindSameGroupForNonUniqueLeaf");
            if ((node.GroupId == childNode.GroupId) && node.ChildNodes != null)
            {
                return node;
            }
            if (node.ChildNodes != null)
            {
                return node.ChildNodes.Select(obj => FindSameGroupForNonUniqueLeaf(obj, childNode)).
                    FirstOrDefault(n => n != null);
            }
            LoggingHelper.LogOperationEnd(typeof(ComplexTypeBuilder), stamp,
                                          "FindSameGroupForNonUniqueLeaf");
            return null;
        }

        /// <summary>
        /// Pre-order search for the first node whose GroupId equals groupNode's ParentId; the start
        /// node itself is tested too.
        /// </summary>
        private static Node FindSameParent(Node node, Node groupNode)
        {
            if (node.GroupId == groupNode.ParentId)
            {
                return node;
            }
            if (node.ChildNodes != null)
            {
                return node.ChildNodes.Select(obj => FindSameParent(obj, groupNode)).
                    FirstOrDefault(n => n != null);
            }
            return null;
        }

        /// <summary>
        /// Groups the children of a dummy result from a complex sub-element. If this element has
        /// MaxOccur 1 and a group already exists, every child goes into the first child of
        /// dummyNode. Otherwise a child joins the node, possibly dummyNode itself, whose GroupId
        /// equals the child's ParentId.
        /// </summary>
        private void InsertNonUniqueNodesIntoGroupNode(Node node, Node dummyNode)
        {
            if (node.ChildNodes != null)
            {
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    Node childNode = node.ChildNodes[i];
                    dummyNode.IsDummy = true;
                    Node groupNode = null;

                    if (dummyNode.ChildNodes != null)
                    {
                        if (XsdElement.MaxOccur == 1 && dummyNode.ChildNodes.Count > 0)
                        {
                            groupNode = dummyNode.ChildNodes[0];
                        }
                        else
                        {
                            groupNode = FindSameParent(dummyNode, childNode);
                        }
                    }

                    if (groupNode == null)
                    {
                        // Same rule as in InsertUniquesNodesIntoGroupNode: GroupId 0 for a child
                        // that has children, the child's own ids for a leaf.
                        if (childNode.ChildNodes != null && childNode.ChildNodes.Count > 0)
                        {
                            groupNode = new Node(XsdElement.Name, string.Empty, string.Empty, 0);
                        }
                        else
                        {
                            groupNode = new Node(XsdElement.Name, string.Empty, string.Empty,
                                                 childNode.GroupId)
                            {
                                ParentId = childNode.ParentId
                            };
                        }

                        // New groups go directly under dummyNode, without the parent search the
                        // leaf variants use.
                        dummyNode.AddChild(groupNode, null);
                    }

                    groupNode.AddChild(childNode, null);
                }
            }
        }

        #endregion Implements AbstractTypeBuilder
    }
}
