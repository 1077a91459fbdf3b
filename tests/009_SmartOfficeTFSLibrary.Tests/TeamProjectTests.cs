/*
 * Each test works on its own store. The constructor copies the sample DefaultCollection.xml into a
 * fresh temporary folder, points LocalStore's environment variable at it and opens Sample Project
 * through a 2012 connection. Dispose deletes the folder, so saves in one test don't reach another.
 * The tests query, create, link and validate work items and build process template schemas,
 * checking the results against the sample data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Schema;
using Microsoft.TeamFoundation.Local;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;
using SmartOffice.TFSLibrary2012;
using Xunit;

/// <summary>
/// The 009 library's jobs on a copy of the sample store. 009 holds only the abstract team-server
/// surface, so the connection comes from a version library (2012's; TFSObjectFactoryTests covers
/// the factory's pick); everything below is called through 009's types. The
/// connection's licence check (ValidLicense) is the add-in's to answer: the tests start behind it.
/// </summary>
public class TeamProjectTests : IDisposable
{
    private readonly string _store;
    private readonly ConnectionInfo _connection;

    public TeamProjectTests()
    {
        _store = Path.Combine(Path.GetTempPath(), "tfs009_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(_store);
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TfsStore", "DefaultCollection.xml"), Path.Combine(_store, "DefaultCollection.xml"));
        // Set before the connection is created and opened, so the store it reads is this test's
        // copy. The variable is process-wide and stays set after the test.
        Environment.SetEnvironmentVariable(LocalStore.EnvironmentVariable, _store);
        _connection = new ConnectionInfo2012();
        // Answers true for every user name.
        _connection.ValidLicense += userName => true;
        _connection.Open(LocalStore.ServerUrl + "/DefaultCollection/Sample Project");
    }

    public void Dispose()
    {
        Directory.Delete(_store, true);
    }

    private TeamProject Project => _connection.SelectedTeamProject;

    private static QueryInfo Find(IEnumerable<QueryInfo> queries, string name)
    {
        // Searches depth-first: a query whose name matches is returned, otherwise its child
        // queries are searched. The first non-null hit wins, and null means no match at any depth.
        // Select is lazy, so the search stops at the first hit.
        return queries.Select(q => q.QueryName == name ? q : Find(q.Queries, name)).FirstOrDefault(q => q != null);
    }

    [Fact]
    public void ConnectionOpensTheProjectWithItsWorkItemTypes()
    {
        Assert.Equal(ConnectionState.Open, _connection.State);
        Assert.Equal("Sample Project", Project.Name);
        Assert.Equal("Agile", _connection.ProcessTemplateName);
        Assert.Equal(new[] { "User Story", "Task", "Bug", "Test Case", "Shared Steps" }, _connection.WorkItemTypes);
        Assert.Equal(new[] { "Sample Project" }, ((TeamProject2012)Project).GetTeamProjects());
    }

    [Fact]
    public void StoredQueryReturnsItsItems()
    {
        // Built before the search, which reads ProcessTemplate.Queries.
        Project.BuildQueryHierarchy();
        var openTasks = Find(Project.ProcessTemplate.Queries, "Open Tasks");

        var items = Project.GetWorkItemByQuery(openTasks.QueryText);

        Assert.Equal(new[] { 2, 3 }, items.Select(w => w.Id));
    }

    [Fact]
    public void FieldFilterKeepsOnlyItemsWithTheValueAndSkipsEmptyFields()
    {
        // The filter value is the full HTML of a description. Of all the items the query returns,
        // only item 1 is kept.
        var filter = new Dictionary<string, string> { { "Description", "<p>As a user I can sign in with my account.</p>" } };

        var items = Project.GetWorkItemByQuery("SELECT [System.Id] FROM WorkItems", filter);

        Assert.Equal(new[] { 1 }, items.Select(w => w.Id));
    }

    [Fact]
    public void NewWorkItemIsSavedAndReadBackWithItsRevision()
    {
        var task = Project.GetNewWorkItemWrapper("Task");
        task.Title = "Write the help page";
        task.GetField("Activity").Value = "Documentation";
        task.Save();

        var saved = Project.GetWorkItemById(task.Id);

        Assert.Equal("Write the help page", saved.Title);
        Assert.Equal("Documentation", saved["Activity"]);
        Assert.Equal("New", saved.State);
        Assert.Equal("Alex Morgan", saved.GetAllRevisions().Single().ChangedBy);
    }

    [Fact]
    public void RelatedLinkIsSavedAndReadFromBothItems()
    {
        var bug = Project.GetWorkItemById(4);
        var task = Project.GetWorkItemById(3);

        // The link is added and saved on the bug only. The task's side is then read back from the
        // store.
        bug.CreateWorkItemRelatedLink(bug, task);
        bug.Save();

        Assert.Contains(Project.GetWorkItemById(4).LinksCollection, l => l.RelatedWorkItemId == 3 && l.LinkTypeEndName == "Related");
        Assert.Contains(Project.GetWorkItemById(3).LinksCollection, l => l.RelatedWorkItemId == 4);
    }

    [Fact]
    public void SchemaWithoutHierarchyHasNoWorkItemGroupWhateverWasBuiltBefore()
    {
        Func<ProcessTemplateSchema, bool> hasGroup = builder => builder.GetSchema().XmlSchema.Items.OfType<XmlSchemaGroup>().Any(g => g.Name == "WorkItemGroup");

        Assert.True(hasGroup(new ProcessTemplateSchema(Project.ProcessTemplate)));
        // The arguments (false, true) leave the group out. Building the default schema again
        // afterwards shows that this choice doesn't carry over to later builders.
        Assert.False(hasGroup(new ProcessTemplateSchema(Project.ProcessTemplate, false, true)));
        Assert.True(hasGroup(new ProcessTemplateSchema(Project.ProcessTemplate)));
    }

    [Theory]
    [InlineData("Task", "Title", "", "Title")]
    [InlineData("Task", "Activity", "Flying", "Activity")]
    [InlineData("Bug", "Severity", "9 - Unknown", "Severity")]
    public void ItemTheStoreWouldRefuseIsReportedInvalidAndNotSaved(string type, string field, string value, string invalidField)
    {
        var item = Project.GetNewWorkItemWrapper(type);
        item.Title = "Refused";
        item.GetField(field).Value = value;

        Assert.False(item.IsValid());
        // Validate reports exactly one field: the one set to a bad value.
        Assert.Equal(invalidField, item.Validate().Cast<Field>().Single().Name);
        Assert.Throws<ValidationException>(() => item.Save());
        // The store still holds its five sample items, so the refused item was not added.
        Assert.Equal(5, Project.GetWorkItemByQuery("SELECT [System.Id] FROM WorkItems").Count);
    }
}
