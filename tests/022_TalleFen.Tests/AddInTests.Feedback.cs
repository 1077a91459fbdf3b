using System.IO;
using System.Linq;
using Xunit;

/// <summary>Send a smile (JOBS A.16).</summary>
public partial class AddInTests
{
    [Fact]
    public void SendSmileOpensTheFeedbackFormWithThisMachinesOsName()
    {
        // Substring(12) drops "PRETTY_NAME=" and Trim removes the quotes; the test needs a host
        // that has /etc/os-release.
        var osName = File.ReadLines("/etc/os-release").Single(line => line.StartsWith("PRETTY_NAME=")).Substring(12).Trim('"');

        var shown = _session.SendSmile();

        Assert.Equal(new[] { "5 - Excellent", osName }, shown.Skip(1));
        Assert.StartsWith("Smile on ", shown[0]);
    }
}
