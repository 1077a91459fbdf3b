using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Model;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

/// <summary>
/// Get work items and refresh (after Connect): a stored query of the sample collection imported into the document.
/// </summary>
public sealed partial class Session
{
    private string[] _shownQueries;

    /// <summary>
    /// Get work items: btnGetWorkItem reopens the connection and shows the query panel; the stored query is run
    /// from the query menu (opened as the ribbon does), its dialog accepted (or cancelled). Returns the content
    /// controls' texts, then the queries the query panel shows.
    /// </summary>
    public string[] GetWorkItems(string query, bool accept)
    {
        return Done(Import(query, accept)).Concat(_shownQueries).ToArray();
    }

    /// <summary>
    /// Query builder (the hidden button): the selection gets a bookmark and a link; returns the bookmark's text
    /// and the link's text (the link is removed after; the code hands its address on as the sub-address).
    /// </summary>
    public string[] QueryBuilder()
    {
        var document = _addIn.ActiveDocument;
        document.Content.Text = "Sign-in queries";
        document.Range(0, 7).Select();
        Click("btnQueryBuilder");
        var link = document.Hyperlinks.Cast<Microsoft.Office.Interop.Word.Hyperlink>().Single();
        var result = new[] { document.Bookmarks.Cast<Microsoft.Office.Interop.Word.Bookmark>().Single(mark => mark.Name == "TestBookark").Range.Text, link.TextToDisplay };
        link.Delete();
        document.Content.Text = "";
        return result;
    }

    /// <summary>Get work items without a connection: the messages shown (the handler stops before it opens one).</summary>
    public string[] GetWorkItemsWithoutConnection()
    {
        Panel.SetCurrentConenction(null);
        using (var dialogs = new Dialogs())
        {
            Click("btnGetWorkItem");
            return dialogs.Messages.ToArray();
        }
    }

    private string[] Import(string query, bool accept = true, bool intoEmpty = true)
    {
        if (Panel.CurrentConnection == null)
            Connect();
        // ConnectToTeamProject's step after the open: the panel holds the project's process template.
        Panel.SelectedProcessTemplate = Panel.CurrentConnection.SelectedTeamProject.ProcessTemplate;
        if (intoEmpty)
            _addIn.ActiveDocument.Content.Text = "";
        using (var timer = new Timer { Interval = 100 })
        {
            // The query's dialog is answered; the progress form closes itself when the import is done.
            timer.Tick += (sender, e) => Application.OpenForms.OfType<TalleFen.Forms.PreQueryDialog>().ToList().ForEach(form => ((Button)(accept ? form.AcceptButton : form.CancelButton)).PerformClick());
            timer.Start();
            Click("btnGetWorkItem");
            // The query panel the button shows lists the project's stored queries.
            _shownQueries = Panel.Controls.OfType<SmartOffice.TFSLibrary.QueryUC>().Where(panel => panel.Visible).SelectMany(panel => Flatten(panel.Controls.OfType<TreeView>().Single().Nodes).Select(node => node.Text)).ToArray();
            var menu = (RibbonObjectFactory.Menu)typeof(TalleFen.SmartOfficeRibbon).GetField("menuQuery", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Ribbon);
            menu.PerformItemsLoading();
            Flatten(menu.Items).OfType<RibbonObjectFactory.Button>().FirstOrDefault(item => item.Label == query)?.PerformClick();
        }
        // The document's data XML is saved on a worker after the import; the user works on when it is done.
        for (var wait = 0; wait < 100 && Panel.Repository.SaveXmlInSeperateThread; wait++)
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(100);
        }
        return Texts();
    }

    /// <summary>
    /// Refresh (after Get work items): both tasks' titles are changed in the store through the team server's
    /// client, then the button refreshes the document (btnSelectedRefresh: the smart part at the selection, the
    /// first task's title).
    /// </summary>
    public string[] Refresh(string button)
    {
        Import("Open Tasks");
        SetTitles("the ", "the new ");
        _addIn.ActiveDocument.ContentControls[1].Range.Select();
        Click(button);
        SetTitles("the new ", "the ");
        return Done(Texts());
    }

    /// <summary>
    /// Two imports into one document, the second at the selection the first leaves; then the store changes an item
    /// of each (the second task, the story) and btnRefresh refreshes the document. Returns the controls' texts.
    /// </summary>
    public string[] RefreshTwoImports()
    {
        Import("Open Tasks");
        Import("Active User Stories", intoEmpty: false);
        SetTitles("the ", "the new ", 3);
        SetTitles("an ", "a new ", 1);
        Click("btnRefresh");
        SetTitles("the new ", "the ", 3);
        SetTitles("a new ", "an ", 1);
        return Done(Texts());
    }

    /// <summary>Changes the titles of the work items given (both tasks if none) in the store (and back after the refresh, for the other tests).</summary>
    private static void SetTitles(string from, string to, params int[] ids)
    {
        var store = new WorkItemStore("http://localhost:8080/tfs/DefaultCollection");
        foreach (var id in ids.Length > 0 ? ids : new[] { 2, 3 })
        {
            var workItem = store.GetWorkItem(id);
            workItem.Title = workItem.Title.Replace(from, to);
            workItem.Save();
        }
    }

    /// <summary>The document is emptied (tables included) and the connection dropped, for the other tests.</summary>
    private string[] Done(string[] texts)
    {
        Panel.Repository.BaseContentControls.ForEach(control => Panel.Repository.Remove(control));
        _addIn.ActiveDocument.Content.InsertParagraphAfter();
        _addIn.ActiveDocument.Content.Text = "";
        Panel.SetCurrentConenction(null);
        return texts;
    }

    private string[] Texts()
    {
        return _addIn.ActiveDocument.ContentControls.Cast<Microsoft.Office.Interop.Word.ContentControl>().Select(control => control.Range.Text).ToArray();
    }

    private static IEnumerable<RibbonControl> Flatten(IEnumerable<RibbonControl> items)
    {
        return items.SelectMany(item => new[] { item }.Concat(item is RibbonMenu menu ? Flatten(menu.Items) : Enumerable.Empty<RibbonControl>()));
    }
}
