using Xunit;

public partial class AddInTests
{
    [Fact]
    public void DocumentDataShowsTheSmartPartsDataTree()
    {
        // Each entry is "level:text"; a level-0 node shows type, an empty part and the title, and
        // its level-1 child shows the title alone.
        Assert.Equal(new[] { "PropertyUc", "True", "0:UserStory -  - Sign in", "1:Sign in", "0:UserStory -  - Sign out", "1:Sign out", "0:Task -  - Write tests", "1:Write tests" }, _session.DocumentData());
    }
}
