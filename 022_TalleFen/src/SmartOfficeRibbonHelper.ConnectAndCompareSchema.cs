/*
 * Connects the panel of the active Word document to a team project, then reconciles the schema
 * stored with the document against the project's schema. Both ConnectToTeamProject overloads
 * follow the same path: they get or create the panel, may clear a stored connection string, create
 * and open a connection, and run PostProjectSelectionProcess on a BackgroundWorker behind a modal
 * progress form. They then compare schemas, store the connection string and team GUID in the
 * repository's EvlenoProperty, and refresh the ribbon. The explicit-call overload hands comparison
 * to CompareSchema, which gathers every field the document uses and asks the user before updating
 * the schema. The one-argument overload only checks root and complex-type existence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SmartOffice.TFSComponent;
using SmartOffice.TFSLibrary;
using EVLENO.Adaptor;
using ConnectionState = SmartOffice.TFSLibrary.ConnectionState;
using EVLENO.BaseWordAddIn;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.XSD;
using EVLENO.Utility;
using TalleFen.Forms;
using TalleFen.UC;
using EVLENO.BaseBusinessLogic;

namespace TalleFen
{
    public partial class SmartOfficeRibbonHelper
    {
        #region Public Function

        /// <summary>
        /// Connects the current document to a team project. isExplicitCall decides three things:
        /// whether a suspicious stored connection string is cleared, whether Open shows its dialog,
        /// and whether the authoring and designing buttons are shown afterwards.
        /// </summary>
        internal void ConnectToTeamProject(string connectionStringBefore, bool isExplicitCall)
        {
            // A BaseUc that is not a SmartPanelUc is replaced by a newly created panel; if that
            // cast also fails, the null check below ends the method.
            var smartPanelUc = _smartWordAddin.BaseUc as SmartPanelUc ?? _smartWordAddin.CreateBasePanelUc() as SmartPanelUc;

            // Everything below reads Repository and Schema without further null checks, so both
            // must exist before any connection work starts.
            if (smartPanelUc == null || smartPanelUc.Repository == null || smartPanelUc.Schema == null)
                return;

            // The panel's current connection is cleared first, so every early return below leaves
            // the panel with no current connection.
            smartPanelUc.SetCurrentConenction(null);
            ConnectionInfo connection = null;

            try
            {
                // connectionStringBefore only gates this check; the check itself inspects the
                // repository's current string. If that string is null, IndexOf throws, the bare
                // catch swallows it, connection stays null and the method returns.
                if (!string.IsNullOrEmpty(connectionStringBefore))
                {
                    var tfsUrlStartIndex = smartPanelUc.Repository.EvlenoProperty.ConnectionString.IndexOf("//", StringComparison.Ordinal) + 2;
                    var tfsUrlLastIndex = smartPanelUc.Repository.EvlenoProperty.ConnectionString.IndexOf("/", tfsUrlStartIndex, StringComparison.Ordinal);
                    var portPosition = smartPanelUc.Repository.EvlenoProperty.ConnectionString.LastIndexOf(":", StringComparison.Ordinal);
                    if (portPosition > tfsUrlLastIndex)
                    {
                        // Only an explicit call wipes the stored string, team GUID and default
                        // value fields; the one-argument overload wipes them unconditionally.
                        if (isExplicitCall)
                        {
                            smartPanelUc.Repository.EvlenoProperty.ConnectionString = null;
                            smartPanelUc.Repository.EvlenoProperty.TeamGuid = null;
                            smartPanelUc.Repository.DefaultValueFields = null;
                        }
                    }
                }

                connection = smartPanelUc.CreateConnection(
                smartPanelUc.Repository.EvlenoProperty.ConnectionString);
                // Subscribed before Open so that licence notifications raised while opening reach
                // connection_ValidLicense.
                connection.ValidLicense += connection_ValidLicense;
            }
            catch (TFSObjectFactory.TFSObjectModelNotFoundException)
            {
                // Calling auto update to check TFS 2010 or TFS 2015 is installed or not 
                try
                {
                    // The command passed to the updater is "downloadfiles", the version folder
                    // name, then the quoted folder path, Word's application name and the
                    // _messageTitle product name, each separated by a space.
                    string messageTitle = _smartWordAddin.Application.Name;
                    string productName = _messageTitle;
                    string TfsVersion = string.Empty;
                    // The folder name is "TFS2010" when IsWinXPOrHigher returns true and "TFS2015"
                    // otherwise, and it is appended directly to the application base directory.
                    TfsVersion = GeneralUtility.IsWinXPOrHigher() ? "TFS2010" : "TFS2015";
                    string foldersToInclude = AppDomain.CurrentDomain.BaseDirectory + TfsVersion;
                    GeneralUtitlity.InvokeAutoUpdate("downloadfiles " + TfsVersion + " " + "\"" + foldersToInclude + "\"" + " " + "\"" + messageTitle + "\"" + " " + "\"" + productName + "\"", false, false, false);
                }
                catch (Exception ex)
                {
                    // A failing update is only logged; connection stays null, so the method
                    // returns just below.
                    LoggingHelper.LogException(typeof(TFSObjectFactory), ex);
                }
            }
            catch
            {
            }

            // connection is still null whenever CreateConnection or the licence subscription
            // threw, for any exception type.
            if (connection == null)
                return;

            var state = ConnectionState.Invalid;
            try
            {
                // Open's dialog is shown only for non-explicit calls.
                var showDialog = !isExplicitCall;
                // Guid.TryParse sets teamGuid to Guid.Empty when TeamGuid is null or unparsable,
                // so Open then receives Guid.Empty.
                Guid teamGuid = Guid.Empty;
                if (smartPanelUc.Repository?.EvlenoProperty != null)
                {
                    Guid.TryParse(smartPanelUc.Repository.EvlenoProperty.TeamGuid, out teamGuid);
                }

                state = connection.Open(teamGuid, null, showDialog, SmartWordOperations.ConnectToTfs);
                // On an invalid open, the string captured before the call is written back, undoing
                // any clearing done above.
                if (state == ConnectionState.Invalid)
                {
                    if (smartPanelUc.Repository?.EvlenoProperty != null)
                    {
                        smartPanelUc.Repository.EvlenoProperty.ConnectionString = connectionStringBefore;
                    }
                }
            }
            catch (TFSServiceUnavailableException tfsServiceException)
            {
                // After this warning state is still Invalid, so the method returns; other
                // exceptions thrown by Open leave the method.
                MessageBox.Show(tfsServiceException.Message, _smartWordAddin.MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // Only a fully opened connection goes on to the background processing and schema work.
            if (state != ConnectionState.Open)
                return;

            var smartOfficeIrbbon = _smartWordAddin.SmartRibbon;
            var progressStatus = new ProgressStatusForm();
            // The worker receives the progress form as its argument, so
            // PostProjectSelectionProcess can report to it and ConnectionEstablished can act on
            // it.
            var backgroundTask = new System.ComponentModel.BackgroundWorker() { WorkerSupportsCancellation = true };

            try
            {
                progressStatus.CurrentConnection = connection;
                progressStatus.SetProgressBarToMarquee();
                progressStatus.UpdateProgress("Connecting...");
                backgroundTask.DoWork += PostProjectSelectionProcess;
                backgroundTask.RunWorkerCompleted += ConnectionEstablished;
                backgroundTask.RunWorkerAsync(progressStatus);
                // ShowDialog blocks this thread until the form closes, so the schema comparison
                // below runs only after the dialog is dismissed.
                progressStatus.ShowDialog();
                progressStatus.Update();
            }
            catch (Exception ex) { LoggingHelper.LogException(GetType(), ex); }
            finally
            {
                // Handlers are detached on every path so that a later call does not stack
                // duplicate subscriptions on its own worker.
                backgroundTask.DoWork -= PostProjectSelectionProcess;
                backgroundTask.RunWorkerCompleted -= ConnectionEstablished;
            }

            // The connection's schema is the project side and the panel's schema is the document
            // side; LoadXml throws on malformed XML, and nothing here catches it.
            var sourceSchema = connection.EvlenoSchema;
            var sourceSchemaXml = sourceSchema.GetSchemaXml();
            var targetSchemaXml = smartPanelUc.Schema.GetSchemaXml();

            var sourceDoc = new System.Xml.XmlDocument();
            sourceDoc.LoadXml(sourceSchemaXml.ToString());

            var targetDoc = new System.Xml.XmlDocument();
            targetDoc.LoadXml(targetSchemaXml.ToString());
            // Asked before comparing schemas, on the active document, whether or not the schemas
            // differ.
            DocumentUtility.PromptForCompatibilityMode(Globals.ThisAddIn.ActiveDocument, true);

            bool enableProcessTemplateButtons = false;
            // If either schema has no root, comparison is skipped and the connection is still
            // stored below.
            if ((sourceDoc.DocumentElement != null && targetDoc.DocumentElement != null) && (targetSchemaXml.Root != null && sourceSchemaXml.Root != null))
            {
                // Argument roles swap here: the document's inner XML goes in as CompareSchema's
                // sourceXml, and the project's Schema goes in as its targetXsdSchema.
                var targetSchema = targetDoc.DocumentElement.InnerXml;
                var processTemplateName = string.Empty;
                // The name stays empty when no team project or no process template is selected.
                if (connection.SelectedTeamProject != null && connection.SelectedTeamProject.ProcessTemplate != null)
                    processTemplateName = connection.ProcessTemplateName;

                // Check if already connected Doc is compatiable with selected project
                if (!CompareSchema(targetSchema, smartPanelUc, sourceSchema, processTemplateName, isExplicitCall, out enableProcessTemplateButtons))
                    return;

                //added for resetting the dynamic menus
                var ribbon = _smartWordAddin.SmartRibbon as SmartOfficeRibbon;
                // Dynamic template menus are rebuilt only after a successful comparison, because a
                // false result from CompareSchema returns before this point.
                if (ribbon != null)
                {
                    ribbon.LoadAllDynamicTemplates(ribbon.FromReloadTemplate);
                }
            }

            // The repository keeps the string the connection actually used, which may differ from
            // the one it was created with.
            smartPanelUc.Repository.EvlenoProperty.ConnectionString = connection.ConnectionString;
            var selectedTeam = connection.SelectedTeam;

            if (selectedTeam != null)
            {
                // A default team is stored as null, so on the next connect TryParse yields
                // Guid.Empty for it.
                smartPanelUc.Repository.EvlenoProperty.TeamGuid = selectedTeam.IsDefault ? null : selectedTeam.Id.ToString();
                // SetDefaultFields runs only while the connection is still open after the
                // background work.
                if (connection.State == ConnectionState.Open)
                {
                    SetDefaultFields(smartPanelUc);
                }
            }
#region Authoring and designing buttons

            // Explicit connects show the authoring and designing buttons; implicit ones leave them
            // as they are.
            if (isExplicitCall)
            {
                smartOfficeIrbbon.ShowHideAuthouringButtons(true);
                smartOfficeIrbbon.ShowHideDesigningButtons(true);
            }
#endregion

            // With no selected team project, SelectedProcessTemplate and IsTabularHtml keep their
            // earlier values.
            if (connection.SelectedTeamProject != null)
            {
                // Assign current process Template info in content control repository
                smartPanelUc.SelectedProcessTemplate = connection.SelectedTeamProject.ProcessTemplate;

                try
                {
                    // This reads the panel's CurrentConnection rather than the local connection;
                    // any exception here is swallowed so the ribbon refresh still runs.
                    var myConn = smartPanelUc.CurrentConnection;
                    if (myConn != null && myConn.SelectedTeamProject != null)
                        smartPanelUc.Repository.IsTabularHtml = myConn.SelectedTeamProject.IsTabularHtml;
                }
                catch { }
            }
            // These steps run in order; the first exception skips the rest and is swallowed, but
            // SetRibbonState below still runs.
            try
            {
                Globals.ThisAddIn.ConnectionEstablished();
                smartOfficeIrbbon.FillMenuWorkitemList();
                smartOfficeIrbbon.FetchQueries(false);
                Globals.ThisAddIn.SetControlStateBeforeDialog();
            }
            catch { }
            _smartWordAddin.SetRibbonState(_smartWordAddin.ActiveDocument);

        }

        /// <summary>
        /// Connects without an isExplicitCall flag. Unlike the other overload, it always clears a
        /// suspicious stored string, never shows Open's dialog and always shows the authoring and
        /// designing buttons. It compares schemas inline instead of through CompareSchema.
        /// </summary>
        internal void ConnectToTeamProject(string connectionStringBefore)
        {
            var smartPanelUc = _smartWordAddin.BaseUc as SmartPanelUc ?? _smartWordAddin.CreateBasePanelUc() as SmartPanelUc;

            if (smartPanelUc == null || smartPanelUc.Repository == null || smartPanelUc.Schema == null)
                return;

            smartPanelUc.SetCurrentConenction(null);
            ConnectionInfo connection = null;

            try
            {
                if (!string.IsNullOrEmpty(connectionStringBefore))
                {
                    var tfsUrlStartIndex = smartPanelUc.Repository.EvlenoProperty.ConnectionString.IndexOf("//", StringComparison.Ordinal) + 2;
                    var tfsUrlLastIndex = smartPanelUc.Repository.EvlenoProperty.ConnectionString.IndexOf("/", tfsUrlStartIndex, StringComparison.Ordinal);
                    var portPosition = smartPanelUc.Repository.EvlenoProperty.ConnectionString.LastIndexOf(":", StringComparison.Ordinal);
                    // Same colon-versus-slash test as in the other overload, but a match always
                    // clears the string, team GUID and default fields.
                    if (portPosition > tfsUrlLastIndex)
                    {
                        smartPanelUc.Repository.EvlenoProperty.ConnectionString = null;
                        smartPanelUc.Repository.EvlenoProperty.TeamGuid = null;
                        smartPanelUc.Repository.DefaultValueFields = null;
                    }
                }

                connection = smartPanelUc.CreateConnection(
                smartPanelUc.Repository.EvlenoProperty.ConnectionString);
                connection.ValidLicense += connection_ValidLicense;
            }
            catch (TFSObjectFactory.TFSObjectModelNotFoundException)
            {
                // Calling auto update to check TFS 2010 or TFS 2015 is installed or not 
                try
                {
                    string TfsVersion = string.Empty;
                    TfsVersion = GeneralUtility.IsWinXPOrHigher() ? "TFS2010" : "TFS2015";
                    string foldersToInclude = AppDomain.CurrentDomain.BaseDirectory + TfsVersion;
                    // The updater command here carries only the version folder name and the quoted
                    // folder path, with no window title or product name.
                    GeneralUtitlity.InvokeAutoUpdate("downloadfiles " + TfsVersion + " " + "\"" + foldersToInclude + "\"", false, false, false);
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(typeof(TFSObjectFactory), ex);
                }
            }
            catch
            {
            }



            if (connection == null)
                return;

            var state = ConnectionState.Invalid;
            try
            {
                Guid teamGuid = Guid.Empty;
                if (smartPanelUc.Repository?.EvlenoProperty != null)
                {
                    Guid.TryParse(smartPanelUc.Repository.EvlenoProperty.TeamGuid, out teamGuid);
                }

                // Passes false for the dialog flag, so this overload never asks Open to show its
                // dialog.
                state = connection.Open(teamGuid, null, false, SmartWordOperations.ConnectToTfs);
                if (state == ConnectionState.Invalid)
                {
                    if (smartPanelUc.Repository?.EvlenoProperty != null)
                    {
                        smartPanelUc.Repository.EvlenoProperty.ConnectionString = connectionStringBefore;
                    }
                }
            }
            catch (TFSServiceUnavailableException tfsServiceException)
            {
                MessageBox.Show(tfsServiceException.Message, _smartWordAddin.MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // As in the other overload, a service-unavailable warning or an invalid state ends the
            // method here.
            if (state != ConnectionState.Open)
                return;

            var smartOfficeIrbbon = _smartWordAddin.SmartRibbon;
            var progressStatus = new ProgressStatusForm();
            var backgroundTask = new System.ComponentModel.BackgroundWorker() { WorkerSupportsCancellation = true };

            try
            {
                progressStatus.CurrentConnection = connection;
                progressStatus.SetProgressBarToMarquee();
                progressStatus.UpdateProgress("Connecting...");
                backgroundTask.DoWork += PostProjectSelectionProcess;
                backgroundTask.RunWorkerCompleted += ConnectionEstablished;
                backgroundTask.RunWorkerAsync(progressStatus);
                progressStatus.ShowDialog();
                // The form is modal, so the code below runs after it closes, and the handlers are
                // detached in finally.
                progressStatus.Update();
            }
            catch (Exception ex) { LoggingHelper.LogException(GetType(), ex); }
            finally
            {
                backgroundTask.DoWork -= PostProjectSelectionProcess;
                backgroundTask.RunWorkerCompleted -= ConnectionEstablished;
            }

            var sourceSchema = connection.EvlenoSchema;
            var sourceSchemaXml = sourceSchema.GetSchemaXml();
            var targetSchemaXml = smartPanelUc.Schema.GetSchemaXml();

            var sourceDoc = new System.Xml.XmlDocument();
            sourceDoc.LoadXml(sourceSchemaXml.ToString());

            var targetDoc = new System.Xml.XmlDocument();
            targetDoc.LoadXml(targetSchemaXml.ToString());
            DocumentUtility.PromptForCompatibilityMode(Globals.ThisAddIn.ActiveDocument, true);

            // With either root missing, the project is connected without any schema check.
            if ((sourceDoc.DocumentElement != null && targetDoc.DocumentElement != null) && (targetSchemaXml.Root != null && sourceSchemaXml.Root != null))
            {
                var sourceSchema1 = sourceDoc.DocumentElement.InnerXml;
                var targetSchema = targetDoc.DocumentElement.InnerXml;
                var processTemplateName = string.Empty;
                if (connection.SelectedTeamProject != null && connection.SelectedTeamProject.ProcessTemplate != null)
                    processTemplateName = connection.ProcessTemplateName;

                // The project's and the document's schema inner XML are compared ordinally;
                // identical text skips every check.
                if (!string.Equals(sourceSchema1, targetSchema))
                {
                    bool enableProcessTemplateButtons;
                    // A false result means the document's root element or one of its complex types
                    // is missing from the project schema. The user is told, and the method returns
                    // before the connection string is stored.
                    if (!CheckRootElementAndAllComplexTypeExistence(smartPanelUc, sourceSchema, processTemplateName, out enableProcessTemplateButtons))
                    {
                        System.Windows.Forms.MessageBox.Show(IncompatibleProcessTemplate, _messageTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }

                    // 'Process Template' buttons Check
                    // To verify if the connected TP is CMMI , Scrum or Agile
                    if (enableProcessTemplateButtons)
                    {
                        //If we have superset schema then no need to reset the schema.Otherwise reset it according to newly connected ProcessTemplate
                        connection.EvlenoSchema = smartPanelUc.Schema;
                        // When the check sets the flag, the connection takes the panel's schema in
                        // both forms, so later work uses the document's schema instead of the
                        // project's.
                        connection.Schema = smartPanelUc.Schema.XmlSchema;
                    }
                }
            }

            // Reached when the schemas match, when a root is missing, or after a passing existence
            // check.
            smartPanelUc.Repository.EvlenoProperty.ConnectionString = connection.ConnectionString;
            var selectedTeam = connection.SelectedTeam;

            if (selectedTeam != null)
            {
                smartPanelUc.Repository.EvlenoProperty.TeamGuid = selectedTeam.IsDefault ? null : selectedTeam.Id.ToString();
                if (connection.State == ConnectionState.Open)
                {
                    SetDefaultFields(smartPanelUc);
                }
            }

            // Shown on every successful connect made through this overload.
            smartOfficeIrbbon.ShowHideAuthouringButtons(true);
            smartOfficeIrbbon.ShowHideDesigningButtons(true);

            if (connection.SelectedTeamProject != null)
            {
                // Assign current process Template info in content control repository
                smartPanelUc.SelectedProcessTemplate = connection.SelectedTeamProject.ProcessTemplate;

                // Exceptions while reading the tabular-HTML flag are swallowed so ribbon setup
                // continues.
                try
                {
                    var myConn = smartPanelUc.CurrentConnection;
                    if (myConn != null && myConn.SelectedTeamProject != null)
                        smartPanelUc.Repository.IsTabularHtml = myConn.SelectedTeamProject.IsTabularHtml;
                }
                catch { }
            }
            // A failure in any of these steps skips the remaining ones, but SetRibbonState still
            // runs.
            try
            {
                Globals.ThisAddIn.ConnectionEstablished();
                smartOfficeIrbbon.FillMenuWorkitemList();
                smartOfficeIrbbon.FetchQueries(false);
                Globals.ThisAddIn.SetControlStateBeforeDialog();
            }
            catch { }
            _smartWordAddin.SetRibbonState(_smartWordAddin.ActiveDocument);
        }

        #endregion
#region Compare_Schema
        /// <summary>
        /// Checks if source & target schema are not equal
        /// </summary>
        /// <returns></returns>
        internal bool CompareSchema(string sourceXml , TalleFen.UC.SmartPanelUc smartPanelUc, Schema targetXsdSchema,string processtemplateName,bool isExplicitCall,out bool enableProcessTemplateButtons)
        {
            // The out flag is assigned only here, so it is true on every return path, including
            // the false ones.
            enableProcessTemplateButtons = true;

            try
            {
              
                // targetXsdSchema is the project schema at the call site, while sourceXml is the
                // document's inner XML. A missing root counts as incompatible.
                var targetSchemaXml = targetXsdSchema.GetSchemaXml();
                var targetDoc = new System.Xml.XmlDocument();
                targetDoc.LoadXml(targetSchemaXml.ToString());
                if (targetDoc.DocumentElement == null)
                    return false;
                
                var targetSchema = targetDoc.DocumentElement.InnerXml;

                //Changes for offline support
                var sourceXsdSchema = smartPanelUc.Schema;

                // Identical text returns true without any prompt or schema update.
                if (!string.Equals(targetSchema, sourceXml))
                {
                    bool isProcessTemplateChanged;
                    Dictionary<string, List<string>> collectionNotFoundInTarget;
                    // The bool result and the process-template flag are ignored here. Only the
                    // dictionary is used: it is keyed by complex-type AppInfo and lists the fields
                    // missing from the target.
                    CheckRootElementAndAllComplexTypeExistence(smartPanelUc, targetXsdSchema, processtemplateName, out isProcessTemplateChanged, out collectionNotFoundInTarget);
                    // Narrows the missing entries to the ones the document actually uses, so
                    // unused types and fields do not trigger the prompt.
                    Dictionary<string, List<string>> elementsNotFoundInTarget = GetAllDocumentElementsNotFoundInTarget(smartPanelUc, targetXsdSchema, collectionNotFoundInTarget);
                    // if there are  mismatched/OrphanFields & user cancels the dialog box, return
                    if (elementsNotFoundInTarget != null && elementsNotFoundInTarget.Count > 0)
                    {
                        // A null description aborts the connect just as a cancel does.
                        System.Text.StringBuilder artifactNameAndFieldNameBuilder = GetStringForMissingFields(elementsNotFoundInTarget);
                        if (artifactNameAndFieldNameBuilder == null)
                            return false;
                        
                        var detailsMessageBox = new DetailsMessageBox("Updates are found in Process Template! Click “OK” to update document accordingly. On “Cancel” Document would not be connected.", artifactNameAndFieldNameBuilder.ToString(), MessageBoxButtons.OKCancel);
                        // Cancel returns false, so the caller returns before it stores the
                        // connection.
                        if (detailsMessageBox.ShowDialog() == DialogResult.Cancel)
                            return false;
                    }
                    // Runs whenever the texts differ, even when no used field is missing and the
                    // dictionary is empty.
                    UpdateSchemaProcess(smartPanelUc,elementsNotFoundInTarget, sourceXsdSchema, targetXsdSchema,isExplicitCall);


                }
                return true;
                
            }
            catch (Exception ex)
            {
                // Any failure, including one inside UpdateSchemaProcess, is logged and reported as
                // incompatible.
                LoggingHelper.LogException(GetType(), ex);
            }
            catch
            { }
            return false;
        }
        /// <summary>
        /// get all document Controls and also add hidden fields if any in that.Compare with process template Doc.
        /// Returns the list of Controls Not Found in Target schema
        /// </summary>
        /// <param name="smartPanelUc"></param>
        /// <param name="targetXsdSchema"></param>
        /// <param name="elementsNotFoundInTarget"> dictionary checked in preceding function</param>
        /// <returns></returns>
        private Dictionary<string, List<string>> GetAllDocumentElementsNotFoundInTarget(TalleFen.UC.SmartPanelUc smartPanelUc, Schema targetXsdSchema, Dictionary<string, List<string>> elementsNotFoundInTarget)
        {
            // Builds the result from scratch. The passed dictionary is only read, and each used
            // element found missing in it is added through AddElementInDictionary.
            Dictionary<string, List<string>> commonResultSchemaCollection = new Dictionary<string, List<string>>();
            Schema sourceSchema = smartPanelUc.Schema;
            ContentControlRepository contentControlRepository = smartPanelUc.Repository;

            List<Element> allElements = new List<Element>();
            // Collects the elements the document uses in this order: content controls, smart
            // parts, wizard, auto-tag mappings, hidden fields. Each later step skips elements
            // already in the list.
            contentControlRepository.GetDocumentControlsUniqueElements(allElements);

            SmartPartHelper.GetSmartPartControlsUniqueElements(contentControlRepository, allElements);

            // Changes for wizard to check for unique artifacts and fields
            GetWizardUniqueElements(smartPanelUc, sourceSchema, allElements);

            // Changes for autotag feature added in 2.3
            this.GetAutoTagUniqueElements(smartPanelUc, sourceSchema, allElements);

            // Changes for hidden fields added in 2.3
            this.GetHiddenFieldsUniqueElements(smartPanelUc, sourceSchema, allElements);

            // change for Defect_ID_49955  
            foreach (Element element in allElements)
            {
                ComplexType complexTypeElement = element.ComplexType;

                var complexTypeElementAppInfoLower = complexTypeElement.AppInfo.ToLower();
                // Keys are matched case-insensitively. With no match, FirstOrDefault returns a
                // default pair whose Key is null, and the element is skipped.
                var notFoundInTargetData = elementsNotFoundInTarget.FirstOrDefault(e => e.Key.ToLower() == complexTypeElementAppInfoLower);
                
                if (notFoundInTargetData.Key == null) continue;

                var notFoundInTargetFields = notFoundInTargetData.Value;
                var notFoundInTargetWithFieldName = notFoundInTargetFields.Exists(de => de.ToLower() == element.FieldName.ToLower());
                // An empty field list means the whole type is missing, so every element of that
                // type matches. With fields {"Title"}, an element "title" matches, but "State"
                // does not.
                if (!(notFoundInTargetFields.Count > 0) || (notFoundInTargetWithFieldName))
                {
                    // The element's own field name is passed only when it matched by name; an
                    // empty list passes null, leaving the whole-type entry to
                    // AddElementInDictionary.
                    var notFoundInTargetFieldName = notFoundInTargetWithFieldName ? element.FieldName : null;
                    AddElementInDictionary(commonResultSchemaCollection, complexTypeElement, notFoundInTargetFieldName);
                }
                
            }

            return commonResultSchemaCollection;
        }

        /// <summary>
        /// Gets all unique elements from HiddenFields within the will already found unique elements
        /// </summary>
        /// <param name="smartPanelUc"></param>
        /// <param name="sourceXsdSchema"></param>
        /// <param name="allElements">Within these elements unique hiddenFields are found</param>
        private void GetHiddenFieldsUniqueElements(TalleFen.UC.SmartPanelUc smartPanelUc, Schema sourceXsdSchema, List<Element> allElements)
        {
            // Any failure is logged and leaves allElements with whatever was added before it.
            try
            {
                List<HiddenFields> hiddenFieldsCollection = smartPanelUc.Repository.EvlenoProperty.HiddenFieldsCollection;
                // A document with no hidden fields adds nothing.
                if (hiddenFieldsCollection == null)
                    return;

                foreach (HiddenFields hiddenFields in hiddenFieldsCollection)
                {
                    foreach (ContentControl contentControl in hiddenFields.HiddenFieldsCollection)
                    {
                        // Hidden controls are mapped back to schema elements through their XsdTag;
                        // tags the document schema does not know are skipped.
                        Element hiddenFieldElement = sourceXsdSchema.GetElementByXsdTag(contentControl.XsdTag);
                        if (hiddenFieldElement == null)
                            continue;

                        // Uniqueness is by AppInfo plus FieldName, ignoring case. A hidden
                        // "bug"/"title" is not added when "Bug"/"Title" is already present.
                        if (allElements.FirstOrDefault(e => e.ComplexType.AppInfo.ToLower() == hiddenFieldElement.ComplexType.AppInfo.ToLower() && e.FieldName.ToLower() == hiddenFieldElement.FieldName.ToLower()) == null)
                        {
                            allElements.Add(hiddenFieldElement);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(this.GetType(), exception);
            }
        }

        /// <summary>
        /// Gets all unique elements from AutoTag within the // within will already found unique elements
        /// </summary>
        /// <param name="smartPanelUc"></param>
        /// <param name="sourceXsdSchema"></param>
        /// <param name="allElements">Within these elements unique AutoTags are found</param>
        private void GetAutoTagUniqueElements(TalleFen.UC.SmartPanelUc smartPanelUc, Schema sourceXsdSchema, List<Element> allElements)
        {
            // Plain mappings and table mappings are read in separate try blocks, so a failure in
            // one list still lets the other contribute.
            try
            {
                ContentControlRepository contentControlRepository = smartPanelUc.Repository;
                // get all mappings

                try
                {
                    List<AutoTagMapping> autoTagMappingCollection = contentControlRepository.EvlenoProperty.AutoTagMapping;
                    if (autoTagMappingCollection != null)
                    {
                        foreach (AutoTagMapping autoTagMapping in autoTagMappingCollection)
                        {
                            // A mapping counts only when its WorkItemType names a complex type in
                            // the document's schema, ignoring case.
                            ComplexType schemaComplexType = sourceXsdSchema.ComplexTypes.FirstOrDefault(ct => ct.AppInfo.ToLower() == autoTagMapping.WorkItemType.ToLower());
                            if (schemaComplexType == null)
                                continue;

                            // Only the mapping's rich-text field is taken from that type; a field
                            // name missing from the type is skipped.
                            Element richTextElement = schemaComplexType.Elements.FirstOrDefault(e => e.FieldName.ToLower() == autoTagMapping.RichTextField.ToLower());
                            if (richTextElement == null)
                                continue;

                            // Added only when no element with the same AppInfo and FieldName,
                            // ignoring case, is already in the list.
                            if (allElements.FirstOrDefault(e => e.ComplexType.AppInfo.ToLower() == richTextElement.ComplexType.AppInfo.ToLower() && e.FieldName.ToLower() == richTextElement.FieldName.ToLower()) == null)
                            {
                                allElements.Add(richTextElement);
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    LoggingHelper.LogException(this.GetType(), exception);
                }

                try
                {
                    List<AutoTagTableMapping> autoTagTableMappingCollection = contentControlRepository.EvlenoProperty.AutoTagTableMapping;
                    if (autoTagTableMappingCollection != null)
                    {
                        foreach (AutoTagTableMapping autoTagTableMapping in autoTagTableMappingCollection)
                        {
                            // Table mappings name their work item through the workitem property
                            // and are matched to a complex type the same way.
                            ComplexType schemaComplexType = sourceXsdSchema.ComplexTypes.FirstOrDefault(ct => ct.AppInfo.ToLower() == autoTagTableMapping.workitem.ToLower());
                            if (schemaComplexType == null)
                                continue;

                            // Each column field is looked up on its own, so one unknown column
                            // skips only that column.
                            foreach (string columnField in autoTagTableMapping.ColumnFields)
                            {
                                Element fieldElement = schemaComplexType.Elements.FirstOrDefault(e => e.FieldName.ToLower() == columnField.ToLower());
                                if (fieldElement == null)
                                    continue;

                                // Uses the same case-insensitive AppInfo and FieldName test, so a
                                // column already collected from the document or a rich-text
                                // mapping is not added twice.
                                if (allElements.FirstOrDefault(e => e.ComplexType.AppInfo.ToLower() == fieldElement.ComplexType.AppInfo.ToLower() && e.FieldName.ToLower() == fieldElement.FieldName.ToLower()) == null)
                                {
                                    allElements.Add(fieldElement);
                                }
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    LoggingHelper.LogException(this.GetType(), exception);
                }
            }
            catch (Exception exception)
            {
                // This outer handler catches failures from reading the repository; failures inside
                // either loop are logged by their own handlers.
                LoggingHelper.LogException(this.GetType(), exception);
            }
        }
#endregion
    }
}
