/*
 * Handles ribbon commands for a Word add-in: showing the data-mapping panel, opening the connected
 * team project in web access, inserting a dynamic template at the cursor, indenting and outdenting
 * content controls, starting work item creation and validation, showing help, and updating the
 * schema from the process template. Most handlers take the SmartPanelUc from the add-in's BaseUc,
 * or create one with CreateBasePanelUc, and stop when none results. Shared state lives on the
 * panel and its Repository: flags such as CreateFromRibbon, IndentOutdentProcess,
 * KeepDefaultValues and IgnoreOnEnterEvent, and a recording window opened by RecordNewControls and
 * closed by TerminateRecordingControls. Handlers set these before editing the document and clear
 * them again in finally blocks. Most handlers catch and log exceptions through LoggingHelper
 * instead of rethrowing them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.BusinessLogic;
using SmartOffice.Word.TemplateLibrary;
using TalleFen.Forms;
using TalleFen.UC;
using EVLENO.BaseWordAddIn;
using EVLENO.BaseWordAddIn.UC;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using EVLENO.XSD;
using JaltaNix.Word.TemplateLibrary;
using Utility = EVLENO.Utility;

namespace TalleFen
{
    public partial class SmartOfficeRibbonHelper
    {
        /// <summary>
        /// Loads the document's content-control data into the mapping panel and shows it in the
        /// pattern task pane. When DocumentDataRefresh is true, only an existing property panel is
        /// reloaded and nothing is brought to the front.
        /// </summary>
        internal void ShowDataPanelUc(BasePanelUc basePanelUc, bool DocumentDataRefresh)
        {
            if (basePanelUc == null)
            {
                return;
            }

            // Only a SmartPanelUc has the Repository and Schema used below; any other panel type
            // makes the call return quietly.
            var smartPanelUc = basePanelUc as SmartPanelUc;
            if (smartPanelUc == null) return;

            // This id is closed by TelemeteryLogOperationEnd at the bottom with the Mapping
            // operation.
            long operationId = LoggingHelper.TelemeteryLogOperationStart();

            var thisAddIn = _smartWordAddin as ThisAddIn;
            

            // This clears the panel's property, not the parameter of the same name; the branches
            // below test the parameter.
            smartPanelUc.DocumentDataRefresh = false;
            Control reqControl;
            // When ShowControlNew returns true the method ends here. Otherwise reqControl holds
            // whatever PropertyUc it found, possibly none.
            var showControl = ShowControlNew(typeof (PropertyUc), smartPanelUc, out reqControl);
            if (showControl)
            {
                return;
            }

            var propertyUc = reqControl as PropertyUc;

            // A new property panel is created only when none exists and this is not a refresh.
            // Every other case, including a refresh with no panel, goes to the else branch, whose
            // null-conditional calls do nothing when propertyUc is null.
            if (propertyUc == null && !DocumentDataRefresh)
            {
                if (thisAddIn != null)
                {
                    propertyUc = thisAddIn.CreateDataPanel();
                    smartPanelUc.Controls.Add(propertyUc);
                }
            }
            else
            {
                // Kill Thread First
                var objMapUc = propertyUc?.MappingUc;
                objMapUc?.KillThread();
            }


            // Reached with null on a refresh that found no panel, or when the add-in is not a
            // ThisAddIn; nothing is shown then.
            if (propertyUc == null)
            {
                return;
            }

            var mappingUc = propertyUc.MappingUc;
            // Without the pattern task pane there is nowhere to display the panel, so the method
            // stops.
            var dataPanel = _smartWordAddin.PatternPanelTaskPane;
            if (dataPanel == null) return;

            if (mappingUc != null)
            {
                // The mapping control gets the add-in and the current repository before the data
                // XML is built and loaded into it.
                mappingUc.WordApplication = _smartWordAddin;
                mappingUc.RepositoryUpdated(smartPanelUc.Repository);
                var smartWordBusinessLogic = new SmartOfficeBusinessLogic(_smartWordAddin);

                // The GetWordMl handler is subscribed before CreateDataXml is called on this
                // freshly created business-logic object.
                smartWordBusinessLogic.GetWordMl += GetWordMl;

                // Builds the data XML from all base content controls of the repository, the panel
                // schema and the add-in's property namespace, passing an empty Hashtable and
                // false.
                var xmlDocument = smartWordBusinessLogic.CreateDataXml(smartPanelUc.Repository.BaseContentControls,
                    _smartWordAddin, smartPanelUc.Schema, smartPanelUc.Repository, new Hashtable(),
                    Globals.ThisAddIn.PropertyXmlNamespace, false);

                mappingUc.LoadDataXml(xmlDocument, smartPanelUc.Schema);
                // If the mapping control rejects the XML, the pane is hidden and the panel is not
                // shown.
                if (!mappingUc.IsDataXmlLoaded)
                {
                    if (dataPanel.Visible)
                    {
                        dataPanel.Visible = false;
                    }
                    return;
                }
            }

            // Only a non-refresh call brings the property panel forward, fills the pane and makes
            // the pane visible.
            if (!DocumentDataRefresh)
            {
                propertyUc.Visible = true;
                propertyUc.BringToFront();
                propertyUc.Dock = DockStyle.Fill;
                dataPanel.Visible = true;
            }


            // Empty property and metric dictionaries: the end entry carries no extra data.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            Dictionary<string, double> dictd = new Dictionary<string, double>();

            LoggingHelper.TelemeteryLogOperationEnd(operationId, Utility.SmartWordOperations.Mapping, dict, dictd);
        }

        /// <summary>
        /// Opens the selected team project in web access for the work item id chosen by
        /// CheckWorkItemId.
        /// </summary>
        public void OpenInWeb()
        {
            try
            {
                var smartPanelUc = _smartWordAddin.BaseUc as SmartPanelUc ?? _smartWordAddin.CreateBasePanelUc() as SmartPanelUc;
                if (smartPanelUc != null)
                {
                    // The stored connection is reopened first, and the web page is opened only
                    // when its state is Connected.
                    smartPanelUc.CurrentConnection.OpenExistingConnection();

                    var connectionInfo = smartPanelUc.CurrentConnection;
                    if (connectionInfo != null && connectionInfo.State == ConnectionState.Connected)
                    {
                        var workItemId = CheckWorkItemId(smartPanelUc);

                        smartPanelUc.CurrentConnection.SelectedTeamProject.OpenInWebAccess(workItemId);
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures are only logged; the user sees no message.
                LoggingHelper.LogException(GetType(), exception);
            }
        }
        /// <summary>
        /// Applies the DynamicTemplate stored in the clicked ribbon button's Tag at the current
        /// selection, then moves the cursor just past the inserted content.
        /// </summary>
        public void InsertSmartPart(object sender)
        {
            var smartPanelUc = _smartWordAddin.BaseUc as SmartPanelUc ?? _smartWordAddin.CreateBasePanelUc() as SmartPanelUc;
            if (smartPanelUc == null) return;
            var ribbon = _smartWordAddin.SmartRibbon;
            // A true result means the selection must not receive a smart part, so nothing is
            // inserted.
            if (ValidateSelectionRange()) return;

            long operationId = LoggingHelper.TelemeteryLogOperationStart();

            // Both split buttons and plain buttons are accepted; anything else skips the insert.
            var splitButton = sender as RibbonSplitButton as RibbonControl ?? sender as RibbonButton;

            if (splitButton != null)
            {
                try
                {
                    var iDynamicTemplate = splitButton.Tag as DynamicTemplate;
                    if (iDynamicTemplate != null)
                    {
                        // These repository flags and the recording window are set before Apply,
                        // and the recorded controls are read back with CachedControls after it.
                        smartPanelUc.Repository.CreateFromRibbon = true;
                        smartPanelUc.Repository.CachedRange = (int) Utility.RepositoryMaintain.RibbonButton;
                        smartPanelUc.Repository.RecordNewControls(true);

                        // StartUndoRecord reports whether an undo record was opened; the normal
                        // path closes it only when flag is true.
                        bool flag = TemplateUtility.StartUndoRecord(_smartWordAddin, "SmartPart");
                        iDynamicTemplate.Apply(false, null);

                        var controls = smartPanelUc.Repository.CachedControls();
                        GroupManager.SetGroupId(controls);
                        // Each recorded control that has MetaInfo is marked new; controls without
                        // MetaInfo are left alone.
                        controls.ForEach(
                            cc =>
                            {
                                if (cc.MetaInfo != null)
                                    cc.MetaInfo.IsNew = true;
                            });


                        iDynamicTemplate.SetParentForChildTemplate(smartPanelUc.Repository, iDynamicTemplate);
                        
                        smartPanelUc.Repository.KeepDefaultValues = iDynamicTemplate.KeepDefaultValues;
                        
                        // The last recorded control that is not a hidden field decides where the
                        // cursor goes; if there is none, the cursor stays where Apply left it.
                        var baseContentControl =
                            controls.FindAll(bcc => bcc.IsHiddenField == false).LastOrDefault();
                        
                        if (baseContentControl != null && smartPanelUc.Repository.CreateFromRibbon)
                        {
                            int end = 0;
                            // When the control's range holds a table, the later of the table end
                            // and the control end is used. Example: control ends at 200 and table
                            // at 240 gives end 241; a table ending at 180 gives 201. Word
                            // collections are 1-based, hence Tables[1].
                            if (baseContentControl.Control != null && baseContentControl.Control.Range.Tables.Count > 0)
                            {
                                try
                                {
                                    Table tbl = baseContentControl.Control.Range.Tables[1];
                                    if (tbl != null)
                                    {
                                        if (tbl.Range.End > baseContentControl.Control.Range.End)
                                        {
                                            end = tbl.Range.End + 1;
                                        }
                                        else
                                        {
                                            end = baseContentControl.Control.Range.End + 1;
                                        }
                                    }

                                }
                                catch
                                {
                                    //do nothing
                                }

                            }
                            else
                            {
                                if (baseContentControl.Control != null) end = baseContentControl.Control.Range.End + 1;
                            }
                            // Collapses the selection to a single point at end.
                            if (baseContentControl.Control != null) baseContentControl.Control.Application.Selection.SetRange(end, end);
                        }
                        ribbon.ResetRecentAddedControls(smartPanelUc);
                        // KeepDefaultValues applies only during this insert and is reset
                        // afterwards.
                        smartPanelUc.Repository.KeepDefaultValues = false;

                        if (flag)
                        {
                            TemplateUtility.EndUndoRecord(_smartWordAddin);
                        }
                        
                        
                        smartPanelUc.Repository.CreateFromRibbon = false;
                    }
                }
                catch (Exception exception)
                {
                    // On failure the flag is cleared, the error logged and the undo record closed
                    // without checking flag.
                    smartPanelUc.Repository.CreateFromRibbon = false;
                    LoggingHelper.LogException(GetType(), exception);
                    TemplateUtility.EndUndoRecord(_smartWordAddin);
                }
                finally
                {
                    // Runs on every path: clears CreateFromRibbon again, closes the recording
                    // window and ends the SmartpartInsert telemetry.
                    smartPanelUc.Repository.CreateFromRibbon = false;
                    smartPanelUc.Repository.TerminateRecordingControls();
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    Dictionary<string, double> dictd = new Dictionary<string, double>();
                    LoggingHelper.TelemeteryLogOperationEnd(operationId, Utility.SmartWordOperations.SmartpartInsert, dict, dictd);
                }
            }
        }

        /// <summary>
        /// Returns true when the selection is unusable: it lies in a header or footer, is inside a
        /// content control, or contains content controls. Only the header/footer case shows a
        /// message.
        /// </summary>
        private bool ValidateSelectionRange()
        {
            try
            {
                var range = _smartWordAddin.ActiveDocument.Application.Selection.Range;
                if (HeaderFooterValidation(range))
                {
                    MessageBox.Show(@"Invalid Range", _smartWordAddin.MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return true;
                }
                if (DocumentUtility.IsInputInsideControl(range))
                {
                    return true;
                }
                if (range.ContentControls.Count > 0)
                {
                    return true;
                }

                return false;
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// Shows the information-structure tree in the SmartPanelUc hosted by the pattern task
        /// pane, making the pane visible if it is hidden. The debug lines log the statement that
        /// follows each of them.
        /// </summary>
        public void ShowProcessTemplateProcess()
        {
            var operationId = LoggingHelper.LogOperationStart(GetType(), "ShowProcessTemplateProcess");
            var thisAddIn = _smartWordAddin;
            // This panel is used only for the null check; the work below uses the control hosted
            // by PatternPanelTaskPane.
            var smartPanelUc = thisAddIn.BaseUc as SmartPanelUc ?? thisAddIn.CreateBasePanelUc() as SmartPanelUc;
            LoggingHelper.LogDebug(GetType(), "if (smartPanelUc == null) return;");
            if (smartPanelUc == null)
                return;
            LoggingHelper.LogDebug(GetType(), "if (thisAddIn.PatternPanelTaskPane != null)");
            if (thisAddIn.PatternPanelTaskPane != null)
            {
                var patternPanelTaskPane = thisAddIn.PatternPanelTaskPane;
                var projectPropUc = patternPanelTaskPane.Control as SmartPanelUc;

                LoggingHelper.LogDebug(GetType(), "if (projectPropUc != null)");
                if (projectPropUc != null)
                {
                    LoggingHelper.LogDebug(GetType(), "bool showControl = ShowControlNew(typeof (InformationStructureUc), projectPropUc, out reqControl);");
                    Control reqControl;
                    var showControl = ShowControlNew(typeof(InformationStructureUc), projectPropUc, out reqControl);
                    LoggingHelper.LogDebug(GetType(), "if (showControl)");
                    // On true, reqControl is treated as the InformationStructureUc and its tree
                    // view is shown on top, filling the panel.
                    if (showControl)
                    {
                        LoggingHelper.LogDebug(GetType(), "reqControl.Dock = DockStyle.Fill;");
                        reqControl.Dock = DockStyle.Fill;
                        LoggingHelper.LogDebug(GetType(), "var infoStrucUC = reqControl as InformationStructureUc;");
                        var infoStrucUC = reqControl as InformationStructureUc;
                        LoggingHelper.LogDebug(GetType(), "infoStrucUC.TreeViewControl.Visible = true;");
                        infoStrucUC.TreeViewControl.Visible = true;
                        LoggingHelper.LogDebug(GetType(), "infoStrucUC.TreeViewControl.BringToFront();");

                        infoStrucUC.TreeViewControl.BringToFront();
                    }
                }

                if (!patternPanelTaskPane.Visible)
                {
                    LoggingHelper.LogDebug(GetType(), "patternPanelTaskPane.Visible = true;");
                    patternPanelTaskPane.Visible = true;
                }
                // The operation end is logged only when the pattern task pane exists.
                LoggingHelper.LogOperationEnd(GetType(), operationId, "ShowProcessTemplateProcess"); 
            }
        }

        /// <summary>
        /// Indents the selected content through HierarchyCreationBusinessLogic and restores the
        /// user's selection afterwards.
        /// </summary>
        public void Indent()
        {
            try
            {
                var thisAddIn = _smartWordAddin;
                // Screen updating is off during the restructuring; it is turned back on after
                // PerformIndent and again in finally.
                thisAddIn.Application.ScreenUpdating = false;
                var range = Globals.ThisAddIn.Application.Selection.Range;
                // The selection bounds are captured before the edit so the same character
                // positions can be selected again afterwards.
                var startPosition = thisAddIn.Application.Selection.Start;
                var endPosition = thisAddIn.Application.Selection.End;

                var basePanelUc = Globals.ThisAddIn.BaseUc ?? Globals.ThisAddIn.CreateBasePanelUc();
                var smartPanelUc = basePanelUc as SmartPanelUc;
                if (smartPanelUc == null)
                {
                    return;
                }
                // These flags are set before PerformIndent and cleared afterwards. The finally
                // block always clears IndentOutdentProcess and IgnoreOnEnterEvent and restores
                // ScreenUpdating.
                smartPanelUc.Repository.IndentOutdentProcess = true;
                smartPanelUc.IgnoreOnEnterEvent = true;
                var hierarchyCreationBusiness = new HierarchyCreationBusinessLogic(basePanelUc.Repository,_smartWordAddin);
                // New controls created during PerformIndent are recorded between these two calls.
                smartPanelUc.Repository.RecordNewControls();
                hierarchyCreationBusiness.PerformIndent(range, true);
                smartPanelUc.Repository.TerminateRecordingControls();
                thisAddIn.Application.ScreenUpdating = true;
                smartPanelUc.IgnoreOnEnterEvent = false;
                try
                {
                    // Selects the point after the old end first and then the original range. Each
                    // Select has its own empty catch, so a position that no longer lies in the
                    // document is ignored.
                    thisAddIn.Application.ActiveDocument.Range(endPosition + 1, endPosition + 1).Select();
                }
                catch
                {
                }

                try
                {
                    thisAddIn.Application.ActiveDocument.Range(startPosition, endPosition).Select();
                }
                catch
                {
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
            finally
            {
                _smartWordAddin.Application.ScreenUpdating = true;
                // The panel is fetched again here, which can create one through CreateBasePanelUc,
                // so the flags are cleared on every exit path.
                var smartPanel = (Globals.ThisAddIn.BaseUc ?? Globals.ThisAddIn.CreateBasePanelUc()) as SmartPanelUc;
                if (smartPanel != null)
                {
                    smartPanel.IgnoreOnEnterEvent = false;
                    smartPanel.Repository.IndentOutdentProcess = false;
                }
            }

        }

        /// <summary>
        /// Outdents the selected content like Indent does. There is no catch, so an exception
        /// reaches the caller after the finally block restores screen updating and clears the
        /// flags.
        /// </summary>
        public void Outdent()
        {
            try
            {
                var thisAddIn = _smartWordAddin;
                thisAddIn.Application.ScreenUpdating = false;
                var range = Globals.ThisAddIn.Application.Selection.Range;
                var startPosition = thisAddIn.Application.Selection.Start;
                var endPosition = thisAddIn.Application.Selection.End;
                var basePanelUc = Globals.ThisAddIn.BaseUc ?? Globals.ThisAddIn.CreateBasePanelUc();
                var smartPanelUc = basePanelUc as SmartPanelUc;
                if (smartPanelUc != null)
                {
                    smartPanelUc.IgnoreOnEnterEvent = true;
                }
                // The business object is built from the base panel's repository even when it is
                // not a SmartPanelUc. PerformOutdent runs only in the SmartPanelUc branch below.
                var hierarchyCreationBusiness = new HierarchyCreationBusinessLogic(basePanelUc.Repository,_smartWordAddin);
                
                if (smartPanelUc != null)
                {
                    smartPanelUc.Repository.IndentOutdentProcess = true;
                    smartPanelUc.Repository.RecordNewControls();
                    hierarchyCreationBusiness.PerformOutdent(range, true);
                    smartPanelUc.Repository.TerminateRecordingControls();
                    smartPanelUc.IgnoreOnEnterEvent = false;    
                    try
                    {
                        // Selection is restored as in Indent, with each attempt's failure ignored.
                        thisAddIn.Application.ActiveDocument.Range(endPosition + 1, endPosition + 1).Select();
                    }
                    catch
                    {
                    }

                    try
                    {
                        thisAddIn.Application.ActiveDocument.Range(startPosition, endPosition).Select();
                    }
                    catch
                    {
                    }
                }
            }
            finally
            {
                _smartWordAddin.Application.ScreenUpdating = true;

                var smartPanel = (Globals.ThisAddIn.BaseUc ?? Globals.ThisAddIn.CreateBasePanelUc()) as SmartPanelUc;
                if (smartPanel != null)
                {
                    smartPanel.IgnoreOnEnterEvent = false;
                    smartPanel.Repository.IndentOutdentProcess = false;
                }
            }
        }

        /// <summary>
        /// Starts work item creation from the clicked ribbon control, provided the panel has a
        /// current connection.
        /// </summary>
        public void NewWorkItemClick(object sender)
        {
            try
            {
                var smartPanelUc = _smartWordAddin.BaseUc as SmartPanelUc ?? _smartWordAddin.CreateBasePanelUc() as SmartPanelUc;
                
                if (smartPanelUc == null || smartPanelUc.CurrentConnection == null)
                {
                    return;
                }
                var splitButton = sender as RibbonSplitButton as RibbonControl ?? sender as RibbonButton;
                if (splitButton != null)
                {
                    try
                    {
                        // Errors from NewWorkItemProcess are logged here; the outer catch covers
                        // failures while getting the panel.
                        NewWorkItemProcess(splitButton, smartPanelUc);
                    }
                    catch (Exception inner)
                    {
                        LoggingHelper.LogException(GetType(), inner);
                    }
                   
                }
            }
            catch (Exception outer)
            {
                LoggingHelper.LogException(GetType(), outer);
            }
        }

        /// <summary>
        /// Runs work item validation when a connection exists and the repository holds at least one
        /// content control not marked Deleted.
        /// </summary>
        public void ValidateWorkItem()
        {
            try
            {
                var smartPanelUc = _smartWordAddin.BaseUc as SmartPanelUc ?? _smartWordAddin.CreateBasePanelUc() as SmartPanelUc;

                if (smartPanelUc == null || smartPanelUc.CurrentConnection == null)
                {
                    return;
                }

                if (smartPanelUc.Repository == null)
                {
                    MessageBox.Show(NoSmartDataExists, _smartWordAddin.MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }

                // Deleted controls do not count. Example: a repository with three controls, all
                // Deleted, shows the NoSmartDataExists message.
                if (smartPanelUc.Repository.BaseContentControls.FindAll(cc=>cc.Deleted == false).Count == 0)
                {
                    MessageBox.Show(NoSmartDataExists, _smartWordAddin.MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
                WorkItemValidationProcess(smartPanelUc);
            }
            catch (Exception outer)
            {
                LoggingHelper.LogException(GetType(), outer);
            }
        }

        /// <summary>
        /// Opens the help file named by FileName, always from the SmartOffice app-data folder.
        /// </summary>
        public void ShowHelp()
        {
            try
            {
                string filePath = Thread.GetDomain().BaseDirectory + FileName;

                // If the file is missing from the application base directory, the app-data copy is
                // opened when it exists; otherwise nothing happens.
                if (!File.Exists(filePath))
                {
                    string filepath1 = Path.Combine(GeneralUtitlity.GetSmartOfficeAppDataPath(), FileName);
                    if (File.Exists(filepath1))
                    {
                        Help.ShowHelp(_smartWordAddin.BaseUc, filepath1);
                    }
                }
                else
                {
                    // If the base-directory file exists, it is copied to app-data only when no
                    // copy is there yet, so an existing copy is never overwritten.
                    string filepath2 = Path.Combine(GeneralUtitlity.GetSmartOfficeAppDataPath(), FileName);
                    if (!File.Exists(filepath2))
                    {
                        File.Copy(filePath, filepath2);
                    }
                    Help.ShowHelp(_smartWordAddin.BaseUc, filepath2);
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
        }
        /// <summary>
        /// Updates the process template either by a complete sync against the server or through
        /// DoWorker_UpdateProcessTemplate, depending on the UpdateProcessTemplate configuration
        /// value. A marquee progress form is shown meanwhile and closed in finally.
        /// </summary>
        internal void UpdateSchemaProcess()
        {
            ProgressStatusForm progressStatusForm = null;
            try
            {
                var thisAddIn = _smartWordAddin;

                var smartPanelUc = thisAddIn.BaseUc as SmartPanelUc ?? thisAddIn.CreateBasePanelUc() as SmartPanelUc;

                if (smartPanelUc == null || smartPanelUc.Repository == null || smartPanelUc.Schema == null)
                {
                    return;
                }
                var isCompleteSync = ResourceReaderUtility.ReadBooleanFromConfiguration(ConfigurationValues.UpdateProcessTemplate);

                progressStatusForm = new ProgressStatusForm();
                progressStatusForm.SetProgressBarToMarquee();
                progressStatusForm.UpdateProgress("initializing update process template.");
                progressStatusForm.Show();
                if (isCompleteSync)
                {
                    string connectionString = smartPanelUc.Repository.EvlenoProperty.ConnectionString;

                    // Returning here still closes the progress form through finally.
                    if (string.IsNullOrEmpty(connectionString))
                    {
                        return;
                    }


                    // Checks whether a ':' appears after the first '/' that follows '//'. Example:
                    // "a//b/c:d" gives firstindex 3, secondindex 4 and last colon 6, so true;
                    // "a//b:1/c" gives secondindex 6 and last colon 4, so false. With no '/' after
                    // the host, secondindex is -1 and any colon makes the result true.
                    var firstindex = smartPanelUc.Repository.EvlenoProperty.ConnectionString.IndexOf("//", StringComparison.Ordinal) + 2;
                    var secondindex = smartPanelUc.Repository.EvlenoProperty.ConnectionString.IndexOf("/", firstindex, StringComparison.Ordinal);
                    var result = smartPanelUc.Repository.EvlenoProperty.ConnectionString.LastIndexOf(":", StringComparison.Ordinal) > secondindex;

                    // True takes the project-collection path; false reconnects to the team project
                    // with the full connection string.
                    if (result == true)
                    {
                        UpdateSchemaProcessForProjectCollection(smartPanelUc);
                    }
                    else
                    {
                        ConnectToTeamProject(connectionString, false);
                    }
                }
                else
                {
                    // Without complete sync, the worker runs with both flags false.
                    DoWorker_UpdateProcessTemplate(progressStatusForm, false, false);
                }

            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
            finally
            {
                progressStatusForm?.UpdateProgress("Update process template completed");
                if (progressStatusForm != null)
                {
                    // NormalCloseCall is set before Close on every exit path, including errors.
                    progressStatusForm.NormalCloseCall = true;
                    progressStatusForm.Close();
                }
            }
        }

        /// <summary>
        /// Rebuilds the schema from the server's process template and compares it with the panel's
        /// current schema. When CompareSchema asks for it, the ribbon's dynamic templates are
        /// reloaded.
        /// </summary>
        private void UpdateSchemaProcessForProjectCollection(SmartPanelUc smartPanelUc)
        {
            try
            {
                Schema originalSchema = smartPanelUc.Schema;

                if (originalSchema == null)
                {
                    return;
                }

                // The current schema is turned into an XmlDocument by serializing the XDocument to
                // text and parsing it again; its root's InnerXml is compared below.
                XDocument xmlDoc = originalSchema.GetSchemaXml();
                XmlDocument oldXmlDoc = new XmlDocument();
                oldXmlDoc.LoadXml(xmlDoc.ToString());
                string strConn = smartPanelUc.Repository.EvlenoProperty.ConnectionString;

                if (string.IsNullOrEmpty(strConn))
                {
                    return;
                }

                int first = strConn.IndexOf(':');
                int last = strConn.LastIndexOf(":", StringComparison.Ordinal);

                // Cuts the text after the last ':' so that only the collection URL is passed on.
                // When the only colon is the scheme's, first equals last and the string is left
                // whole. If there were no colon at all, last would be -1 and Substring would throw
                // into the catch below, which logs and shows the error.
                string result = strConn.Substring(0, last);
                // Example: "x:y:z" gives first 1 and last 3, so "x:y" is passed on.
                if (last > first)
                    strConn = result;
                // The process template is looked up by the name of the panel's selected template.
                string selectedProcessTemp = smartPanelUc.SelectedProcessTemplate.ProcesstemplateName;



                var processTemplate = TFSObjectFactory.CreateProcessTemplateObject(strConn, selectedProcessTemp);

                // No process template for this collection and name means no update.
                if (processTemplate == null)
                {
                    return;
                }
                // The latest schema is generated from the process template object with both
                // options set to true.
                ProcessTemplateSchema processTemplateSchema = new ProcessTemplateSchema(processTemplate, true, true);
                Schema latestSchema = processTemplateSchema.GetSchema();

                if (oldXmlDoc.DocumentElement != null)
                {
                    var oldXml = oldXmlDoc.DocumentElement.InnerXml;

                    // CompareSchema decides whether files are regenerated; false ends the update
                    // without reloading templates.
                    var generateFilesFlag = CompareSchema(oldXml, smartPanelUc, latestSchema, selectedProcessTemp, false, out bool schemaChanged);
                    if (generateFilesFlag == false)
                    {
                        return;
                    }

                    var smartRibbon = _smartWordAddin.SmartRibbon as SmartOfficeRibbon;
                    // Templates are reloaded with the ribbon's own FromReloadTemplate value.
                    smartRibbon?.LoadAllDynamicTemplates(smartRibbon.FromReloadTemplate);
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
                // Unlike the caller, this method also shows the error message as a warning.
                MessageBox.Show(exception.Message, _smartWordAddin.MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Applies a schema change to the open document: runs the update worker, then for each
        /// changed element resets smart controls, smart-part content, auto-tag mappings and wizard
        /// template fields, and finally saves the wizard configuration.
        /// </summary>
        internal void UpdateSchemaProcess(SmartPanelUc smartPanelUc,
            Dictionary<string, List<string>> elements, Schema sourceXsdSchema, Schema targetXsdSchema, bool silentlyUpdate)
        {
            ProgressStatusForm progressStatusForm = null;
            try
            {

                progressStatusForm = new ProgressStatusForm();
                progressStatusForm.SetProgressBarToMarquee();
                progressStatusForm.UpdateProgress("initializing update process template.");
                progressStatusForm.Show();

                // The worker runs before the panel null check, so it still runs when smartPanelUc
                // is null.
                DoWorker_UpdateProcessTemplate(progressStatusForm, true, silentlyUpdate);

                if (smartPanelUc == null) return;


                TemplateConfig templateConfig = null;
                if (smartPanelUc.WizarConfig != null)
                {
                    var serializer = new XmlSerializer(typeof(TemplateConfig));
                    // The wizard configuration is read from the panel's XML with XmlSerializer; a
                    // null result is replaced by an empty TemplateConfig.
                    templateConfig = (TemplateConfig)serializer.Deserialize(smartPanelUc.WizarConfig.CreateReader()) ??
                                     new TemplateConfig();
                }

                bool resetingSmartPart = false;

                var repo = smartPanelUc.Repository;

                // Each entry pairs an element key with its list of strings. A true result from
                // ResetSmartConrols for any entry triggers the data reset after the loop.
                foreach (var element in elements)
                {
                    var res = ResetSmartConrols(element, repo);
                    if (res) resetingSmartPart = true;
                    ResetSmartPartsContent(smartPanelUc, sourceXsdSchema, element);
                    ResetAutoTagMappings(repo, element);
                    if (templateConfig != null)
                    {
                        var templates = templateConfig.Templates;
                        ResetWizardTemplatesFields(sourceXsdSchema, templates, element);
                    }
                }

                if (templateConfig != null)
                {
                    // After all elements are reset, the wizard tags are moved from the source to
                    // the target schema and the configuration is saved back to the panel.
                    UpdateWizardConfigurationXsdTags(templateConfig.Templates, sourceXsdSchema, targetXsdSchema);
                    SaveConfig(templateConfig, smartPanelUc);
                }

                // The UpdateElementsAndTags delegate is invoked at most once per update and then
                // cleared, so a later update does not run it again.
                if (UpdateElementsAndTags != null)
                {
                    UpdateElementsAndTags(repo, sourceXsdSchema);
                    UpdateElementsAndTags = null;
                }

                // When any smart control was reset, the document's custom XML for this schema URI
                // is removed, the compressed data XML is cleared, and every content control is
                // marked as not generated with XPath "None".
                if (resetingSmartPart)
                {
                    DocumentUtility.DeleteXmlFromInteropDocument(_smartWordAddin.ActiveDocument, repo.EvlenoSchema.SchemaUri);
                    repo.EvlenoProperty.CompresedDataXml = null;
                    foreach (var cc in repo.BaseContentControls)
                    {
                        cc.IsXmlGenerated = false;
                        cc.XPath = "None";
                    }
                }
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(GetType(), e);
            }
            finally
            {
                progressStatusForm?.UpdateProgress("Update process template completed");
                if (progressStatusForm != null)
                {
                    progressStatusForm.NormalCloseCall = true;
                    progressStatusForm.Close();
                }
            }
        }
    }
}
