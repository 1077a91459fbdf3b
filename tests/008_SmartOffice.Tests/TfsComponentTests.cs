using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Local;
using SmartOffice.TFSComponent.UC;
using SmartOffice.TFSLibrary;
using SmartOffice.TFSLibrary2019;
using Telerik.WinControls.RichTextBox;
using Telerik.WinControls.RichTextBox.FormatProviders.Txt;
using Xunit;

/// <summary>
/// The discussion board and the feedback panel on a copy of the sample store (with a feedback
/// response type added to the copy), through the newest version library's connection.
/// </summary>
public class TfsComponentTests : IDisposable
{
    private readonly string _store;
    private readonly ConnectionInfo _connection;

    public TfsComponentTests()
    {
        _store = Path.Combine(Path.GetTempPath(), "tfs008_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(_store);
        var collection = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TfsStore", "DefaultCollection.xml"));
        // Only the temp copy gets the response type, so the sample store stays unchanged between
        // tests.
        AddFeedbackResponseType(collection);
        collection.Save(Path.Combine(_store, "DefaultCollection.xml"));
        // Must be set before the connection opens, so that the connection reads the copy.
        Environment.SetEnvironmentVariable(LocalStore.EnvironmentVariable, _store);
        _connection = new ConnectionInfo2019();
        // The licence check always passes, so only the store is exercised.
        _connection.ValidLicense += userName => true;
        _connection.Open(LocalStore.ServerUrl + "/DefaultCollection/Sample Project");
    }

    public void Dispose()
    {
        Directory.Delete(_store, true);
    }

    private static void AddFeedbackResponseType(XDocument collection)
    {
        var root = collection.Root;
        root.Element("fieldDefinitions").Add(new XElement("field", new XAttribute("ref", "Microsoft.VSTS.Common.Rating"), new XAttribute("name", "Rating"), new XAttribute("type", "String")));
        var project = root.Element("project");
        var task = project.Elements("workItemType").First(t => (string)t.Attribute("name") == "Task");
        // A copy of Task's definition gives the response type Task's fields, with Rating added
        // below.
        var feedback = new XElement(task);
        feedback.SetAttributeValue("name", "Feedback Response");
        feedback.Add(new XElement("field", new XAttribute("ref", "Microsoft.VSTS.Common.Rating"),
            new[] { "0 - Not Rated", "1 - Poor", "3 - Good", "5 - Excellent" }.Select(v => new XElement("allowed", v))));
        task.AddAfterSelf(feedback);
        project.Elements("category").Last().AddAfterSelf(new XElement("category", new XAttribute("ref", "Microsoft.FeedbackResponseCategory"),
            new XAttribute("name", "Feedback Response Category"), new XAttribute("default", "Feedback Response"), new XElement("type", "Feedback Response")));
    }

    private static T Find<T>(Control parent, string name) where T : Control
    {
        // Single throws unless exactly one control in the tree has this name.
        return (T)parent.Controls.Find(name, true).Single();
    }

    private static string Text(RadRichTextBox box)
    {
        return new TxtFormatProvider().Export(box.Document);
    }

    [Fact]
    public void DiscussionEntryIsSavedAndListed()
    {
        var board = new DiscussionBoardUC(_connection, 2);
        using (var form = new Form())
        {
            form.Controls.Add(board);
            form.Show();
            Find<RadRichTextBox>(board, "txtDescription").Insert("Please check the sign in timeout");
            Find<Button>(board, "btnAdd").PerformClick();

            // Each entry is headed by its author and time, the time once.
            Assert.Matches(@"^Alex Morgan \([\d/]+ [\d:]+( [AP]M)?\)\r\nPlease check the sign in timeout", Text(Find<RadRichTextBox>(board, "rchtxtAllComments")));
        }

        var reread = new DiscussionBoardUC(_connection, 2);
        // A new board built from the store shows that the entry was saved, not only displayed.
        Assert.Contains(reread.WorkItemWrapper.GetAllDicussionsInfo(u => u.AbsoluteUri), d => d.Description.Contains("Please check the sign in timeout"));
    }

    [Fact]
    public void FeedbackEntryIsSavedAndCountedForItsRating()
    {
        var panel = new FeedbackUC(_connection, 1);
        using (var form = new Form())
        {
            form.Controls.Add(panel);
            form.Show();
            var editor = Find<FeedbackEditorUC>(panel, "feedbackEditorUC1");
            editor.SetWorkitemProperties(_connection, 1);
            editor.Rating = "3 - Good";
            editor.Comment = "Works as described";

            Assert.Equal(new[] { 1 }, editor.Submit());
            // One vote in the third slot, "3 - Good".
            Assert.Equal(new[] { 0, 0, 1, 0 }, Find<RatingVotesUC>(panel, "ratingVotesUC1").DataPoints);
        }

        var response = _connection.SelectedTeamProject.GetWorkItemById(1).LinksCollection
            .Select(l => _connection.SelectedTeamProject.GetWorkItemById(l.RelatedWorkItemId))
            .Single(w => w.TypeName == "Feedback Response");
        Assert.Equal("3 - Good", response.Rating);
        Assert.Contains("Works as described", response.Description);
    }

    [Fact]
    public void ResponseLinkedFromTwoPublishedItemsIsCountedOnceInTheVotes()
    {
        var response = _connection.SelectedTeamProject.GetNewWorkItemWrapper("Feedback Response");
        response.Title = "Feedback on the document";
        response.Rating = "5 - Excellent";
        response.Save();
        response.CreateWorkItemRelatedLink(response, 1);
        // The same response is linked to both published items.
        response.CreateWorkItemRelatedLink(response, 2);
        response.Save();

        var panel = new FeedbackUC(_connection, new List<int> { 1, 2 });

        // Two links, but one vote in the "5 - Excellent" slot.
        Assert.Equal(new[] { 0, 0, 0, 1 }, Find<RatingVotesUC>(panel, "ratingVotesUC1").DataPoints);
    }

    /// <summary>
    /// The links grid comes from the version library TFSObjectFactory picks, so this runs in a
    /// domain based in the output folder, as the host runs the add-in (see the 009 factory test).
    /// </summary>
    [Fact]
    public void AllLinksListsTheItemsLinks()
    {
        var setup = new AppDomainSetup
        {
            ApplicationBase = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar,
            ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
        };
        var addInDomain = AppDomain.CreateDomain("add-in", null, setup);
        try
        {
            addInDomain.DoCallBack(ListLinksOfStory);

            // The result crosses the domain boundary as a string in domain data, because the grid
            // lives in the other domain.
            Assert.Equal("1 User Story ;2 Task Child;3 Task Child;4 Bug Related;5 Test Case Tested By", addInDomain.GetData("links"));
        }
        finally
        {
            AppDomain.Unload(addInDomain);
        }
    }

    private static void ListLinksOfStory()
    {
        var connection = TFSObjectFactory.CreateConnectionObject();
        connection.ValidLicense += userName => true;
        connection.Open(LocalStore.ServerUrl + "/DefaultCollection/Sample Project");
        var links = new AllLinksUC { TfsConnection = connection, SelectedWorkItem = connection.SelectedTeamProject.GetWorkItemById(1) };
        using (var form = new Form())
        {
            form.Controls.Add(links);
            form.Show();
            links.UpdateDisplay();
            var grid = Find<Panel>(links, "pnlGrid").Controls.OfType<WorkItemResultGridUC>().Single();
            // Cells 0, 2 and 3 are joined by spaces, for example "2 Task Child". An empty third
            // cell leaves a trailing space, as in "1 User Story ".
            AppDomain.CurrentDomain.SetData("links", string.Join(";", grid.AllItems().Cast<DataGridViewRow>().Select(r => r.Cells[0].Value + " " + r.Cells[2].Value + " " + r.Cells[3].Value)));
        }
    }
}
