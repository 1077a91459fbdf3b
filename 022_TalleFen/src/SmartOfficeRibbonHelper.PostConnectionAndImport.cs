/*
 * Supports the ribbon helper's connection, loading and data-import work for Word documents bound
 * to process-template schemas. Several methods are BackgroundWorker DoWork handlers. They take a
 * progress form as the worker argument, build or load a schema from it, and set e.Result back to
 * that argument in a finally block. ConnectionEstablished closes such a form when it arrives as a
 * completed worker's Result. Other methods fill missing SysRef entries of content controls from a
 * sibling with the same GroupId, deriving an object path from the donor's path and the control's
 * element name. SelectedRefreshProcess turns the current selection into DataReference records and
 * query-block controls, and the ImportData overloads run an import while the repository's
 * ImportProcessInProgress flag is raised.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Interop.Word;
using SmartOffice.ControlLibrary;
using SmartOffice.Word.BusinessLogic;
using SmartOffice.Word.OpenXml.BusinessLogic;
using SmartOffice.Word.TemplateLibrary;
using SmartOffice.TFSLibrary;
using SmartOffice.TFSRestClient;
using TalleFen.Forms;
using TalleFen.UC;
using SmartWordInterface;
using EVLENO.BaseWordAddIn;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using EVLENO.XSD;
using JaltaNix.Word.OpenXml.BusinessLogic;
using DataReference = SmartOffice.TFSLibrary.DataReference;

namespace TalleFen
{
    public partial class SmartOfficeRibbonHelper
    {
        #region Initialization
        #region Local methods

        /// <summary>
        /// SetSysRefSameGroupNullControls method is Used to Get SysRef Value for Sameply grouped contentcontrol for hidden and
        /// non-hidden contentcontrols.
        /// </summary>
        /// <param name="contentControlRepository">The content control repository.</param>
        internal void SetSysRefSameGroupNullControls(ContentControlRepository contentControlRepository)
        {
            //// Fetch all the contentcontrols grouped by their GroupId's

            var groupControls = contentControlRepository.BaseContentControls.GroupBy(cc => cc.GroupId);

            // Each group is handled on its own, so a control only receives references copied from
            // a control of the same GroupId. IsHiddenField != true also keeps controls whose flag
            // is null, so only fields explicitly marked hidden are left out as donors and as
            // receivers.
            foreach (var group in groupControls)
            {
                ////Get the desired grouped non hidden controls
                var nullcontrols = group.ToList().FindAll(bcc => bcc.IsHiddenField != true);

                ////Fetch the control that hold the SysRef Value.
                var controlwithValue = nullcontrols.FirstOrDefault(bcc => bcc.MetaInfo != null && bcc.MetaInfo.SysRef != null && bcc.MetaInfo.SysRef.Count > 0);

                // Groups with no visible control carrying at least one SysRef have nothing to copy
                // and are left unchanged.
                if (controlwithValue == null) continue;
                
                ////Fill the empty SysRef with the SysRef From the control that was fetched before.
                foreach (var field in nullcontrols.Where(bcc => bcc.MetaInfo == null || bcc.MetaInfo.SysRef == null || bcc.MetaInfo.SysRef.Count == 0))
                {
                    // The filter above also yields controls with no MetaInfo or a null SysRef
                    // list. Those are skipped here because there is no list to add to, so only
                    // controls with an existing but empty list are filled.
                    if (field.MetaInfo?.SysRef != null)
                        foreach (SysRef syref in controlwithValue.MetaInfo.SysRef)
                        {
                            // Each donor reference is copied field by field into a new SysRef, so
                            // the receiver gets its own objects. Name is set to the receiving
                            // control's element name, not the donor's.
                            var newSysRef = new SysRef
                            {
                                SystemName = syref.SystemName,
                                Id = syref.Id,
                                ProjectPath = syref.ProjectPath,
                                ReferenceType = syref.ReferenceType,
                                LastModifiedTime = syref.LastModifiedTime,
                                Name = field.ElementName,
                            };
                            string objectPath;
                            // A real XPath on the receiving control is used as is; an empty value
                            // or the literal "None" means the path is derived from the donor's
                            // ObjectPath.
                            if (!string.IsNullOrEmpty(field.XPath) && field.XPath != "None")
                            {

                                objectPath = field.XPath;
                            }
                            else
                            {

                                // Derivation example: donor ObjectPath "/Root/Item/Title[1]" and
                                // ElementName "State" give path "/Root/Item/" (up to and including
                                // the last slash) and secondpath "[1]" (from the last bracket), so
                                // objectPath becomes "/Root/Item/State[1]".
                                var lastIndex = syref.ObjectPath.LastIndexOf("/", StringComparison.Ordinal);
                                string path = null;
                                // A slash at index 0, or none at all, leaves path null, which
                                // string concatenation treats as empty, so the result then starts
                                // directly with the element name.
                                if (lastIndex > 0)
                                {
                                    // Taking lastIndex + 1 characters keeps the slash in the
                                    // prefix so the element name follows it directly.
                                    path = syref.ObjectPath.Substring(0, lastIndex + 1);
                                }

                                var lastIndex1 = syref.ObjectPath.LastIndexOf("[", StringComparison.Ordinal);
                                string secondpath = null;
                                // Likewise, with no '[' after index 0 the suffix stays null and no
                                // index is appended to the element name.
                                if (lastIndex1 > 0)
                                {
                                    secondpath = syref.ObjectPath.Substring(lastIndex1);
                                }

                                objectPath = path + field.ElementName + secondpath;
                            }

                            // The new reference's ObjectPath and XPath both receive the same
                            // copied or derived path.
                            if (objectPath != null)
                            {
                                newSysRef.ObjectPath = objectPath;
                                newSysRef.XPath = objectPath;
                            }


                                
                            // The new reference is added to the control's own list, so the
                            // repository's controls are changed in place.
                            field.MetaInfo.SysRef.Add(newSysRef);

                        }
                }
            }

        }

        /// <summary>
        /// GetFilteredServerFields method is used to Get Server Fields with their Filtered values.
        /// </summary>
        /// <param name="smartPanelUc">The smartPanelUc.</param>
        /// <param name="repository">The repository.</param>
        /// <param name="useTemplateLanguage"></param>
        /// <returns>
        /// Returns Filtered server fields dictionary.
        /// </returns>
        internal Dictionary<string, List<string>> GetFilteredServerFields(SmartPanelUc smartPanelUc, ContentControlRepository repository, bool useTemplateLanguage = false)
        {
            try
            {
                // When suggestive typing is switched off in configuration, the method returns null
                // instead of any earlier dictionary.
                if (!ResourceReaderUtility.ReadBooleanFromConfiguration(ConfigurationValues.AllowSuggestiveTyping))
                {
                    return null;
                }

                Schema schema = smartPanelUc.Schema;
                List<DynamicTemplate> dynamicTemplates = smartPanelUc.DynamicTemplates;
                OpenXmlDocumentProvider docProvider = smartPanelUc.DocumentProvider;
                // The null-conditional chain yields a null language when there is no current
                // connection or no selected team project, and that null is passed on to the
                // filtration.
                var processTemplateLanguage = smartPanelUc.CurrentConnection?.SelectedTeamProject?.ProcessTemplate
                    .GetProcessTemplateLanguage();
                // The result is written into the _filteredFields field by reference, so the field
                // keeps the latest filtration between calls.
                _smartPartHelper.ServerFieldsFiltration(docProvider, schema, repository, dynamicTemplates, ref _filteredFields, processTemplateLanguage);
            }
            catch (Exception ex)
            {
                // After a failure the method still returns _filteredFields, with whatever value
                // the field holds at that point, possibly from an earlier call.
                LoggingHelper.LogException(GetType(), ex);
            }
            return _filteredFields;
        }

        /// <summary>
        /// CancelBackGroundWorker method is user to Cancel the worker thread that was performing background operations
        /// </summary>
        /// <param name="frmProgressStatus"></param>
        /// <param name="worker"></param>   
        /// <param name="contentControlRepository"></param>    
        void CancelBackGroundWorker(CancelableProgressStatusForm frmProgressStatus, BackgroundWorker worker, ContentControlRepository contentControlRepository)
        {
            var timestarted = LoggingHelper.LogOperationStart(GetType(), "CancelBackGroundWorker");
            try
            {
                // The thread in _bgThread is aborted only when the worker supports cancellation
                // and the thread is still alive. Otherwise nothing is stopped and only the form is
                // closed.
                if (worker.WorkerSupportsCancellation)
                {
                    if (_bgThread != null && _bgThread.IsAlive)
                    {
                        _bgThread.Abort();
                    }   
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            finally
            {
                // The finally block closes the progress form even when aborting throws, setting
                // NormalCloseCall before Close in every case.
                frmProgressStatus.NormalCloseCall = true;
                frmProgressStatus.Close();
                LoggingHelper.LogOperationEnd(GetType(),timestarted, "CancelBackGroundWorker");
            }

        }

        /// <summary>
        /// Disables ribbon for the compare result window
        /// </summary>
        void DisableRibbonInCompareResultWindow()
        {
            // The folder text is read for the current culture, so detection depends on the
            // localized "Compare Result" value.
            var compareResultFolder = ResourceReaderUtility.GetCurrentCultureValue("Compare Result");
            var fileExist = File.Exists(_smartWordAddin.Application.ActiveDocument.FullName);
            var start = _smartWordAddin.Application.ActiveDocument.FullName.StartsWith(compareResultFolder);

            BaseSmartRibbon ribbon = _smartWordAddin.SmartRibbon;
            // Only a document whose full name starts with that text and which does not exist as a
            // file is treated as a comparison result. A saved file with the same prefix keeps the
            // ribbon enabled.
            if (start && !fileExist)
            {
                MessageBox.Show(DocumentComparisionModeIsNotSupported, _smartWordAddin.MessageTitle);
                //// Disable all the Ribbon Groups
                ribbon.ResetRibbonState(true);
            }
        }

        /// <summary>
        /// CheckRepository method is used to Check if repository is null and to initialize repository.
        /// </summary>
        /// <param name="smartPanel">The smart panel.</param>
        public void CheckRepository(SmartPanelUc smartPanel)
        {
            var start = LoggingHelper.LogOperationStart(GetType(), "CheckRepository");

            // An existing repository is kept. A new one is built from the panel's document and the
            // add-in's Office version and factory only when none is set yet.
            if (smartPanel.Repository == null)
            {
                smartPanel.Repository = new ContentControlRepository(smartPanel.Document, _smartWordAddin.OfficeVersion, _smartWordAddin.Factory);
            }

            LoggingHelper.LogOperationEnd(GetType(), start, "CheckRepository");
        }

        /// <summary>
        /// PostConnectionProcess method is used to Perform Post connection process.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.DoWorkEventArgs" /> instance containing the event data.</param>
        void PostConnectionProcess(object sender, DoWorkEventArgs e)
        {
            var timestarted = LoggingHelper.LogOperationStart(GetType(), "PostConnectionProcess");

            // The worker argument must be a ProgressStatusForm. Any other value ends the handler
            // before the try block, so e.Result is left unset.
            var progressStatusForm = e.Argument as ProgressStatusForm;
            if (progressStatusForm == null)
            {
                return;
            }

            try
            {
                var connectionInfo = progressStatusForm.CurrentConnection;

                // Result is set here and again in finally, so the form is handed back on every
                // path past the type check.
                e.Result = e.Argument;


                // The schema is built from the process template of the connection's selected team
                // project.
                var processTemplateSchema = new ProcessTemplateSchema(connectionInfo.SelectedTeamProject.ProcessTemplate, true, true);
                var schema = processTemplateSchema.GetSchema();
                
                // Without a schema, the connection keeps its previous EvlenoSchema and Schema
                // values.
                if (schema == null)
                {
                    return;
                }
                // The full schema object and its XmlSchema part are both stored on the connection,
                // so later code can use either one.
                connectionInfo.EvlenoSchema = schema;
                connectionInfo.Schema = schema.XmlSchema;
            }
            catch (Exception ex)
            {
                // A failure here is logged; the form is still returned through finally.
                LoggingHelper.LogException(GetType(), ex);
                return;
            }
            finally
            {
                // Ending the log entry and resetting Result in finally makes them run on success,
                // early return and failure alike.
                LoggingHelper.LogOperationEnd(GetType(), timestarted, "PostConnectionProcess");
                e.Result = e.Argument;
            }
        }


        /// <summary>
        /// PostLoadingProcess method is used to Perform Post loading process by updating schema.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.DoWorkEventArgs" /> instance containing the event data.</param>
        void PostLoadingProcess(object sender, DoWorkEventArgs e)
        {
            var timestarted = LoggingHelper.LogOperationStart(GetType(), "PostLoadingProcess");

            try
            {
                // Unlike PostConnectionProcess, the type check sits inside try, so finally still
                // runs and sets e.Result to the argument even when it is not a form.
                var progressStatusForm = e.Argument as ProgressStatusForm;
                if (progressStatusForm == null)
                {
                    return;
                }
                
                var processTemplateSchema = progressStatusForm.ProcessTemplateSchema;
                if (processTemplateSchema == null)
                {
                    return;
                }
                e.Result = e.Argument;
                // The returned schema is discarded; nothing on the form or the connection is
                // assigned here.
                processTemplateSchema.GetSchema();
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), timestarted, "PostLoadingProcess");

                e.Result = e.Argument;
            }
        }

       
        /// <summary>
        /// PostLocalLoadingProcess method is used to Perform Post local loading process that processes schema.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.DoWorkEventArgs" /> instance containing the event data.</param>
        void PostLocalLoadingProcess(object sender, DoWorkEventArgs e)
        {
            var timestarted = LoggingHelper.LogOperationStart(GetType(), "PostLocalLoadingProcess");

            try
            {
                var progressStatusForm = e.Argument as ProgressStatusForm;
                if (progressStatusForm == null)
                {
                    return;
                }

                var processTemplateSchema = progressStatusForm.ProcessTemplateSchema;
                if (processTemplateSchema == null)
                {
                    return;
                }
                e.Result = e.Argument;
                // The inner try shows schema problems to the user in a message box, while the
                // outer catch only logs.
                try
                {
                    // Gets the Schema
                    var schema = processTemplateSchema.GetSchema();
                    if (schema != null)
                    {
                        // The auto-tag button is enabled only when a schema was produced and the
                        // license is either a legacy activation or a trial that has not expired.
                        // Otherwise its state is not changed here.
                        if (LMLib.LiscenceManager.Instance.IsLegacyLicenseActivated || !LMLib.LiscenceManager.Instance.TrialPeriodExpired)
                            SetAutoTagButtonState(true);
                    }
                }
                catch (InvalidProcessTemplateException ex)
                {
                    // InvalidProcessTemplateException is caught before the general handler; both
                    // log the exception and show its message the same way.
                    LoggingHelper.LogException(GetType(), ex);
                    MessageBox.Show(ex.Message, _smartWordAddin.MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(GetType(), ex);
                    MessageBox.Show(ex.Message, _smartWordAddin.MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), timestarted, "PostLocalLoadingProcess");
                e.Result = e.Argument;
            }
        }

        /// <summary>
        /// ConnectionEstablished method is used to Close the progress form.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.RunWorkerCompletedEventArgs" /> instance containing the event data.</param>
        void ConnectionEstablished(object sender, RunWorkerCompletedEventArgs e)
        {
            var timestarted = LoggingHelper.LogOperationStart(GetType(), "ConnectionEstablished");

            try
            {
                // The worker's Result is expected to be the progress form set by a DoWork handler.
                // A null Result or any other type is ignored.
                var progressStatusForm = e.Result as ProgressStatusForm;
                if (progressStatusForm != null)
                {
                    // NormalCloseCall is set before Close, the same order CancelBackGroundWorker
                    // uses.
                    progressStatusForm.NormalCloseCall = true;
                    progressStatusForm.Close();
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            catch
            {
                LoggingHelper.LogDebug(GetType(),"Unknown Error Occurred.");
            }

            LoggingHelper.LogOperationEnd(GetType(), timestarted, "ConnectionEstablished");

        }
        
        /// <summary>
        /// OpenDialog method is used to Open dialog box for Import as configuration file button.
        /// </summary>
        /// <param name="path">COnfiguration file path</param>
        /// <returns>
        /// Returns true if path of the File is fetched else false.
        /// </returns>
        static bool OpenDialog(out string path)
        {
           
            // An OpenFileDialog filtered to .xml files, with ProcessTemplate proposed as the file
            // name.
            var folderBrowserDialog = new OpenFileDialog
            {
                Filter = @"XML document (*.xml) | *.xml;",
                FileName = @"ProcessTemplate",
                DefaultExt = @".xml"
            };
           
            // Any result other than OK, such as Cancel, yields false with a null path.
            if (folderBrowserDialog.ShowDialog() != DialogResult.OK)
            {
                path = null;
                return false;
            }
            var fileInfo = new FileInfo(folderBrowserDialog.FileName);
            // Only the folder of the chosen file is returned: picking
            // Templates\ProcessTemplate.xml yields the full path of the Templates folder, not of
            // the file.
            path = fileInfo.Directory.FullName;
            return true;
        }
        /// <summary>
        /// PostProjectSelectionProcess method is used to call post project selection process.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.DoWorkEventArgs" /> instance containing the event data.</param>
        void PostProjectSelectionProcess(object sender, DoWorkEventArgs e)
        {
            var timestarted = LoggingHelper.LogOperationStart(GetType(), "PostProjectSelectionProcess");

            try
            {
                var progressStatusForm = e.Argument as ProgressStatusForm;
                if (progressStatusForm == null)
                {
                    return;
                }
                var connectionInfo = progressStatusForm.CurrentConnection;
                // Result is set before any schema work, so the form is handed back even when no
                // schema is produced.
                e.Result = e.Argument;

                var processTemplate = connectionInfo.SelectedTeamProject.ProcessTemplate;
                if (connectionInfo == null || processTemplate == null)
                {
                    return;
                }

                // This is the same schema construction as in PostConnectionProcess. A null
                // template or schema leaves the connection's schema fields unchanged.
                var processTemplateSchema = new ProcessTemplateSchema(processTemplate, true, true);
                var schema = processTemplateSchema.GetSchema();
                if (schema == null)
                {
                    return;
                }
                connectionInfo.EvlenoSchema = schema;
                connectionInfo.Schema = schema.XmlSchema;
            }
            catch (Exception ex)
            {
                // Failures are only logged; the form is still handed back through finally.
                LoggingHelper.LogException(GetType(), ex);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), timestarted, "PostProjectSelectionProcess");

                e.Result = e.Argument;
            }
        }

        /// <summary>
        /// DeepElementComparision method is used to Compare two template elements for validation.
        /// </summary>
        /// <param name="smartPanelUc">The smartPanelUc.</param>
        /// <param name="schema">The schema.</param>
        /// <param name="connection">The connection.</param>
        /// <returns>
        /// Returns true if the templates match else false.
        /// </returns>
        static bool DeepElementComparision(SmartPanelUc smartPanelUc, Schema schema, ConnectionInfo connection)
        {
            /*for refresh data only*/
            if (smartPanelUc.Schema != null)
            {
                // The check runs only when the panel already has a schema; a panel without one
                // always passes. Only the first root element of each schema is compared, with the
                // passed schema in the previous role and the panel's schema in the current role.
                var previousSchemaRootElement = schema.RootElements.FirstOrDefault();
                var currentSchemaRootElement = smartPanelUc.Schema.RootElements.FirstOrDefault();
                var comparisionInt = 0;
                // If either schema has no root element, the comparison value stays 0 and the check
                // passes.
                if (previousSchemaRootElement != null && currentSchemaRootElement != null)
                {
                    comparisionInt = currentSchemaRootElement.CompareTo(previousSchemaRootElement);
                }
                //// Connection Changed..Show Warning dialog
                if (comparisionInt < 0)
                {
                    // A negative CompareTo result clears the connection's ConnectionString before
                    // returning false.
                    connection.ConnectionString = null;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Create hyperlink URI for the configured process
        /// </summary>
        /// <param name="workItemByQuery"></param>
        /// <param name="currentConnectionInfo"></param>
        /// <returns></returns>
        public static string CreateHyperlinkUri(List<WorkItemWrapper> workItemByQuery, ConnectionInfo currentConnectionInfo)
        {
            try
            {
                string hyperlinkUri = null;
                // Only the first work item is used to learn the URI pattern; an empty list returns
                // null.
                var firstWorkItem = workItemByQuery.FirstOrDefault();
                if (firstWorkItem != null)
                {
                    var hyperlinkUriString = currentConnectionInfo.SelectedTeamProject
                        .CreateWorkitemUri(firstWorkItem.Id);
                    var strWorkItemId = firstWorkItem.Id.ToString();
                    // Example: if the project builds .../edit/42 for work item 42, the text before
                    // the last "42" is kept and {0} is appended, giving .../edit/{0} as a format
                    // string for other ids.
                    var workItemIdIndex = hyperlinkUriString.AbsoluteUri.LastIndexOf(strWorkItemId);
                    // If the id text does not occur in the URI, LastIndexOf gives -1, Substring
                    // throws, and the catch logs the exception and returns null.
                    hyperlinkUri = hyperlinkUriString.AbsoluteUri.Substring(0, workItemIdIndex) + @"{0}";
                }

                return hyperlinkUri;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(SmartOfficeRibbonHelper), ex);
            }
            return null;
        }
        #endregion
        #region Import helper methods

        /// <summary>
        /// Selected Refresh process method is used when Item is Selected For Refresh Operation and Gathers the Required 
        /// Information for the Content Control to be Modified.
        /// </summary>
        /// <param name="dataImportContext">The data import context.</param>
        /// <param name="repository">The repository.</param>
        /// <param name="contentControlRepository">The content control repository.</param>
        /// <param name="dataReferences">The data references.</param>
        /// <param name="queryBlockControlsWithinSelection">The query block controls within selection.</param>
        /// <returns>
        /// Returns true if the controls are not refreshable else false.
        /// </returns>
        static bool SelectedRefreshProcess(DataImportContext dataImportContext, ContentControlRepository repository, ContentControlRepository contentControlRepository, out List<DataReference> dataReferences, out List<QueryBlockControl> queryBlockControlsWithinSelection)
        {
            // Both out lists start empty, so callers get empty lists rather than null on every
            // path.
            dataReferences = new List<DataReference>();

            queryBlockControlsWithinSelection = new List<QueryBlockControl>();

            // Get the range from data import context.
            Range selectedRange = dataImportContext.SelectedRange;

            // Create a list of basecontentcontrol
            List<BaseContentControl> selectedControls = new List<BaseContentControl>();
            // True is returned only when there is no repository. Every other path returns false,
            // even when no references are found.
            if (repository == null)
            {
                return true;
            }

            // With no selected range, no controls or query blocks are gathered and the method
            // returns false with empty lists.
            if (selectedRange != null)
            {
                // Check content controls in selected range

                var controlsInSelection = repository.GetRangeContentControls(selectedRange);
                //Get QueryBlockContentControls Inside the Selection
                if (repository.QueryBlockControls.Count > 0)
                {
                    // A query block counts as selected only when its whole gallery range lies
                    // inside the selection, borders included.
                    var selectionStart = selectedRange.Start;
                    var selectionEnd = selectedRange.End;
                    queryBlockControlsWithinSelection
                        = repository.QueryBlockControls.FindAll(
                            cc => cc.GalleryControl.Range.Start >= selectionStart &&
                                  (cc.GalleryControl.Range.End <= selectionEnd));

                    // When no block lies fully inside the selection, the block owning the
                    // selection's parent content control is looked up by that control's ID in
                    // contentControlRepository.
                    if (queryBlockControlsWithinSelection.Count == 0)
                    {
                        var parentContentControl = selectedRange.ParentContentControl;
                        if (parentContentControl != null)
                        {
                            QueryBlockControl queryBlockControl = contentControlRepository
                              .GetQueryBlockControl(parentContentControl.ID);
                            if (queryBlockControl != null) queryBlockControlsWithinSelection.Add(queryBlockControl);
                        }
                    }
                }


                // Any selected control pulls in every control of its group, so a partial selection
                // covers whole groups.
                if (controlsInSelection.Count > 0)
                {

                    var groupids = controlsInSelection.GroupBy(i => i.GroupId).Select(group => group.Key).ToList();
                    selectedControls = repository.GetCompleteGroupControls(groupids);

                    // Duplicates by Id are dropped, keeping the first: controls with Ids 5, 7, 5
                    // become 5, 7.
                    selectedControls = selectedControls.GroupBy(c => c.Id).Select(group => group.First()).ToList();
                }

                // If the selection touches no controls, the control found at the range itself
                // decides which group is used.
                if (selectedControls.Count == 0)
                {

                    var selectControl = repository.GetBaseContentControl(selectedRange);
                    if (selectControl != null)
                    {
                        var lst = new List<string>() { selectControl.GroupId };
                        selectedControls = repository.GetCompleteGroupControls(lst);
                        if (selectedControls != null)
                        {
                            selectedControls = selectedControls.GroupBy(c => c.Id)
                                .Select(group => group.First()).ToList();
                        }

                    }
                }
            }

            if (queryBlockControlsWithinSelection.Count > 0)
            {
                var controlsToBeRemoved = new List<BaseContentControl>();
                foreach (var blockControl in queryBlockControlsWithinSelection)
                {
                    // These two repository settings are overwritten for each block, so with
                    // several blocks the last block's values remain.
                    contentControlRepository.IsReportingProcess = blockControl.IsReadOnlyProcess;
                    contentControlRepository.FilterTeamDefaultValues = blockControl.FilterTeamDefaultValues;
                    if (selectedControls != null)
                    {
                        // Controls strictly inside a block's gallery range are dropped from the
                        // selection because the block itself is returned separately. Controls
                        // sharing a boundary with the gallery are kept.
                        controlsToBeRemoved.AddRange(
                            selectedControls.FindAll(
                                cc => cc.Control.Range.Start > blockControl.GalleryControl.Range.Start
                                && cc.Control.Range.End < blockControl.GalleryControl.Range.End));
                    }

                }
                //// Remove the controls
                foreach (var rmvcontrol in controlsToBeRemoved)
                {
                    selectedControls?.Remove(rmvcontrol);

                }

            }

            var contentControls = repository.BaseContentControls;

            foreach (var selectedControl in selectedControls)
            {
                // Controls without MetaInfo, or with a null SysRef list, produce no reference.
                if (selectedControl.MetaInfo != null && selectedControl.MetaInfo.SysRef != null)
                {
                    var sysRef = selectedControl.MetaInfo.SysRef.FirstOrDefault();
                    if (sysRef == null)
                    {
                        // An empty SysRef list is first filled from a group sibling; if that
                        // fails, the control is skipped.
                        if (!SetSysRefFoNullControl(selectedControl, contentControls))
                        {
                            continue;
                        }

                        sysRef = selectedControl.MetaInfo.SysRef.FirstOrDefault();
                    }
                    if (sysRef != null)
                    {
                        // Only the first SysRef of a control becomes a DataReference, which
                        // carries the control's Id.
                        var dataRef = new DataReference
                        {
                            SystemName = sysRef.SystemName,
                            ObjectPath = sysRef.ObjectPath,
                            ProjectPath = sysRef.ProjectPath,
                            Name = sysRef.Name,
                            Id = sysRef.Id,
                            Guid = sysRef.Guid,
                            ControlId = selectedControl.Id,
                            LastModifiedTime = sysRef.LastModifiedTime
                        };
                        dataReferences.Add(dataRef);
                    }

                }
            }

            return false;
        }

        /// <summary>
        /// SetSysRefFoNullControl method is used to Set Object path for the control by comparing with other controls in the repository.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="baseContentControls">The base content controls.</param>
        /// <returns>
        /// Returns true if the SysReference was set to null controls else returns false.
        /// </returns>
        static bool SetSysRefFoNullControl(BaseContentControl control, IEnumerable<BaseContentControl> baseContentControls)
        {

            var timestarted = LoggingHelper.LogOperationStart(typeof(SmartOfficeBusinessLogic), "SetSysRefFoNullControl");

            try
            {
                // The donor is the first control in the list with the same GroupId and a non-empty
                // SysRef list.
                var controlInList = baseContentControls.FirstOrDefault(bcc => bcc.GroupId == control.GroupId && bcc.MetaInfo != null && bcc.MetaInfo.SysRef != null && bcc.MetaInfo.SysRef.Count > 0);
                // Nothing is added and false is returned when the control has no MetaInfo or
                // SysRef list, or when no donor exists.
                if (control.MetaInfo != null && control.MetaInfo.SysRef != null && controlInList != null)
                    foreach (SysRef syref in controlInList.MetaInfo.SysRef)
                    {
                        // Each donor reference is copied into a new SysRef. Unlike
                        // SetSysRefSameGroupNullControls, Name is set only when the path is
                        // derived, not when the control's own XPath is used.
                        var newSysRef = new SysRef
                        {
                            SystemName = syref.SystemName,
                            Id = syref.Id,
                            ProjectPath = syref.ProjectPath,
                            ReferenceType = syref.ReferenceType,
                            LastModifiedTime = syref.LastModifiedTime,
                        };
                        string objectPath;
                        if (string.IsNullOrEmpty(control.XPath) || control.XPath == "None")
                        {
                            // The path is rebuilt the same way: "/Root/Item/Title[1]" with element
                            // "State" gives "/Root/Item/State[1]". Here an ObjectPath with no '['
                            // makes Substring(-1) throw, and the catch returns false.
                            var lastIndex = syref.ObjectPath.LastIndexOf("/", StringComparison.Ordinal);

                            var path = syref.ObjectPath.Substring(0, lastIndex + 1);

                            var lastIndex1 = syref.ObjectPath.LastIndexOf("[", StringComparison.Ordinal);

                            var secondpath = syref.ObjectPath.Substring(lastIndex1);

                            objectPath = path + control.ElementName + secondpath;
                            newSysRef.Name = control.ElementName;
                        }
                        else
                        {
                            objectPath = control.XPath;

                        }
                        newSysRef.ObjectPath = objectPath;
                        newSysRef.XPath = objectPath;
                        // References are appended to the control's own list, so on success the
                        // caller can read the first of them from the control.
                        control.MetaInfo.SysRef.Add(newSysRef);
                    }
                else
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Logging in this method uses the SmartOfficeBusinessLogic type rather than this
                // class.
                LoggingHelper.LogException(typeof(SmartOfficeBusinessLogic), ex);
                return false;
            }
            finally
            {
                LoggingHelper.LogOperationEnd(typeof(SmartOfficeBusinessLogic), timestarted, "SetSysRefFoNullControl");

            }
        }

        /// <summary>
        /// Runs a data import from generated XML through the given business logic, choosing between
        /// the service-based import and the direct import.
        /// </summary>
        void ImportData(XDocument generateData, IWordApplication smartWordApplication, ConnectionInfo currentConnection, ContentControlRepository contentControlRepository,BusinessLogic dataImportBusinessLogic, int totalWi, string hyperlinUri = null)
        {
            // The data source is created before the try block, so an exception from its
            // constructor reaches the caller instead of being logged.
            var dataSource = new TfsDataSource(generateData, contentControlRepository.EvlenoSchema, contentControlRepository);
            try
            {
                dataSource.HyperlinkUri = hyperlinUri;
                // ImportProcessInProgress stays true for the whole import and is reset in finally,
                // even when the import throws.
                contentControlRepository.ImportProcessInProgress = true;
                var externalSchemasConfig = ResourceReaderUtility.ReadBooleanFromConfiguration(ConfigurationValues.IsExternalSchemasEnabled);
                var isAutoTagging = ResourceReaderUtility.ReadBooleanFromConfiguration(ConfigurationValues.EnableLocalXMLImportAndIsAutoTag);
                var wiCountExceeds = DocumentBreakUp.CheckDocumentToBreak(totalWi);
                // The service path is taken only when auto-tagging and external schemas are both
                // enabled in configuration and CheckDocumentToBreak returns true for totalWi. Any
                // false condition selects ImportDataProcess.
                if (isAutoTagging && externalSchemasConfig && wiCountExceeds)
                {
                    dataImportBusinessLogic.ImportDataProcessWithService(currentConnection, dataSource, contentControlRepository, totalWi);
                }
                else
                {
                    dataImportBusinessLogic.ImportDataProcess(currentConnection, dataSource, contentControlRepository, totalWi);
                }
            }
            catch (Exception ex)
            {
                // Import failures are logged and not rethrown to the caller.
                LoggingHelper.LogException(GetType(), ex);
            }
            finally
            {
                contentControlRepository.ImportProcessInProgress = false;
            }
        }
        /// <summary>
        /// Imports through ImportAllProcess with a fixed operation title and fixed boolean flags.
        /// It raises the in-progress flag and logs exceptions the same way as the other overload.
        /// </summary>
        void ImportData(XDocument generateData, ContentControlRepository contentControlRepository, ConnectionInfo currentConnection, DataImportBusinessLogic dataImportBusinessLogic)
        {
            var dataSource = new TfsDataSource(generateData, contentControlRepository.EvlenoSchema, contentControlRepository);
            var localImport = false;
            try
            {
                contentControlRepository.ImportProcessInProgress = true;
                dataImportBusinessLogic.ImportAllProcess(null, currentConnection, _smartWordAddin, dataSource, contentControlRepository, "Import Data as form Template", true, true, out localImport, true);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            finally
            {
                contentControlRepository.ImportProcessInProgress = false;
            }
        }
        #endregion
        #endregion
    }
}
