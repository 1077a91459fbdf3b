using Xunit;

/// <summary>
/// Smart parts and the editing aids on them, through the ribbon's handlers (after Connect).
/// </summary>
public partial class AddInTests
{
    [Fact]
    public void AutoCreateMakesTheTaskSmartPartWhoseButtonInsertsItAndClearEmptiesTheMenu()
    {
        Assert.Equal(new[] { "Task", "True", "", "True", "Are you sure you want to delete Smart-Part(s)?" }, _session.CreateAndClearSmartParts());
    }

    [Fact]
    public void SelectionBasedSmartPartsMakeTheSelectedTaskTableASmartPart()
    {
        Assert.Equal(new[] { "Task", "" }, _session.SelectionBasedSmartPart());
    }

    [Fact]
    public void IndentMakesTheSecondTaskAChildOfTheFirstAndOutdentUndoesIt()
    {
        // Each entry is "flag:level"; outdent returns the second task to level 1.
        Assert.Equal(new[] { "True:2", "False:1" }, _session.IndentOutdent());
    }

    [Fact]
    public void ConvertToTextTurnsTheBulletsInASelectedSmartPartIntoTextAndKeepsThePart()
    {
        var convert = _session.ConvertSmartPartToText();

        // The list style goes from bullet to none while the second value stays 29, and the part
        // keeps both lines as text.
        Assert.Equal(new[] { "wdListBullet 29", "wdListNoNumbering 29", "First\rSecond" }, convert);
    }

    [Fact]
    public void AddNewRowAddsARowOfTheTableSmartPart()
    {
        // Rows go from 2 to 3, and the second value grows with them by 29 per row: 29 to 58.
        Assert.Equal(new[] { "2 29", "3 58" }, _session.AddNewRow());
    }
}
