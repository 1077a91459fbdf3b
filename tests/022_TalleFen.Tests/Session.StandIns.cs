using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EVLENO.UI.UC;
using EVLENO.XSD;
using Microsoft.Office.Interop.Word;

/// <summary>Jobs whose results rest on the stand-ins' table cells, inserted XML and store file (after Connect).</summary>
public sealed partial class Session
{
    /// <summary>
    /// Wizard: a new section made a Bug table of Title and Severity and applied; returns the messages, the document's
    /// tables, and the controls and text of the table's second row (the cell-level controls the template writes).
    /// </summary>
    public string[] WizardTable()
    {
        return InNewDocument(() =>
        {
            Connect();
            var shown = ApplyWizardSection("Bug", SectionType.Table, "Title", "Severity");
            var tables = _addIn.ActiveDocument.Tables;
            var row = tables[1].Rows[2].Range;
            return new[] { shown[1], tables.Count.ToString(), string.Join(",", row.ContentControls.Cast<ContentControl>().Select(control => control.Title)), row.Text };
        });
    }

    /// <summary>
    /// The Task table smart part (auto-created from a Task table) inserted from the Create Smart Parts menu: the
    /// document's tables and the controls of the inserted one.
    /// </summary>
    public string[] TableSmartPart()
    {
        Blank();
        ApplyToTask("Table");
        var document = _addIn.ActiveDocument;
        using (new Dialogs())
            Click("btnAutoCreateSmartParts");
        document.Content.InsertParagraphAfter();
        document.Range(document.Content.End - 1, document.Content.End - 1).Select();
        ((Microsoft.Office.Model.RibbonObjectFactory.LabeledControl)SmartPartsMenu.Items[0]).PerformClick();
        var tables = document.Tables;
        return LeaveBlank(tables.Count.ToString(), (tables[2].Range.ContentControls.Count == tables[1].Range.ContentControls.Count).ToString());
    }

    /// <summary>Publish of a Task smart part: the messages and its Description (rich text) after the publish writes the stored value back.</summary>
    public string[] PublishRichText()
    {
        return InNewDocument(() =>
        {
            var messages = InsertTaskAndPublish("Keep the description", "btnPublish");
            var description = Panel.Repository.BaseContentControls.Last(control => control.Element.FieldName == "Description").Control;
            return new[] { messages, description.Range.Text };
        });
    }

    /// <summary>
    /// Refresh after another user's change: the first task gets a new revision written into the store file while the
    /// add-in runs (the file is put back after); returns the controls' texts after btnRefresh.
    /// </summary>
    public string[] RefreshAfterStoreFileChange()
    {
        Import("Open Tasks");
        var path = Path.Combine(_store, "DefaultCollection.xml");
        var original = File.ReadAllText(path);
        var store = XDocument.Parse(original);
        var item = store.Descendants("workItem").Single(workItem => (int)workItem.Attribute("id") == 2);
        var revision = new XElement(item.Elements("revision").Last());
        revision.SetAttributeValue("rev", item.Elements("revision").Count() + 1);
        revision.SetAttributeValue("by", "Kim Lee");
        revision.SetAttributeValue("date", DateTime.UtcNow);
        revision.Elements("field").Single(field => (string)field.Attribute("ref") == "System.Title").Value = "Build the sign-in form with Kim";
        item.Add(revision);
        store.Save(path);
        Click("btnRefresh");
        File.WriteAllText(path, original);
        return Done(Texts());
    }
}
