using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SmartOffice.TFSLibrary2012;

public sealed partial class Session
{
    /// <summary>
    /// Batch publish (the "BatchPublish" setting on for this call only) of a Task smart part whose required title
    /// is empty: the store's batch save rejects the item and the code lists it in its "Work Item Publishing
    /// Errors" form. Returns the messages, the form's title, its header and each listed item's issue, and whether
    /// the store's work item count is unchanged.
    /// </summary>
    public string[] BatchPublishRejected()
    {
        if (Panel.CurrentConnection == null)
            Connect();
        var before = StoredWorkItems().Count();
        var shown = new List<string>();
        var messages = WithSetting("BatchPublish", "true", () => InsertTaskAndPublish(string.Empty, "btnPublish", form =>
        {
            var list = form.Controls.OfType<ConflictResolutionUC2012>().SingleOrDefault();
            if (list == null)
                return;
            shown.Add(form.Text);
            shown.Add(list.HeaderLabel.Text);
            shown.AddRange(list.ServerWorkitemsBindingSource.List.Cast<ServerWorkitemFields>().Select(row => row.Issue));
        }));
        var unchanged = StoredWorkItems().Count() == before;
        _addIn.ActiveDocument.Content.Text = string.Empty;
        Panel.SetCurrentConenction(null);
        return new[] { messages }.Concat(shown).Concat(new[] { unchanged.ToString() }).ToArray();
    }

    /// <summary>
    /// Runs <paramref name="action"/> with a setting added to the add-in domain's app settings, as its config
    /// would hold it. Under Mono the first System.Web call (the publish's HTML encoding) swaps in the web
    /// configuration system, whose settings object the code reads from then on; it is made first here.
    /// </summary>
    private static T WithSetting<T>(string key, string value, Func<T> action)
    {
        System.Web.HttpUtility.HtmlEncode("<");
        var settings = ConfigurationManager.AppSettings;
        typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, false);
        settings[key] = value;
        try
        {
            return action();
        }
        finally
        {
            settings.Remove(key);
        }
    }
}
