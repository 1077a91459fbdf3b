using Xunit;

public partial class AddInTests
{
    [Fact]
    public void GetWorkItemsImportsTheStoredQuerysItems()
    {
        // The second argument decides whether the query dialog is confirmed; the query's name also
        // appears in the imported text.
        var texts = _session.GetWorkItems("Open Tasks", true);
        Assert.Contains("Build the sign-in form", texts);
        Assert.Contains("Check the password rules", texts);
        Assert.Contains("Open Tasks", texts);
    }

    [Fact]
    public void GetWorkItemsCancelledAtTheQuerysDialogImportsNothing()
    {
        Assert.DoesNotContain("Build the sign-in form", _session.GetWorkItems("Open Tasks", false));
    }

    [Fact]
    public void GetWorkItemsWithoutConnectionShowsNoError()
    {
        // Without a connection, no error is shown, so nothing is listed.
        Assert.Empty(_session.GetWorkItemsWithoutConnection());
    }

    [Fact]
    public void QueryBuilderBookmarksTheSelectionAndLinksIt()
    {
        Assert.Equal(new[] { "Sign-in", "Sign-in" }, _session.QueryBuilder());
    }

    /// <summary>
    /// btnRefresh refreshes every item, so the second title changes; btnSelectedRefresh refreshes
    /// only the selection, so the second keeps its old title.
    /// </summary>
    [Theory]
    [InlineData("btnRefresh", "Check the new password rules")]
    [InlineData("btnSelectedRefresh", "Check the password rules")]
    public void RefreshShowsTheStoresChangedTitles(string button, string secondTitle)
    {
        var texts = _session.Refresh(button);
        Assert.Contains("Build the new sign-in form", texts);
        Assert.Contains(secondTitle, texts);
    }

    [Fact]
    public void RefreshAfterTwoImportsShowsAChangeToAnItemOfEach()
    {
        var texts = _session.RefreshTwoImports();
        // The unchanged title appears exactly once: the second import does not duplicate it.
        Assert.Single(texts, "Build the sign-in form");
        Assert.Contains("Check the new password rules", texts);
        Assert.Contains("Sign in with a new account", texts);
    }
}
