using System.Linq;
using Xunit;

public partial class AddInTests
{
    [Fact]
    public void AutoTagReadsTheSelectionsHeadingLevelsAndTitledTablesIntoTheDialog()
    {
        // Cancelled: the document keeps no smart part.
        Assert.Equal(new[] { "1//", "Tasks/<Select Work Item Type>/False", "Title/<Select Field>", "Effort/<Select Field>", "" }, _session.AutoTag(false));
    }

    [Fact]
    public void AutoTagTurnsHeadingsIntoUserStoriesAndTableRowsIntoTasks()
    {
        // Skip(4) passes over the dialog entries that the cancelled test checks.
        Assert.Equal(new[]
        {
            "Auto tagging done successfully.",
            "Title=Sign in", "Description=The user signs in.", "Title=Sign out", "Description=The user signs out.", "Title=Write tests", "Remaining Work=3"
        }, _session.AutoTag(true).Skip(4));
    }
}
