using EVLENO.Utility;
using SmartOffice.TFSLibrary;

/// <summary>Update schema of a document connected to a collection's process template (full sync setting on).</summary>
public sealed partial class Session
{
    /// <summary>
    /// A new document holds the Agile template of the sample collection, as btnTfsLibrary leaves it behind the check,
    /// with <paramref name="connectionString"/> (collection URL and template name) stored; btnUpdateSchema is clicked
    /// with UpdateProcessTemplate on. Returns the messages shown.
    /// </summary>
    public string UpdateSchemaOfCollection(string connectionString)
    {
        return InNewDocument(() =>
        {
            var template = TFSObjectFactory.CreateProcessTemplateObject("http://localhost:8080/tfs/DefaultCollection", "Agile");
            template.ValidLicense += userName => true;
            var schema = new ProcessTemplateSchema(template, true, true).GetSchema();
            Panel.UpdateUi(schema);
            _addIn.ActiveDocument.EmbedUniqueXml(schema.GetSchemaXml(), DocumentUtility.XmlSchema, DocumentUtility.XmlSchema);
            Panel.SelectedProcessTemplate = template;
            Panel.Repository.EvlenoProperty.ConnectionString = connectionString;
            using (var dialogs = new Dialogs())
            {
                WithSetting("UpdateProcessTemplate", "true", () => { Click("btnUpdateSchema"); return 0; });
                return new[] { string.Join("|", dialogs.Messages) };
            }
        })[0];
    }
}
