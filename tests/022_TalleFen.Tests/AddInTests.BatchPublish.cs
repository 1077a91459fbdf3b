using Xunit;

public partial class AddInTests
{
    [Fact]
    public void BatchPublishWithTheRequiredTitleEmptyListsTheBatchSaveErrorAndSavesNothing()
    {
        // The first entry is empty, then come the dialog's title, the "0 of 1" summary and the
        // error kind; the last entry, "True", is the nothing-saved check.
        Assert.Equal(new[] { string.Empty, "Work Item Publishing Errors", "0 of 1 work items were published successfully.", "Validation Error", "True" }, _session.BatchPublishRejected());
    }
}
