/*
 * Builds the filled node tree for a whole schema from a list of content controls. Build first sets
 * the shared BuilderFactory.TreatTabularAsCData flag. It then gives each root element the controls
 * whose first tag segment equals its position and builds its nodes through ElementBuilder.
 * Afterwards, ProcessRoot walks down a chain of single nodes and moves nodes with children whose
 * ParentId does not match their holder's GroupId under the node whose GroupId does.
 */
using System.Collections.Generic;
using System.Linq;
using EVLENO.Utility;
using EVLENO.XSD;

namespace EVLENO.DataGenerator.Builder
{
    /// <summary>
    ///     Director type that create tree data structure
    ///     based on Schema and Content Control list.
    ///     In most cases user should call Director.Build()
    ///     in order to get tree data structure
    /// </summary>
    public class Director
    {
        #region Private fields

        private readonly List<ContentControlEx> _contentControls;
        private readonly Schema _schema;

        #endregion Private fields

        #region Constructor

        /// <summary>
        ///     Creates new instance of the <see cref="Director" /> type
        /// </summary>
        /// <param name="controlExs">Content Control list</param>
        /// <param name="schema">XSD Schema</param>
        public Director(List<ContentControlEx> controlExs, Schema schema)
        {
            _contentControls = controlExs;
            _schema = schema;
        }

        #endregion Constructor

        #region Public methods

        /// <summary>
        ///     Build data structure
        /// </summary>
        /// <returns>Returns data structure</returns>
        public List<Node> Build()
        {
            var stamp = LoggingHelper.LogOperationStart(typeof(Director), "Build");
            // This is a static flag that every later BuilderFactory.CreateBuilder call reads. It
            // must be set before nodes are created, and it stays set for other Directors until the
            // next Build.
            BuilderFactory.TreatTabularAsCData = _contentControls != null && _contentControls.Any(cc => cc.UseHtmlForRichText);
            List<Node> nodes = CreateNodesOnXsd();
            // Null only when no content control list was given.
            if (nodes != null)
                ProcessRoot(nodes);
            LoggingHelper.LogOperationEnd(typeof(Director), stamp, "Build");
            return nodes;
        }

        /// <summary>
        /// Descends while the list holds exactly one node that has children. The deepest such node
        /// is the one adjusted, and returning true stops outer levels from adjusting again.
        /// Example: R holds S, and S holds a and b; the call for [a, b] returns false, so S is
        /// adjusted and R is not.
        /// </summary>
        private bool ProcessRoot(List<Node> nodes)
        {
            if (nodes.Count == 1)
            {
                Node child = nodes[0];

                if (child.ChildNodes != null && child.ChildNodes.Count > 0)
                {
                    if (!ProcessRoot(child.ChildNodes))
                    {
                        var nodesToAdjust = new List<Node>();

                        // All misplaced nodes are detached first and placed afterwards, so a node
                        // can find its parent even when that parent was itself moved.
                        FindNodesToAdjust(child, nodesToAdjust);

                        AdjustNodes(child, nodesToAdjust);

                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Moves pending nodes under the first node, searched depth-first among root's descendants,
        /// whose GroupId equals their ParentId. CData nodes are neither searched nor filled.
        /// </summary>
        void AdjustNodes(Node root, List<Node> nodesToAdjust)
        {
            if (root.ChildNodes == null || nodesToAdjust.Count == 0 || root.IsCData)
            {
                return;
            }

            Node[] tempNodes = root.ChildNodes.ToArray();

            foreach (Node childNode in tempNodes)
            {
                if (childNode.ChildNodes != null && !childNode.IsCData)
                {
                    bool check = childNode.ChildNodes.ToList().Exists(n => n.ChildNodes != null && n.ChildNodes.Count > 0);
                    List<Node> nodeToAdd = nodesToAdjust.FindAll(n => n.ParentId == childNode.GroupId);
                    if (check)
                    {
                        // Children that hold nested groups are searched before pending nodes are
                        // attached to them.
                        AdjustNodes(childNode, nodesToAdjust);
                    }
                    if (nodeToAdd.Count > 0)
                    {
                        // Placed nodes leave the pending list; recursing into childNode lets the
                        // nodes just attached receive their own pending children.
                        nodesToAdjust.RemoveAll(nodeToAdd.Contains);
                        childNode.ChildNodes.AddRange(nodeToAdd);
                        AdjustNodes(childNode, nodesToAdjust);
                    }

                    if (nodesToAdjust.Count == 0)
                    {
                        return;
                    }
                }
            }
        }

        

        /// <summary>
        /// Detaches every node with children whose ParentId differs from the GroupId of the node
        /// holding it, and collects it for AdjustNodes. Leaf and CData nodes are never moved. The
        /// loop runs over a copy because children are removed during it.
        /// </summary>
        void FindNodesToAdjust(Node root, List<Node> nodesToAdjust)
        {
            if (root.ChildNodes == null || root.IsCData)
            {
                return;
            }

            foreach (Node childNode in root.ChildNodes.ToArray())
            {
                if (childNode.ChildNodes != null && !childNode.IsCData)
                {
                    bool check = childNode.ChildNodes.ToList().Exists(n => n.ChildNodes != null && n.ChildNodes.Count > 0);
                    // Descending happens before the detach below, so deeper misplaced nodes are
                    // collected before their holders.
                    if (childNode.GroupId == root.GroupId || childNode.ParentId == root.GroupId || childNode.ParentId == 0 || check)
                    {
                        FindNodesToAdjust(childNode, nodesToAdjust);
                    }

                    if (childNode.ParentId != root.GroupId)
                    {
                        root.ChildNodes.Remove(childNode);
                        nodesToAdjust.Add(childNode);
                    }

                }
            }
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Creates node structure based on xml schema and content controls
        /// </summary>
        /// <returns>Returns Xml node structure</returns>
        private List<Node> CreateNodesOnXsd()
        {
            var stamp = LoggingHelper.LogOperationStart(typeof(Director), "CreateNodesOnXsd");
            if (_contentControls == null)
            {
                return null;
            }
            var nodes = new List<Node>();

            for (int level = 0; level < _schema.RootElements.Count; level++)
            {
                Element element = _schema.RootElements[level];
                // Index 0 reads the first tag segment; for example, a control tagged 1-0 belongs
                // to the root element at position 1.
                List<ContentControlEx> textList = Filter.FilterContentControls(_contentControls, level, 0);

                if (textList.Count == 0)
                    continue;

                Node node = new ElementBuilder(element, 0).Construct(textList);
                nodes.Add(node);

                // Once an enumeration root element yields nodes, later root elements are not
                // built.
                if (element.Type != null && node.ChildNodes != null && node.ChildNodes.Count > 0 && element.Type.IsEnum)
                {
                    break;
                }
            }
            LoggingHelper.LogOperationEnd(typeof(Director), stamp, "CreateNodesOnXsd");
            return nodes;
        }

        #endregion Private methods
    }
}
