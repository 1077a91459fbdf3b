/*
 * Handles the ribbon buttons of a Word add-in: publishing content-control data to a TFS team
 * project, running the template wizard and automatic Smart-Part creation, connecting to servers
 * and projects, querying work items, and switching what the task pane shows. Many handlers first
 * get the SmartPanelUc from the add-in, creating it when absent, and do nothing when that yields
 * null, so the panel's Repository, Schema and CurrentConnection are the state they share.
 * Publishing runs under a lock on the helper's SaveXmlInProcess object, marks the repository as
 * Publishing, resolves track changes, builds a data XML from the document and hands it to
 * SmartOfficeBusinessLogic.Publish while team-project progress events feed a progress form.
 * Several handlers end by calling SetRibbonState on the active document so the ribbon matches the
 * changed document.
 */
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using SmartOffice.Word.OpenXml.BusinessLogic;
using SmartOffice.Word.TemplateLibrary;
using TalleFen.Forms;
using TalleFen.UC;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using EVLENO.BaseWordAddIn;
using EVLENO.BaseWordAddIn.UC;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.UI.Form;
using EVLENO.Utility;
using EVLENO.XSD;
using TFSLib = SmartOffice.TFSLibrary.TeamProject;
using SmartOffice.TFSLibrary;
using SmartOffice.TFSComponent.Form;
using SmartOffice.Word.BusinessLogic;

namespace TalleFen
{
    public partial class SmartOfficeRibbon : BaseSmartRibbon
    {
        #region publish events

