using Xunit;

/// <summary>The smart panel's toggle (JOBS A.17).</summary>
public partial class AddInTests
{
    [Fact]
    public void SmartPanelToggleShowsAndHidesTheTaskPane()
    {
        Assert.Equal(new[] { "True", "False" }, _session.SmartPanelToggle());
    }
}
