using Xunit;

/// <summary>The other connect buttons (JOBS A.2).</summary>
public partial class AddInTests
{
    /// <summary>
    /// The Agile work item types, in the order the session reports them.
    /// </summary>
    private const string AgileTypes = "UserStory,Task,Bug,TestCase,SharedSteps";

    [Fact]
    public void TfsLibraryLoadsACollectionsProcessTemplateBehindTheRefusedLicence()
    {
        Assert.Equal(new[] { "True", "True", "Agile", AgileTypes, "http://localhost:8080/tfs/DefaultCollection/Agile" }, _session.TfsLibrary());
    }

    [Fact]
    public void LocalLoadsAProcessTemplateFolder()
    {
        var local = _session.LocalTemplate();

        Assert.Equal(new[] { "True", AgileTypes }, new[] { local[0], local[1] });
        // The folder's location comes back as a file URI.
        Assert.StartsWith("file:///", local[2]);
    }

    [Fact]
    public void ChooseTeamProjectReconnectsTheDocumentsProjectBehindTheRefusedLicence()
    {
        // The first entry is empty; the project's name shows once it has been reconnected.
        Assert.Equal(new[] { "", "True", "Connected", "Sample Project", "True" }, _session.ChooseTeamProject());
    }
}
