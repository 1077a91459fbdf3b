using System.Linq;
using System.Windows.Forms;
using TalleFen.Forms;
using TalleFen.UC;
using ContentControl = Microsoft.Office.Interop.Word.ContentControl;

/// <summary>Reverse engineering: auto tag over a document of headings, text and a table under a heading.</summary>
public sealed partial class Session
{
    /// <summary>
    /// Auto tag (after Connect) on the selected document: two level-1 headings with text, and a level-1 heading over a
    /// table with a header row. Returns the dialog's pages as read from the document (heading levels; tables with
    /// their work item type and header-row choice; the shown table's columns with their fields); then, after
    /// cancel, or after apply with level 1 as a User Story (text to Description) and the table as Tasks (Title,
    /// Remaining Work): the result message and the document's content controls (title=text).
    /// </summary>
    public string[] AutoTag(bool apply)
    {
        var result = TagDocument(apply);
        ClearSmartParts();
        return result;
    }

    private string[] TagDocument(bool apply)
    {
        if (Panel.CurrentConnection == null)
            Connect();
        var document = _addIn.ActiveDocument;
        document.Content.Text = "Sign in\rThe user signs in.\rSign out\rThe user signs out.\rTasks\r";
        object heading = "Heading 1";
        foreach (var paragraph in new[] { 1, 3, 5 })
            document.Paragraphs[paragraph].Range.set_Style(ref heading);
        var table = document.Tables.Add(document.Range(document.Content.End - 1, document.Content.End - 1), 2, 2);
        table.Cell(1, 1).Range.Text = "Title";
        table.Cell(1, 2).Range.Text = "Effort";
        table.Cell(2, 1).Range.Text = "Write tests";
        table.Cell(2, 2).Range.Text = "3";
        document.Content.Select();
        var shown = new string[0];
        using (var dialogs = new Dialogs(form =>
        {
            if (form is RevEngForm)
            {
                var levels = form.Controls.Find("wizardUC1", true).OfType<AutoTagUC>().Single().Controls.OfType<DataGridView>().Single();
                shown = Rows(levels);
                levels.Rows[0].SetValues(1, "User Story", "Description");
                form.Controls.Find("btn_Next", true).OfType<Button>().Single().PerformClick();
                var grids = form.Controls.Find("wizardUC1", true).OfType<AutoTagTableUc>().Single().Controls.OfType<DataGridView>().ToList();
                var tables = grids.Single(grid => grid.Dock == DockStyle.Top);
                var columns = grids.Single(grid => grid.Dock == DockStyle.Fill);
                shown = shown.Concat(Rows(tables)).Concat(Rows(columns)).ToArray();
                tables.Rows[0].Cells[1].Value = "Task";
                columns.Rows[0].Cells[1].Value = "Title";
                columns.Rows[1].Cells[1].Value = "Remaining Work";
                form.Controls.Find(apply ? "btn_apply" : "btn_cancel", true).OfType<Button>().Single().PerformClick();
            }
            else if (form is ProgressStatusForm progress)
            {
                // The tagging's progress closes itself when the work is done.
                for (var wait = 0; wait < 100 && !progress.NormalCloseCall; wait++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(50);
                }
            }
        }))
        {
            Click("btnAutoTag");
            shown = shown.Concat(dialogs.Messages).ToArray();
        }
        Panel.SetCurrentConenction(null);
        // The result comes in a box that closes itself after 3 s.
        var message = string.Empty;
        for (var wait = 0; apply && wait < 60; wait++)
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(100);
            var box = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Text == _addIn.MessageTitle);
            message = box?.Controls[0].Controls[0].Text ?? message;
            if (box == null && message != string.Empty)
                break;
        }
        return shown.Concat(new[] { message }).Concat(document.ContentControls.Cast<ContentControl>().Select(control => control.Title + "=" + control.Range.Text)).ToArray();
    }

    /// <summary>The smart parts go as a user's delete takes them out of the repository; the dialog's stored choices go too.</summary>
    private void ClearSmartParts()
    {
        foreach (ContentControl control in _addIn.ActiveDocument.ContentControls.Cast<ContentControl>().ToList())
            Panel.Repository.Remove(control);
        _addIn.ActiveDocument.Content.Text = string.Empty;
        Panel.Repository.EvlenoProperty.AutoTagMapping = null;
        Panel.Repository.EvlenoProperty.AutoTagTableMapping = null;
    }

    private static string[] Rows(DataGridView grid)
    {
        return grid.Rows.Cast<DataGridViewRow>().Select(row => string.Join("/", row.Cells.Cast<DataGridViewCell>().Select(cell => cell.Value))).ToArray();
    }
}
