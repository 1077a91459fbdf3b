using System.Linq;
using Xunit;

/// <summary>Jobs whose results rest on the stand-ins: table cells, inserted XML and the store file.</summary>
public partial class AddInTests
{
    [Fact]
    public void WizardTableSectionShowsItsRowOfFields()
    {
        var table = _session.WizardTable();

        // The first entry is empty, then one row and its two fields.
        Assert.Equal(new[] { "", "1", "Title,Severity" }, table.Take(3));
        // Word ends each cell's text with "\r\a".
        Assert.StartsWith("Bug Title\r\a", table[3]);
    }

    [Fact]
    public void TableSmartPartFromTheMenuIsATable()
    {
        Assert.Equal(new[] { "2", "True" }, _session.TableSmartPart());
    }

    [Fact]
    public void PublishedRichTextStaysInTheDocument()
    {
        Assert.Equal(new[] { "Work items published successfully.", "Publish through the ribbon" }, _session.PublishRichText());
    }

    [Fact]
    public void RefreshShowsAChangeMadeInTheStoreFile()
    {
        Assert.Contains("Build the sign-in form with Kim", _session.RefreshAfterStoreFileChange());
    }
}