        /// <summary>
        /// Serves both the publish and the publish-selection button; the sender decides whether
        /// only the selection is published. It returns quietly when there is no panel, no
        /// repository, a publish already marked in progress, or no content controls at all. Any
        /// exception that escapes the inner steps is swallowed by the outer bare catch, but only
        /// after the finally blocks have restored add-in events, relocked the entry and written
        /// telemetry.
        /// </summary>
        private void BtnPublishClick(object sender, RibbonControlEventArgs e)
        {
            // Receives the conflicting controls reported while the data XML is generated; the same
            // list is handed on to Publish.
            List<BaseContentControl> conflicts = null;
            // Only one thread at a time can run the publish body for the same SaveXmlInProcess
            // object; any other code locking that object waits until this block exits.
            lock (this.SmartOfficeRibbonHelper.SaveXmlInProcess)
            {
                // Comment text typed into the confirmation dialog; it stays null when the dialog
                // is not shown, and the outer finally writes an extra PublishComment telemetry
                // record only when it is non-empty.
                string description = null;
                // Uses the existing panel or asks the add-in to create one; the as casts yield
                // null when the panel is of another type, which ends the handler just below.
                var smartPanelUc = SmartWordAddin.BaseUc as SmartPanelUc ?? SmartWordAddin.CreateBasePanelUc() as SmartPanelUc;

                // Set only when a read-only entry under the cursor is unlocked for publishing, so
                // the outer finally knows which control to lock again.
                BaseContentControl currentEntry = null;
                if (smartPanelUc == null)
                {
                    return;
                }

                var useSel = false;
                // Reference comparison with the selection button; any other sender publishes the
                // whole document.
                if (sender == btnPublishSelection)
                {
                    useSel = true;
                }

                var repository = smartPanelUc.Repository;

                // Publishing stays true for a short while after a previous run ends, so a quick
                // second click also returns here.
                if (repository == null || repository.Publishing)
                {
                    return;
                }

                smartPanelUc.Repository.IgnoreAllEvent = false;
                // With no content controls nothing is published and no telemetry operation is
                // started.
                if (smartPanelUc.Repository.BaseContentControls.Count > 0)
                {
                    // Starts a telemetry timing whose id is closed in the outer finally under
                    // Publish or PublishSelection, plus PublishComment when a description was
                    // entered.
                    var perflerId = LoggingHelper.TelemeteryLogOperationStart();
                    try
                    {
                        // NextTimeShowDialog belongs to the panel: a No answer keeps it true, and
                        // ticking the checkbox with a Yes answer stops the confirmation for later
                        // publishes from this panel.
                        if (smartPanelUc.NextTimeShowDialog)
                        {
                            MsgBox messageBox = new MsgBox("Are you sure you want to publish to Azure DevOps Server(TFS)?", SmartWordAddin.MessageTitle, MessageBoxIcon.Question, smartPanelUc.CurrentConnection);
                            messageBox.SetButtons(
                                new[]
                                { MessageBoxButtonCaption.Yes, MessageBoxButtonCaption.No },
                                new[] { DialogResult.Yes, DialogResult.No }, 2);
                            messageBox.SetCheckbox("Do not ask again");

                            DialogResult result = messageBox.ShowDialog();

                            // Read right after the dialog closes so the text can be passed to
                            // Publish as the comment.
                            description = messageBox.CommentsDiscription;

                            if (result == DialogResult.No)
                            {
                                smartPanelUc.NextTimeShowDialog = true;
                                // This return still passes through the outer finally, so telemetry
                                // is logged and the helper's data-XML process is disposed even for
                                // a cancelled publish.
                                return;
                            }

                            if (messageBox.CheckboxChecked)
                            {
                                smartPanelUc.NextTimeShowDialog = false;
                            }
                        }

                        var app = SmartWordAddin.Application;
                        // currentSelection keeps the range read here; it is used to find the entry
                        // under the cursor and is passed to CreateDataXmlForPublish, even though
                        // the cursor itself is moved afterwards.
                        var currentSelection = app.Selection.Range;

                        // Only the first content control found in the selection is checked for
                        // unlocking.
                        var selectedEntry = repository.GetBaseContentControls(currentSelection).FirstOrDefault();
                        // A read-only control under the cursor is unlocked for the publish,
                        // remembered for relocking in the outer finally, and the cursor is
                        // collapsed to its start.
                        if (selectedEntry != null && selectedEntry.IsReadOnly)
                        {
                            //Enable parent SmartPart content control for editing. 
                            selectedEntry.UnLockControl();
                            currentEntry = selectedEntry;
                            app.Selection.SetRange(selectedEntry.StartRange, selectedEntry.StartRange);
                        }

                        //Track changes accept
                        var activeDocument = SmartWordAddin.ActiveDocument;
                        // Pending revisions are resolved before any data is read: declining the
                        // prompt ends the publish, otherwise all revisions are accepted and
                        // tracking is switched off.
                        if (activeDocument.Revisions.Count > 0)
                        {
                            try
                            {
                                if (MessageBox.Show(TrackChangesMessage, SmartWordAddin.MessageTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No)
                                {
                                    return;
                                }

                                activeDocument.Revisions.AcceptAll();
                                activeDocument.TrackRevisions = false;
                                // If AcceptAll leaves revisions behind, each remaining one is
                                // accepted on its own.
                                if (activeDocument.Revisions.Count > 0)
                                {
                                    foreach (Revision rev in activeDocument.Revisions)
                                    {
                                        rev.Accept();
                                    }
                                }
                            }
                            catch (Exception error)
                            {
                                // Any failure while accepting revisions is shown as a warning and
                                // stops the publish before the document is read.
                                MessageBox.Show(error.Message, SmartWordAddin.MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                            }
                        }
                        else
                        {
                            try
                            {
                                // With no revisions but tracking on, the user must agree to switch
                                // tracking off; declining ends the publish.
                                if (activeDocument.TrackRevisions)
                                {
                                    if (MessageBox.Show(TrackChangesRefreshMessage, SmartWordAddin.MessageTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No)
                                    {
                                        return;
                                    }

                                    activeDocument.TrackRevisions = false;
                                }
                            }
                            catch (Exception error)
                            {
                                MessageBox.Show(error.Message, SmartWordAddin.MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                            }
                        }

                        // Created before the try so the finally block can close and dispose it on
                        // every path; it is only shown further down, so its Visible state tells
                        // the finally whether it is still open.
                        var progressStatusForm = new ProgressStatusForm();

                        // Stays null if generation returns nothing or fails first; the finally
                        // block uses that null to report that no updates were found, but only
                        // while the progress form is still visible.
                        XDocument xmlDocument = null;
                        try
                        {
                            // Declared outside the inner try so the catch block can detach
                            // whichever handler had been attached before a failure; null means not
                            // attached yet.
                            TFSLib.ApplyGroup eventHandler = null;
                            TFSLib.ShowHideProgressBar eventHandler1 = null;
                            try
                            {
                                // Screen updating is suspended for the whole publish and switched
                                // back on in the finally block.
                                app.ScreenUpdating = false;
                                // Takes the cursor out of any content control it sits in before
                                // the document data is read.
                                this.LeaveContentControlFocus(repository);
                                smartPanelUc.CurrentConnection.OpenExistingConnection();
                                SmartOfficeBusinessLogic smartOfficeBusinessLogic = new SmartOfficeBusinessLogic(SmartWordAddin, Globals.ThisAddIn.PropertyXmlNamespace);
                                // Word markup requested by the business logic is supplied by the
                                // ribbon helper's GetWordMl.
                                smartOfficeBusinessLogic.GetWordMl += this.SmartOfficeRibbonHelper.GetWordMl;
                                // TfsProcessStart brackets only the generation phase and is
                                // cleared after CreateDataXmlForPublish or in the catch block,
                                // while Publishing covers the whole run and is cleared by the
                                // timer in the finally block.
                                repository.TfsProcessStart = true;
                                // The same table is given to CreateDataXmlForPublish and to
                                // Publish, so whatever the first call stores in it is seen by the
                                // second.
                                Hashtable syRefHash = new Hashtable();

                                progressStatusForm.Show();
                                progressStatusForm.UpdateProgress("Reading Data From Document");
                                // Update repaints the form at once, because the work that follows
                                // runs on this same thread.
                                progressStatusForm.Update();
                                repository.Publishing = true;
                                // Every SysRef of every control gets its owning control's XPath as
                                // ObjectPath before the data XML is generated.
                                foreach (BaseContentControl baseContentControl in smartPanelUc.Repository.BaseContentControls)
                                {
                                    foreach (SysRef sysRef in baseContentControl.MetaInfo.SysRef)
                                    {
                                        sysRef.ObjectPath = baseContentControl.XPath;
                                    }
                                }

                                this.SmartOfficeRibbonHelper.UpdateDocumentForDataXmlGeneration();

                                //Fix for New and Updated Label changes
                                this.SmartOfficeRibbonHelper.SetSysRefSameGroupNullControls(repository);

                                // Timing bracket around data XML generation; if generation throws,
                                // the end entry is not written.
                                long logId = LoggingHelper.LogOperationStart(GetType(), "DataXmlGenerationForPublish");

                                // useSel and currentSelection are passed so generation can limit
                                // itself to the selected range; conflicting controls come back
                                // through conflicts.
                                xmlDocument = smartOfficeBusinessLogic.CreateDataXmlForPublish(
                                    syRefHash,
                                    smartPanelUc.Schema,
                                    smartPanelUc.Repository,
                                    Globals.ThisAddIn.PropertyXmlNamespace,
                                    Globals.ThisAddIn,
                                    currentSelection,
                                    out conflicts
                                    , useSel);
                                LoggingHelper.LogOperationEnd(GetType(), logId, "DataXmlGenerationForPublish");

                                repository.TfsProcessStart = false;

                                // A null result ends the publish here; the finally block then
                                // closes the still-visible progress form and reports that no
                                // updates were found.
                                if (xmlDocument == null)
                                {
                                    return;
                                }

                                // Only for an unsaved document: when the repository reports new
                                // controls, the XML is saved through a second business-logic
                                // instance built without the property namespace, and a failing
                                // save is ignored so publishing continues.
                                if (!activeDocument.Saved)
                                {
                                    List<BaseContentControl> newControlsList = null;
                                    bool newcontrols = SmartOfficeBusinessLogic.CheckNewControlExists(repository, out newControlsList);
                                    try
                                    {
                                        if (newcontrols)
                                        {
                                            SmartOfficeBusinessLogic smartOfficeBusinessLogic1 = new SmartOfficeBusinessLogic(SmartWordAddin);
                                            smartOfficeBusinessLogic1.GetWordMl += this.SmartOfficeRibbonHelper.GetWordMl;
                                            smartOfficeBusinessLogic1.SaveXml(smartPanelUc.Schema, SmartWordAddin, smartPanelUc.Repository, UseSaveOptimization, false);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // ignored
                                    }
                                }

                                // Project progress events are routed to the form. They are
                                // unsubscribed once the publish call returns or throws.
                                eventHandler = new TFSLib.ApplyGroup(progressStatusForm.UpdateProgress);
                                smartPanelUc.CurrentConnection.SelectedTeamProject.GroupApplied += eventHandler;

                                eventHandler1 = new TFSLib.ShowHideProgressBar(progressStatusForm.ShowHide);
                                smartPanelUc.CurrentConnection.SelectedTeamProject.ShowHide += eventHandler1;
                                progressStatusForm.UpdateProgress("Publishing Data to Azure DevOps Server(TFS)");

                                // The count of dirty work-item levels sets the progress bar value
                                // before publishing starts.
                                int resentdirtyWilevel = repository.GetAllDirtyWiLevelCount();

                                progressStatusForm.SetProgressBarValue(resentdirtyWilevel);

                                Thread.Sleep(10);

                                // Add-in events are ignored while Publish works on the document;
                                // the outer finally turns them back on even if publishing throws.
                                SmartWordAddin.IgnoreEvents = true;
                                // Publish sends the data XML together with the conflicts, the
                                // description and the hierarchy and workflow settings; a true
                                // result closes the progress form and shows the success message.
                                if (smartOfficeBusinessLogic.Publish(
                                    smartPanelUc.CurrentConnection,
                                    xmlDocument,
                                    smartPanelUc.Schema,
                                    repository,
                                    activeDocument,
                                    Globals.ThisAddIn.EnableHierarchy,
                                     syRefHash,
                                    conflicts,
                                    description,
                                    Globals.ThisAddIn.EnableWorkFlow, SmartWordOperations.ExecForPublish))
                                {
                                    if (progressStatusForm.Visible)
                                    {
                                        // The handlers are detached before the form closes, so no
                                        // later progress event reaches a closed form.
                                        smartPanelUc.CurrentConnection.SelectedTeamProject.GroupApplied -= eventHandler;
                                        smartPanelUc.CurrentConnection.SelectedTeamProject.ShowHide -= eventHandler1;
                                        progressStatusForm.Close();
                                        if (!progressStatusForm.IsDisposed)
                                        {
                                            progressStatusForm.Dispose();
                                        }
                                    }
                                    MessageBoxEx.Show(WorkitemPublishedSuccessfully, SmartWordAddin.MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Information, 1500);
                                }
                                // Runs whatever Publish returned, so the handlers are also
                                // detached after a false result or when the form was already
                                // hidden.
                                smartPanelUc.CurrentConnection.SelectedTeamProject.GroupApplied -= eventHandler;
                                smartPanelUc.CurrentConnection.SelectedTeamProject.ShowHide -= eventHandler1;
                                // UpdateIsNewProperty is called with null after each publish call
                                // that returns, whatever its result.
                                UpdateIsNewProperty(repository, null);
                            }
                            catch (Exception exception)
                            {
                                // Only handlers that were attached are detached; a failure before
                                // subscription leaves both variables null.
                                if (eventHandler != null)
                                {
                                    smartPanelUc.CurrentConnection.SelectedTeamProject.GroupApplied -= eventHandler;
                                }
                                if (eventHandler1 != null)
                                {
                                    smartPanelUc.CurrentConnection.SelectedTeamProject.ShowHide -= eventHandler1;
                                }
                                // Reset here because a failure during generation skips the reset
                                // that follows CreateDataXmlForPublish.
                                repository.TfsProcessStart = false;
                                if (progressStatusForm.Visible)
                                {
                                    progressStatusForm.Close();
                                    if (!progressStatusForm.IsDisposed)
                                    {
                                        progressStatusForm.Dispose();
                                    }
                                }
                                LoggingHelper.LogException(GetType(), exception);
                                // After the message, control passes to the finally block; the form
                                // is already closed there, so no no-updates message follows an
                                // error.
                                MessageBox.Show(exception.Message, SmartWordAddin.MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            catch
                            {
                                return;
                            }
                        }
                        finally
                        {
                            // Publishing is cleared 500 ms later from the timer's Elapsed handler
                            // instead of at once, so a publish click in that interval returns at
                            // the Publishing check.
                            System.Timers.Timer tmr = new System.Timers.Timer(500);
                            tmr.Start();
                            tmr.Elapsed +=
                                (source, e1) =>
                                {
                                    repository.Publishing = false;
                                    tmr.Stop();
                                };
                            // Screen updating is switched back on for every path that entered the
                            // inner try.
                            app.ScreenUpdating = true;
                            // The form is still visible only when neither the success branch nor
                            // the catch block closed it, for example after a null XML or a false
                            // Publish result, and only then is the no-updates check made.
                            if (progressStatusForm.Visible)
                            {
                                progressStatusForm.Close();
                                if (!progressStatusForm.IsDisposed)
                                {
                                    progressStatusForm.Dispose();
                                }
                                if (xmlDocument == null)
                                {
                                    System.Windows.Forms.MessageBox.Show("No updates found to publish", MessageTitle);
                                }
                                else
                                {
                                    // Scans the work-item elements until one is not empty; empty
                                    // starts true, so an XML with no work-item elements also
                                    // counts as no updates. Example: with three elements where the
                                    // second is non-empty, the loop stops at the second and no
                                    // message appears.
                                    var workItemElements = xmlDocument.XElementFromXdocument();
                                    var empty = true;
                                    foreach (var workItemElement in workItemElements)
                                    {
                                        empty = workItemElement.IsWorkItemEmpty();
                                        if (!empty)
                                        {
                                            break;
                                        }
                                    }
                                    if (empty)
                                    {
                                        System.Windows.Forms.MessageBox.Show("No updates found to publish", MessageTitle);
                                    }
                                }
                            }

                            System.GC.Collect();
                        }
                    }
                    catch
                    {
                        return;
                    }
                    finally
                    {
                        // Runs on every exit once telemetry has started, including early returns
                        // for a No answer or a declined track-changes prompt.
                        SmartWordAddin.IgnoreEvents = false;

                        if (currentEntry != null)
                        {
                            currentEntry.LockControl(true);
                        }

                        Dictionary<string, string> telemetryProperties = new Dictionary<string, string>();
                        Dictionary<string, double> telemetryMetrics = new Dictionary<string, double>();

                        // The operation is recorded as PublishSelection when the selection button
                        // was the sender and as Publish otherwise; both dictionaries are sent
                        // empty.
                        var operationNumber1 = !useSel
                            ? SmartWordOperations.Publish
                            : SmartWordOperations.PublishSelection;

                        // The helper's data-XML generation state is disposed on every exit,
                        // including cancelled ones.
                        this.SmartOfficeRibbonHelper.DisposeDataXmlGenerationProcess();
                        // If any PropertyUc child of the panel is visible, ShowDataPanelUc is
                        // called with true to show the data panel again.
                        var uc = smartPanelUc.Controls.OfType<PropertyUc>().FirstOrDefault(propertyUc => propertyUc.Visible);
                        if (uc != null)
                        {
                            this.SmartOfficeRibbonHelper.ShowDataPanelUc(smartPanelUc, true);
                        }

                        // A non-empty comment adds a PublishComment end record under the same
                        // telemetry id before the main record.
                        if (!string.IsNullOrEmpty(description))
                        {
                            LoggingHelper.TelemeteryLogOperationEnd(perflerId, SmartWordOperations.PublishComment, telemetryProperties, telemetryMetrics);
                        }

                        LoggingHelper.TelemeteryLogOperationEnd(perflerId, operationNumber1, telemetryProperties, telemetryMetrics);
                    }
                }
            }
        }

        /// <summary>
        /// Collapses the selection one position past the end of the content control containing it,
        /// if any, then runs DoEvents so pending window messages are handled before the caller goes
        /// on. Example: a control whose EndRange is 120 leaves the caret at 121; outside any
        /// control nothing changes.
        /// </summary>
        private void LeaveContentControlFocus(ContentControlRepository repository)
        {
            var control = repository.RangeInsideControl(SmartWordAddin.Application.Selection.Range);
            if (control == null)
            {
                return;
            }

            SmartWordAddin.Application.Selection.SetRange(control.EndRange + 1, control.EndRange + 1);
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// Returns false only when tracking is on and the user declines switching it off; otherwise
        /// it returns true, with tracking switched off if it was on. With acceptAll, existing
        /// revisions are accepted first and a failure there is only logged. When tracking is
        /// already off it returns true without asking or accepting anything, even if revisions
        /// exist.
        /// </summary>
        public bool ValidateTrackChanges(bool acceptAll = false)
        {
            if (SmartWordAddin.ActiveDocument.TrackRevisions)
            {
                if (MessageBox.Show(TrackChangesRefreshMessage, SmartWordAddin.MessageTitle, MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No)
                {
                    return false;
                }

                if (acceptAll)
                {
                    try
                    {
                        SmartWordAddin.ActiveDocument.Revisions.AcceptAll();

                        // Revisions left after AcceptAll are accepted one at a time.
                        if (SmartWordAddin.ActiveDocument.Revisions.Count > 0)
                        {
                            foreach (Revision rev in SmartWordAddin.ActiveDocument.Revisions)
                            {
                                rev.Accept();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingHelper.LogException(GetType(), ex);
                    }
                }

                SmartWordAddin.ActiveDocument.TrackRevisions = false;
            }

            return true;
        }

        #endregion

        #region Ribbon Events

        /// <summary>
        /// Event Handler for Wizard button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void BtnWizardClick(object sender, RibbonControlEventArgs e)
        {
            try
            {
                // When no SmartPanelUc is available the handler does nothing beyond refreshing the
                // ribbon in the finally block.
                var smartPanelUc = (SmartWordAddin.BaseUc ?? SmartWordAddin.CreateBasePanelUc()) as SmartPanelUc;
                if (smartPanelUc != null)
                {

                    // The template configuration embedded in the document under
                    // smartword4TFS_template_config is read into memory; when it is absent the
                    // wizard receives an empty XDocument.
                    MemoryStream textWriter = new MemoryStream();
                    XDocument configXml = new XDocument();
                    bool found = DocumentUtility.ExtractEmbededXml(SmartWordAddin.ActiveDocument,
                        "smartword4TFS_template_config",
                        textWriter);
                    // Rewinds the stream so XDocument.Load reads from the start of what was
                    // written.
                    textWriter.Position = 0;
                    if (found)
                    {
                        configXml = XDocument.Load(textWriter);
                    }

                    WizardForm wiazrdform = new WizardForm(smartPanelUc.Schema, Sort, configXml);
                    var businesslogic = new TfsBusinessLogic(SmartWordAddin, smartPanelUc.CurrentConnection);
                    businesslogic.LoadProjectUsers(_ => { });

                    wiazrdform.FetchSysValues +=
                        Globals.ThisAddIn.GetAvailableValues;
                    // Cancel ends here; OK only saves the configuration; Yes saves it and also
                    // rebuilds the Smart-Parts from the template. Any other result does nothing.
                    DialogResult result = wiazrdform.ShowDialog();
                    if (result == DialogResult.Cancel)
                    {
                        return; // user cancels
                    }

                    if (result == DialogResult.OK)
                    {
                        this.SaveConfig(wiazrdform, smartPanelUc);
                    }
                    else if (result == DialogResult.Yes)
                    {
                        // Makes BtnClearSmartPartsClick skip its delete confirmation during the
                        // rebuild; the flag is set back to true after a successful rebuild and
                        // when an exception is caught.
                        this._askKeepSmartParts = false;

                        // Called without acceptAll, so tracking is only switched off and existing
                        // revisions are kept.
                        if (!ValidateTrackChanges())
                        {
                            return;
                        }

                        this.SaveConfig(wiazrdform, smartPanelUc);

                        ContentControlRepository repository = smartPanelUc.Repository;

                        CustomTemplateBusinessLogic logic = new CustomTemplateBusinessLogic(wiazrdform.TemplateConfig, repository, SmartWordAddin);
                        // Only a successful Execute leads to the Smart-Part range being reset and
                        // the Smart-Parts being recreated.
                        if (logic.Execute())
                        {
                            var templateStart = 0;
                            var templateEnd = 0;
                            int? smartPartEnd = null;
                            // With both template bounds known, tabular controls in that range get
                            // placeholders, rich-text ones are passed to
                            // MoveRichToNextLineIfLabelBeforeRich, and the end of the Smart-Part
                            // area becomes the largest EndRange among the returned controls.
                            // Example: template 100 to 400 with controls ending at 250 and 420
                            // gives 420; no controls gives null and the end falls back to 400.
                            if (logic.TemplateStart != null && logic.TemplateEnd != null)
                            {
                                templateStart = logic.TemplateStart.Value;
                                templateEnd = logic.TemplateEnd.Value;
                                var range = SmartWordAddin.Application.Selection.Document.Range(templateStart, templateEnd);
                                var list = DynamicTemplate.SetTabularControlsPlaceHolder(repository, range);
                                if (list != null)
                                {
                                    foreach (var bcc in list)
                                    {
                                        if (bcc is RichTextContentControl)
                                        {
                                            DocumentUtility.MoveRichToNextLineIfLabelBeforeRich(bcc.Control);
                                        }
                                    }
                                    // If the list is empty, Max returns null.
                                    smartPartEnd = list.Max(bcc => (int?)bcc.EndRange);
                                }
                            }
                            // Existing Smart-Parts are cleared without a prompt, since
                            // _askKeepSmartParts is false here, before the new bounds are set and
                            // AutoCreateSmartPart(true) builds them again.
                            this.BtnClearSmartPartsClick(null, null);
                            repository.SmartPartStart = logic.TemplateStart;
                            repository.SmartPartEnd = smartPartEnd ?? logic.TemplateEnd;
                            AutoCreateSmartPart(true);

                            this._askKeepSmartParts = true;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                this._askKeepSmartParts = true;
                LoggingHelper.LogException(this.GetType(), exception);
                
            }finally
            {

                // The ribbon state is refreshed for the active document after every outcome,
                // including cancel and errors.
                SmartWordAddin.SetRibbonState(SmartWordAddin.ActiveDocument);
            }
        }

        /// <summary>
        /// Asks to switch tracking off and, when tracking is on, accepts all revisions first, then
        /// creates Smart-Parts automatically; errors are ignored and the ribbon is refreshed either
        /// way.
        /// </summary>
        private void btnAutoCreateSmartParts_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                if (!this.ValidateTrackChanges(true))
                {
                    return;
                }

                this.AutoCreateSmartPart(false);
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {

                SmartWordAddin.SetRibbonState(SmartWordAddin.ActiveDocument);
            }
        }

        #endregion

        #region Connection Events

        /// <summary>
        /// Function for connection to project collection
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        void BtnServerClick(object sender, RibbonControlEventArgs e)
        {
            this.SmartOfficeRibbonHelper.ConnectToProjectCollection();
        }

        /// <summary>
        /// Function for connection to team project
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        void BtnTeamProjectClick(object sender, RibbonControlEventArgs e)
        {
            try
            {
                // Passes false to ConnectToTeamProject; failures are logged, not shown.
                this.SmartOfficeRibbonHelper.ConnectToTeamProject(false);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
            }
        }

        void BtnLocalClick(object sender, RibbonControlEventArgs e)
        {
            this.SmartOfficeRibbonHelper.LoadLocalProcessTemplate();
        }

        void BtnChooseTeamProjectClick(object sender, RibbonControlEventArgs e)
        {
            // The LoadWorkitemOnOpenDocument setting decides whether the reconnect below uses the
            // overload that takes true.
            bool isloadWorkitem = ResourceReaderUtility.ReadBooleanFromConfiguration(ConfigurationValues.LoadWorkitemOnOpenDocument);
            var smartPanelUc = SmartWordAddin.BaseUc as SmartPanelUc ?? SmartWordAddin.CreateBasePanelUc() as SmartPanelUc;
            // Reconnecting needs a panel with both a repository and a schema, because the
            // connection string comes from the repository's properties.
            if (smartPanelUc == null || smartPanelUc.Repository == null || smartPanelUc.Schema == null)
            {
                return;
            }

            string connectionString = smartPanelUc.Repository.EvlenoProperty.ConnectionString;
            this.SmartOfficeRibbonHelper.ShowBrowserUc(true);

            if (isloadWorkitem)
            {
                this.SmartOfficeRibbonHelper.ConnectToTeamProject(connectionString, true);
            }
            else
            {
                this.SmartOfficeRibbonHelper.ConnectToTeamProject(connectionString);
            }
        }

        #endregion

        #region TFS Query Events

        /// <summary>
        /// Event to get workitems from VSTS/TFS.
        /// </summary>
        /// <param name="sender">Instance of element raising the event</param>
        /// <param name="e">Empty arguments</param>
        private void BtnGetWorkItemClick(object sender, RibbonControlEventArgs e)
        {
            // Opens the stored connection and shows the query panel; it returns quietly without a
            // panel or a connection, and does nothing when the add-in is not a ThisAddIn. Errors
            // are logged and shown with a stop icon.
            try
            {
                LoggingHelper.LogDebug(this.GetType(), "BtnGetWorkItemClick");
                var smartPanelUc = SmartWordAddin.BaseUc as SmartPanelUc ?? SmartWordAddin.CreateBasePanelUc() as SmartPanelUc;
                if (smartPanelUc == null)
                {
                    return;
                }

                LoggingHelper.LogDebug(this.GetType(), "if (smartPanelUc == null) return;");

                var thisAddIn = SmartWordAddin as ThisAddIn;
                if (smartPanelUc.CurrentConnection != null)
                {
                    LoggingHelper.LogDebug(this.GetType(), "if (smartPanelUc.CurrentConnection != null)");
                    var tpConfig = smartPanelUc.CurrentConnection.SelectedTeamProject;
                }

                if (thisAddIn != null)
                {
                    LoggingHelper.LogDebug(this.GetType(), "if (thisAddIn != null)");

                    if (smartPanelUc.CurrentConnection == null)
                    {
                        return;
                    }

                    LoggingHelper.LogDebug(this.GetType(), "if (smartPanelUc.CurrentConnection != null)");

                    /* Open TFS connection. */
                    LoggingHelper.LogDebug(this.GetType(), "smartPanelUc.CurrentConnection.OpenExistingConnection();");
                    smartPanelUc.CurrentConnection.OpenExistingConnection();

                    LoggingHelper.LogDebug(this.GetType(), "SmartOfficeRibbonHelper.ShowQueryUc();");
                    this.SmartOfficeRibbonHelper.ShowQueryUc();
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
                MessageBox.Show(ex.Message, SmartWordAddin.MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        #endregion

        #region Document Data Events

        /// <summary>
        /// Event to open Document Data Ui 
        /// </summary>
        /// <param name="sender">Instance of element raising the event</param>
        /// <param name="e">Empty arguments</param>
        private void BtnDocumentDataClick(object sender, RibbonControlEventArgs e)
        {
            // The ShowDoc telemetry record is closed in the finally block even when showing the
            // panel fails.
            var performanceId = LoggingHelper.TelemeteryLogOperationStart();
            try
            {
                // Not cast to SmartPanelUc: whatever base panel exists or is created goes to
                // ShowDataPanelUc with false.
                var baseUc = SmartWordAddin.BaseUc ?? SmartWordAddin.CreateBasePanelUc();
                this.SmartOfficeRibbonHelper.ShowDataPanelUc(baseUc, false);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(SmartOfficeRibbon), ex);
            }
            finally
            {
                var telemetryDoProperties = new Dictionary<string, string>();
                var telemetryDoMetrics = new Dictionary<string, double>();
                LoggingHelper.TelemeteryLogOperationEnd(performanceId, SmartWordOperations.ShowDoc, telemetryDoProperties, telemetryDoMetrics);
            }
        }

        #endregion

        /// <summary>
        /// Removes the dynamic templates and empties the template menu only when the menu has
        /// entries; RemoveTemplateSate runs in either case, errors are ignored, and the ribbon
        /// state is refreshed at the end.
        /// </summary>
        private void BtnClearSmartPartsClick(object sender, RibbonControlEventArgs e)
        {
            try
            {
                if (this.menuAuthoringAvailableTemplates.Items.Count > 0)
                {
                    // Because of the short-circuit, no prompt is shown while _askKeepSmartParts is
                    // false, as during the wizard rebuild.
                    if (this._askKeepSmartParts
                        && MessageBox.Show(
                            "Are you sure you want to delete Smart-Part(s)?",
                            SmartWordAddin.MessageTitle,
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                            == DialogResult.No)
                    {
                        return;
                    }

                    this.RemoveAllDynamicTemplates();
                    this.menuAuthoringAvailableTemplates.Items.Clear();

                    var smartPanelUc = SmartWordAddin.BaseUc as SmartPanelUc ?? SmartWordAddin.CreateBasePanelUc() as SmartPanelUc;
                    if (smartPanelUc != null)
                    {
                        // A panel that cannot be obtained leaves its document provider untouched,
                        // and clearing still finishes.
                        smartPanelUc.DocumentProvider.Clear();
                    }

                    // With no templates left, the menu is hidden and the clear button disabled.
                    this.menuAuthoringAvailableTemplates.Visible = false;
                    this.btnClearSmartParts.Enabled = false;
                }

                this.SmartOfficeRibbonHelper.RemoveTemplateSate();
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                
                SmartWordAddin.SetRibbonState(SmartWordAddin.ActiveDocument);
            }
        }

        private void BtnOpenInWebClick(object sender, RibbonControlEventArgs e)
        {
            this.SmartOfficeRibbonHelper.OpenInWeb();
        }

        private void BtnShowProcessTemplateClick(object sender, RibbonControlEventArgs e)
        {
            // Process Template Events.
            this.SmartOfficeRibbonHelper.ShowProcessTemplateProcess();
        }

        #region Basuc Events

        /// <summary>
        /// Pattern Task Panel Visibility Event Handler
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void BtnSmartPanelClick(object sender, RibbonControlEventArgs e)
        {
            // Only a toggle button is handled; its Checked state becomes the pattern task pane's
            // visibility, after the panel has been obtained or created, and a missing pane is left
            // alone.
            RibbonToggleButton ctl = sender as RibbonToggleButton;
            if (ctl == null)
            {
                return;
            }

            BaseSmartWordAddin app = SmartWordAddin;
            var smartPanelUc = app.BaseUc as SmartPanelUc ?? app.CreateBasePanelUc() as SmartPanelUc;

            if (smartPanelUc == null)
            {
                return;
            }

            if (app.PatternPanelTaskPane != null)
            {
                app.PatternPanelTaskPane.Visible = ctl.Checked;
            }
        }

        #endregion

        #region Author Events

        /// <summary>
        /// Event to insert smart part
        /// </summary>
        /// <param name="sender">instance of the element which raised the event</param>
        /// <param name="e">Empty parameter</param>
        private void DynamicTemplateButtonClick(object sender, RibbonControlEventArgs e)
        {
            try
            {
                // InsertSmartPart receives the clicked control itself; failures are only logged.
                this.SmartOfficeRibbonHelper.InsertSmartPart(sender);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
            }
        }

        private void BtnShowAuthorProcessTemplateClick(object sender, RibbonControlEventArgs e)
        {
            // Shows InformationStructureUc inside the pattern pane's SmartPanelUc and makes the
            // pane visible if hidden; it returns without action when the panel, the pane or the
            // pane's SmartPanelUc is missing.
            BaseSmartWordAddin app = SmartWordAddin;
            var smartPanelUc = app.BaseUc as SmartPanelUc ?? app.CreateBasePanelUc() as SmartPanelUc;
            if (smartPanelUc == null)
            {
                return;
            }

            if (app.PatternPanelTaskPane == null)
            {
                return;
            }

            CustomTaskPane patternPanelTaskPane = app.PatternPanelTaskPane;

            SmartPanelUc uc = patternPanelTaskPane.Control as SmartPanelUc;
            if (uc == null)
            {
                return;
            }

            Control newuc;

            // The new control is docked to fill only when ShowControlNew reports true.
            if (this.ShowControlNew(typeof(InformationStructureUc), uc, out newuc))
            {
                newuc.Dock = DockStyle.Fill;
            }

            if (!patternPanelTaskPane.Visible)
            {
                patternPanelTaskPane.Visible = true;
            }
        }

        #endregion

        private void BtnProjectInformationClick(object sender, RibbonControlEventArgs e)
        {
            this.SmartOfficeRibbonHelper.ShowProjectUc();
        }
    }
}
