using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using EVLENO.Utility;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using SmartOffice.TFSLibrary;

/// <summary>
/// The other connect buttons: a process template of the collection (btnTfsLibrary), a local process template
/// folder (btnLocal) and the document's own project (btnChooseTeamProject).
/// </summary>
public sealed partial class Session
{
    private static IEnumerable<Control> All(Control control)
    {
        return control.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(All(child)));
    }

    /// <summary>The work item types of the panel's schema and the target namespace of the document's schema part.</summary>
    private string[] SchemaOfPanelAndDocument()
    {
        return new[]
        {
            string.Join(",", Panel.Schema.ComplexTypes.Select(type => type.Name).Take(5)),
            (string)XDocument.Parse(DocumentUtility.ExtractEmbededXmlPart(_addIn.ActiveDocument, DocumentUtility.XmlSchema).XML).Root.Attribute("targetNamespace")
        };
    }

    /// <summary>
    /// btnTfsLibrary: the collection picker is accepted and the licence check refuses the collection's user (it
    /// shows the activation form, which is closed), so the panel keeps its schema. Behind the check: the same
    /// process template object, with the answer the check would give on an activated product, picks the
    /// collection and its first template, and the steps ConnectToProjectCollection runs after follow (schema,
    /// panel, schema part).
    /// </summary>
    public string[] TfsLibrary()
    {
        var before = Panel.Schema;
        var activation = false;
        using (new Dialogs(form =>
        {
            activation |= form is LMLib.ActivationForm;
            if (form.AcceptButton is Button ok)
                ok.PerformClick();
            else if (All(form).OfType<ListBox>().FirstOrDefault() is ListBox templates)
            {
                templates.SelectedIndex = 0;
                All(form).OfType<Button>().First(button => button.Text == "OK").PerformClick();
            }
        }))
        {
            Click("btnTfsLibrary");
            var refused = activation && Panel.Schema == before;

            var template = TFSObjectFactory.CreateProcessTemplateObject();
            template.ValidLicense += userName => true;
            var loaded = template.LoadProcessTemplate();
            var schema = new ProcessTemplateSchema(template).GetSchema();
            Panel.UpdateUi(schema);
            _addIn.ActiveDocument.EmbedUniqueXml(schema.GetSchemaXml(), DocumentUtility.XmlSchema, DocumentUtility.XmlSchema);
            Panel.SelectedProcessTemplate = template;
            return new[] { refused.ToString(), loaded.ToString(), template.ProcesstemplateName }.Concat(SchemaOfPanelAndDocument()).ToArray();
        }
    }

    /// <summary>
    /// btnLocal (no licence check on this path): the open dialog picks ProcessTemplate.xml of a template folder
    /// unpacked as the code unpacks a collection's template (ProcessTemplate2012.LoadWorkItemXmlProjectCollection).
    /// </summary>
    public string[] LocalTemplate()
    {
        var templates = new TfsTeamProjectCollection(new Uri("http://localhost:8080/tfs/DefaultCollection")).GetService<IProcessTemplates>();
        var folder = ZipUtility.UnZip(templates.GetTemplateData(templates.GetTemplateIndex("Agile")), null);
        using (new Dialogs(form =>
        {
            // The dialog starts in the folder the last file dialog on this machine left (Mono keeps it in its
            // config), which may not exist: the folder is opened first, as a user does, then the file.
            var name = All(form).OfType<ComboBox>().First(box => box.Text == "ProcessTemplate");
            var open = All(form).OfType<Button>().First(button => button.Text == "Open");
            name.Text = folder.FullName;
            open.PerformClick();
            name.Text = Path.Combine(folder.FullName, "ProcessTemplate.xml");
            open.PerformClick();
        }))
        {
            Click("btnLocal");
            return new[] { (Panel.SelectedProcessTemplate.Namespace == folder.FullName).ToString() }.Concat(SchemaOfPanelAndDocument()).ToArray();
        }
    }

    /// <summary>
    /// btnChooseTeamProject (after Connect): the connection is made again from the document's connection string,
    /// without a dialog; the licence manager refuses (its activation form shows), so the panel's connection stays
    /// closed. Behind the check: the same connection opens the project, and its template's schema is the document's
    /// one (no incompatibility).
    /// </summary>
    public string[] ChooseTeamProject()
    {
        Panel.SetCurrentConenction(null);
        Connect();
        var stored = Panel.Repository.EvlenoProperty.ConnectionString;
        var activation = false;
        using (var dialogs = new Dialogs(form => activation |= form is LMLib.ActivationForm))
        {
            Click("btnChooseTeamProject");
            var refused = activation && Panel.CurrentConnection.State == ConnectionState.Closed;

            var connection = Panel.CreateConnection(stored);
            connection.ValidLicense += userName => true;
            var state = connection.Open(Guid.Empty, null, false, null);
            var schema = new ProcessTemplateSchema(connection.SelectedTeamProject.ProcessTemplate, true, true).GetSchema();
            Panel.SetCurrentConenction(null);
            return new[]
            {
                string.Join("|", dialogs.Messages),
                refused.ToString(),
                state.ToString(),
                connection.SelectedTeamProject.Name,
                XNode.DeepEquals(schema.GetSchemaXml(), Panel.Schema.GetSchemaXml()).ToString()
            };
        }
    }
}
