/*
 * Bundles an XSD Element with the TreeNode that shows it and that node's TreeView, so code holding
 * one object reaches all three. The fields are set once by the internal constructor and exposed
 * only through read-only properties.
 */
using System.Windows.Forms;
using EVLENO.XSD;

namespace TalleFen.UC
{
    public class TreeElementContainer
    {
        private readonly Element _element;
        private readonly TreeNode _treeNode;
        private readonly TreeView _treeView;

        internal TreeElementContainer(Element element, TreeNode treeNode, TreeView treeView)
        {
            _element = element;
            _treeNode = treeNode;
            _treeView = treeView;
        }

        internal Element XsdElement
        {
            get { return _element; }
        }

        internal TreeNode Node
        {
            get { return _treeNode; }
        }

        internal TreeView TreeControl
        {
            get { return _treeView; }
        }
    }
} 
