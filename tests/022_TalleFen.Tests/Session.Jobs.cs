using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using EVLENO.Utility;
using LMLib;
using SmartOffice.TFSComponent.UC;
using TalleFen.UC;

/// <summary>
/// The jobs, run in the add-in's domain; each returns what the test checks (assertions stay in the test's
/// domain: xunit's exceptions don't cross domains).
/// </summary>
public sealed partial class Session
{
    private SmartPanelUc Panel => (SmartPanelUc)_addIn.BaseUc;

    /// <summary>Start-up: ribbon groups, the panel's templates and the licence state after the start-up check.</summary>
    public string[] StartUp()
    {
        return new[]
        {
            Ribbon.Tabs.SelectMany(tab => tab.Groups).Any().ToString(),
            string.Join(",", Panel.GetAllTemplates().Select(template => template.Name)),
            LiscenceManager.Instance.IsValidationCompleted.ToString(),
            (LiscenceManager.Instance.ProductActivated || LiscenceManager.Instance.SmartOfficeActivated).ToString()
        };
    }

    /// <summary>
    /// Connect: btnTeamProject shows the project picker (the sample collection's project is accepted); the
    /// connection's licence check asks the licence manager, which refuses (its activation form shows and is closed),
    /// so the panel keeps no connection. Behind the check: the connection the panel makes is opened on the same pick,
    /// with the answer the refused check would give on an activated product, and every step ConnectToTeamProject runs
    /// after the open follows.
    /// </summary>
    public string[] Connect()
    {
        var pickers = 0;
        var activation = false;
        using (new Dialogs(form =>
        {
            activation |= form is ActivationForm;
            if (form.Text == "Connect to Team Project" && form.AcceptButton is Button ok)
            {
                pickers++;
                ok.PerformClick();
            }
        }))
        {
            Click("btnTeamProject");
            var refused = activation && Panel.CurrentConnection == null;

            var connection = Panel.CreateConnection();
            connection.ValidLicense += userName => true;
            var state = connection.Open(Guid.Empty);
            AfterOpen(connection);
            return new[]
            {
                pickers.ToString(),
                refused.ToString(),
                state.ToString(),
                connection.SelectedTeamProject.Name,
                (Panel.Schema == connection.EvlenoSchema).ToString(),
                (string)XDocument.Parse(DocumentUtility.ExtractEmbededXmlPart(_addIn.ActiveDocument, DocumentUtility.XmlSchema).XML).Root.Attribute("targetNamespace")
            }.Concat(ConnectedRibbon()).ToArray();
        }
    }

    /// <summary>Remove project info (after Connect): the question is closed unanswered (not "No"), so the panel and the document properties drop the connection.</summary>
    public string[] RemoveProjectInfo()
    {
        if (Panel.CurrentConnection == null)
            Connect();
        var before = Panel.Repository.EvlenoProperty.ConnectionString;
        using (var dialogs = new Dialogs())
        {
            Click("btnRemoveProjectInfo");
            return new[]
            {
                string.IsNullOrEmpty(before).ToString(),
                string.Join("|", dialogs.Messages),
                (Panel.CurrentConnection == null).ToString(),
                Panel.Repository.EvlenoProperty.ConnectionString
            };
        }
    }

    /// <summary>Convert to text: a selected bullet list becomes plain paragraphs with the same text.</summary>
    public string[] ConvertToText()
    {
        var document = _addIn.ActiveDocument;
        document.Content.Text = "First\rSecond";
        var range = document.Content;
        range.ListFormat.ApplyBulletDefault();
        var before = range.ListFormat.ListType;
        range.Select();
        Click("btnConverttotext");
        return new[] { before.ToString(), document.Content.ListFormat.ListType.ToString(), document.Content.Text };
    }

    /// <summary>Project information: the form shows the connected project's rows (the connection is dropped after).</summary>
    public string[] ProjectInformation()
    {
        if (Panel.CurrentConnection == null)
            Connect();
        var rows = new string[0];
        using (new Dialogs(form =>
        {
            if (form.Text == "Project Information")
                rows = form.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(item => item.Text + "=" + item.SubItems[1].Text).ToArray();
        }))
        {
            Click("btnProjectInformation");
        }
        Panel.SetCurrentConenction(null);
        return rows;
    }

