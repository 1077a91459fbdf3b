using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using EVLENO.Utility;
using Microsoft.TeamFoundation.Local;
using SmartOffice.TFSLibrary;
using TalleFen;
using TalleFen.UC;

/// <summary>Process template and schema jobs (after Connect).</summary>
public sealed partial class Session
{
    /// <summary>
    /// Show process template (after Connect): the panel shows only the schema tree, in the shown pane; the tree holds
    /// the sample project's work item types with their fields (a test case's with the Outcome field the schema adds).
    /// </summary>
    public string[] ShowProcessTemplate(string button)
    {
        if (Panel.CurrentConnection == null)
            Connect();
        _addIn.PatternPanelTaskPane.Visible = false;
        Click(button);
        Panel.SetCurrentConenction(null);
        var types = Panel.Controls.OfType<InformationStructureUc>().Single().TreeViewControl.Nodes.Cast<TreeNode>();
        return new[]
        {
            string.Join(",", Panel.Controls.Cast<Control>().Where(control => control.Visible).Select(control => control.GetType().Name)),
            _addIn.PatternPanelTaskPane.Visible.ToString(),
            string.Join(",", types.Select(type => type.Text)),
            string.Join(",", types.Single(type => type.Text == "Test Case").Nodes.Cast<TreeNode>().Select(field => field.Text))
        };
    }

    /// <summary>
    /// Schema tree (after Connect): a double-click on the Task node, which has fields under it, inserts nothing;
    /// returns whether Word still redraws after it.
    /// </summary>
    public bool DoubleClickOnTaskNode()
    {
        if (Panel.CurrentConnection == null)
            Connect();
        Click("btnShowAuthorProcessTemplate");
        var tree = Panel.InformationStructure.TreeViewControl;
        var task = tree.Nodes.Cast<TreeNode>().Single(node => node.Text == "Task");
        typeof(InformationStructureUc).GetMethod("TreeControlNodeMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(Panel.InformationStructure, new object[] { tree, new TreeNodeMouseClickEventArgs(task, MouseButtons.Left, 2, 0, 0) });
        Panel.SetCurrentConenction(null);
        return _word.ScreenUpdating;
    }

    /// <summary>
    /// Update schema (after Connect), with Severity added to the store's Task type: the update's connection asks the
    /// licence check, which refuses, so the document keeps its schema. Behind the check: the connection the update
    /// opens on the panel's connection string, with the answer the refused check would give on an activated
    /// product, and the steps the update runs after the open (the new schema replaces the old one, the panel shows it).
    /// </summary>
    public string[] UpdateSchema()
    {
        return InNewDocument(() =>
        {
            Connect();
            var task = LocalStore.GetCollection("DefaultCollection").Projects.Single().Elements("workItemType").Single(type => (string)type.Attribute("name") == "Task");
            var severity = new XElement("field", new XAttribute("ref", "Microsoft.VSTS.Common.Severity"));
            task.Add(severity);
            try
            {
                using (var dialogs = new Dialogs())
                {
                    Click("btnUpdateSchema");
                    var refused = TaskHasSeverity();

                    var connection = TFSObjectFactory.CreateConnectionObject(null);
                    connection.ValidLicense += userName => true;
                    connection.Open(Guid.Empty, Panel.CurrentConnection.ConnectionString, true, null);
                    var schema = new ProcessTemplateSchema(connection.SelectedTeamProject.ProcessTemplate, true, true).GetSchema();
                    new BaseSchemaUpdateBusinessLogic(_addIn, Panel.Repository).ReplaceSchema(schema, false);
                    Panel.UpdateUi(schema);
                    Panel.UpdateCurrentConnectionSchema(schema);
                    var tree = Panel.Controls.OfType<InformationStructureUc>().Single().TreeViewControl;
                    return new[]
                    {
                        string.Join("|", dialogs.Messages),
                        refused.ToString(),
                        TaskHasSeverity().ToString(),
                        tree.Nodes.Cast<TreeNode>().Single(node => node.Text == "Task").Nodes.Cast<TreeNode>().Any(node => node.Text == "Severity").ToString()
                    };
                }
            }
            finally
            {
                severity.Remove();
            }
        });
    }

    /// <summary>Runs a job in a new document of its own (with its own panel), closed unsaved after the job.</summary>
    private string[] InNewDocument(Func<string[]> job)
    {
        var document = _word.Documents.Add();
        try
        {
            return job();
        }
        finally
        {
            Panel.SetCurrentConenction(null);
            object save = false, missing = Type.Missing;
            document.Close(ref save, ref missing, ref missing);
        }
    }

    /// <summary>Whether the document's schema part gives the Task type a Severity field.</summary>
    private bool TaskHasSeverity()
    {
        XNamespace xs = DocumentUtility.XmlSchema;
        var schema = XDocument.Parse(DocumentUtility.ExtractEmbededXmlPart(_addIn.ActiveDocument, DocumentUtility.XmlSchema).XML);
        return schema.Root.Elements(xs + "complexType").Single(type => (string)type.Attribute("name") == "Task").Descendants(xs + "element").Any(field => (string)field.Attribute("name") == "Severity");
    }
}
