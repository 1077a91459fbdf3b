using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TalleFen.UC;

/// <summary>Document data: the data panel over the document's smart parts.</summary>
public sealed partial class Session
{
    /// <summary>
    /// Document data on a document auto-tagged into smart parts (two User Stories and a Task): the panels shown in the
    /// shown pane, then the data tree the panel loads, a line per node ("depth:text").
    /// </summary>
    public string[] DocumentData()
    {
        TagDocument(true);
        _addIn.PatternPanelTaskPane.Visible = false;
        Click("btnDocumentData");
        var mapping = Panel.Controls.OfType<PropertyUc>().Single().MappingUc;
        var tree = mapping.Controls.Find("treeViewMapping", true).OfType<TreeView>().Single();
        // The groups' fields (node, then its text) are added by the panel's loading thread, which drops the
        // wait cursor when it has done.
        for (var wait = 0; wait < 50 && mapping.UseWaitCursor; wait++)
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(100);
        }
        var result = new[] { string.Join(",", Panel.Controls.Cast<Control>().Where(control => control.Visible).Select(control => control.GetType().Name)), _addIn.PatternPanelTaskPane.Visible.ToString() }
            .Concat(Nodes(tree.Nodes, 0)).ToArray();
        ClearSmartParts();
        return result;
    }

    private static IEnumerable<string> Nodes(TreeNodeCollection nodes, int depth)
    {
        return nodes.Cast<TreeNode>().SelectMany(node => new[] { depth + ":" + node.Text }.Concat(Nodes(node.Nodes, depth + 1)));
    }
}
