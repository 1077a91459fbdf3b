using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using Application = System.Windows.Forms.Application;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using TalleFen.Forms;
using TalleFen.UC;

/// <summary>Document jobs on imported and tagged work items: publish of a changed item, refresh of a reopened document, bullet, auto-tag, clear smart parts.</summary>
public sealed partial class Session
{
    /// <summary>
    /// Publish (after Get work items) of the second imported Task with its title typed anew: returns the title in
    /// the store's last revision of that item and the document's texts (the title is put back in the store after).
    /// </summary>
    public string[] PublishSecondOfAType(string title)
    {
        Import("Open Tasks");
        // The import's table is the document's last (tables of earlier imports may stay before it).
        var control = _addIn.ActiveDocument.ContentControls.Cast<ContentControl>().Last(c => c.Range.Text == "Check the password rules");
        control.Range.Text = title;
        // The caret is in the part when the button is pressed.
        control.Range.Select();
        Panel.NextTimeShowDialog = false;
        var message = ClickPublish("btnPublish");
        var stored = (string)StoredWorkItems().Single(item => (string)item.Attribute("id") == "3").Elements("revision").Last().Elements("field").Single(field => (string)field.Attribute("ref") == "System.Title");
        var store = new WorkItemStore("http://localhost:8080/tfs/DefaultCollection");
        var workItem = store.GetWorkItem(3);
        workItem.Title = "Check the password rules";
        workItem.Save();
        return new[] { message, stored }.Concat(Done(Texts())).ToArray();
    }

    /// <summary>
    /// Refresh of the imported tasks after the document was saved, closed and opened again (and connected): the
    /// store's changed titles are read into the reopened document.
    /// </summary>
    public string[] RefreshReopened()
    {
        object path = Path.Combine(_store, "refresh.docx"), missing = Type.Missing, save = false;
        InNewDocument(() =>
        {
            Import("Open Tasks");
            _addIn.ActiveDocument.SaveAs(ref path, ref missing);
            return null;
        });
        var opened = _word.Documents.Open(ref path, ref missing, ref missing, ref missing);
        try
        {
            Connect();
            SetTitles("the ", "the new ");
            Click("btnRefresh");
            SetTitles("the new ", "the ");
            return Texts();
        }
        finally
        {
            Panel.SetCurrentConenction(null);
            opened.Close(ref save, ref missing, ref missing);
        }
    }

    /// <summary>Create bullet with the caret in the first of three paragraphs: each paragraph's list type.</summary>
    public string[] BulletOfTheCaretsParagraph()
    {
        var document = _addIn.ActiveDocument;
        document.Content.Text = "First\rSecond\rThird";
        document.Content.ListFormat.RemoveNumbers();
        document.Range(2, 2).Select();
        Click("btnCreateBullet");
        var types = document.Paragraphs.Cast<Paragraph>().Select(paragraph => paragraph.Range.ListFormat.ListType.ToString()).ToArray();
        document.Content.ListFormat.RemoveNumbers();
        document.Content.Text = "";
        return types;
    }

    /// <summary>
    /// Auto tag (after Connect) of a heading over a table whose columns are the Task's Title and Priority (a
    /// number with allowed values): the document's content controls (title=text), then the entries of the first
    /// Priority once the caret enters it.
    /// </summary>
    public string[] AutoTagListColumn()
    {
        if (Panel.CurrentConnection == null)
            Connect();
        var document = _addIn.ActiveDocument;
        document.Content.Text = "Tasks\r";
        object heading = "Heading 1";
        document.Paragraphs[1].Range.set_Style(ref heading);
        var table = document.Tables.Add(document.Range(document.Content.End - 1, document.Content.End - 1), 3, 2);
        var cells = new[] { "Title", "Priority", "Write tests", "2", "Fix tests", "7" };
        for (var cell = 0; cell < cells.Length; cell++)
            table.Cell(cell / 2 + 1, cell % 2 + 1).Range.Text = cells[cell];
        document.Content.Select();
        using (new Dialogs(form =>
        {
            if (form is RevEngForm)
            {
                form.Controls.Find("btn_Next", true).OfType<Button>().Single().PerformClick();
                var grids = form.Controls.Find("wizardUC1", true).OfType<AutoTagTableUc>().Single().Controls.OfType<DataGridView>().ToList();
                var columns = grids.Single(grid => grid.Dock == DockStyle.Fill);
                grids.Single(grid => grid.Dock == DockStyle.Top).Rows[0].Cells[1].Value = "Task";
                columns.Rows[0].Cells[1].Value = "Title";
                columns.Rows[1].Cells[1].Value = "Priority";
                form.Controls.Find("btn_apply", true).OfType<Button>().Single().PerformClick();
            }
            else if (form is ProgressStatusForm progress)
            {
                for (var wait = 0; wait < 100 && !progress.NormalCloseCall; wait++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(50);
                }
            }
        }))
        {
            Click("btnAutoTag");
        }
        // The result comes in a box that closes itself after 3 s.
        var shown = false;
        for (var wait = 0; wait < 100; wait++)
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(100);
            var open = Application.OpenForms.Cast<Form>().Any(form => form.Text == _addIn.MessageTitle);
            if (shown && !open)
                break;
            shown |= open;
        }
        var controls = document.ContentControls.Cast<ContentControl>().Select(control => control.Title + "=" + control.Range.Text).ToList();
        var priority = document.ContentControls.Cast<ContentControl>().First(control => control.Title == "Priority");
        document.Range(priority.Range.Start, priority.Range.Start).Select();
        controls.AddRange(priority.DropdownListEntries.Cast<ContentControlListEntry>().Select(entry => entry.Text));
        Panel.SetCurrentConenction(null);
        ClearSmartParts();
        return controls.ToArray();
    }

    /// <summary>
    /// Clear smart parts after auto-create made the Task smart part (the document's ribbon state taken as the
    /// connect does): the smart parts stored with the document (its quick parts: the table and its repeated row),
    /// before and after.
    /// </summary>
    public string[] ClearStoredSmartParts()
    {
        Blank();
        _addIn.SetControlStateBeforeDialog();
        ApplyToTask("Table");
        using (new Dialogs())
        {
            Click("btnAutoCreateSmartParts");
            var before = Panel.Repository.EvlenoProperty.QuickParts.Count.ToString();
            Click("btnClearSmartParts");
            return LeaveBlank(before, Panel.Repository.EvlenoProperty.QuickParts.Count.ToString());
        }
    }
}
