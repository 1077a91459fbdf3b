using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EVLENO.Utility;
using Microsoft.Office.Tools.Ribbon;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.BusinessLogic;
using TalleFen;
using TalleFen.Forms;

/// <summary>
/// Connect behind the licence check: the steps ConnectToTeamProject runs after the connection opened, in its order.
/// </summary>
public sealed partial class Session
{
    /// <summary>
    /// The ribbon and helper members used here are private, so they are read through reflection.
    /// </summary>
    private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

    private RibbonControl RibbonField(string name) => (RibbonControl)typeof(SmartOfficeRibbon).GetField(name, Hidden).GetValue(Ribbon);

    private void AfterOpen(ConnectionInfo connection)
    {
        var helper = (SmartOfficeRibbonHelper)typeof(SmartOfficeRibbon).GetProperty("SmartOfficeRibbonHelper", Hidden).GetValue(Ribbon);
        var progressStatusForm = new ProgressStatusForm { CurrentConnection = connection };
        var worker = new BackgroundWorker { WorkerSupportsCancellation = true };
        progressStatusForm.SetProgressBarToMarquee();
        progressStatusForm.UpdateProgress("Connecting...");
        // PostConnectionProcess runs on the worker and ConnectionEstablished on its completion, as
        // in ConnectToTeamProject.
        worker.DoWork += (sender, e) => typeof(SmartOfficeRibbonHelper).GetMethod("PostConnectionProcess", Hidden).Invoke(helper, new[] { sender, e });
        worker.RunWorkerCompleted += (sender, e) => typeof(SmartOfficeRibbonHelper).GetMethod("ConnectionEstablished", Hidden).Invoke(helper, new[] { sender, e });
        worker.RunWorkerAsync(progressStatusForm);
        progressStatusForm.ShowDialog();
        // The dialog blocks until the worker's completion closes it; the test's dialog closer may close it first.
        while (worker.IsBusy)
            Application.DoEvents();
        progressStatusForm.Update();
        DocumentUtility.PromptForCompatibilityMode(_addIn.ActiveDocument);

        // The steps below follow ConnectToTeamProject's order; the panel and repository must be
        // filled before the ribbon state is set.
        var schema = connection.EvlenoSchema;
        helper.CheckRepository(Panel);
        Panel.UpdateUi(schema);
        // The schema is embedded under the same name used as both id and namespace, so a reconnect
        // replaces it instead of adding a second copy.
        DocumentUtility.EmbedUniqueXml(_addIn.ActiveDocument, schema.GetSchemaXml(), DocumentUtility.XmlSchema, DocumentUtility.XmlSchema);
        Panel.UpdateProperties();
        Panel.SelectedProcessTemplate = connection.SelectedTeamProject.ProcessTemplate;
        Panel.Repository.EvlenoProperty.ConnectionString = Panel.CurrentConnection.ConnectionString;
        // The default team stores a null TeamGuid; any other team stores its id.
        if (connection.SelectedTeam != null)
            Panel.Repository.EvlenoProperty.TeamGuid = connection.SelectedTeam.IsDefault ? null : connection.SelectedTeam.Id.ToString();
        // The designing and authoring buttons are shown only once the panel has a schema.
        if (Panel.Schema != null)
        {
            Ribbon.ShowHideDesigningButtons(true);
            Ribbon.ShowHideAuthouringButtons(true);
        }
        _addIn.ConnectionEstablished();
        Ribbon.FillMenuWorkitemList();
        Ribbon.FetchQueries(false);
        _addIn.SetControlStateBeforeDialog();
        new TfsBusinessLogic(_addIn, Panel.CurrentConnection).LoadProjectUsers(delegate { });
        Panel.Repository.IsTabularHtml = connection.SelectedTeamProject.IsTabularHtml;
        // Default fields are set only while the connection is open.
        if (connection.State == ConnectionState.Open)
            helper.SetDefaultFields(Panel);
        _addIn.SetRibbonState(_addIn.ActiveDocument);
    }

    /// <summary>The New Work Item menu's items (label=tag), then the connected buttons (a sample) that are disabled.</summary>
    private string[] ConnectedRibbon()
    {
        // Only this sample of buttons is checked for being disabled.
        var buttons = new[] { "btnGetWorkItem", "btnPublish", "btnRefresh", "btnCreateSmartParts", "btnClearSmartParts", "btnAddNewRow", "btnIndent", "btnControlProperties", "btnDocumentData", "btnAutoTag", "btnFeedback", "btnDiscussionBoard", "btnProjectInformation" };
        return new[]
        {
            string.Join(",", ((RibbonMenu)RibbonField("menuNewWorkItems")).Items.Select(item => ((RibbonButton)item).Label + "=" + item.Tag)),
            string.Join(",", buttons.Where(button => !RibbonField(button).Enabled))
        };
    }
}
