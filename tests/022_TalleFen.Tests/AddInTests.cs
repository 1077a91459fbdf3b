using System.Linq;
using Xunit;

/// <summary>
/// The add-in's jobs through the ribbon's handlers; each runs in the add-in's domain (Session).
/// </summary>
[Collection("AddIn")]
public partial class AddInTests
{
    private readonly Session _session;

    public AddInTests(AddInFixture fixture)
    {
        _session = fixture.Session;
    }

    [Fact]
    public void StartUpShowsRibbonAndSmartPanelAndRefusesLicence()
    {
        Assert.Equal(new[] { "True", "Table,Form,Bullet", "True", "False" }, _session.StartUp());
    }

    [Fact]
    public void ConnectPicksTheSampleProjectBehindTheRefusedLicence()
    {
        var connect = _session.Connect();

        // The picker ran twice: on the click (the licence manager refused: no connection kept) and behind the check.
        Assert.Equal(new[] { "2", "True", "Connected", "Sample Project", "True" }, connect.Take(5));
        Assert.StartsWith("vstfs:///Classification/TeamProject/", connect[5]);
        // The New Work Item menu lists the project's types; no connected button stays disabled.
        Assert.Equal(new[] { "User Story=User Story,Task=Task,Bug=Bug,Test Case=Test Case,Shared Steps=Shared Steps", "" }, connect.Skip(6));
    }

    [Fact]
    public void RemoveProjectInfoDropsTheConnectionAndTheDocumentsConnectionString()
    {
        Assert.Equal(new[] { "False", "Are you sure that you want to remove current connection?", "True", "" }, _session.RemoveProjectInfo());
    }

    [Fact]
    public void ConvertToTextTurnsSelectedBulletsIntoPlainParagraphs()
    {
        Assert.Equal(new[] { "wdListBullet", "wdListNoNumbering", "First\rSecond\r" }, _session.ConvertToText());
    }

    [Fact]
    public void ProjectInformationShowsTheConnectedProject()
    {
        Assert.Contains("Team Project=Sample Project", _session.ProjectInformation());
    }

    [Fact]
    public void CreateBulletMakesTheCaretsParagraphABullet()
    {
        Assert.Equal(new[] { "wdListNoNumbering", "wdListBullet" }, _session.CreateBullet());
    }

    [Fact]
    public void HelpWithoutHelpFileFetchesItFromTheUpdateService()
    {
        // The add-in opens the file once it has arrived: Mono's help viewer (chmsee) is not on this machine.
        var help = _session.Help();

        Assert.Equal(new[] { "False", "True", "help from the update service" }, new[] { help[0], help[2], help[3] });
        Assert.StartsWith("Latest Help file is downloading on backend; Please check after some time.|The help viewer could not load.", help[1]);
    }

    [Fact]
    public void FeedbackWithoutPublishedItemsShowsNothingAndTheDiscussionBoardOpensEmpty()
    {
        Assert.Equal(new[] { "0", "False", "True" }, _session.Collaboration());
    }

    [Theory]
    [InlineData("btnControlProperties", "ControlPropUc")]
    [InlineData("btnDiscover", "WebBrowserUC")]
    public void PanelButtonsShowOnlyTheirPanel(string button, string panel)
    {
        Assert.Equal(new[] { panel, "True" }, _session.ShownPanel(button));
    }

    [Fact]
    public void ValidateWithoutSmartPartsSaysSo()
    {
        Assert.Equal(new[] { "No smart data exists", "0" }, _session.WithoutSmartParts("btnValidate"));
    }

    [Fact]
    public void WorkItemActionsWithoutASelectedWorkItemDoNothing()
    {
        Assert.Equal(new[] { "", "0" }, _session.WithoutSmartParts("btnEditWorkitem", "btnAllLinks"));
    }
}
