using Xunit;

public partial class AddInTests
{
    [Fact]
    public void DropDownPartListsItsFieldsAllowedValuesOnceTheCaretEntersIt()
    {
        Assert.Equal(new[] { "Development", "Choose an item.", "Deployment", "Design", "Development", "Documentation", "Requirements", "Testing" }, _session.DropDownEntriesOnEnter());
    }
}
