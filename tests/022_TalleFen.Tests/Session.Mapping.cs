using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Core;
using TalleFen.UC;

/// <summary>
/// The data tree of Document data over saved smart parts (two User Stories and a Task): a save binds the controls
/// to the data XML, so their fields show mapped. Each job works on the tree's nodes as a user's edit or click does.
/// </summary>
public sealed partial class Session
{
    private const BindingFlags MappingMember = BindingFlags.NonPublic | BindingFlags.Instance;

    private string[] OnMappingTree(Func<MappingUc, TreeView, IEnumerable<string>> job)
    {
        TagDocument(true);
        var parts = _addIn.ActiveDocument.CustomXMLParts.Cast<CustomXMLPart>().ToList();
        _addIn.SaveDocumentXml(_addIn.ActiveDocument, false);
        _addIn.PatternPanelTaskPane.Visible = false;
        Click("btnDocumentData");
        var mapping = Panel.Controls.OfType<PropertyUc>().Single().MappingUc;
        for (var wait = 0; wait < 50 && mapping.UseWaitCursor; wait++)
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(100);
        }
        var result = job(mapping, mapping.Controls.Find("treeViewMapping", true).OfType<TreeView>().Single()).ToArray();
        _addIn.ActiveDocument.CustomXMLParts.Cast<CustomXMLPart>().Except(parts).ToList().ForEach(part => part.Delete());
        ClearSmartParts();
        return result;
    }

    /// <summary>
    /// Renames the first User Story's title in the tree ("Sign in" to "Log in"): the title control's text and the
    /// tree's data XML after the edit.
    /// </summary>
    public string[] EditMappedTitle()
    {
        return OnMappingTree((mapping, tree) =>
        {
            var title = Flatten(tree.Nodes).First(node => node.Text == "Sign in");
            typeof(MappingUc).GetMethod("TreeViewMappingAfterLabelEdit", MappingMember).Invoke(mapping, new object[] { tree, new NodeLabelEditEventArgs(title, "Log in") });
            return new[] { ContentControls.First(control => control.Range.Text.EndsWith(" in")).Range.Text, mapping.DataXml.Root.Descendants("Title").First().Value };
        });
    }

    /// <summary>
    /// Searches the tree for "Sign in" (the User Story and its mapped title) and clears the marks as the next search
    /// does: the title's fore colour after.
    /// </summary>
    public string[] RefreshSearchedTitle()
    {
        return OnMappingTree((mapping, tree) =>
        {
            mapping.Search("Sign in");
            mapping.RefreshControl();
            return new[] { Flatten(tree.Nodes).First(node => node.Text == "Sign in").ForeColor.Name };
        });
    }

    /// <summary>
    /// Refreshes the tree's search marks before any search: the mapped title's fore colour after.
    /// </summary>
    public string[] RefreshUnsearchedTree()
    {
        return OnMappingTree((mapping, tree) =>
        {
            typeof(MappingUc).GetMethod("RefreshDataTree", MappingMember).Invoke(mapping, null);
            return new[] { Flatten(tree.Nodes).First(node => node.Text == "Sign in").ForeColor.Name };
        });
    }

    /// <summary>
    /// With the first User Story selected, right-clicks the second one's mapped title: the context menu's items.
    /// </summary>
    public string[] RightClickMappedTitle()
    {
        return OnMappingTree((mapping, tree) =>
        {
            tree.SelectedNode = tree.Nodes[0];
            var title = Flatten(tree.Nodes).First(node => node.Text == "Sign out");
            typeof(MappingUc).GetMethod("TreeViewMappingNodeMouseClick", MappingMember).Invoke(mapping, new object[] { tree, new TreeNodeMouseClickEventArgs(title, MouseButtons.Right, 1, 0, 0) });
            var menu = (ContextMenuStrip)typeof(MappingUc).GetField("contextMenuStrip1", MappingMember).GetValue(mapping);
            return menu.Items.Cast<ToolStripItem>().Select(item => item.Text);
        });
    }

    /// <summary>
    /// Looks up the tree node of the Task's Remaining Work control, a field the tree has not loaded yet: the node's
    /// text, or "none".
    /// </summary>
    public string[] FindUnloadedField()
    {
        return OnMappingTree((mapping, tree) =>
        {
            var control = Panel.Repository.BaseContentControls.First(item => item.XPath.EndsWith("/RemainingWork[1]"));
            var node = (TreeNode)typeof(MappingUc).GetMethod("GetContentControlTreeNode", MappingMember).Invoke(mapping, new object[] { control.XPath, control });
            return new[] { node?.Text ?? "none" };
        });
    }
}
