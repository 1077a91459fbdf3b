using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using TalleFen.UC;

public sealed partial class Session
{
    /// <summary>
    /// Publish (after Connect): a Task smart part made from the panel's Form template (the schema tree's context
    /// menu on the Task node) with a typed title is published as a new work item (btnPublish); its title typed
    /// anew is published as that item's next revision (btnPublishSelection, the caret in the part). The publish
    /// question is off, as after "Do not ask again" (its buttons read their captions from Windows' user32).
    /// Returns the messages, the new item's type and the title of each of its revisions in the store.
    /// </summary>
    public string[] Publish()
    {
        return InNewDocument(() =>
        {
            var messages = InsertTaskAndPublish("Write the publish test", "btnPublish");
            var title = Panel.Repository.BaseContentControls.Last(control => control.Element.FieldName == "Title").Control;
            title.Range.Select();
            title.Range.Text = "Publish a changed title";
            // The first run's Publishing flag is cleared by a timer 500 ms after it.
            System.Threading.Thread.Sleep(600);
            messages += "|" + ClickPublish("btnPublishSelection");
            var item = StoredWorkItems().Last();
            _addIn.ActiveDocument.Content.Text = string.Empty;
            Panel.SetCurrentConenction(null);
            return new[] { messages, (string)item.Attribute("type") }
                .Concat(item.Elements("revision").Select(revision => (string)revision.Elements("field").Single(field => (string)field.Attribute("ref") == "System.Title")))
                .ToArray();
        });
    }

    /// <summary>
    /// Publish of a Task smart part with a description but the required title left empty: the store's rules for
    /// the type reject the item before any save (the default, non-batch publish). Returns the messages and
    /// whether the store's work item count is unchanged.
    /// </summary>
    public string[] PublishRejected()
    {
        var before = StoredWorkItems().Count();
        var messages = InsertTaskAndPublish(string.Empty, "btnPublish");
        var unchanged = StoredWorkItems().Count() == before;
        _addIn.ActiveDocument.Content.Text = string.Empty;
        Panel.SetCurrentConenction(null);
        return new[] { messages, unchanged.ToString() };
    }

    private string InsertTaskAndPublish(string title, string button, System.Action<Form> script = null)
    {
        if (Panel.CurrentConnection == null)
            Connect();
        _addIn.ActiveDocument.Content.Text = string.Empty;
        // The schema tree shown in the pane, and the pane's controls created as when the host shows it (the
        // tree's Load fills its template menu).
        Click("btnShowAuthorProcessTemplate");
        Panel.CreateControl();
        var flags = BindingFlags.NonPublic | BindingFlags.Instance;
        var structure = Panel.InformationStructure;
        var tree = (TreeView)typeof(InformationStructureUc).GetField("treeViewSchema", flags).GetValue(structure);
        var menu = (ContextMenuStrip)typeof(InformationStructureUc).GetField("contextMenuStrip1", flags).GetValue(structure);
        // A right-click on the Task node, then the menu's Form item, as the strip raises a click on it.
        var task = tree.Nodes.Cast<TreeNode>().Single(node => node.Text == "Task");
        typeof(InformationStructureUc).GetMethod("TreeControlNodeMouseClick", flags).Invoke(structure, new object[] { tree, new TreeNodeMouseClickEventArgs(task, MouseButtons.Right, 1, 0, 0) });
        var form = menu.Items.Cast<ToolStripItem>().Single(item => item.Text == "Form");
        menu.Close();
        typeof(ToolStrip).GetMethod("OnItemClicked", flags).Invoke(menu, new object[] { new ToolStripItemClickedEventArgs(form) });
        Panel.Repository.BaseContentControls.Last(control => control.Element.FieldName == "Title").Control.Range.Text = title;
        Panel.Repository.BaseContentControls.Last(control => control.Element.FieldName == "Description").Control.Range.Text = "Publish through the ribbon";
        Panel.NextTimeShowDialog = false;
        return ClickPublish(button, script);
    }

    /// <summary>Clicks a publish button; returns the message boxes' texts and the labels of other forms shown.</summary>
    private string ClickPublish(string button, System.Action<Form> script = null)
    {
        var texts = new System.Collections.Generic.List<string>();
        using (var dialogs = new Dialogs(script ?? (shown => texts.AddRange(shown.Controls.Cast<Control>().SelectMany(control => control.Controls.Cast<Control>()).OfType<Label>().Select(label => label.Text)))))
        {
            Click(button);
            return string.Join("|", dialogs.Messages.Concat(texts));
        }
    }

    private XElement[] StoredWorkItems()
    {
        return XDocument.Load(Path.Combine(_store, "DefaultCollection.xml")).Descendants("workItem").ToArray();
    }
}
