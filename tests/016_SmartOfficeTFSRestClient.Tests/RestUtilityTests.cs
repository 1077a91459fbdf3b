using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Local;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSRestClient;
using Xunit;

/// <summary>
/// The publish request against the stand-in's work item endpoint on 127.0.0.1, over a copy of the
/// sample store. The endpoint is served over http: the https address the code builds is used with
/// its scheme swapped (Mono's HttpListener needs certificate files for https).
/// </summary>
public class RestUtilityTests : IDisposable
{
    private readonly string _store;
    private readonly string _account;
    private readonly WorkItemRestService _service;

    public RestUtilityTests()
    {
        _store = Path.Combine(Path.GetTempPath(), "tfs016_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(_store);
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TfsStore", "DefaultCollection.xml"), Path.Combine(_store, "DefaultCollection.xml"));
        Environment.SetEnvironmentVariable(LocalStore.EnvironmentVariable, _store);
        // Port 0 lets the system pick a free port. The listener is stopped right away so the
        // service can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        _account = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        _service = new WorkItemRestService("http://" + _account + "/");
    }

    public void Dispose()
    {
        _service.Dispose();
        Directory.Delete(_store, true);
    }

    private string Url(string workItemType)
    {
        // Only the scheme is swapped. The rest of the address is used as the builder made it.
        return RestUtility.CreateRestUrlForCreateWorkItem(_account, "DefaultCollection", "Sample Project", workItemType).Replace("https://", "http://");
    }

    /// <summary>
    /// A new client on the store copy, independent of the service, reads what the request saved.
    /// </summary>
    private static WorkItemStore Store => new TfsTeamProjectCollection(new Uri(LocalStore.ServerUrl + "/DefaultCollection")).GetService<WorkItemStore>();

    [Fact]
    public void PublishRequestCreatesTheWorkItemInTheStore()
    {
        var form = new Dictionary<string, string> { { "System.Title", "Feedback from the add-in" }, { "System.Description", "Works well" } };
        var elements = form.Select(f => RestUtility.CreateJsonDataElement(f.Key, f.Value, "add", RestSection.Fields)).ToList();

        Assert.True(RestUtility.SendPublishRequest("alex", "secret", Url("Task"), elements));

        // Single asserts the request created exactly one item with that title.
        var saved = Store.Query("SELECT [System.Id] FROM WorkItems WHERE [System.Title] = 'Feedback from the add-in'").Cast<WorkItem>().Single();
        Assert.Equal("Task", saved.Type.Name);
        Assert.Equal("Works well", saved.Description);
        // CreatedBy holds the display name behind the user name sent, not the user name itself.
        Assert.Equal("Alex Morgan", saved.CreatedBy);
    }

    [Theory]
    [InlineData("nobody", "secret", "System.Title=Unknown user")]
    [InlineData("alex", "secret", "System.Title=Wrong activity;Microsoft.VSTS.Common.Activity=Flying")]
    [InlineData("alex", "secret", "Microsoft.VSTS.Common.Activity=Testing")]
    [InlineData("alex", "", "System.Title=No password")]
    public void RefusedPublishRequestReturnsFalseAndSavesNothing(string user, string password, string fields)
    {
        var before = Store.Query("SELECT [System.Id] FROM WorkItems").Count;
        // Each case is a list of "reference name=value" pairs separated by ';'. The cases cover an
        // unknown user, an Activity value outside the allowed ones, a missing Title and an empty
        // password.
        var elements = fields.Split(';').Select(f => f.Split('=')).Select(f => RestUtility.CreateJsonDataElement(f[0], f[1], "add", RestSection.Field)).ToList();

        Assert.False(RestUtility.SendPublishRequest(user, password, Url("Task"), elements));

        // The count is compared with the one taken before the request, so a refused request saved
        // nothing.
        Assert.Equal(before, Store.Query("SELECT [System.Id] FROM WorkItems").Count);
    }

    [Theory]
    [InlineData("dev.example", "DefaultCollection", "Web", "Bug", "https://dev.example/DefaultCollection/Web/_apis/wit/workitems/$Bug?api-version=1.0")]
    [InlineData("dev.example", "DefaultCollection", "", "Bug", "")]
    public void RestUrlNamesCollectionProjectAndTypeOrIsEmpty(string account, string collection, string project, string type, string expected)
    {
        Assert.Equal(expected, RestUtility.CreateRestUrlForCreateWorkItem(account, collection, project, type));
    }
}
