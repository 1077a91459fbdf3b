// Stands in for the Telerik WinForms tree view (Telerik.WinControls.UI.RadTreeView, RadTreeNode and their
// events), built on System.Windows.Forms.TreeView and TreeNode.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    public enum TreeLineStyle
    {
        Solid,
        Dot,
        Dash
    }

    public class RadTreeNode : TreeNode
    {
        public RadTreeNode()
        {
        }

        public RadTreeNode(string text) : base(text)
        {
        }

        public new RadTreeNodeCollection Nodes => new RadTreeNodeCollection(base.Nodes, TreeView as RadTreeView);

        public new RadTreeNode Parent => base.Parent as RadTreeNode;

        public RadTreeView TreeViewElement => TreeView as RadTreeView;

        public new RadTreeNode NextNode => base.NextNode as RadTreeNode;

        public new RadTreeNode PrevNode => base.PrevNode as RadTreeNode;

        public bool Selected
        {
            get => TreeViewElement != null && TreeViewElement.SelectedNode == this;
            set
            {
                if (value && TreeViewElement != null)
                {
                    TreeViewElement.SelectedNode = this;
                }
            }
        }

        public object Value
        {
            get => Text;
            set => Text = Convert.ToString(value);
        }

        /// <summary>A deep copy of the node with its children, text and tag.</summary>
        public override object Clone()
        {
            var copy = new RadTreeNode(Text) { Tag = Tag, Name = Name, ToolTipText = ToolTipText, ImageIndex = ImageIndex, ImageKey = ImageKey, Checked = Checked };
            foreach (TreeNode child in base.Nodes)
            {
                copy.Nodes.Add((RadTreeNode)child.Clone());
            }

            return copy;
        }
    }

    public class RadTreeNodeCollection : IEnumerable<RadTreeNode>
    {
        private readonly TreeNodeCollection nodes;
        private readonly RadTreeView treeView;

        internal RadTreeNodeCollection(TreeNodeCollection nodes, RadTreeView treeView)
        {
            this.nodes = nodes;
            this.treeView = treeView;
        }

        public int Count => nodes.Count;

        public RadTreeNode this[int index] => (RadTreeNode)nodes[index];

        public RadTreeNode Add(string text)
        {
            var node = new RadTreeNode(text);
            Add(node);
            return node;
        }

        public void Add(RadTreeNode node)
        {
            nodes.Add(node);
            treeView?.OnNodeAdded(node);
        }

        public void Insert(int index, RadTreeNode node)
        {
            nodes.Insert(index, node);
            treeView?.OnNodeAdded(node);
        }

        public void Remove(RadTreeNode node)
        {
            var view = node.TreeView as RadTreeView ?? treeView;
            view?.BeforeNodeRemoved(node);
            nodes.Remove(node);
            view?.OnNodeRemoved(node);
        }

        public void RemoveAt(int index) => Remove(this[index]);

        public void Clear()
        {
            foreach (var node in this.ToList())
            {
                Remove(node);
            }
        }

        public bool Contains(RadTreeNode node) => nodes.Contains(node);

        public int IndexOf(RadTreeNode node) => nodes.IndexOf(node);

        /// <summary>Moves the node at oldIndex to newIndex.</summary>
        public void Move(int oldIndex, int newIndex)
        {
            var node = this[oldIndex];
            var view = node.TreeView as RadTreeView ?? treeView;
            var wasSelected = view != null && view.SelectedNode == node;
            view?.SuspendSelectionEvents();
            nodes.RemoveAt(oldIndex);
            nodes.Insert(newIndex, node);
            view?.ResumeSelectionEvents(wasSelected ? node : null);
        }

        public IEnumerator<RadTreeNode> GetEnumerator() => nodes.Cast<RadTreeNode>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RadTreeViewEventArgs : EventArgs
    {
        public RadTreeViewEventArgs(RadTreeNode node)
        {
            Node = node;
        }

        public RadTreeNode Node { get; }
    }

    public class RadTreeViewCancelEventArgs : CancelEventArgs
    {
        public RadTreeViewCancelEventArgs(RadTreeNode node, RadTreeView treeView)
        {
            Node = node;
            TreeView = treeView;
        }

        /// <summary>The node about to be selected.</summary>
        public RadTreeNode Node { get; }

        public RadTreeView TreeView { get; }
    }

    public class TreeNodeEditedEventArgs : EventArgs
    {
        public TreeNodeEditedEventArgs(RadTreeNode node, bool canceled)
        {
            Node = node;
            Canceled = canceled;
        }

        public RadTreeNode Node { get; }

        public bool Canceled { get; }
    }

    public class TreeNodeValidatingEventArgs : CancelEventArgs
    {
        public TreeNodeValidatingEventArgs(RadTreeNode node, object oldValue, object newValue)
        {
            Node = node;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public RadTreeNode Node { get; }

        public object OldValue { get; }

        public object NewValue { get; set; }
    }

    public delegate void TreeNodeValidatingEventHandler(object sender, TreeNodeValidatingEventArgs e);

    public delegate void TreeNodeEditedEventHandler(object sender, TreeNodeEditedEventArgs e);

    /// <summary>A tree view whose selection changes can be refused by SelectedNodeChanging; node edits go
    /// through ValueValidating before Edited.</summary>
    public class RadTreeView : TreeView, ISupportInitialize
    {
        public delegate void RadTreeViewEventHandler(object sender, RadTreeViewEventArgs e);

        public delegate void RadTreeViewCancelEventHandler(object sender, RadTreeViewCancelEventArgs e);

        private RadTreeNode selectedNode;
        private int selectionSuspended;

        public RadTreeView()
        {
        }

        /// <summary>Whether node texts can be edited in place.</summary>
        public bool AllowEdit
        {
            get => LabelEdit;
            set => LabelEdit = value;
        }

        public event RadTreeViewCancelEventHandler SelectedNodeChanging;

        public event RadTreeViewEventHandler SelectedNodeChanged;

        public event RadTreeViewEventHandler NodeAdded;

        public event RadTreeViewEventHandler NodeRemoved;

        public event TreeNodeValidatingEventHandler ValueValidating;

        public event TreeNodeEditedEventHandler Edited;

        public RootRadElement RootElement { get; } = new RootRadElement();

        /// <summary>
        /// ThemeName, LineStyle and SpacingBetweenNodes are only stored in this stub and change
        /// nothing that is drawn, unlike Telerik, where they set the theme, the style of the tree
        /// lines and the gap between nodes.
        /// </summary>
        public string ThemeName { get; set; }

        public TreeLineStyle LineStyle { get; set; }

        public int SpacingBetweenNodes { get; set; }

        public new RadTreeNodeCollection Nodes => new RadTreeNodeCollection(base.Nodes, this);

        public new RadTreeNode SelectedNode
        {
            get => selectedNode;
            set
            {
                if (ReferenceEquals(selectedNode, value))
                {
                    return;
                }

                var changing = new RadTreeViewCancelEventArgs(value, this);
                SelectedNodeChanging?.Invoke(this, changing);
                if (changing.Cancel)
                {
                    return;
                }

                selectedNode = value;
                SuspendSelectionEvents();
                base.SelectedNode = value;
                selectionSuspended--;
                SelectedNodeChanged?.Invoke(this, new RadTreeViewEventArgs(value));
            }
        }

        internal void SuspendSelectionEvents() => selectionSuspended++;

        internal void ResumeSelectionEvents(RadTreeNode reselect)
        {
            if (reselect != null)
            {
                base.SelectedNode = reselect;
            }

            selectionSuspended--;
        }

        internal void OnNodeAdded(RadTreeNode node) => NodeAdded?.Invoke(this, new RadTreeViewEventArgs(node));

        internal void BeforeNodeRemoved(RadTreeNode node)
        {
            if (selectedNode != null && (selectedNode == node || IsDescendant(selectedNode, node)))
            {
                selectedNode = null;
            }

            SuspendSelectionEvents();
        }

        internal void OnNodeRemoved(RadTreeNode node)
        {
            selectionSuspended--;
            NodeRemoved?.Invoke(this, new RadTreeViewEventArgs(node));
        }

        private static bool IsDescendant(TreeNode node, TreeNode ancestor)
        {
            for (var parent = node.Parent; parent != null; parent = parent.Parent)
            {
                if (parent == ancestor)
                {
                    return true;
                }
            }

            return false;
        }

        protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
        {
            base.OnBeforeSelect(e);
            if (selectionSuspended > 0 || ReferenceEquals(e.Node, selectedNode))
            {
                return;
            }

            var changing = new RadTreeViewCancelEventArgs(e.Node as RadTreeNode, this);
            SelectedNodeChanging?.Invoke(this, changing);
            e.Cancel = changing.Cancel;
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            if (selectionSuspended > 0 || ReferenceEquals(e.Node, selectedNode))
            {
                return;
            }

            selectedNode = e.Node as RadTreeNode;
            SelectedNodeChanged?.Invoke(this, new RadTreeViewEventArgs(selectedNode));
        }

        protected override void OnAfterLabelEdit(NodeLabelEditEventArgs e)
        {
            base.OnAfterLabelEdit(e);
            var node = e.Node as RadTreeNode;
            if (e.CancelEdit || e.Label == null || node == null)
            {
                return;
            }

            var validating = new TreeNodeValidatingEventArgs(node, node.Text, e.Label);
            ValueValidating?.Invoke(this, validating);
            if (validating.Cancel)
            {
                e.CancelEdit = true;
                return;
            }

            e.CancelEdit = true;
            node.Text = Convert.ToString(validating.NewValue);
            // Edited is raised here only for an accepted edit, so Canceled is always false;
            // Telerik also raises Edited for an edit that is canceled, with Canceled true.
            Edited?.Invoke(this, new TreeNodeEditedEventArgs(node, false));
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
