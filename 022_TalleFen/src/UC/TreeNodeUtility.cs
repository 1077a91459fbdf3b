/*
 * Helpers that read the XsdTag stored in a TreeNode's Tag. They find the first node of an element
 * type in one collection, climb a node's parents, and read a node's element type.
 */
using System.Windows.Forms;
using EVLENO.XSD;

namespace TalleFen.UC
{
    public static class TreeNodeUtility
    {
        public static TreeNode GetFirstInstanceInTreeNodeCollectionNew(this TreeNodeCollection nodeCollection,
                                                                       ElementType elementType)
        {
            // With no type to match, the collection is not scanned.
            if (elementType == null)
                return null;

            TreeNode foundNode = null;
            // Only this collection's own nodes are checked, not their children.
            foreach (TreeNode node in nodeCollection)
            {
                XsdTag instanceTag = node.Tag as XsdTag;
                // A match needs the same Name and Equals on the type; nodes lacking a tag, element
                // or type are skipped.
                if (instanceTag != null &&
                    instanceTag.XsdElement != null &&
                    instanceTag.XsdElement.Type != null &&
                    instanceTag.XsdElement.Type.Name == elementType.Name &&
                    instanceTag.XsdElement.Type.Equals(elementType))
                {
                    foundNode = node;
                    break;
                }
            }
            return foundNode;
        }

        public static TreeNode GetRootOfThisHierarchy(TreeNode treeNode)
        {
            if (treeNode == null)
                return null;

            if (treeNode.Parent == null)
                return treeNode;

            // Stops one level below the top-level node: for A > B > C, input C returns B, input B
            // returns B, and a top-level A returns itself.
            while (treeNode.Parent.Parent != null)
            {
                treeNode = treeNode.Parent;
            }

            return treeNode;
        }

        public static ElementType GetElementTypeOfTreeNode(this TreeNode treeNode)
        {
            if (treeNode != null)
            {
                // Null comes back for a null node, a Tag that is not an XsdTag, or a tag without
                // an element.
                XsdTag instanceTag = treeNode.Tag as XsdTag;
                if (instanceTag != null && instanceTag.XsdElement != null)
                {
                    return instanceTag.XsdElement.Type;
                }
            }
            return null;
        }
    }
}
