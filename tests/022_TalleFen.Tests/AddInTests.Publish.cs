using Xunit;

public partial class AddInTests
{
    [Fact]
    public void PublishSavesANewSmartPartAsAWorkItemAndItsChangedTitleAsTheNextRevision()
    {
        // The first entry joins two messages with '|': one for the new work item and one for its
        // next revision.
        Assert.Equal(new[] { "Work items published successfully.|Work items published successfully.", "Task", "Write the publish test", "Publish a changed title" }, _session.Publish());
    }

    [Fact]
    public void PublishWithTheRequiredTitleEmptyShowsTheStoresRejectionAndSavesNothing()
    {
        var newLine = System.Environment.NewLine;
        // The message lists the invalid required field between blank lines; "True" is the
        // nothing-saved check.
        Assert.Equal(new[] { "Following field(s) have invalid values" + newLine + newLine + "Title" + newLine, "True" }, _session.PublishRejected());
    }
}
