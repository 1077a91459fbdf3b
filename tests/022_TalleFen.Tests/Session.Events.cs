using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EVLENO.Utility;
using Microsoft.Office.Interop.Word;
using TalleFen.UC;

/// <summary>The document events the add-in handles, raised by the in-memory Word as Word raises them.</summary>
public sealed partial class Session
{
    /// <summary>
    /// Document events: a new document (NewDocument, WindowActivate) gets a panel of its own; the smart part the
    /// wizard inserts (after Connect) enters the panel's repository as it is added (ContentControlAfterAdd); a save
    /// (DocumentBeforeSave) embeds the data XML with the typed value; the saved file, closed and opened again
    /// (DocumentBeforeClose, DocumentOpen), is read back as a smart document: the panel shows its schema and holds
    /// its smart part and connection.
    /// </summary>
    public string[] DocumentEvents()
    {
        object path = Path.Combine(_store, "events.docx"), missing = Type.Missing, save = false;
        var first = Panel;
        var saved = InNewDocument(() =>
        {
            var document = _addIn.ActiveDocument;
            var ownPanel = Panel != first && Panel.Document == document;
            Connect();
            ApplyTaskFormWizard();
            var added = Panel.Repository.BaseContentControls.Count;
            document.ContentControls.Cast<ContentControl>().Single().Range.Text = "Write the release notes";
            document.SaveAs(ref path, ref missing);
            return new[] { ownPanel.ToString(), added.ToString(), DocumentUtility.ExtractEmbededXmlPart(document, Panel.Schema.SchemaUri).XML };
        });
        var opened = _word.Documents.Open(ref path, ref missing, ref missing, ref missing);
        try
        {
            return saved.Concat(new[]
            {
                string.Join(",", Panel.Controls.OfType<InformationStructureUc>().Single().TreeViewControl.Nodes.Cast<TreeNode>().Select(type => type.Text)),
                Panel.Repository.BaseContentControls.Count.ToString(),
                Panel.Repository.EvlenoProperty.ConnectionString
            }).ToArray();
        }
        finally
        {
            opened.Close(ref save, ref missing, ref missing);
        }
    }

    /// <summary>
    /// Save of a reopened smart document: a Task form of Title and Tags, saved with a title (Tags empty), gets both
    /// typed in the opened file (the caret leaving each part, as a user moves on) and the file is saved
    /// (DocumentBeforeSave). Returns the data XML part.
    /// </summary>
    public string ReopenedSave()
    {
        object path = Path.Combine(_store, "reopened.docx"), missing = Type.Missing, save = false;
        InNewDocument(() =>
        {
            Connect();
            ApplyWizardSection("Task", SectionType.Form, "Title", "Tags");
            _addIn.ActiveDocument.ContentControls[1].Range.Text = "Title saved";
            _addIn.ActiveDocument.SaveAs(ref path, ref missing);
            return null;
        });
        var opened = _word.Documents.Open(ref path, ref missing, ref missing, ref missing);
        try
        {
            foreach (var control in opened.ContentControls.Cast<ContentControl>())
            {
                control.Range.Select();
                control.Range.Text = control.Title + " typed";
                opened.Range(0, 0).Select();
            }
            opened.Save();
            return DocumentUtility.ExtractEmbededXmlPart(opened, Panel.Schema.SchemaUri).XML;
        }
        finally
        {
            opened.Close(ref save, ref missing, ref missing);
        }
    }
}
