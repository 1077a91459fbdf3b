using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Local;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;
using SmartOffice.TFSLibrary2012;
using SmartOffice.TFSLibrary2019;
using Xunit;

/// <summary>
/// The newest version library's jobs on a copy of the sample store: connection, work item fields,
/// links and the conflict list of a publish. The connection's licence check (ValidLicense) is the
/// add-in's to answer: the tests start behind it.
/// </summary>
public class TfsLibrary2019Tests : IDisposable
{
    private const string ProjectUrl = LocalStore.ServerUrl + "/DefaultCollection/Sample Project";
    private readonly string _store;

    public TfsLibrary2019Tests()
    {
        // Each test instance gets its own copy of the sample store, deleted in Dispose.
        _store = Path.Combine(Path.GetTempPath(), "tfs2019_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(_store);
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TfsStore", "DefaultCollection.xml"), Path.Combine(_store, "DefaultCollection.xml"));
        Environment.SetEnvironmentVariable(LocalStore.EnvironmentVariable, _store);
    }

    public void Dispose()
    {
        Directory.Delete(_store, true);
    }

    /// <summary>
    /// Every call opens a new connection. The tests read back through a second one, so what they
    /// see comes from the store and not from the wrapper that saved it.
    /// </summary>
    private static ConnectionInfo Open()
    {
        var connection = new ConnectionInfo2019();
        connection.ValidLicense += userName => true;
        connection.Open(ProjectUrl);
        return connection;
    }

    [Fact]
    public void ConnectionOpensTheProjectOfThisLibrary()
    {
        var connection = Open();

        Assert.Equal(ConnectionState.Open, connection.State);
        Assert.IsType<TeamProject2019>(connection.SelectedTeamProject);
        Assert.Equal("Sample Project", connection.SelectedTeamProject.Name);
        Assert.Equal(TeamProject.TfsServerVersions.Tfs2019, connection.SelectedTeamProject.TfsServerVersion);
    }

    [Fact]
    public void SchemaOfTheProjectHoldsItsWorkItemTypesWithTheirFields()
    {
        var xsd = new ProcessTemplateSchema(Open().SelectedTeamProject.ProcessTemplate).GetSchema().GetSchemaXml();

        XNamespace xs = "http://www.w3.org/2001/XMLSchema";
        // The schema's Root element holds one group element per work item type. Each group holds a
        // single element typed by that work item type's complexType.
        var root = xsd.Root.Elements(xs + "element").Single(e => (string)e.Attribute("name") == "Root");
        var taskGroup = root.Descendants(xs + "element").Single(e => (string)e.Attribute("name") == "TaskGroup");
        Assert.Contains(root.Descendants(xs + "element"), e => (string)e.Attribute("name") == "TestCaseGroup");
        Assert.Equal("ns:Task", (string)taskGroup.Descendants(xs + "element").Single().Attribute("type"));
        var task = xsd.Root.Elements(xs + "complexType").Single(t => (string)t.Attribute("name") == "Task");
        Assert.Contains(task.Descendants(xs + "element"), e => (string)e.Attribute("name") == "RemainingWork");
    }

    [Fact]
    public void ValidationFailsForAnElementOfAWorkItemTypeTheProjectLacks()
    {
        // Epic is not among the sample project's work item types, so validation must fail on this
        // element.
        var data = XDocument.Parse("<Root><EpicGroup><Epic><Title>Plan the release</Title></Epic></EpicGroup></Root>");
        var invalid = new List<XElement>();

        // The list passed last collects the elements that failed validation.
        Assert.False(Open().SelectedTeamProject.WorkItemValidation(new DocumentData(data, new System.Collections.Hashtable()), true, null, invalid));
        Assert.Equal("Epic", Assert.Single(invalid).Name.LocalName);
    }

    [Fact]
    public void ChangedFieldIsSavedAndReadBack()
    {
        var wrapper = Open().SelectedTeamProject.GetWorkItemById(2);
        Assert.IsType<WorkItemWrapper2019>(wrapper);
        var oldTitle = wrapper.Title;

        wrapper.Title = "Renamed task";
        wrapper.GetField("System.State").Value = "Closed";
        // Changing a field marks the wrapper dirty. A wrapper freshly read after the save is not
        // dirty.
        Assert.True(wrapper.IsDirty);
        wrapper.Save();

        var reread = Open().SelectedTeamProject.GetWorkItemById(2);
        Assert.NotEqual(oldTitle, reread.Title);
        Assert.Equal("Renamed task", reread.Title);
        Assert.Equal("Closed", reread.State);
        Assert.False(reread.IsDirty);
    }

    [Fact]
    public void RelatedLinkIsAddedAndListed()
    {
        var project = Open().SelectedTeamProject;
        var task = project.GetWorkItemById(2);
        // Item 2 starts with no link to item 4. After the save it lists the new link alongside its
        // existing link to item 1.
        Assert.DoesNotContain(task.GetWorkItemLinkWrapperCollection(LinkDirection.Both, true), l => l.TargetWorkItemId == 4);

        task.CreateWorkItemRelatedLink(task, 4);
        task.Save();

        var links = Open().SelectedTeamProject.GetWorkItemById(2).GetWorkItemLinkWrapperCollection(LinkDirection.Both, true);
        Assert.Contains(links, l => l.TargetWorkItemId == 4);
        Assert.Contains(links, l => l.TargetWorkItemId == 1);
    }

    [Fact]
    public void ConflictListShowsOnlyTheFieldsChangedOnBothSides()
    {
        var connection = Open();
        var document = (WorkItemWrapper2019)connection.SelectedTeamProject.GetWorkItemById(1);
        Assert.Equal("Sign in with an account", document.Title);
        // A second connection changes the Title on the server after the document's wrapper loaded
        // item 1, which leaves the document's copy stale.
        var server = Open().SelectedTeamProject.GetWorkItemById(1);
        server.Title = "Changed on the server";
        server.Save();
        document.Title = "Changed in the document";
        // The Description changed only in the document, so it must not show up as a conflict. The
        // Title changed on both sides and must.
        document.Description = "Only the document changed this";

        // The errors from the merging save are collected into a list before the control turns them
        // into conflict rows.
        var errors = document.WorkItem.Store.BatchSave(new[] { document.WorkItem }, SaveFlags.MergeAll).ToList();
        var control = new ConflictResolutionUC2012 { ConnectionInfo = connection, PublishWorkItemList = new List<PublishWorkItem2012> { new PublishWorkItem2012(document.WorkItem, false) } };
        control.PopulateConflictDataGrid(errors);

        // The conflict list is keyed by the work item id as a string, and item 1 holds exactly one
        // field conflict.
        var conflict = Assert.Single(control.ExistingConflictList["1"]);
        Assert.Equal("System.Title", conflict.FieldConflict.FieldReferenceName);
    }
}
