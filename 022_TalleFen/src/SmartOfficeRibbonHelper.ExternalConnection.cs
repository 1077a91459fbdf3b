/*
 * Handles the ribbon helper's work against the team server connection. It rebuilds or refreshes
 * the process-template schema behind the active document, and connects to a team project and
 * writes that connection back into the document. It also swaps the smart panel's visible view
 * between the links and discussion boards, runs the data-XML generation lifecycle, and re-maps a
 * content control to its element after a schema change. Most methods get the smart panel from the
 * add-in's `BaseUc`, and some create it when it is missing. `_dataXmlHandlerBusinessLogic` is
 * shared state that must be created by `UpdateDocumentForDataXmlGeneration` before `GetWordMl` can
 * return anything, and is released by `DisposeDataXmlGenerationProcess`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using SmartOffice.Word.BusinessLogic;
using SmartOffice.Word.TemplateLibrary;
using EVLENO.XSD;
using EVLENO.BaseBusinessLogic;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.OpenXml.BusinessLogic;
using EVLENO.Utility;
using EVLENO.Domain.ContentControl.Word;
using static LMLib.Helpers.LicenseUtility;
using TalleFen.Forms;
using Microsoft.Office.Interop.Word;
using TalleFen.UC;
using SmartWordInterface;
using SmartOffice.TFSComponent.UC;

namespace TalleFen
{
    public partial class SmartOfficeRibbonHelper
    {
        /// <summary>
        /// Brings the panel's schema up to date with a process template. When the panel has no
        /// schema yet, it connects, builds the schema from the team project's template, applies it
        /// and stops without comparing. Otherwise it builds a candidate schema from one of three
        /// sources: an open connection, a server URL saved in the document, or a template file the
        /// user picks. It then compares the candidate with the current schema and calls
        /// `ReplaceSchema` only when they differ. `silentlyUpdate` suppresses the "no update" and
        /// "success" messages but not error messages.
        /// </summary>
        private void DoWorker_UpdateProcessTemplate(ProgressStatusForm progressStatusForm, bool updateProcessTemplateFlag, bool silentlyUpdate = false)
        {
            try
            {
                var smartPanelUc = Globals.ThisAddIn.BaseUc as SmartPanelUc ?? Globals.ThisAddIn.CreateBasePanelUc() as SmartPanelUc;

                if (smartPanelUc == null)
                    return;

                if (smartPanelUc.Schema == null)
                {
                    var connectionString = smartPanelUc.CurrentConnection.ConnectionString;
                    var connection = TFSObjectFactory.CreateConnectionObject(null);
                    connection.ValidLicense += conn_ValidLicense;
                    Guid teamGuid;
                    // The `TryParse` result is ignored, so an unparsable or missing `TeamGuid`
                    // does not stop the connection from being opened.
                    Guid.TryParse(smartPanelUc.Repository.EvlenoProperty.TeamGuid, out teamGuid);
                    connection.Open(teamGuid, connectionString, true, null);
                    // Without a selected team project nothing is applied here, and the check below
                    // returns because `Schema` is still null.
                    if (connection.SelectedTeamProject != null)
                    {
                        var teamProcessTemplate = connection.SelectedTeamProject.ProcessTemplate;
                        if (progressStatusForm != null)
                            progressStatusForm.UpdateProgress("creating process template.");
                        var evlenoSchema = (new ProcessTemplateSchema(teamProcessTemplate, true, true)).GetSchema();
                        if (progressStatusForm != null)
                            progressStatusForm.UpdateProgress("updating information structure.");
                        smartPanelUc.Schema = evlenoSchema;
                        smartPanelUc.UpdateUi(evlenoSchema);
                        smartPanelUc.UpdateCurrentConnectionSchema(evlenoSchema);
                        DocumentHelper.SetElementOfBaseContentControls(smartPanelUc.Repository.BaseContentControls.ToList(), evlenoSchema, _smartWordAddin);
                        // Marks the document as changed so that Word treats the newly applied
                        // schema as unsaved work.
                        _smartWordAddin.ActiveDocument.Saved = false;
                        return;
                    }
                }
                // Reached when a schema already existed, or when the first-time connection above
                // produced no team project.
                if (smartPanelUc.Schema == null)
                    return;
                // The current schema is serialized and parsed now so that its root's inner XML can
                // be compared with the candidate schema later.
                var doc = smartPanelUc.Schema.GetSchemaXml();
                var xdoc = new XmlDocument();

                xdoc.LoadXml(doc.ToString());
                var currentRepo = smartPanelUc.Repository;
                var baseSchemaUpdateBusinessLogic = new BaseSchemaUpdateBusinessLogic(_smartWordAddin, currentRepo);
                // Routes this helper's `UpdateElementsAndTags` event to the business logic that
                // will perform the replacement.
                UpdateElementsAndTags += baseSchemaUpdateBusinessLogic.UpdateElementsAndTags;
                Schema newSchema = null;

                var previousConnectionString = smartPanelUc.Repository.CachePreviousConnectionString;
                // The connection path is used when the panel has a connection or the repository
                // has cached an earlier connection string; otherwise the server URL or a file
                // dialog supplies the template.
                if ((smartPanelUc.CurrentConnection != null) || (!string.IsNullOrEmpty(previousConnectionString)))
                {
                    var connectionString = string.Empty;
                    // Uses the current connection string unless that connection is already bound
                    // to a process template, then falls back to the cached string. If the
                    // connection is bound and nothing is cached, `connectionString` stays empty.
                    if ((smartPanelUc.CurrentConnection != null) && (!smartPanelUc.CurrentConnection.IsConnectedToProcessTemplate))
                        connectionString = smartPanelUc.CurrentConnection.ConnectionString;
                    else if (!string.IsNullOrEmpty(previousConnectionString))
                        connectionString = previousConnectionString;
                    if (progressStatusForm != null)
                        progressStatusForm.UpdateProgress("creating connection with project.");
                    var connection = TFSObjectFactory.CreateConnectionObject(null);
                    connection.ValidLicense += conn_ValidLicense;
                    Guid teamGuid;
                    Guid.TryParse(smartPanelUc.Repository.EvlenoProperty.TeamGuid, out teamGuid);
                    connection.Open(teamGuid, connectionString, true, null);
                    // With no selected team project, `newSchema` stays null and the method returns
                    // at the null check after the branches.
                    if (connection.SelectedTeamProject != null)
                    {
                        var teamProcessTemplate = connection.SelectedTeamProject.ProcessTemplate;
                        if (progressStatusForm != null)
                            progressStatusForm.UpdateProgress("creating process template.");
                        newSchema = (new ProcessTemplateSchema(teamProcessTemplate, true, true)).GetSchema();
                    }
                }
                else
                {
                    // The connection string saved in the document's properties is treated as the
                    // server URL.
                    var serverUrl = smartPanelUc.Repository.EvlenoProperty.ConnectionString;
                    if (!string.IsNullOrEmpty(serverUrl))
                    {
                        var firstIndex = serverUrl.IndexOf(':');
                        var lastIndex = serverUrl.LastIndexOf(":", StringComparison.Ordinal);
                        var firstPortion = serverUrl.Substring(0, lastIndex);

                        if (lastIndex > firstIndex)
                            serverUrl = firstPortion;

                        SmartOffice.TFSLibrary.ProcessTemplate processTemplate = null;

                        // A missing object-model exception is shown to the user, and any other
                        // failure is swallowed. In both cases `processTemplate` stays null and the
                        // method returns quietly.
                        try
                        {
                            if (progressStatusForm != null)
                                progressStatusForm.UpdateProgress("creating connection with server.");
                            string processTemplateName = smartPanelUc.SelectedProcessTemplate.ProcesstemplateName;
                            baseSchemaUpdateBusinessLogic.ProcessTemplateName = processTemplateName;
                            processTemplate = TFSObjectFactory.CreateProcessTemplateObject(serverUrl, processTemplateName);
                        }
                        catch (TFSObjectFactory.TFSObjectModelNotFoundException ex)
                        {
                            MessageBox.Show(ex.Message, _smartWordAddin.MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        catch { }
                        if (processTemplate == null)
                            return;
                        newSchema = (new ProcessTemplateSchema(processTemplate, true, true)).GetSchema();
                    }
                    else
                    {
                        string processTemplatePath;

                        // The user chooses a template file; cancelling the dialog ends the update
                        // with no message.
                        if (!OpenDialog(out processTemplatePath))
                            return;
                        if (progressStatusForm != null)
                            progressStatusForm.UpdateProgress("creating process template.");

                        var processTemplate = TFSObjectFactory.CreateProcessTemplateObject(processTemplatePath, null);

                        baseSchemaUpdateBusinessLogic.ProcessTemplateName = processTemplate.ProcesstemplateName;
                        var processTemplateSchema = new ProcessTemplateSchema(processTemplate, true, true);
                        // An invalid template is logged and shown, and `newSchema` stays null, so
                        // the update stops at the next check.
                        try
                        {
                            newSchema = processTemplateSchema.GetSchema();
                        }
                        catch (InvalidProcessTemplateException ex)
                        {
                            LoggingHelper.LogException(GetType(), ex);
                            MessageBox.Show(ex.Message, _smartWordAddin.MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
                if (newSchema == null)
                    return;
                var newSchemaDoc = newSchema.GetSchemaXml();
                var xnewSchemaDoc = new XmlDocument();

                xnewSchemaDoc.LoadXml(newSchemaDoc.ToString());

                // Either schema lacking a root element ends the update without replacing anything.
                if (xdoc.DocumentElement == null || xnewSchemaDoc.DocumentElement == null)
                    return;

                if (progressStatusForm != null)
                    progressStatusForm.UpdateProgress("performing comparision between process templates.");

                // Only the root's inner XML is compared, so a difference that exists only in the
                // root element's own attributes counts as "same". Both builders are constructed
                // from the strings themselves, so equality here follows the text.
                var firstStringBuilder = xdoc.DocumentElement.InnerXml;
                var secondStringBuilder = xnewSchemaDoc.DocumentElement.InnerXml;
                var firstStringBuilderNew = new StringBuilder(firstStringBuilder);
                var secondStringBuilderNew = new StringBuilder(secondStringBuilder);
                if (firstStringBuilderNew.Equals(secondStringBuilderNew))
                {
                    //if user attempt to update template with same template file(whether is a smart office document or a document with same element) then user should be prompt with message saying no update required.
                    if (!silentlyUpdate)
                        MessageBox.Show("Process template is same no update required.", _messageTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                // The progress form is subscribed only for the duration of `ReplaceSchema` and
                // unsubscribed straight after, so later replacements do not report to a closed
                // form.
                if (progressStatusForm != null)
                    baseSchemaUpdateBusinessLogic.UpdateProgressbar += progressStatusForm.UpdateProgress;
                baseSchemaUpdateBusinessLogic.ReplaceSchema(newSchema, updateProcessTemplateFlag);
                if (progressStatusForm != null)
                    baseSchemaUpdateBusinessLogic.UpdateProgressbar -= progressStatusForm.UpdateProgress;
                if (progressStatusForm != null)
                    progressStatusForm.UpdateProgress("updating information structure.");
                // The panel UI is refreshed only when already on its UI thread; off-thread the UI
                // refresh is skipped, but the connection's schema is still updated.
                if (!smartPanelUc.InvokeRequired)
                    smartPanelUc.UpdateUi(newSchema);
                smartPanelUc.UpdateCurrentConnectionSchema(newSchema);
                if (!silentlyUpdate)
                    MessageBox.Show("Process template changes has been successful", _messageTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // Any failure is logged, the progress form is closed after setting its
                // `NormalCloseCall` flag, and the exception message is shown.
                LoggingHelper.LogException(GetType(), ex);
                if (progressStatusForm != null)
                {
                    progressStatusForm.NormalCloseCall = true;
                    progressStatusForm.Close();
                }
                MessageBox.Show(ex.Message, _messageTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Handler for the connection's `ValidLicense` event. When configuration enables it, the
        /// product license is first checked against `MajorVersion` and `MinorVersion`, and that
        /// call's outcome is not used here. The returned value comes only from the user-based
        /// license check on the user name extracted from `userName`.
        /// </summary>
        private bool conn_ValidLicense(string userName)
        {
            var enableLicenseValidation = ResourceReaderUtility.ReadBooleanFromConfiguration(ConfigurationValues.EnableLicenseValidation);
            if (enableLicenseValidation)
            {
                LMLib.LiscenceManager.Instance.Validate(SmartOfficeProducts.SmartWord4TFS,
                    MajorVersion, MinorVersion);
            }
            string tfsuser = GeneralUtitlity.ExtractUserName(userName);

            return LMLib.LiscenceManager.Instance.ValidateUserBasedLicense(tfsuser, SmartOfficeProducts.SmartWord4TFS, true);
        }

        /// <summary>
        /// Shows all links panel.
        /// </summary>
        /// <param name="workItemId">The work item id.</param>
        private void ShowAllLinksPanelForSingleWorkitem(int workItemId, TalleFen.UC.SmartPanelUc smartPanelUc, bool updateOnly = false)
        {
            // `SelectedTeamProject` must be set, because the work item is fetched from it while
            // the control is being built.
            var connectionInfo = smartPanelUc.CurrentConnection;

            var allLinksUc = new SmartOffice.TFSComponent.UC.AllLinksUC { Visible = true, TfsConnection = connectionInfo, SelectedWorkItem = connectionInfo.SelectedTeamProject.GetWorkItemById(workItemId), WorkitemTypes = smartPanelUc.GetWorkitemDefinations };
                allLinksUc.BringToFront();
            allLinksUc.Dock = DockStyle.Fill;
            // A new links control is added on every call rather than reusing an existing one.
            smartPanelUc.Controls.Add(allLinksUc);

            // Every child, including the new control, is hidden and sent back, so that only the
            // links view is shown and brought to the front below.
            foreach (Control control in smartPanelUc.Controls)
            {
                control.Visible = false;
                control.SendToBack();
            }

            allLinksUc.Visible = true;
            allLinksUc.BringToFront();
            allLinksUc.UpdateDisplay();
            // With `updateOnly`, the task pane's visibility is left as the user had it.
            if (!updateOnly)
            {
                _smartWordAddin.PatternPanelTaskPane.Visible = true;
            }
        }

        /// <summary>
        /// Returns the first visible child in the panel's `Controls` order, or null if none is
        /// visible. The show methods in this file hide all other children, so this is the view they
        /// last displayed.
        /// </summary>
        private Control GetAcitveControlOfPanel(SmartPanelUc smartPanelUc)
        {
            var acitveControl = smartPanelUc.Controls.Cast<Control>().FirstOrDefault(contr => contr.Visible);

            return acitveControl;
        }

        /// <summary>
        /// Shows the discussion board.
        /// </summary>
        /// <param name="baseContentControl">The base content control.</param>
        public void ShowDiscussionBoard(BaseContentControl baseContentControl = null, bool userCall = false)
        {
            // Telemetry is started before and closed in `finally`, so it is recorded even when the
            // call fails or returns early. Any exception is swallowed.
            var telemetryStartTime = LoggingHelper.TelemeteryLogOperationStart();
            try
            {
                var smartPanelUc = Globals.ThisAddIn.BaseUc as SmartPanelUc ?? Globals.ThisAddIn.CreateBasePanelUc() as SmartPanelUc;

                if (smartPanelUc == null)
                    return;

                if (smartPanelUc.CurrentConnection == null)
                    return;
                
                // Reopens the stored connection first. The board is shown only if the connection
                // then reports `Open`.
                smartPanelUc.CurrentConnection.OpenExistingConnection();
                var connectionInfo = smartPanelUc.CurrentConnection;
                if ((connectionInfo != null) && (connectionInfo.State == ConnectionState.Open))
                {
                    // The work item comes from the given content control when one is passed,
                    // otherwise from the panel.
                    int workItemId = baseContentControl == null ? CheckWorkItemId(smartPanelUc) :
                        CheckWorkItemId(baseContentControl);
                    ShowDiscussionBoardPanel(workItemId, smartPanelUc, userCall);
                }
            }
            catch { }
            finally
            {
                var paramStr = new Dictionary<string, string>();
                var paramMeasurements = new Dictionary<string, double>();
                LoggingHelper.TelemeteryLogOperationEnd(telemetryStartTime, SmartWordOperations.ShowDiscussionBoard, paramStr, paramMeasurements);
            }
        }

        /// <summary>
        /// Shows or refreshes the discussion board in the panel. Automatic calls (`userCall` false)
        /// do nothing while the task pane is hidden, never create the board, and update an existing
        /// board only when it sits at child index 0, i.e. it is the front view. A user call creates
        /// the board if needed and makes the task pane visible.
        /// </summary>
        private void ShowDiscussionBoardPanel(int workItemId, SmartPanelUc smartPanelUc, bool userCall)
        {
            var connectionInfo = smartPanelUc.CurrentConnection;
            if (connectionInfo == null || (!_smartWordAddin.PatternPanelTaskPane.Visible && !userCall))
                return;

            var discussionBoardUc= smartPanelUc.Controls.OfType<DiscussionBoardUC>().FirstOrDefault();

            if (userCall && discussionBoardUc == null)
            {
                discussionBoardUc = new DiscussionBoardUC(connectionInfo, workItemId) { Visible = true, Dock = DockStyle.Fill };
                    discussionBoardUc.BringToFront();
                // The board is tied to the current Word window's handle, and the handle is
                // refreshed on each later update.
                discussionBoardUc.AssociatedhWinHandle = _smartWordAddin.ActiveDocument.ActiveWindow.Hwnd;

                smartPanelUc.Controls.Add(discussionBoardUc);
               
            }

            if (discussionBoardUc!= null)
            {
                if (userCall || smartPanelUc.Controls.GetChildIndex(discussionBoardUc) == 0)
                {
                   discussionBoardUc.AssociatedhWinHandle = _smartWordAddin.ActiveDocument.ActiveWindow.Hwnd;
                   discussionBoardUc.Enabled = true;
                    // A positive id makes the board the only visible view and loads that work
                    // item. Zero or a negative id clears and disables the board without changing
                    // which view is visible.
                    if (workItemId > 0)
                    {
                        foreach (Control control in smartPanelUc.Controls)
                        {
                            control.Visible = false;
                            control.SendToBack();
                        }

                        discussionBoardUc.Visible = true;
                        discussionBoardUc.BringToFront();
                        discussionBoardUc.SetWorkItem(workItemId);
                    }
                    else
                    {
                        discussionBoardUc.SetEmpty();
                        discussionBoardUc.Enabled = false;
                    }
                    if (userCall)
                        _smartWordAddin.PatternPanelTaskPane.Visible = true;
                }
            }
        }

        /// <summary>
        /// Hides the discussion board uc.
        /// </summary>
        public void HideDiscussionBoardUc()
        {
            // Clears the board only when it exists and is the front view, by passing work item 0
            // as an automatic call. The board is emptied and disabled, not removed, and nothing
            // happens while the task pane is hidden.
            var smartPanelUc = Globals.ThisAddIn.BaseUc as SmartPanelUc ?? Globals.ThisAddIn.CreateBasePanelUc() as SmartPanelUc;
            if (smartPanelUc != null)
            {
                var discussionBoardUc = smartPanelUc.Controls.OfType<DiscussionBoardUC>().FirstOrDefault();
                if (discussionBoardUc == null || smartPanelUc.Controls.GetChildIndex(discussionBoardUc) > 0)
                    return;
                ShowDiscussionBoardPanel(0, smartPanelUc, false);
            }
        }

        /// <summary>
        /// Determines whether [is discussion allow].
        /// </summary>
        /// <returns></returns>
        public bool IsDiscussionAllow()
        {
            // Unlike the other methods, this one does not create the panel. It returns true only
            // when an existing panel has a connection with a selected team project; any exception
            // is logged and yields false.
            try
            {
                var smartPanelUc = _smartWordAddin.BaseUc as SmartPanelUc;
                if (smartPanelUc != null && smartPanelUc.CurrentConnection != null && smartPanelUc.CurrentConnection.SelectedTeamProject != null)
                    return true;
                    
                return false;
            }
            catch(Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            return false;
        }

        /// <summary>
        /// Connects to a team project and applies its schema to the document. The
        /// `PrgAnimatedControl` setting picks one of two branches that differ only in how an
        /// existing schema is checked and in what follows. The first delegates to `CompareSchema`
        /// and then reloads dynamic templates. The second compares the XML itself, may reject an
        /// incompatible template, and sets default fields. Both branches then apply the schema,
        /// store the connection in the document and refresh the ribbon.
        /// </summary>
        public void ConnectToTeamProjectExternal(bool isNonSmartTemplateOrDocument = false)
        {
            if (ResourceReaderUtility.ReadBooleanFromConfiguration(ConfigurationValues.PrgAnimatedControl))
            {
                try
                {
                    ConnectionInfo connection;
                    connection = ConnectToTeamProject(true);
                    // A cancelled or failed connection leaves the document untouched.
                    if (connection == null || connection.State == ConnectionState.Closed)
                        return;

                    // Resolves to the existing panel, or to a newly created one when `BaseUc` is
                    // not a smart panel.
                    var smartPanelUc = _smartWordAddin.BaseUc as SmartPanelUc ?? (_smartWordAddin.BaseUc as SmartPanelUc ?? _smartWordAddin.CreateBasePanelUc()) as SmartPanelUc;
                    if (smartPanelUc == null || smartPanelUc.Repository == null)
                        return;

                    var differenceInSchemas = true;

                    // A comparison is needed only when the document already carries a schema and
                    // is not flagged as a non-smart template or document. Otherwise the
                    // connection's schema is applied directly.
                    if (!isNonSmartTemplateOrDocument && smartPanelUc.Schema != null)
                    {
                        var xpc = connection.EvlenoSchema;

                        var newDoc = xpc.GetSchemaXml();

                        var doc = smartPanelUc.Schema.GetSchemaXml();

                        var xnewDoc = new XmlDocument();
                        xnewDoc.LoadXml(newDoc.ToString());

                        var xdoc = new XmlDocument();
                        xdoc.LoadXml(doc.ToString());

                        DocumentUtility.PromptForCompatibilityMode(Globals.ThisAddIn.ActiveDocument);

                        if (xnewDoc.DocumentElement != null && xdoc.DocumentElement != null && doc.Root != null && newDoc.Root != null)
                        {
                            var xdocInnerXml = xdoc.DocumentElement.InnerXml;
                            var processTemplateOfSchemaOfSelectedTeamProject = string.Empty;
                            if (connection.SelectedTeamProject != null && connection.SelectedTeamProject.ProcessTemplate != null)
                                processTemplateOfSchemaOfSelectedTeamProject = connection.ProcessTemplateName;
                            // `CompareSchema` returning false aborts before anything is applied to
                            // the panel or document.
                            if (!CompareSchema(xdocInnerXml, smartPanelUc, xpc, processTemplateOfSchemaOfSelectedTeamProject, true, out differenceInSchemas))
                                return;
                            var smartOfficeRibbon = _smartWordAddin.SmartRibbon as SmartOfficeRibbon;
                            smartOfficeRibbon?.LoadAllDynamicTemplates(smartOfficeRibbon.FromReloadTemplate);
                        }
                    }

                    var evlenoSchema = connection.EvlenoSchema;

                    // Everything from here applies the connection's schema: the panel UI, the
                    // schema XML embedded in the active document, and the panel properties.
                    CheckRepository(smartPanelUc);

                    smartPanelUc.UpdateUi(evlenoSchema);
                    var smartPartXDoc = evlenoSchema.GetSchemaXml();
                    DocumentUtility.EmbedUniqueXml(_smartWordAddin.ActiveDocument, smartPartXDoc,
                        "http://www.w3.org/2001/XMLSchema", "http://www.w3.org/2001/XMLSchema");
                    smartPanelUc.UpdateProperties();
                    if (connection.SelectedTeamProject != null)
                        smartPanelUc.SelectedProcessTemplate = connection.SelectedTeamProject.ProcessTemplate;

                    // Saves the connection string and team into the document's properties.
                    // `DoWorker_UpdateProcessTemplate` reads these back to reopen the same team.
                    // The default team is stored as a null `TeamGuid`.
                    if (smartPanelUc.Repository != null)
                    {
                        if (smartPanelUc.Repository.EvlenoProperty != null)
                        {
                            smartPanelUc.Repository.EvlenoProperty.ConnectionString = smartPanelUc.CurrentConnection.ConnectionString;
                            TfsTeam team = smartPanelUc.CurrentConnection.SelectedTeam;
                            if (team != null)
                                smartPanelUc.Repository.EvlenoProperty.TeamGuid = team.IsDefault ? null : team.Id.ToString();
                        }
                    }

                    var smartOfficeRibbon1 = Globals.Ribbons.SmartOfficeRibbon;
                    smartOfficeRibbon1.ShowHideAuthouringButtons();
                    smartOfficeRibbon1.ShowHideDesigningButtons(true);
                    // Failures while refreshing menus, queries and the user list are swallowed, so
                    // they do not undo a connection that has already been applied.
                    try
                    {
                        Globals.ThisAddIn.ConnectionEstablished();
                        smartOfficeRibbon1.FillMenuWorkitemList();
                        smartOfficeRibbon1.FetchQueries(false);
                        Globals.ThisAddIn.SetControlStateBeforeDialog();
                        //Update the user names list
                        new TfsBusinessLogic(_smartWordAddin, smartPanelUc.CurrentConnection).LoadProjectUsers(b => { });
                    }
                    catch { }
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(GetType(), ex);
                }
            }
            else
            {
                try
                {
                    ConnectionInfo connection;
                    connection = ConnectToTeamProject(true);
                    if (connection == null || connection.State == ConnectionState.Closed)
                        return;

                    var smartPanelUc = _smartWordAddin.BaseUc as SmartPanelUc ?? (_smartWordAddin.BaseUc as SmartPanelUc ?? _smartWordAddin.CreateBasePanelUc()) as SmartPanelUc;
                    if (smartPanelUc == null || smartPanelUc.Repository == null)
                        return;

                    var differenceInSchemas = true;

                    if (!isNonSmartTemplateOrDocument && smartPanelUc.Schema != null)
                    {
                        var newConnectionProcessTemplate = connection.EvlenoSchema;

                        var newDoc = newConnectionProcessTemplate.GetSchemaXml();
                        var doc = smartPanelUc.Schema.GetSchemaXml();

                        var xnewDoc = new XmlDocument();
                        xnewDoc.LoadXml(newDoc.ToString());

                        var xdoc = new XmlDocument();
                        xdoc.LoadXml(doc.ToString());

                        DocumentUtility.PromptForCompatibilityMode(Globals.ThisAddIn.ActiveDocument);

                        if (xnewDoc.DocumentElement != null && xdoc.DocumentElement != null && doc.Root != null && newDoc.Root != null)
                        {
                            var xnewDocInnerXml = xnewDoc.DocumentElement.InnerXml;
                            var xdocInnerXml = xdoc.DocumentElement.InnerXml;
                            var processTemplateOfSchemaOfSelectedTeamProject = string.Empty;
                            if (connection.SelectedTeamProject != null && connection.SelectedTeamProject.ProcessTemplate != null)
                                processTemplateOfSchemaOfSelectedTeamProject = connection.ProcessTemplateName;
                            // Identical inner XML needs no check. Otherwise the new template must
                            // contain the document's root and all complex types, or the connection
                            // is refused.
                            if (!string.Equals(xnewDocInnerXml, xdocInnerXml))
                            {
                                bool isRootExistInTpWithSameNameAsProcessTemplate;
                                if (!CheckRootElementAndAllComplexTypeExistence(smartPanelUc, newConnectionProcessTemplate, processTemplateOfSchemaOfSelectedTeamProject, out isRootExistInTpWithSameNameAsProcessTemplate))
                                {
                                    MessageBox.Show(IncompatibleProcessTemplate, _messageTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    // Clears the panel's connection, so an incompatible project
                                    // does not stay connected.
                                    smartPanelUc.SetCurrentConenction(null);
                                    return;
                                }
                                // When the new template has a root with the same name as the
                                // process template, the document's own schema replaces the
                                // connection's. The `UpdateUi` call and embedding below then keep
                                // the document's schema.
                                if (isRootExistInTpWithSameNameAsProcessTemplate)
                                {
                                    connection.EvlenoSchema = smartPanelUc.Schema;
                                    connection.Schema = smartPanelUc.Schema.XmlSchema;
                                }
                            }
                        }
                    }

                    var evlenoSchema = connection.EvlenoSchema;

                    CheckRepository(smartPanelUc);

                    smartPanelUc.UpdateUi(evlenoSchema);
                    var smartPartXDoc = evlenoSchema.GetSchemaXml();
                    DocumentUtility.EmbedUniqueXml(_smartWordAddin.ActiveDocument, smartPartXDoc,
                        "http://www.w3.org/2001/XMLSchema", "http://www.w3.org/2001/XMLSchema");
                    smartPanelUc.UpdateProperties();
                    if (connection.SelectedTeamProject != null)
                        smartPanelUc.SelectedProcessTemplate = connection.SelectedTeamProject.ProcessTemplate;

                    if (smartPanelUc.Repository != null)
                    {
                        if (smartPanelUc.Repository.EvlenoProperty != null)
                        {
                            smartPanelUc.Repository.EvlenoProperty.ConnectionString = smartPanelUc.CurrentConnection.ConnectionString;
                            TfsTeam team = smartPanelUc.CurrentConnection.SelectedTeam;
                            if (team != null)
                                smartPanelUc.Repository.EvlenoProperty.TeamGuid = team.IsDefault ? null : team.Id.ToString();
                        }
                    }

                    // Default fields are set only in this branch and only on an open connection.
                    if (connection.State == ConnectionState.Open)
                    {
                        SetDefaultFields(smartPanelUc);
                    }

                    SmartOfficeRibbon smartOfficeRibbon1 = Globals.Ribbons.SmartOfficeRibbon;
                    smartOfficeRibbon1.ShowHideAuthouringButtons();
                    smartOfficeRibbon1.ShowHideDesigningButtons(true);
                    try
                    {
                        Globals.ThisAddIn.ConnectionEstablished();
                        smartOfficeRibbon1.FillMenuWorkitemList();
                        smartOfficeRibbon1.FetchQueries(false);
                        Globals.ThisAddIn.SetControlStateBeforeDialog();
                        //Update the user names list
                        new TfsBusinessLogic(_smartWordAddin, smartPanelUc.CurrentConnection).LoadProjectUsers(b => { });
                    }
                    catch { }
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(GetType(), ex);
                }
            }
        }

        /// <summary>
        /// Returns false when data-XML generation is disabled in configuration, when no panel or
        /// repository exists, or when an exception occurs; otherwise it returns the result of
        /// `InitializeDocument`. Each call replaces `_dataXmlHandlerBusinessLogic` with a new
        /// handler.
        /// </summary>
        public bool UpdateDocumentForDataXmlGeneration()
        {
            long separatorClickStartTime = LoggingHelper.LogOperationStart(GetType(), "UpdateDocumentForDataXmlGeneration");
            try
            {
                bool isConfigued = ResourceReaderUtility.ReadBooleanFromConfiguration(ConfigurationValues.EnableDataXmlGeneration);

                if (!isConfigued)
                    return false;

                var smartPanelUc = _smartWordAddin.BaseUc as SmartPanelUc ?? _smartWordAddin.CreateBasePanelUc() as SmartPanelUc;

                if (smartPanelUc == null || smartPanelUc.Repository == null)
                    return false;

                _dataXmlHandlerBusinessLogic = new DataXmlHandlerBusinessLogic(smartPanelUc.Repository, _smartWordAddin);

                return _dataXmlHandlerBusinessLogic.InitializeDocument();
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
                return false;
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), separatorClickStartTime, "UpdateDocumentForDataXmlGeneration");
            }
        }

        /// <summary>
        /// Returns an empty string when generation was not initialized or the lookup throws, so
        /// callers cannot tell "no content" from failure.
        /// </summary>
        public string GetWordMl(string controlId)
        {
            long separatorClickStartTime = LoggingHelper.LogOperationStart(GetType(), "GetWordMl");
            try
            {
                if (_dataXmlHandlerBusinessLogic == null)
                    return string.Empty;
                return _dataXmlHandlerBusinessLogic.GetWordMl(controlId);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
                return string.Empty;
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), separatorClickStartTime, "GetWordMl");
            }
        }

        /// <summary>
        /// Disposes and clears the handler, then forces a garbage collection. A second call, or a
        /// call before initialization, just returns.
        /// </summary>
        public void DisposeDataXmlGenerationProcess()
        {
            long separatorClickStartTime = LoggingHelper.LogOperationStart(GetType(), "DisposeDataXmlGenerationProcess");
            try
            {
                if (_dataXmlHandlerBusinessLogic == null)
                    return;

                _dataXmlHandlerBusinessLogic.Dispose();
                _dataXmlHandlerBusinessLogic = null;
                GC.Collect();
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), separatorClickStartTime, "DisposeDataXmlGenerationProcess");
            }
        }

        /// <summary>
        /// Finds the display dynamicTemplate by XSD tag.
        /// </summary>
        /// <param name="dynamicTemplates">The dynamicTemplates.</param>
        /// <param name="groupTag">The group tag.</param>
        /// <returns></returns>
        public DynamicTemplate FindDynamicTemplateByXsdTag(List<DynamicTemplate> dynamicTemplates, string groupTag, bool b)
        {
            if (_smartPartHelper == null) return null;
            return _smartPartHelper.FindDynamicTemplateByXsdTag(dynamicTemplates, groupTag, true);
        }

        /// <summary>
        /// Headers the footer validation.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <returns></returns>
        internal bool HeaderFooterValidation(Microsoft.Office.Interop.Word.Range range)
        {
            if (range.StoryType == Microsoft.Office.Interop.Word.WdStoryType.wdPrimaryHeaderStory
               || range.StoryType == Microsoft.Office.Interop.Word.WdStoryType.wdPrimaryFooterStory)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Updates the element.
        /// </summary>
        /// <param name="baseContentControl">The base content control.</param>
        /// <param name="smartPanelUc"></param>
        internal void UpdateElement(BaseContentControl baseContentControl, SmartPanelUc smartPanelUc)
        {
            long separatorClickStartTime = LoggingHelper.LogOperationStart(GetType(), "UpdateElement");
            try
            {
                var oldElement = baseContentControl.Element;
                var schema = smartPanelUc.Schema;
                Element newXsdElement = null;
                var elemt = oldElement.ParentElement;
                var p = schema.GetXsdElementByLevel(elemt, 1).SubElements.Find(
                   newElement => newElement.FieldName.ToLower() == oldElement.FieldName.ToLower()
                               || ((newElement.SubElements == null || newElement.SubElements.Count == 0)
                               && (oldElement.SubElements == null || oldElement.SubElements.Count == 0)
                               && oldElement.RefNameAppInfo != null && newElement.RefNameAppInfo != null && (newElement.RefNameAppInfo.ToLower() == oldElement.RefNameAppInfo.ToLower())));
                if (p != null)
                {
                    newXsdElement = p;
                }
                if (newXsdElement == null)
                    return;
                var oldXsdTag = newXsdElement.XsdTag.TagString;
                // The control tag, the meta-info tags and the element are all switched to the
                // matched element, keeping them consistent with each other.
                var controlTag = GeneralUtitlity.UpdateControlTagWithExistingGuid(baseContentControl.ControlTag, oldXsdTag);
                baseContentControl.ControlTag = controlTag;
                baseContentControl.MetaInfo.XsdTag = oldXsdTag;
                baseContentControl.MetaInfo.XsdGroupTag = newXsdElement.XsdTag.GroupTag;
                baseContentControl.Element = newXsdElement;
                // Read-only status is taken from the old element, and contents are only ever
                // locked here, never unlocked.
                if (oldElement.Readonly)
                {
                    baseContentControl.Control.LockContents = true;
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), separatorClickStartTime, "UpdateElement");
            }
        }
    }
}
