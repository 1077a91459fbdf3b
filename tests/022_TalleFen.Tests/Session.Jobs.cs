using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using LMLib;
using SmartOffice.TFSLibrary;
using TalleFen.UC;

/// <summary>
/// The jobs, run in the add-in's domain; each returns what the test checks (assertions stay in the test's
/// domain: xunit's exceptions don't cross domains).
/// </summary>
public sealed partial class Session
{
    private SmartPanelUc Panel => (SmartPanelUc)_addIn.BaseUc;

    /// <summary>Start-up: ribbon groups, the panel's templates and the licence state after the start-up check.</summary>
    public string[] StartUp()
    {
        return new[]
        {
            Ribbon.Tabs.SelectMany(tab => tab.Groups).Any().ToString(),
            string.Join(",", Panel.GetAllTemplates().Select(template => template.Name)),
            LiscenceManager.Instance.IsValidationCompleted.ToString(),
            (LiscenceManager.Instance.ProductActivated || LiscenceManager.Instance.SmartOfficeActivated).ToString()
        };
    }

    /// <summary>
    /// Connect: btnTeamProject shows the project picker (the sample collection's project is accepted); the
    /// connection's licence check asks the add-in, which refuses, so the panel keeps no connection. Behind the
    /// check: the connection the panel makes is opened on the same pick, with the answer the refused check
    /// would give on an activated product, and the steps ConnectToTeamProject runs after the open follow
    /// (schema of the project's process template, panel, schema in the document).
    /// </summary>
    public string[] Connect()
    {
        var pickers = 0;
        using (new Dialogs(form =>
        {
            if (form.Text == "Connect to Team Project" && form.AcceptButton is Button ok)
            {
                pickers++;
                ok.PerformClick();
            }
        }))
        {
            Click("btnTeamProject");
            var refused = Panel.CurrentConnection == null;

            var connection = Panel.CreateConnection();
            connection.ValidLicense += userName => true;
            var state = connection.Open(Guid.Empty);
            var schema = new ProcessTemplateSchema(connection.SelectedTeamProject.ProcessTemplate, true, true).GetSchema();
            connection.EvlenoSchema = schema;
            connection.Schema = schema.XmlSchema;
            if (Panel.Repository == null)
                Panel.Repository = new ContentControlRepository(Panel.Document, _addIn.OfficeVersion, _addIn.Factory);
            Panel.UpdateUi(schema);
            _addIn.ActiveDocument.EmbedUniqueXml(schema.GetSchemaXml(), DocumentUtility.XmlSchema, DocumentUtility.XmlSchema);
            return new[]
            {
                pickers.ToString(),
                refused.ToString(),
                state.ToString(),
                connection.SelectedTeamProject.Name,
                (Panel.Schema == schema).ToString(),
                (string)XDocument.Parse(DocumentUtility.ExtractEmbededXmlPart(_addIn.ActiveDocument, DocumentUtility.XmlSchema).XML).Root.Attribute("targetNamespace")
            };
        }
    }
}
