using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Local;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using TalleFen.UC;

public sealed partial class Session
{
    /// <summary>
    /// Send a Smile: the ribbon's feedback form, a comment typed and submitted, goes to the feedback server that the
    /// updater's config beside the add-in names (BaseAddress, collection, project, work item type, user): the
    /// team-server stand-in's endpoint over https, on a copy of the sample feedback collection (without its user
    /// when the user is to be unknown there). Returns the messages and the title, rating and description of the
    /// collection's items of the feedback type.
    /// </summary>
    public string[] SubmitSmile(bool knownUser)
    {
        var settings = ConfigurationManager.OpenExeConfiguration(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JaltaNix.AutoUpdater.exe")).AppSettings.Settings;
        var collection = settings["DefaultCollection"].Value;
        var store = Directory.CreateDirectory(Path.Combine(_store, "feedback-" + knownUser)).FullName;
        var data = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TfsStore", collection + ".xml"));
        if (!knownUser)
            data.Root.Element("identities").RemoveNodes();
        data.Save(Path.Combine(store, collection + ".xml"));
        var previous = Environment.GetEnvironmentVariable(LocalStore.EnvironmentVariable);
        Environment.SetEnvironmentVariable(LocalStore.EnvironmentVariable, store);
        try
        {
            using (new WorkItemRestService("https://" + settings["BaseAddress"].Value + "/"))
            using (var dialogs = new Dialogs(form =>
            {
                var feedback = form.Controls.OfType<SmartOfficeFeedBackUc>().Single();
                feedback.Controls.OfType<TextBox>().Single().Text = "Publishing works well";
                feedback.Controls.OfType<Button>().Single().PerformClick();
            }))
            {
                Click("btnSendSmile");
                var items = new TfsTeamProjectCollection(new Uri(LocalStore.ServerUrl + "/" + collection)).GetService<WorkItemStore>()
                    .Query("SELECT [System.Id] FROM WorkItems WHERE [System.WorkItemType] = '" + settings["WorkitemName"].Value + "'").Cast<WorkItem>();
                return dialogs.Messages.Concat(items.SelectMany(item => new[] { item.Title, (string)item["Microsoft.VSTS.Common.Rating"], item.Description })).ToArray();
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable(LocalStore.EnvironmentVariable, previous);
        }
    }
}
