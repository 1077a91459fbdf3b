using System.Linq;
using Xunit;

public partial class AddInTests
{
    [Fact]
    public void WizardAppliesATaskFormAndKeepsItsSettingsInTheDocument()
    {
        var wizard = _session.Wizard();

        Assert.Equal(new[] { "Template Settings", "" }, wizard.Take(2));
        Assert.Contains("<template complexType=\"Task\" templateStyle=\"Form\"", wizard[2]);
        Assert.Contains("<field elementName=\"Title\"", wizard[2]);
        // "\r" separates paragraphs in Word's text; the last value is compared as reported.
        Assert.Equal(new[] { "\rTask\n\rTitle: Chore Title\r", "0-1-0-0" }, wizard.Skip(3));
    }

    [Fact]
    public void WizardTableShowsFieldsWithAllowedValuesAsDropDowns()
    {
        // Each entry is "control type, text | value".
        Assert.Equal(new[] { "wdContentControlText Bug Title", "wdContentControlDropdownList 3 - Medium | 3 - Medium", "wdContentControlDropdownList New | New" }, _session.WizardDropDowns());
    }
}
