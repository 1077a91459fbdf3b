using System.Linq;
using Xunit;

/// <summary>Document jobs on imported and tagged work items, through the ribbon's handlers.</summary>
public partial class AddInTests
{
    [Fact]
    public void PublishOfTheSecondItemOfATypeSavesItsNewTitleAndTheDocumentKeepsIt()
    {
        var publish = _session.PublishSecondOfAType("Check the password length");

        // The success message comes first, then the new title.
        Assert.Equal(new[] { "Work items published successfully.", "Check the password length" }, publish.Take(2));
        Assert.Contains("Check the password length", publish);
    }

    [Fact]
    public void RefreshOfASavedAndReopenedDocumentShowsTheStoresChangedTitles()
    {
        var texts = _session.RefreshReopened();
        Assert.Contains("Build the new sign-in form", texts);
        Assert.Contains("Check the new password rules", texts);
    }

    [Fact]
    public void CreateBulletMakesTheCaretsParagraphABulletNotTheNext()
    {
        // Of the three paragraphs, only the caret's one becomes a bullet.
        Assert.Equal(new[] { "wdListBullet", "wdListNoNumbering", "wdListNoNumbering" }, _session.BulletOfTheCaretsParagraph());
    }

    [Fact]
    public void AutoTagKeepsTheValuesOfAColumnWithAllowedValuesAndListsThemOnceTheCaretEntersIt()
    {
        // Both rows keep their Title and Priority; the drop-down then lists its placeholder and
        // the allowed values 1 to 4.
        Assert.Equal(new[] { "Title=Write tests", "Priority=2", "Title=Fix tests", "Priority=7", "Choose an item.", "1", "2", "3", "4" }, _session.AutoTagListColumn());
    }

    [Fact]
    public void ClearSmartPartsDeletesTheStoredSmartParts()
    {
        // Two stored smart parts before clearing, none after.
        Assert.Equal(new[] { "2", "0" }, _session.ClearStoredSmartParts());
    }
}
