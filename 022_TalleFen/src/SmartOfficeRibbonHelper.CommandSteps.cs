/*
 * Handles several ribbon command steps for the Word add-in. These steps finish a data import once
 * its background worker ends, and save the data XML either on the calling thread or on a second
 * BackgroundWorker. They also clear the XML nodes behind unmapped rich text controls, strip team
 * project links from the document, and switch which user control the smart panel shows. The
 * background save passes its inputs as a six-item positional list and raises the repository's
 * SaveXmlInSeperateThread flag, which the completion handler lowers when the worker hands the
 * repository back as its result. Work item validation builds data XML, saves unsaved changes, and
 * groups SysRef references. It then asks the team project to validate and selects the first
 * invalid field it can find in the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SmartOffice.ControlLibrary.UCs;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.BusinessLogic;
using TalleFen.UC;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using EVLENO.XSD;
using Office = Microsoft.Office.Interop.Word;
using SmartWordInterface;
using Microsoft.Office.Interop.Word;
using System.Xml.Linq;
using EVLENO.Domain;
using TalleFen.Forms;
using TalleFen.Properties;
using System.Collections;
using System.Drawing;
using SmartOffice.Word.TemplateLibrary;
using Microsoft.Win32;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;
using JaltaNix.Word.BusinessLogic;

namespace TalleFen
{
    public partial class SmartOfficeRibbonHelper
    {
        /// <summary>
        /// Get the sysRef of the unmapped content controls and assign it to new content controls which has been imported from imported document
        /// </summary>
        /// <param name="baseContentControls">list of content controls in current document</param>
        /// <param name="controlsBeforeImport">controls before import</param>
        private void UpdateIsNewProperty(
            List<BaseContentControl> baseContentControls,
            List<BaseContentControl> controlsBeforeImport = null)
        {
            // Any exception ends the loop silently; controls handled before the failure keep their
            // new IsNew value.
            try
            {
                foreach (var baseContentControl in baseContentControls)
                {
                    // List.Contains uses the default equality of BaseContentControl, so a control
                    // that was already there before the import is skipped and its IsNew flag is
                    // untouched.
                    if (controlsBeforeImport != null
                        && controlsBeforeImport.Contains(baseContentControl))
                    {
                        continue;
                    }

                    // Only controls carrying at least one SysRef are switched to IsNew = false; a
                    // null or empty SysRef list leaves the flag as it was.
                    if (baseContentControl.MetaInfo.SysRef != null
                        && baseContentControl.MetaInfo.SysRef.Count > 0)
                    {
                        baseContentControl.MetaInfo.IsNew = false;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// This method is invoked when thread process of "SaveXmlInSeperateThreadForDataXmlGeneration" is complete.
        /// It makes the project information ribbon button and XML mapping of controls.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">RunWorkerCompletedEventArgs object</param>
        private void WorkerRunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // The start token is handed to LogOperationEnd in the finally block, so the end is
            // logged on every path, early returns included.
            long logOperationStart = LoggingHelper.LogOperationStart(GetType(), "WorkerRunWorkerCompleted");

            try
            {
                // RunWorkerCompletedEventArgs.Result throws when the run was cancelled, so a
                // cancelled run must return before Result is read.
                if (e.Cancelled)
                {
                    return;
                }

                // If DoWork threw, reading Result rethrows that error wrapped in an exception, and
                // the outer catch logs it; a result of another type gives null here.
                DataImportContext dataImportContext = e.Result as DataImportContext;

                // These defaults stay in place when there is no context, so repository stays null
                // and the check below returns.
                bool isQueryEmpty = false;
                ContentControlRepository repository = null;
                Schema schema = null;
                ProgressStatusForm progressStatusForm = null;

                if (dataImportContext != null)
                {
                    isQueryEmpty = dataImportContext.IsQueryEmpty;
                    repository = dataImportContext.Repository;
                    schema = dataImportContext.Schema;
                    progressStatusForm = dataImportContext.ProgressStatusForm;
                }

                // Nothing can be mapped without the add-in and a repository.
                if (_smartWordAddin == null || repository == null)
                {
                    return;
                }

                // Drops the stored reference to the finished background thread.
                _bgThread = null;

                // When the query came back empty, the mapping step is skipped and only the
                // progress form is closed below.
                if (!isQueryEmpty)
                {
                    #region Continuing remaining process (making project info ribbon button and XML mapping of controls)

                    if (progressStatusForm != null)
                    {
                        progressStatusForm.UpdateProgress("Creating && setting xml mapping with controls");
                    }

                    try
                    {
                        // Forces a blocking collection of every generation and then waits for
                        // pending finalizers before the document is touched.
                        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                        GC.WaitForPendingFinalizers();

                        #region Condition added to solve the n/w path disconnected issue. need to update the document

                        UpdateDocumentForDataXmlGeneration();

                        #endregion

                        // A fresh business logic object is built for this save, and its GetWordMl
                        // delegate is bound to the helper held by the global ribbon instance.
                        SmartOfficeBusinessLogic smartOfficeBusinessLogic =
                            new SmartOfficeBusinessLogic(_smartWordAddin);
                        smartOfficeBusinessLogic.GetWordMl +=
                            new SmartOfficeBusinessLogic.DlgWordlMlGetter(Globals.Ribbons.SmartOfficeRibbon
                                                                              .SmartOfficeRibbonHelper.GetWordMl);

                        // When KeepControlsBinding is false, this call returns as soon as the
                        // background save starts, so the save may still be running when the
                        // progress form closes.
                        this.SaveXmlForQueryAndGet(smartOfficeBusinessLogic,
                                              schema, repository);

                        // Disposing the data Xml Generation of the process
                        DisposeDataXmlGenerationProcess();
                    }
                    catch (Exception ex)
                    {
                        // A failure in the mapping step is only logged, so the completion message
                        // and the closing of the progress form still run.
                        LoggingHelper.LogException(GetType(), ex);
                    }

                    if (progressStatusForm != null)
                    {
                        progressStatusForm.UpdateProgress("Data import process completed");
                    }

                    #endregion
                }

                if (progressStatusForm != null)
                {
                    // NormalCloseCall is set before Close; ConvertToTextCompleted closes its form
                    // with the same two steps.
                    progressStatusForm.NormalCloseCall = true;
                    progressStatusForm.Close();
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), logOperationStart, "WorkerRunWorkerCompleted");
            }
        }

        /// <summary>
        /// Save the Xml data with the schema
        /// </summary>
        /// <param name="smartOfficeBusinessLogic">SmartOfficeBusinessLogic object</param>
        /// <param name="schema">schema of the currently loaded work item</param>
        /// <param name="repository">Content control Repository</param>
        internal void SaveXmlForQueryAndGet(SmartOfficeBusinessLogic smartOfficeBusinessLogic,
            Schema schema, ContentControlRepository repository)
        {
            try
            {
                // With KeepControlsBinding set, the save runs synchronously on this thread;
                // otherwise it is handed to a BackgroundWorker.
                if (repository.KeepControlsBinding)
                {
                    smartOfficeBusinessLogic.SaveXml(schema, _smartWordAddin, repository,
                        Globals.Ribbons.SmartOfficeRibbon.UseSaveOptimization);
                }
                else
                {
                    // Read on the calling thread before the worker starts; the value travels to
                    // the worker inside the parameter list.
                    bool useSaveOptimization = Globals.Ribbons.SmartOfficeRibbon.UseSaveOptimization;
                    // This flag stays true until worker_SaveXmlCompleted gets the repository back
                    // as the result; if the worker returns early, the result is null and the flag
                    // is never cleared here.
                    repository.SaveXmlInSeperateThread = true;

                    List<BaseContentControl> baseContentControls = repository.BaseContentControls;
                    // The order matters: SaveXmlInSeperateThread reads these by index 0 to 5 and
                    // unboxes index 3 as a bool.
                    List<object> parameters = new List<object>(new object[]
                        {
                            _smartWordAddin, repository, schema, useSaveOptimization, smartOfficeBusinessLogic, baseContentControls
                        });

                    // The completion handler runs on the synchronization context that was current
                    // when RunWorkerAsync was called, which is the UI thread when this runs from a
                    // ribbon command.
                    var worker = new System.ComponentModel.BackgroundWorker();
                    worker.DoWork +=
                           new System.ComponentModel.DoWorkEventHandler(SaveXmlInSeperateThread);

                    worker.RunWorkerCompleted +=
                           new System.ComponentModel.RunWorkerCompletedEventHandler(
                            worker_SaveXmlCompleted);
                    // Returns at once; the caller cannot assume the XML is saved after this method
                    // ends.
                    worker.RunWorkerAsync(parameters);
                }
            }
            catch (Exception ex)
            {
                 LoggingHelper.LogException(GetType(), ex);
            }
        }

        /// <summary>
        /// Method used to save the xml  in seperate thread
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event argument</param>
        public void SaveXmlInSeperateThread(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                // Locking on SaveXmlInProcess serializes runs of this handler, so a second worker
                // waits until the first save has finished.
                lock (SaveXmlInProcess)
                {
                    List<object> parameters = e.Argument as List<object>;

                    // At least six items are needed. With fewer, the handler returns with Result
                    // still null, and worker_SaveXmlCompleted then leaves the repository flag set.
                    if (parameters == null || parameters.Count <= 5)
                    {
                        return;
                    }

                    IWordApplication application = parameters[0] as IWordApplication;
                    ContentControlRepository repository = parameters[1] as ContentControlRepository;
                    // Result is set before the save, so the completion handler still gets the
                    // repository and can lower the flag if SaveXmlForGetAndQuery throws.
                    e.Result = repository;
                    Schema schema = parameters[2] as Schema;
                    // A direct unbox: a non-bool at index 3 throws, and the catch below logs it
                    // with Result already holding the repository.
                    bool useSaveOptimization = (bool)parameters[3];
                    SmartOfficeBusinessLogic smartOfficeBusinessLogic = parameters[4] as SmartOfficeBusinessLogic;
                    List<BaseContentControl> baseContentControlsTemp = parameters[5] as List<BaseContentControl>;

                    // Without a business logic object no save happens, but the repository is still
                    // returned so the flag is cleared.
                    if (smartOfficeBusinessLogic != null)
                    {
                        smartOfficeBusinessLogic.SaveXmlForGetAndQuery(schema, application, repository,
                                                                       baseContentControlsTemp, useSaveOptimization);
                    }

                    e.Result = repository;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed here, so the completed event sees no Error
                // and reading Result there does not throw.
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        /// <summary>
        /// Method invoked when the save xml in thread is completed
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event argument</param>
        private void worker_SaveXmlCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                // A null result, from an early return in the worker, leaves the
                // SaveXmlInSeperateThread flag untouched.
                ContentControlRepository repository = e.Result as ContentControlRepository;

                if (repository != null)
                {
                    // Lowers the flag that SaveXmlForQueryAndGet raised before starting the
                    // worker.
                    repository.SaveXmlInSeperateThread = false;
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        /// <summary>
        /// This method set the xpath for the unmapped controls
        /// </summary>
        /// <param name="repository">The content control repository of the currently loaded schema</param>
        /// <param name="application">The smart word interface object</param>
        private void SetXpathUnMappedControl(IWordApplication application, ContentControlRepository repository)
        {
            try
            {
                // Runs only for OfficeVersion above 14: a value of 14 returns here, while 15 goes
                // on.
                if (application.OfficeVersion <= 14)
                {
                    return;
                }

                // Picks rich text controls that are not mapped, have had XML generated, and carry
                // a non-empty XPath.
                List<BaseContentControl> unMappedControls = repository.BaseContentControls.FindAll(
                    bcc => bcc is EVLENO.Domain.ContentControl.Word.RichTextContentControl && !bcc.IsMapped && bcc.IsXmlGenerated
                           && !string.IsNullOrEmpty(bcc.XPath));

                if (unMappedControls.Count == 0)
                {
                    return;
                }

                Schema schema = repository.EvlenoSchema;

                // Filled with control Id to XPath; Hashtable.Add throws on a duplicate Id, and the
                // inner catch then logs and skips that control.
                Hashtable idXpathMapping = new Hashtable();

                IEnumerable<CustomXMLPart> customXMLParts = application.ActiveDocument.CustomXMLParts.Cast<CustomXMLPart>();
                CustomXMLPart mappedEvlenoXmlPart = null;
                // The loop does not stop at the first match, so if several parts share the schema
                // URI, the last one wins.
                foreach (CustomXMLPart customXMLPart in customXMLParts)
                {
                    if (customXMLPart.NamespaceURI == schema.SchemaUri)
                    {
                        mappedEvlenoXmlPart = customXMLPart;
                    }
                }

                // Each control is handled in its own try, so one failure does not stop the rest.
                foreach (EVLENO.Domain.ContentControl.Word.RichTextContentControl unMappedControl in unMappedControls)
                {
                    try
                    {
                        idXpathMapping.Add(unMappedControl.Id, unMappedControl.XPath);

                        // With no part for the schema, the control is only recorded in the table
                        // and no node is cleared.
                        if (mappedEvlenoXmlPart == null)
                            continue;

                        // The part's namespace manager supplies the prefix the part really uses
                        // for the schema URI.
                        CustomXMLPrefixMappings xmlPrefixMappings = mappedEvlenoXmlPart.NamespaceManager;

                        if (xmlPrefixMappings == null)
                            continue;

                        // mapped evleno xml part namespace prefix
                        string namespacePrefix = xmlPrefixMappings.LookupPrefix(schema.SchemaUri);
                        // The stored XPath uses the literal prefix "ns". Replace changes every
                        // "ns:" prefix in the string into the prefix the part
                        // really uses. For example, with prefix "ns0", "/ns:root/ns:field" becomes
                        // "/ns0:root/ns0:field".
                        string xpath = unMappedControl.XPath;
                        // replace "ns" to real mapped xml part prefix for validation to pass
                        xpath = xpath.Replace("ns:", namespacePrefix + ":");

                        // so that corrupt xml node content is deleted
                        mappedEvlenoXmlPart.SelectSingleNode(xpath).Text = string.Empty;
                    }
                    catch (Exception ex1)
                    {
                        // SelectSingleNode returns null when the rewritten XPath matches nothing,
                        // and setting Text then throws; that failure is logged here and the loop
                        // moves to the next control.
                        LoggingHelper.LogException(typeof(SmartOfficeRibbonHelper), ex1);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        /// <summary>
        /// Removes the teamproject and others
        /// </summary>
        private void RemoveProjectInformationProcess()
        {
            try
            {
                // Uses the existing base panel, or else asks the add-in to create one; if either
                // cast fails, the null check returns.
                SmartPanelUc currentSmartPanel = _smartWordAddin.BaseUc as SmartPanelUc ??
                                                 _smartWordAddin.CreateBasePanelUc() as SmartPanelUc;
                SmartOfficeRibbon ribbon = _smartWordAddin.SmartRibbon as SmartOfficeRibbon;

                if (currentSmartPanel == null || ribbon == null)
                {
                    return;
                }

                ContentControlRepository repository = currentSmartPanel.Repository;
                // This is the same list whose entries lose their SysRef and become new further
                // down.
                List<EVLENO.Domain.ContentControl.Xml.ContentControl> contentControlList =
                                repository.EvlenoProperty.ContentControls;
                // Every control is flagged Dirty, and together with the SysRef reset below, the
                // document keeps no work item links.
                repository.BaseContentControls.ForEach(bcc => bcc.Dirty = true);

                // fix for work items getting disconnected
                currentSmartPanel.CurrentConnection.ProjectInformation = null;
                // The connection string and team GUID are cleared in the property data that
                // EmbedPropertiesXml writes back at the end.
                repository.EvlenoProperty.ConnectionString = string.Empty;
                repository.EvlenoProperty.TeamGuid = string.Empty;
                currentSmartPanel.Repository.DefaultValueFields = null;

                // The connection is dropped only after its ProjectInformation has been nulled
                // above.
                currentSmartPanel.CurrentConnection = null;
                // The indexer looks the control up by its Name and gives null when there is none;
                // disposing it also removes it from the panel.
                Control control = currentSmartPanel.Controls["ProjectUC"];
                if (control != null)
                {
                    control.Dispose();
                }

                foreach (EVLENO.Domain.ContentControl.Xml.ContentControl evlenoContentControl in contentControlList)
                {
                    evlenoContentControl.SysRef = null;
                    evlenoContentControl.IsNew = true;
                }

                if (!_smartWordAddin.IsNormalOrTemplateDocument())
                {
                    ribbon.ResetRemoveTeamProjectRibbonState(false);
                }
                else
                {
                    ribbon.ResetRemoveTeamProjectRibbonState(false);
                }
                // Hides the pattern panel task pane.
                _smartWordAddin.PatternPanelTaskPane.Visible = false;

                SmartOfficeBusinessLogic smartOfficeBusinessLogic = new SmartOfficeBusinessLogic(
                    _smartWordAddin, _smartWordAddin.PropertyXmlNamespace);
                // Runs last so the embedded property XML holds the cleared connection data and the
                // reset SysRef and IsNew values.
                smartOfficeBusinessLogic.EmbedPropertiesXml(repository, _smartWordAddin.ActiveDocument);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        /// <summary>
        /// This method shows the ControlPropUc as a task pane control
        /// </summary>
        /// <param name="smartPanelUc">The smart panel UC object</param>
        /// <param name="controlPropUc">The Control UI object</param>
        private void ShowControlPropUc(SmartPanelUc smartPanelUc, UserControl controlPropUc)
        {
            Control.ControlCollection controlCollection = smartPanelUc.Controls;

            // Matches the exact type only, so a subclass of ControlPropUc is not found.
            Control webBrowserUcControl = (from Control contr in controlCollection
                                           where contr.GetType() == typeof(ControlPropUc)
                                           select contr).FirstOrDefault();

            // Show Only the ControlPropUc
            if (webBrowserUcControl != null && !webBrowserUcControl.Visible)
            {
                // An existing hidden ControlPropUc is shown again without adding the passed
                // control. In every other case, including an existing one that is already visible,
                // the else branch hides all controls and adds the passed one.
                webBrowserUcControl.Visible = true;
                webBrowserUcControl.BringToFront();
            }
            else
            {
                // hide other control and show the current one
                foreach (Control control in controlCollection)
                {
                    // Every current child is hidden and pushed back before the passed control is
                    // shown.
                    control.Visible = false;
                    control.SendToBack();
                }

                controlPropUc.Visible = true;
                controlPropUc.BringToFront();

                // The control is added after it is made visible and brought to front, then it is
                // docked to fill the panel.
                controlCollection.Add(controlPropUc);

                // Task panel extender does not expand
                controlPropUc.Dock = DockStyle.Fill;
            }
        }

        /// <summary>
        /// This method shows the WebbrowserUc as a task pane control
        /// </summary>
        /// <param name="smartPanelUc">The smart panel UC object</param>
        /// <param name="webBrowserUc">The webbrowser UC object</param>
        private void ShowBrowserUc(SmartPanelUc smartPanelUc, UserControl webBrowserUc)
        {
            // Same steps as ShowControlPropUc, here for an exact WebBrowserUC match.
            Control.ControlCollection controlCollection = smartPanelUc.Controls;

            Control webBrowserUcControl = (from Control contr in controlCollection
                                           where contr.GetType() == typeof(WebBrowserUC)
                                           select contr).FirstOrDefault();

            // Show Only the Webbrowser Uc
            if (webBrowserUcControl != null && !webBrowserUcControl.Visible)
            {
                // A hidden existing browser control is reused; otherwise the else branch hides all
                // children and adds webBrowserUc.
                webBrowserUcControl.Visible = true;
                webBrowserUcControl.BringToFront();
            }
            else
            {
                // hide other control and show the current one
                foreach (Control control in controlCollection)
                {
                    control.Visible = false;
                    control.SendToBack();
                }

                webBrowserUc.Visible = true;
                webBrowserUc.BringToFront();

                controlCollection.Add(webBrowserUc);

                // Task panel extender does not expand
                webBrowserUc.Dock = DockStyle.Fill;
            }
        }

        /// <summary>
        /// This method is used to show the new controls
        /// </summary>
        /// <param name="controlType">The control type</param>
        /// <param name="uc">UC object</param>
        /// <param name="foundControl">out parameter</param>
        private bool ShowControlNew(Type controlType, SmartPanelUc uc, out Control foundControl)
        {
            LoggingHelper.LogDebug(GetType(), "ShowControlNew(" + typeof(QueryUC) + ", smartPanelUc, out reqControl);");
            Control.ControlCollection controlCollection = uc.Controls;
            // Records each child and whether it matched, so BringToFront and SendToBack run after
            // the scan. Those calls change child indexes, which would upset the indexed for loop.
            Dictionary<Control, bool> controlDictionary = new Dictionary<Control, bool>();
            foundControl = null;
            bool foundControlTaskAddIn = false;

            LoggingHelper.LogDebug(GetType(), "for (int i = 0; i < controlCollection.Count; i++)");

            for (int i = 0; i < controlCollection.Count; i++)
            {
                LoggingHelper.LogDebug(GetType(), String.Format("Control control = controlCollection[{0}];", i));
                Control control = controlCollection[i];
                try
                {
                    // A control matches if its own type or its direct base type equals
                    // controlType; a type two levels below controlType does not match.
                    foundControlTaskAddIn = control.GetType() == controlType ||
                                            control.GetType().BaseType == controlType;
                }
                catch
                {
                }

                // hide all controls
                control.Visible = foundControlTaskAddIn;

                // When several children match, foundControl ends up as the last one in collection
                // order.
                if (foundControlTaskAddIn)
                {
                    // Each child appears once in the collection, so Add does not meet a duplicate
                    // key.
                    controlDictionary.Add(control, true);
                    foundControl = control;
                }
                else
                {
                    controlDictionary.Add(control, false);
                }
            }

            LoggingHelper.LogDebug(GetType(), "foreach (KeyValuePair<Control, bool> keyValuePair in controlDictionary)");
            foreach (KeyValuePair<Control, bool> keyValuePair in controlDictionary)
            {
                Control value = keyValuePair.Key;
                if (keyValuePair.Value)
                {
                    value.BringToFront();
                }
                else
                {
                    value.SendToBack();
                }
            }

            LoggingHelper.LogDebug(GetType(), "if (foundControl != null && !(foundControl is PropertyUc))");
            // A match that is a PropertyUc returns false even though foundControl is set through
            // the out parameter. Any other match shows the pattern pane and returns true.
            if (foundControl != null && !(foundControl is PropertyUc))
            {
                _smartWordAddin.PatternPanelTaskPane.Visible = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// This method checks the workItem Id by using the content control
        /// </summary>
        /// <param name="baseContentControl">The base content control object</param>
        /// <returns>returns the Id of the work item</returns>
        private int CheckWorkItemId(BaseContentControl baseContentControl)
        {
            // Returns the first SysRef Id as an int. For example, Id "123" gives 123, while "abc"
            // fails TryParse and gives 0. A null control or no SysRef also gives 0.
            if (baseContentControl != null)
            {
                EVLENO.Domain.ContentControl.Xml.SysRef workItemIdSysRef = baseContentControl.MetaInfo.SysRef.FirstOrDefault();
                if (workItemIdSysRef != null)
                {
                    int workItemId;
                    int.TryParse(workItemIdSysRef.Id, out workItemId);

                    return workItemId;
                }
            }

            return 0;
        }

        /// <summary>
        /// Leaves the content control focus.
        /// </summary>
        /// <param name="repository">The content control repository object.</param>
        private void LeaveContentControlFocus(ContentControlRepository repository)
        {
            // Finds the control whose range contains the current selection; null means the caret
            // is already outside every control.
            BaseContentControl currentBaseContentControl =
                repository.RangeInsideControl(_smartWordAddin.Application.Selection.Range);

            if (currentBaseContentControl == null)
            {
                return;
            }

            // Collapses the selection just past the control. For example, EndRange 120 gives
            // SetRange(121, 121).
            int caretIndex = currentBaseContentControl.EndRange + 1;
            _smartWordAddin.Application.Selection.SetRange(caretIndex, caretIndex);

            // DoEvents processes pending window messages so the selection change takes effect
            // before the caller goes on.
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// This method makes the track changes as off
        /// </summary>
        /// <returns> retuen true if trackchanges is off, else returns false</returns>
        private bool ValidateTrackChanges(bool acceptAll = false)
        {
            // With tracking already off, no prompt is shown and the method returns true.
            if (_smartWordAddin.ActiveDocument.TrackRevisions)
            {
                // Answering No returns false and leaves tracking on and every revision untouched.
                if (MessageBox.Show(
                    TrackChangesRefreshMessage,
                    _smartWordAddin.MessageTitle,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button1) == DialogResult.No)
                {
                    return false;
                }
                // Revisions are accepted only when acceptAll is true; a failure is logged and
                // tracking is still turned off below.
                if (acceptAll)
                {
                    try
                    {
                        _smartWordAddin.ActiveDocument.Revisions.AcceptAll();
                        foreach (Microsoft.Office.Interop.Word.Revision revi in _smartWordAddin.ActiveDocument.Revisions)
                        {
                            revi.Accept();

                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingHelper.LogException(GetType(), ex);
                    }
                }
                // Tracking is turned off after the user agreed, whether or not revisions were
                // accepted.
                _smartWordAddin.ActiveDocument.TrackRevisions = false;
            }
            return true;
        }

        /// <summary>
        /// This method closes the progress bar
        /// </summary>
        /// <param name="progressBar">reference to the progress bar</param>
        private void ConvertToTextCompleted(object progressBar)
        {
            // Takes an object so it can be used as a callback; an argument that is not a
            // ConvertToTextImportContext does nothing.
            try
            {
                ConvertToTextImportContext convertToTextImportContext = progressBar as ConvertToTextImportContext;

                if (convertToTextImportContext != null)
                {
                    ProgressStatusForm progressStatusForm = convertToTextImportContext.ProgressStatusForm as ProgressStatusForm;

                    if (progressStatusForm != null)
                    {
                        progressStatusForm.NormalCloseCall = true;
                        progressStatusForm.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        /// <summary>
        /// To process the new work item operation
        /// </summary>
        /// <param name="ribbonControl">The ribbonControl</param>
        /// <param name="smartPanelUc">The UC object</param>
        private void NewWorkItemProcess(RibbonControl ribbonControl, SmartPanelUc smartPanelUc)
        {
            try
            {
                // The ribbon control's Tag carries the work item type; a missing or empty Tag ends
                // the command.
                string workItemType = ribbonControl.Tag as string;
                if (string.IsNullOrEmpty(workItemType))
                {
                    return;
                }

                SmartPanelUc baseSmartPanelUc = _smartWordAddin.BaseUc as SmartPanelUc;

                // SetControlStateBeforeDialog runs once per base panel, tracked by
                // IsOneTimeExecuted.
                if (baseSmartPanelUc != null && !baseSmartPanelUc.IsOneTimeExecuted)
                {
                    Globals.ThisAddIn.SetControlStateBeforeDialog();
                    baseSmartPanelUc.IsOneTimeExecuted = true;
                }

                WorkItemFormUC workItemFormUC = TFSObjectFactory.CreateWorkItemFormUCObject();

                ((Control) workItemFormUC).Dock = DockStyle.Fill;
                workItemFormUC.CreateNew(smartPanelUc.CurrentConnection, workItemType);

                // Equal minimum and maximum sizes fix the dialog at 1000 by 630. With no control
                // box, it closes through the form's Cancel and Save events or its accept and
                // cancel buttons.
                Form hostForm = new Form
                    {
                        ShowIcon = false,
                        StartPosition = FormStartPosition.CenterScreen,
                        MaximumSize = new Size(1000, 630),
                        MinimumSize = new Size(1000, 630),
                        Text = workItemType,
                        AcceptButton = workItemFormUC.AcceptButton,
                        CancelButton = workItemFormUC.CancelButton,
                        FormBorderStyle = FormBorderStyle.FixedDialog,
                        ControlBox = false
                    };

                // The form's Cancel event closes the host form directly.
                workItemFormUC.Cancel += new WorkItemFormUC.CancelEventHandler(hostForm.Close);
                // On Save, the form's text is copied to the window title before the host form
                // closes.
                workItemFormUC.Save += delegate
                    {
                        hostForm.Text = ((Control) workItemFormUC).Text;
                        hostForm.Close();
                    };
                hostForm.Controls.Add((Control) workItemFormUC);
                hostForm.AutoSize = true;
                // ShowDialog blocks until one of the handlers above closes the form; any exception
                // in this method is swallowed.
                hostForm.ShowDialog();
            }
            catch
            {
            }
        }

        /// <summary>
        /// For Processing the Work item validation
        /// </summary>
        /// <param name="smartPanelUc">The UC object</param>
        private void WorkItemValidationProcess(SmartPanelUc smartPanelUc)
        {
            try
            {
                // The connection is opened before anything is read from the selected team project.
                smartPanelUc.CurrentConnection.OpenExistingConnection();

                // TfsProcessStart is raised only around CreateDataXmlForPublish and lowered right
                // after it.
                smartPanelUc.Repository.TfsProcessStart = true;

                ThisAddIn addinBase = _smartWordAddin as ThisAddIn;
                if (addinBase == null)
                {
                    return;
                }

                // CreateDataXmlForPublish fills idMapping, which is later paired with the data
                // document in DocumentData.
                Hashtable idMapping = new Hashtable();
                List<BaseContentControl> baseContentControls = new List<BaseContentControl>();
                SmartOfficeBusinessLogic smartOfficeBusinessLogic =
                    new SmartOfficeBusinessLogic(_smartWordAddin, Globals.ThisAddIn.PropertyXmlNamespace);

                XDocument dataDocument = smartOfficeBusinessLogic.CreateDataXmlForPublish(
                    idMapping, smartPanelUc.Schema, smartPanelUc.Repository,
                    addinBase.PropertyXmlNamespace, addinBase, null, out baseContentControls);

                smartPanelUc.Repository.TfsProcessStart = false;

                // Without a data document there is nothing to validate.
                if (dataDocument == null)
                {
                    return;
                }

                try
                {
                    // Saves only when the document has unsaved changes; a save failure is logged
                    // and validation still goes on.
                    if (!addinBase.ActiveDocument.Saved)
                    {
                        smartOfficeBusinessLogic.SaveXml(smartPanelUc.Schema, _smartWordAddin,
                            smartPanelUc.Repository,
                            Globals.Ribbons.SmartOfficeRibbon.UseSaveOptimization);
                    }
                }
                catch (System.Exception ex)
                {
                    LoggingHelper.LogException(GetType(), ex);
                }
                catch
                {
                }

                // GetSysRef returns the XML content controls that carry SysRef entries for the
                // controls used in the data XML.
                List<EVLENO.Domain.ContentControl.Xml.ContentControl> sysRefContentControls
                    = smartOfficeBusinessLogic.GetSysRef(
                        smartPanelUc.Repository, baseContentControls);

                List<DataReference> dataReferences = new List<DataReference>();
                if (sysRefContentControls != null
                    && sysRefContentControls.Count != 0)
                {
                    // Groups controls by their sequence of SysRef Ids, so controls whose Id
                    // sequences SequenceKeyComparer treats as equal share one group.
                    var contentControls =
                        sysRefContentControls.GroupBy(
                            obj => (from sysRef in obj.SysRef select sysRef.Id),
                            new SmartOfficeBusinessLogic.SequenceKeyComparer<string>()).Distinct();

                    smartOfficeBusinessLogic.CreateDataReferences(
                        contentControls, dataReferences, null);
                }
                // WorkItemValidation fills this list with the elements that failed.
                List<XElement> invalidElement = new List<XElement>();

                DocumentData documentData = new DocumentData(dataDocument, idMapping);
                // True shows the valid message; false moves the selection to the first invalid
                // field that maps to a control.
                if (smartPanelUc.CurrentConnection.SelectedTeamProject
                    .WorkItemValidation(documentData,
                      Globals.ThisAddIn.EnableHierarchy, dataReferences, invalidElement))
                {
                    MessageBox.Show(ValidWorkitems, _smartWordAddin.MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    // ToList gives a separate list for the search in HandleInvalidFields.
                    List<BaseContentControl> baseContentControlRepo = smartPanelUc.Repository.BaseContentControls.ToList();
                    HandleInvalidFields(invalidElement, baseContentControlRepo);
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        /// <summary>
        /// Method to select the content control for the unmapped fields
        /// </summary>
        /// <param name="invalidElement">The invalid xelement list</param>
        /// <param name="baseContentControls">The content control list</param>
        private void HandleInvalidFields(List<XElement> invalidElement, List<BaseContentControl> baseContentControls)
        {
            foreach (XElement unMappedField in invalidElement)
            {
                // Matching is by exact string equality between the element's absolute XPath and a
                // control's XPath.
                string absoluteXPath = XmlUtility.GetAbsoluteXPath(unMappedField);
                BaseContentControl baseContentControl = baseContentControls
                    .Find(bcc => bcc.XPath == absoluteXPath);

                if (baseContentControl != null)
                {
                    try
                    {
                        // Both range ends take StartRange, so the selection is collapsed at the
                        // start of the control.
                        object rangeStart = baseContentControl.StartRange;
                        object rangeEnd = baseContentControl.StartRange;
                        _smartWordAddin.ActiveDocument.Range(ref rangeStart,
                            ref rangeEnd).Select();
                        // Stops after the first field that was selected. If selecting throws, the
                        // loop tries the next invalid element.
                        return;
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
