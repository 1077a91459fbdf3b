using System.Linq;
using Xunit;

public partial class AddInTests
{
    [Fact]
    public void DocumentEventsKeepTheSmartPartThroughSaveCloseAndOpen()
    {
        var events = _session.DocumentEvents();

        // The flag, then one smart part.
        Assert.Equal(new[] { "True", "1" }, events.Take(2));
        Assert.Contains(">Write the release notes<", events[2]);
        // The types come back sorted by display name, then one item, then the collection address
        // followed by the project's guid.
        Assert.Equal(new[] { "Bug,Shared Steps,Task,Test Case,User Story", "1", "http://localhost:8080/tfs/DefaultCollection/8c2d4b6e-51a7-4f0d-b2c3-7d9e1a2b3c40" }, events.Skip(3));
    }

    [Fact]
    public void SaveOfAReopenedSmartDocumentWritesEachTypedFieldIntoItsDataXmlPart()
    {
        Assert.Contains("<Title>Title typed</Title><Tags>Tags typed</Tags>", _session.ReopenedSave());
    }
}
