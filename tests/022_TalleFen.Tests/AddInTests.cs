using System.Linq;
using Xunit;

/// <summary>
/// The add-in's jobs through the ribbon's handlers; each runs in the add-in's domain (Session).
/// </summary>
[Collection("AddIn")]
public class AddInTests
{
    private readonly Session _session;

    public AddInTests(AddInFixture fixture)
    {
        _session = fixture.Session;
    }

    [Fact]
    public void StartUpShowsRibbonAndSmartPanelAndRefusesLicence()
    {
        Assert.Equal(new[] { "True", "Table,Form,Bullet", "True", "False" }, _session.StartUp());
    }

    [Fact]
    public void ConnectPicksTheSampleProjectBehindTheRefusedLicence()
    {
        var connect = _session.Connect();

        // The picker ran twice: on the click (refused: no connection kept) and behind the check.
        Assert.Equal(new[] { "2", "True", "Connected", "Sample Project", "True" }, connect.Take(5));
        Assert.StartsWith("vstfs:///Classification/TeamProject/", connect[5]);
    }
}
