/*
 * The sample collection updates with an empty message, while an unknown collection returns the
 * TF31002 connection failure.
 */
using Xunit;

public partial class AddInTests
{
    [Fact]
    public void UpdateSchemaOfAnUnreachableCollectionShowsTheFailure()
    {
        Assert.Equal("", _session.UpdateSchemaOfCollection("http://localhost:8080/tfs/DefaultCollection:Agile"));
        Assert.StartsWith("TF31002: Unable to connect", _session.UpdateSchemaOfCollection("http://localhost:8080/tfs/NoSuchCollection:Agile"));
    }
}