    /// <summary>Create bullet: with the caret in a document's last paragraph, that paragraph becomes a bullet.</summary>
    public string[] CreateBullet()
    {
        var document = _addIn.ActiveDocument;
        document.Content.Text = "First\rSecond";
        document.Range(document.Content.End - 2, document.Content.End - 2).Select();
        Click("btnCreateBullet");
        return document.Paragraphs.Cast<Microsoft.Office.Interop.Word.Paragraph>().Select(paragraph => paragraph.Range.ListFormat.ListType.ToString()).ToArray();
    }

    /// <summary>
    /// Help: with no help file at hand, the help button is disabled and the user is told (on a worker thread) while
    /// the updater (installer.exe beside the add-in) fetches the file from the UpdateServiceURL setting's update
    /// service (the stand-in, serving help/ of a folder) into the user's application data (XDG_CONFIG_HOME, here in
    /// the temporary store), where the add-in opens it; the button is enabled again when the updater has ended.
    /// </summary>
    public string[] Help()
    {
        var served = System.IO.Path.Combine(_store, "updates");
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(served, "help"));
        System.IO.File.WriteAllText(System.IO.Path.Combine(served, "help", "SmartWord4TFS.chm"), "help from the update service");
        var button = (Microsoft.Office.Tools.Ribbon.RibbonButton)typeof(TalleFen.SmartOfficeRibbon).GetField("btnHelp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Ribbon);
        var config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Directory.CreateDirectory(System.IO.Path.Combine(_store, "config")).FullName);
        try
        {
            using (new UpdateService.UpdateService(served, new Uri(System.Configuration.ConfigurationManager.AppSettings["UpdateServiceURL"]).GetLeftPart(UriPartial.Authority) + "/"))
            using (var dialogs = new Dialogs())
            {
                Click("btnHelp");
                var enabled = button.Enabled;
                for (var wait = 0; wait < 600 && (dialogs.Messages.Count < 2 || !button.Enabled); wait++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(100);
                }
                var help = System.IO.Path.Combine(_store, "config", "SmartOffice4TFS", "Smart_Office_Word_Help.chm");
                return new[] { enabled.ToString(), string.Join("|", dialogs.Messages), button.Enabled.ToString(), System.IO.File.Exists(help) ? System.IO.File.ReadAllText(help) : "" };
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        }
    }

    /// <summary>
    /// Feedback and discussion board (after Connect), with no smart part at the caret: feedback has no published
    /// item to show; the board is added to the panel, emptied and disabled, and the pane is shown.
    /// </summary>
    public string[] Collaboration()
    {
        if (Panel.CurrentConnection == null)
            Connect();
        Click("btnFeedback");
        var feedback = Panel.Controls.OfType<FeedbackUC>().Count();
        Click("btnDiscussionBoard");
        var board = Panel.Controls.OfType<DiscussionBoardUC>().Single();
        Panel.SetCurrentConenction(null);
        return new[] { feedback.ToString(), board.Enabled.ToString(), _addIn.PatternPanelTaskPane.Visible.ToString() };
    }

    /// <summary>Control properties and Discover (after Connect): each shows only its panel in the shown pane.</summary>
    public string[] ShownPanel(string button)
    {
        if (Panel.CurrentConnection == null)
            Connect();
        _addIn.PatternPanelTaskPane.Visible = false;
        Click(button);
        Panel.SetCurrentConenction(null);
        return new[] { string.Join(",", Panel.Controls.Cast<Control>().Where(control => control.Visible).Select(control => control.GetType().Name)), _addIn.PatternPanelTaskPane.Visible.ToString() };
    }

    /// <summary>Validate and the work item actions (after Connect) on a document without smart parts.</summary>
    public string[] WithoutSmartParts(params string[] buttons)
    {
        if (Panel.CurrentConnection == null)
            Connect();
        _addIn.ActiveDocument.Content.Text = "Plain text";
        var forms = 0;
        using (var dialogs = new Dialogs(form => forms++))
        {
            foreach (var button in buttons)
                Click(button);
            for (var wait = 0; wait < 5; wait++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(100);
            }
            Panel.SetCurrentConenction(null);
            return new[] { string.Join("|", dialogs.Messages), forms.ToString() };
        }
    }
}
