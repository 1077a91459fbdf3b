using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EVLENO.UI.UC;
using EVLENO.Utility;
using EVLENO.XSD;
using Microsoft.Office.Interop.Word;

/// <summary>The template wizard (after Connect, in a new document).</summary>
public sealed partial class Session
{
    /// <summary>
    /// Wizard: the template settings form opens on the connected project's schema; the user adds a section, makes it
    /// a Task form with the Title field (placeholder "Chore Title") and applies it: the document keeps the settings and
    /// gets the section.
    /// </summary>
    public string[] Wizard()
    {
        return InNewDocument(() =>
        {
            Connect();
            var shown = ApplyTaskFormWizard();
            var document = _addIn.ActiveDocument;
            return shown.Concat(new[]
            {
                DocumentUtility.ExtractEmbededXmlPart(document, "smartword4TFS_template_config").XML,
                document.Content.Text,
                string.Join(",", document.ContentControls.Cast<ContentControl>().Select(control => control.Tag.Split(',')[1]))
            }).ToArray();
        });
    }

    /// <summary>
    /// Wizard: a Bug table of Title, Severity and State (fields with allowed values) applied; returns each control of
    /// the table's second row as its type, the text it shows and its list's entries.
    /// </summary>
    public string[] WizardDropDowns()
    {
        return InNewDocument(() =>
        {
            Connect();
            ApplyWizardSection("Bug", SectionType.Table, "Title", "Severity", "State");
            var row = _addIn.ActiveDocument.Tables[1].Rows[2].Range;
            return row.ContentControls.Cast<ContentControl>().Select(control => control.Type + " " + control.Range.Text + string.Concat(control.DropdownListEntries.Cast<ContentControlListEntry>().Select(entry => " | " + entry.Text))).ToArray();
        });
    }

    /// <summary>Runs btnWizard with a new Task form section of the Title field (placeholder "Chore Title") applied; returns the form's title and the messages shown.</summary>
    private string[] ApplyTaskFormWizard()
    {
        return ApplyWizardSection("Task", SectionType.Form, "Title=Chore Title");
    }

    /// <summary>
    /// Runs btnWizard with a new section of the type, style and fields applied (a field as "name=placeholder" gets the
    /// placeholder typed into its row); returns the form's title and the messages shown.
    /// </summary>
    private string[] ApplyWizardSection(string workItemType, SectionType sectionType, params string[] fieldNames)
    {
        string title = null;
        using (var dialogs = new Dialogs(form =>
        {
            title = form.Text;
            var wizard = form.Controls.OfType<WizardUC>().Single();
            T Find<T>(string name) => (T)typeof(WizardUC).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wizard);
            Find<ToolStripButton>("btnNewSibling").PerformClick();
            var types = Find<ComboBox>("cmbWorkitemType");
            types.SelectedItem = types.Items.Cast<ComplexType>().Single(type => type.Name == workItemType);
            Find<ComboBox>("cmbSectiontype").SelectedItem = sectionType;
            var fields = Find<ListBox>("listAvailableFields");
            foreach (var setting in fieldNames.Select(name => name.Split('=')))
            {
                fields.SelectedItem = fields.Items.Cast<Element>().Single(field => field.Name == setting[0]);
                Find<Button>("btnSelectField").PerformClick();
                if (setting.Length > 1)
                    Find<DataGridView>("dgvSelectedFields").Rows.Cast<DataGridViewRow>().Last().Cells["placeholderDataGridViewTextBoxColumn"].Value = setting[1];
            }
            Find<Button>("btnApply").PerformClick();
        }))
        {
            Click("btnWizard");
            return new[] { title, string.Join("|", dialogs.Messages) };
        }
    }
}
