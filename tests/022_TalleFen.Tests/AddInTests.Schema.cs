using System.Linq;
using Xunit;

public partial class AddInTests
{
    [Theory]
    [InlineData("splitBtnShowProcessTemplate")]
    [InlineData("btnShowAuthorProcessTemplate")]
    public void ShowProcessTemplateShowsTheProjectsWorkItemTypesAndFields(string button)
    {
        var shown = _session.ShowProcessTemplate(button);

        // Both buttons must show the same tree.
        Assert.Equal(new[] { "InformationStructureUc", "True", "Bug,Shared Steps,Task,Test Case,User Story" }, shown.Take(3));
        // Only the start of the field list and Outcome, a field of the test case type, are pinned;
        // the rest can change order.
        Assert.StartsWith("Title,Description,Area Path,Reason,State,", shown[3]);
        Assert.Contains(",Outcome,", shown[3]);
    }

    [Fact]
    public void DoubleClickOnAWorkItemTypeInTheSchemaTreeLeavesWordRedrawing()
    {
        Assert.True(_session.DoubleClickOnTaskNode());
    }

    [Fact]
    public void UpdateSchemaPutsTheStoresChangedWorkItemTypeIntoTheDocumentBehindTheRefusedLicence()
    {
        // The first entry is empty; the flags are compared in the session's order.
        Assert.Equal(new[] { "", "False", "True", "True" }, _session.UpdateSchema());
    }
}
