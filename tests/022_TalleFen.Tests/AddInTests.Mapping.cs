/*
 * Each test calls one Session method, which runs the scenario inside the add-in's own domain and
 * returns plain strings that the assertion compares in order.
 */
using Xunit;

public partial class AddInTests
{
    [Fact]
    public void EditingAMappedTitleInTheDataTreeWritesTheControlAndTheXml()
    {
        // Both strings must equal the new title: one is read from the control and one from the
        // XML.
        Assert.Equal(new[] { "Log in", "Log in" }, _session.EditMappedTitle());
    }

    [Fact]
    public void ClearingSearchMarksKeepsAMappedTitleMapped()
    {
        Assert.Equal(new[] { "InactiveCaptionText" }, _session.RefreshSearchedTitle());
    }

    [Fact]
    public void RefreshingTheDataTreeBeforeAnySearchLeavesItAsLoaded()
    {
        Assert.Equal(new[] { "InactiveCaptionText" }, _session.RefreshUnsearchedTree());
    }

    [Fact]
    public void RightClickingAMappedTitleOffersTheInsertStylesWhateverIsSelected()
    {
        // The same three insert styles are expected whatever selection the scenario sets up.
        Assert.Equal(new[] { "Cross-reference", "Hyperlink", "Data only" }, _session.RightClickMappedTitle());
    }

    [Fact]
    public void AControlsTreeNodeIsFoundByLoadingItsGroup()
    {
        Assert.Equal(new[] { "3" }, _session.FindUnloadedField());
    }
}
