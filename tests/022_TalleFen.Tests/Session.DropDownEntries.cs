using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using Application = System.Windows.Forms.Application;
using TalleFen.Forms;
using TalleFen.UC;

/// <summary>The entries of a drop-down smart part once the caret enters it.</summary>
public sealed partial class Session
{
    /// <summary>
    /// Auto tag (after Connect) of a heading over a table Title | Activity | Priority as a Task, then the caret put
    /// in the Activity part: its value and its drop-down's entries (text).
    /// </summary>
    public string[] DropDownEntriesOnEnter()
    {
        if (Panel.CurrentConnection == null)
            Connect();
        var document = _addIn.ActiveDocument;
        document.Content.Text = "Tasks\r";
        object heading = "Heading 1";
        document.Paragraphs[1].Range.set_Style(ref heading);
        var table = document.Tables.Add(document.Range(document.Content.End - 1, document.Content.End - 1), 2, 3);
        var cells = new[] { "Title", "Activity", "Priority", "Write tests", "Development", "3" };
        for (var cell = 0; cell < cells.Length; cell++)
            table.Cell(cell / 3 + 1, cell % 3 + 1).Range.Text = cells[cell];
        document.Content.Select();
        using (new Dialogs(form =>
        {
            if (form is RevEngForm)
            {
                form.Controls.Find("btn_Next", true).OfType<Button>().Single().PerformClick();
                var grids = form.Controls.Find("wizardUC1", true).OfType<AutoTagTableUc>().Single().Controls.OfType<DataGridView>().ToList();
                grids.Single(grid => grid.Dock == DockStyle.Top).Rows[0].Cells[1].Value = "Task";
                var columns = grids.Single(grid => grid.Dock == DockStyle.Fill);
                for (var column = 0; column < 3; column++)
                    columns.Rows[column].Cells[1].Value = cells[column];
                form.Controls.Find("btn_apply", true).OfType<Button>().Single().PerformClick();
            }
            else if (form is ProgressStatusForm progress)
                for (var wait = 0; wait < 100 && !progress.NormalCloseCall; wait++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(50);
                }
        }))
        {
            Click("btnAutoTag");
        }
        // The result comes in a box that closes itself after 3 s.
        var shown = false;
        for (var wait = 0; wait < 100 && !(shown && !Application.OpenForms.Cast<Form>().Any(form => form.Text == _addIn.MessageTitle)); wait++)
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(100);
            shown |= Application.OpenForms.Cast<Form>().Any(form => form.Text == _addIn.MessageTitle);
        }
        document.Range(0, 0).Select();
        var activity = document.ContentControls.Cast<ContentControl>().Single(control => control.Title == "Activity");
        document.Range(activity.Range.Start, activity.Range.Start).Select();
        var entries = new[] { activity.Range.Text }.Concat(activity.DropdownListEntries.Cast<ContentControlListEntry>().Select(entry => entry.Text)).ToArray();
        Panel.SetCurrentConenction(null);
        ClearSmartParts();
        return entries;
    }
}
