/*
 * Runs the side-panel and smart-part actions of a Word add-in ribbon. It keeps the feedback tab in
 * step with the distinct work item ids held by the document's content controls, and shows links
 * for the work item under the cursor. It also picks which child control of the smart panel is
 * visible, and checks or clears recently added content controls against values allowed by the
 * selected team project. Most methods get the panel from SmartWordAddin.BaseUc and fall back to
 * CreateBasePanelUc. Repository flags such as KeepDefaultValues and SmartPartProcessing are set
 * around work and restored afterwards, and Globals.ThisAddIn.IgnoreEvents is raised for the whole
 * smart-part creation run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.Schema;
using Microsoft.Office.Tools.Ribbon;
using SmartOffice.TFSComponent.UC;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.BusinessLogic;
using TalleFen.UC;
using EVLENO.BaseWordAddIn;
using EVLENO.BaseWordAddIn.UC;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.UI.Form;
using EVLENO.Utility;
using EVLENO.XSD;
using JaltaNix.Word.BusinessLogic;

namespace TalleFen
{    

    /// <summary>
    /// Class containing Events to be fired by different Word controls example Button.
    /// </summary>
    public partial class SmartOfficeRibbon : BaseSmartRibbon
    {        
        #region Methods

        /// <summary>
        /// method to show the feedbackPanel UC in the document
        /// </summary>
        /// <param name="smartPanelUc">SmartPanelUc object containing feedbackPanel UC</param>
        public void ShowFeedbackPanelOnDocument(SmartPanelUc smartPanelUc)
        {
            // While the pattern task pane is hidden, nothing is refreshed and the panel's child
            // layout is left alone.
            if (!SmartWordAddin.PatternPanelTaskPane.Visible)
                return;

            ConnectionInfo currentConnection = smartPanelUc.CurrentConnection;
            // The string indexer of ControlCollection yields null when no child has that name, so
            // a panel without the feedback tab control exits here.
            var feedbackUc1 = ((Control) smartPanelUc).Controls["FeedbackTabControl"];
            if (feedbackUc1 == null)
                return;
            if (!feedbackUc1.Visible) 
                return;
            // whwnever we load a feedback panel or refresh existaing one, we should create a disctinct list of all published workitems in document 
            if (feedbackUc1 is TabControl)
            {
                // The as-cast yields null when the named child is not a FeedbackUC, which the next
                // check handles.
                var feedbackUc = (feedbackUc1 as TabControl).TabPages["tabFeedback"].Controls["FeedbackUC"] as FeedbackUC;

                if (feedbackUc == null)
                    return;

                if (currentConnection != null)
                {
                    // The list may be null when there is no panel or the scan failed; a null list
                    // skips the no-change shortcut below and forces a refresh.
                    List<int> publishedWorkitemsOnDocuemnts = FeedbackUcPublishedWorkitemList();
                    //if the publishedlist in tfs is same as on document we dont need to refresh, as there was no change
                    if (publishedWorkitemsOnDocuemnts != null && feedbackUc.PublishWorkitemList != null
                        && publishedWorkitemsOnDocuemnts.Except(feedbackUc.PublishWorkitemList).ToList().Count == 0
                        && feedbackUc.PublishWorkitemList.Except(publishedWorkitemsOnDocuemnts).ToList().Count == 0)
                    {
                        return;
                    }

                    // The fresh document list is handed to the panel first, so the following call
                    // works on the current set of ids.
                    feedbackUc.SetMultipleWorkitemProperties(currentConnection, publishedWorkitemsOnDocuemnts);

                    feedbackUc.SetWorkitemsOnDocument(currentConnection);
                    ((Control) feedbackUc).BringToFront();
                    ((Control) feedbackUc).Dock = DockStyle.Fill;
                }
                // Every child of the panel is hidden and sent back, including the tab control
                // itself; the two lines after the loop re-show only that tab control. This also
                // runs when there is no connection, so the tab is shown even if it was not
                // refreshed.
                foreach (Control control in ((Control) smartPanelUc).Controls)
                {
                    control.Visible = false;
                    control.SendToBack();
                }
                feedbackUc1.Visible = true;
                feedbackUc1.BringToFront();
            }
               
        }
        /// <summary>
        /// Method to find the current control we are in and return workitem id 
        /// </summary>
        /// <returns>Workitem id</returns>
        private int FeedbackUcRefreshClick()
        {
            // Returns -1 when there is no panel, repository or content control at the selection,
            // or when the control carries no reference. Only the first SysRef entry is read. An id
            // that does not parse leaves workItemId at 0, so callers can get 0 as well as -1 for
            // "no usable id".
            var smartPanelUc = SmartWordAddin.BaseUc as SmartPanelUc ?? SmartWordAddin.CreateBasePanelUc() as SmartPanelUc;
            if (smartPanelUc == null)
                return -1;

            var contentControlRepository = smartPanelUc.Repository;
            if (contentControlRepository == null)
                return -1;

            // The content control is found from the range of the current Word selection, so the
            // result follows the cursor position.
            var currentRange = SmartWordAddin.Application.Selection.Range;
            var contentControl = contentControlRepository.GetBaseContentControl(currentRange);
            if (contentControl == null)
                return -1;

            if (contentControl.MetaInfo != null && contentControl.MetaInfo.SysRef != null)
            {
                var sysRef = contentControl.MetaInfo.SysRef.FirstOrDefault();
                if (sysRef != null)
                {
                    int workItemId;
                    // TryParse sets workItemId to 0 on failure, and that 0 is returned as is;
                    // "abc" yields 0.
                    int.TryParse(sysRef.Id, out workItemId);

                    return workItemId;
                }
            }

            return -1;
        }

        /// <summary>
        /// method to find all the items in the document and create a list of all the unique work items set in content controls
        /// </summary>
        /// <returns>list of all published workitems</returns>
        private List<int> FeedbackUcPublishedWorkitemList()
        {
            // Uses the same panel fallback as the refresh helper and returns null when no panel
            // can be had, which the feedback refresh treats as "unknown".
            var smartPanelUc = SmartWordAddin.BaseUc as SmartPanelUc ?? SmartWordAddin.CreateBasePanelUc() as SmartPanelUc;
            if (smartPanelUc == null)
                return null;

            return ListOfPublishedWorkitems(smartPanelUc);
        }

        /// <summary>
        /// Method to find distinct workitems
        /// </summary>
        /// <param name="smartPanel">Smart Panel object to get the contentcontrol repository</param>
        /// <returns></returns>
        public List<int> ListOfPublishedWorkitems(SmartPanelUc smartPanel)
        {
            try
            {
                // A missing panel or repository gives null rather than an empty list, so callers
                // can tell "nothing to scan" from "no ids found".
                if (smartPanel == null || smartPanel.Repository == null)
                    return null;

                ContentControlRepository contentControlRepository = smartPanel.Repository;

                List<int> publishedWorkitemList = new List<int>();

                if (contentControlRepository.BaseContentControls.Count > 0)
                {
                    // Controls flagged Deleted are skipped, so removed content controls no longer
                    // count as published.
                    foreach (var baseContentControl in contentControlRepository.BaseContentControls.FindAll(cc => !cc.Deleted))
                    {
                        if (baseContentControl != null && baseContentControl.MetaInfo != null)
                        {
                            if (baseContentControl.MetaInfo.SysRef != null)
                            {
                                // Only the first SysRef of each control is read, and blank or
                                // whitespace ids are skipped before parsing.
                                var sysRef = baseContentControl.MetaInfo.SysRef.FirstOrDefault();
                                if (sysRef != null && !string.IsNullOrWhiteSpace(sysRef.Id))
                                {
                                    int workItemId;
                                    // An id that does not parse is recorded as 0, so at most one 0
                                    // can appear in the result.
                                    int.TryParse(sysRef.Id, out workItemId);

                                    // The Contains check keeps each id once, in the order first
                                    // met; controls [7, 7, 9] give [7, 9].
                                    if (!publishedWorkitemList.Contains(workItemId))
                                        publishedWorkitemList.Add(workItemId);
                                }
                            }
                        }
                    }
                }

                return publishedWorkitemList;
            }
            catch (Exception ex)
            {
                // Any exception is logged and the method falls through to return null instead of a
                // partial list.
                LoggingHelper.LogException(GetType(), ex);
            }

            return null;
        }


        /// <summary>
        /// Gets the sort.
        /// </summary>
        /// <value>
        /// The sort.
        /// </value>
        public IComparer<Element> Sort
        {
            get
            {
                // Each read of the property creates a new TfsFieldSort instance.
                return new TfsFieldSort();
            }
        }
        #region Config Functions

        /// <summary>
        /// Does nothing when the wizard produced no document. Otherwise the XML is embedded in the
        /// active document under the "smartword4TFS_template_config" key, with the XML-instance
        /// namespace, and the same XDocument is kept on the panel's WizarConfig.
        /// </summary>
        private void SaveConfig(WizardForm wizardForm, SmartPanelUc smartPanelUc)
        {
            if (wizardForm.WizardXDocument != null)
            {
                XDocument configXDocument = wizardForm.WizardXDocument;
                DocumentUtility.EmbedUniqueXml(SmartWordAddin.ActiveDocument,
                    configXDocument, "http://www.w3.org/2001/XMLSchema-instance", "smartword4TFS_template_config");
                smartPanelUc.WizarConfig = configXDocument;
            }
        }

        #endregion
        #endregion

        #region AllLinks UC

        /// <summary>
        /// Shows links only when a connection exists, the AllLinksUC child is present and visible,
        /// the connection reports Connected after reopening, and a positive work item id is found.
        /// </summary>
        public void ShowAllLinksPanelOnEnter(SmartPanelUc smartPanelUc)
        {
            // This null check must come before OpenExistingConnection, which is called on the same
            // property.
            if (smartPanelUc.CurrentConnection == null)
                return;
            Control allLinksUc = ((Control) smartPanelUc).Controls["AllLinksUC"];
            if (allLinksUc == null || !allLinksUc.Visible)
                return;
            // The connection is reopened first, and its State is read only afterwards, so the
            // Connected test sees the result of the reopen.
            smartPanelUc.CurrentConnection.OpenExistingConnection();
            ConnectionInfo currentConnection = smartPanelUc.CurrentConnection;
            if (currentConnection == null || currentConnection.State != ConnectionState.Connected)
                return;
            int workItemId = CheckWorkItemId(smartPanelUc);
            // Only ids greater than zero open the panel, so both 0 and -1 results are ignored.
            if (workItemId > 0)
                ShowAllLinksPanelForSingleWorkitem(workItemId, smartPanelUc, true);
        }

        #endregion

        /// <summary>
        /// Both project information buttons are always switched together to the same enabled state.
        /// </summary>
        internal void ShowHideProjectInfo(bool enable)
        {
            btnProjectInformation.Enabled = enable;
            btnProjectInformationReview.Enabled = enable;
        }

        /// <summary>
        /// Makes visible only the children whose type equals controlType or whose direct base type
        /// does; a class two levels below controlType does not match. foundControl ends as the last
        /// match. It returns true, and shows the task pane, only when a match exists and it is not
        /// a PropertyUc; otherwise it returns false, even though foundControl may still be set.
        /// </summary>
        private bool ShowControlNew(Type controlType, SmartPanelUc uc, out Control foundControl)
        {
            Control.ControlCollection controlCollection = ((Control)uc).Controls;
            Dictionary<Control, bool> controlStatus = new Dictionary<Control, bool>();

            foundControl = null;
            bool result = false;

            for (int index = 0; index < controlCollection.Count ; index++)
			{
                Control control = controlCollection[index];
                try
                {
                    // result is assigned afresh for each child, so visibility and the match flag
                    // follow this child only.
                    result = control.GetType() == controlType || control.GetType().BaseType == controlType;
                }
                catch
                {
                }
                control.Visible = result;
                if (result)
                {
                    // Visibility is set in this first pass, and z-order in the second, so every
                    // child is hidden or shown before any is brought forward.
                    controlStatus.Add(control, true);
                    foundControl = control;
                }
                else
                {
                    controlStatus.Add(control, false);
                }
			}

            // Matches are brought to the front and the rest sent back, in collection order.
            foreach (KeyValuePair<Control, bool> keyValuePair in controlStatus)
            {
                Control key = keyValuePair.Key;
                if (keyValuePair.Value)
                    key.BringToFront();
                else
                    key.SendToBack();
            }

            // A found PropertyUc leaves the task pane visibility untouched and yields false.
            if (foundControl != null && !(foundControl is PropertyUc))
            {
                SmartWordAddin.PatternPanelTaskPane.Visible = true;
                return true;
            }

            return false;
        }

        internal void HidePropertyUc()
        {
            //Get the active BasePanelUc
            BasePanelUc activeBasePanelUc = Globals.ThisAddIn.BaseUc ?? Globals.ThisAddIn.CreateBasePanelUc();

            //Find the required control in the controls list
            if (activeBasePanelUc != null)
            {
                // The exact-type test finds ControlPropUc itself but not a class derived from it.
                // The first such child is taken.
                Control control = ((Control)activeBasePanelUc).Controls.Cast<Control>().ToList().Find(contr => contr.GetType() == typeof(ControlPropUc));
                if (control == null)
                    return;

                ControlPropUc controlPropUc = control as ControlPropUc;
                if (controlPropUc == null)
                    return;

                // Passing null clears the object the property control shows; when there is no
                // panel or no such child, nothing happens.
                controlPropUc.SetObject(null);
            }
        }

        /// <summary> Resets the control. In Tasks/Defects, create Smart Parts dialog 
        /// displays  Area Path from custom template section. 
        /// The values that are not allowable from TF service shouldn’t be added in the  Smart Parts. </summary>
        /// <param name="basePanel">The base panel.</param>
        public override void ResetRecentAddedControls(BasePanelUc basePanel)
        {
            // Works through the controls the repository recorded, clearing each value or keeping
            // it only when it is in the project's allowed list. The recorded list is read before
            // recording stops.
            ContentControlRepository repository = basePanel.Repository;
            List<BaseContentControl> recentlyAddedControls = repository.CachedControls();
            repository.TerminateRecordingControls();

            var smartPanelUc = SmartWordAddin.BaseUc as SmartPanelUc ?? SmartWordAddin.CreateBasePanelUc() as SmartPanelUc;

            foreach (var baseContentControl in recentlyAddedControls)
            {
                try
                {
                    // The element is updated from the panel before Element and IsSystemField are
                    // read, so the checks below use current metadata.
                    SmartOfficeRibbonHelper.UpdateElement(baseContentControl, smartPanelUc);
                    Element evlenoElement = baseContentControl.Element;
                    bool isSystemField = evlenoElement.IsSystemField;
                    baseContentControl.RemoveTempGroupInfo();
                    // Tabular rich text controls keep their value; only their temporary group info
                    // has been removed.
                    if (baseContentControl is TabularRichTextContentControl)
                        continue;
                    else if (isSystemField)
                    {
                        // With no panel, system-field controls are left unchanged.
                        if (smartPanelUc == null)
                            continue;

                        ConnectionInfo currentConnection = smartPanelUc.CurrentConnection;
                        if (currentConnection == null || currentConnection.SelectedTeamProject == null)
                        {
                            // Without a connection or team project nothing can be checked, so the
                            // value is reset. KeepDefaultValues is turned off only around the
                            // reset and then restored.
                            bool saveFlag1 = repository.KeepDefaultValues;
                            repository.KeepDefaultValues = false;
                            baseContentControl.XPath = string.Empty;
                            baseContentControl.ResetValue(true);
                            repository.KeepDefaultValues = saveFlag1;
                            continue;
                        }
                        // The allowed values are built per field from the team project, depending
                        // on the SimpleType AppInfo tag.
                        IList<string> allowedValues = new List<string>();

                        SimpleType simpleType = evlenoElement.Type as SimpleType;
                        if (simpleType != null && simpleType.AppInfo == "System.Users")
                        {
                            // User fields are matched against account names, not display names.
                            foreach (UserIdentity userIdentity in currentConnection.SelectedTeamProject.GetProjectUsers())
                                allowedValues.Add(userIdentity.AccountName);
                        }

                        if (simpleType != null && simpleType.AppInfo == "System.AreaPath" &&
                                 currentConnection.SelectedTeamProject != null)
                        {
                            foreach (string areaPath in
                                currentConnection.SelectedTeamProject.GetProjectAreaPaths(currentConnection))
                                allowedValues.Add(areaPath);
                        }
                        // The else below pairs only with this iteration-path test. User and
                        // area-path fields therefore also run the schema query and add its values
                        // to the list already built.
                        if (simpleType != null && simpleType.AppInfo == "System.IterationPath")
                        {
                            if (currentConnection.SelectedTeamProject != null)
                            {
                                foreach (string iterationPath in
                                    currentConnection.SelectedTeamProject.GetProjectIterations(currentConnection))
                                    allowedValues.Add(iterationPath);
                            }
                        }
                        else
                        {
                            // The query text is the inner text of the first appinfo markup node on
                            // the top-level complex type of that name. That type comes from the
                            // EVLENO schema when there is one, and from the connection schema
                            // otherwise.
                            string complexTypeName = baseContentControl.Element.ComplexType.Name;
                            // The schema comes from the connection's EVLENO schema when there is
                            // one, and from its plain schema otherwise.
                            XmlSchema retValue = (currentConnection.EvlenoSchema != null) ? currentConnection.EvlenoSchema.XmlSchema : currentConnection.Schema;
                            // This return leaves the whole method, so the remaining controls are
                            // not processed and RecentApplyControls is not cleared.
                            if (retValue == null)
                                return;

                            // Find yields null when no top-level complex type has that name; the
                            // next line then throws, the catch logs it, and this control keeps its
                            // value.
                            XmlSchemaComplexType topLevelComplexType = retValue.SchemaTypes.Values.OfType<XmlSchemaComplexType>().ToList().Find(obj => obj != null && obj.Name == complexTypeName);
                            // Reads only the first appinfo entry and its first markup node.
                            string queryString = topLevelComplexType.Annotation.Items.Cast<XmlSchemaAppInfo>().First().Markup.First().InnerText;

                            if (currentConnection.SelectedTeamProject != null)
                            {
                                foreach (string allowedValue in
                                    currentConnection.SelectedTeamProject.GetAllowedValues(currentConnection, queryString, baseContentControl.Element.FieldName, string.Empty, null))
                                    allowedValues.Add(allowedValue);
                            }
                        }

                        // The match is an exact, case-sensitive string comparison. A value is kept
                        // only if it is allowed and KeepDefaultValues is on. For example, an
                        // allowed "Alice" with KeepDefaultValues false is still reset.
                        bool isAllowedValue = allowedValues.Contains(baseContentControl.GetValue());
                        bool keepDefaultValues = repository.KeepDefaultValues;
                        if (isAllowedValue && keepDefaultValues)
                            continue;

                        // The flag is forced off for the reset and then put back to the value read
                        // above.
                        repository.KeepDefaultValues = false;
                        baseContentControl.XPath = string.Empty;
                        baseContentControl.ResetValue(true);
                        repository.KeepDefaultValues = keepDefaultValues;
                    }
                    else
                    {
                        // Non-system fields are always cleared, whatever their value.
                        baseContentControl.XPath = string.Empty;
                        baseContentControl.ResetValue(true);
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one control is logged and the loop goes on to the next.
                    LoggingHelper.LogException(GetType(), ex);
                }
            }

            // The panel's list of recently applied controls is cleared once every control has been
            // handled.
            basePanel.RecentApplyControls.Clear();

        }

        /// <summary>
        /// Resets the control
        /// </summary>
        /// <param name="basePanelUc"></param>
        /// <param name="baseContentControls"></param>
        public void ResetRecentAddedControls(BasePanelUc basePanelUc, List<BaseContentControl> baseContentControls)
        {
            // Same checks as the override, but on a list given by the caller. It does not update
            // elements from the panel, does not skip tabular controls, and does not stop
            // repository recording.
            ContentControlRepository repository = basePanelUc.Repository;        
            foreach (var baseContentControl in baseContentControls)
            {
                try
                {
                    Element evlenoElement = baseContentControl.Element;
                    bool isSystemField = evlenoElement.IsSystemField;
                    baseContentControl.RemoveTempGroupInfo();
                    if (isSystemField)
                    {
                        // The panel is looked up again for each system-field control, not once
                        // before the loop.
                        var smartPanelUc = SmartWordAddin.BaseUc as SmartPanelUc ?? SmartWordAddin.CreateBasePanelUc() as SmartPanelUc;
                        if (smartPanelUc == null)
                            continue;
                        ConnectionInfo currentConnection = smartPanelUc.CurrentConnection;
                        if (currentConnection == null || currentConnection.SelectedTeamProject == null)
                        {
                            // Without a connection or project, the value is reset with
                            // KeepDefaultValues briefly off and then restored.
                            bool saveFlag = repository.KeepDefaultValues;
                            repository.KeepDefaultValues = false;
                            baseContentControl.XPath = string.Empty;
                            baseContentControl.ResetValue(true);
                            repository.KeepDefaultValues = saveFlag;
                            continue;
                        }
                        IList<string> allowedValues = new List<string>();

                        SimpleType simpleType = evlenoElement.Type as SimpleType;
                        if (simpleType != null && simpleType.AppInfo == "System.Users")
                        {
                            foreach (UserIdentity userIdentity in currentConnection.SelectedTeamProject.GetProjectUsers())
                                allowedValues.Add(userIdentity.AccountName);
                        }

                        if (simpleType != null && simpleType.AppInfo == "System.AreaPath" &&
                            currentConnection.SelectedTeamProject != null)
                        {
                            foreach (string areaPath in
                                currentConnection.SelectedTeamProject.GetProjectAreaPaths(currentConnection))
                                allowedValues.Add(areaPath);
                        }
                        // As in the override, the else pairs only with the iteration-path test, so
                        // users and area paths also reach the schema query.
                        if (simpleType != null && simpleType.AppInfo == "System.IterationPath")
                        {
                            if (currentConnection.SelectedTeamProject != null)
                            {
                                foreach (string iterationPath in
                                    currentConnection.SelectedTeamProject.GetProjectIterations(currentConnection))
                                    allowedValues.Add(iterationPath);
                            }
                        }
                        else
                        {
                            string complexTypeName = baseContentControl.Element.ComplexType.Name;
                            XmlSchema retValue = (currentConnection.EvlenoSchema != null) ? currentConnection.EvlenoSchema.XmlSchema : currentConnection.Schema;
                            // Returning here ends the method, skipping later controls and the
                            // final clear.
                            if (retValue == null)
                                return;
                            XmlSchemaComplexType topLevelComplexType = retValue.SchemaTypes.Values.OfType<XmlSchemaComplexType>().ToList().Find(obj => obj != null && obj.Name == complexTypeName);
                            string queryString = topLevelComplexType.Annotation.Items.Cast<XmlSchemaAppInfo>().First().Markup.First().InnerText;
                            if (currentConnection.SelectedTeamProject != null)
                            {
                                foreach (string allowedValue in
                                    currentConnection.SelectedTeamProject.GetAllowedValues(currentConnection,
                                                                                           queryString,
                                                                                           baseContentControl.Element.FieldName,
                                                                                           string.Empty,
                                                                                           null))
                                    allowedValues.Add(allowedValue);
                            }
                        }

                        // An allowed value survives only while KeepDefaultValues is on; in every
                        // other case it is reset.
                        bool isAllowedValue = allowedValues.Contains(baseContentControl.GetValue());
                        bool keepDefaultValues = repository.KeepDefaultValues;
                        if (isAllowedValue && keepDefaultValues)
                            continue;

                        repository.KeepDefaultValues = false;
                        baseContentControl.XPath = string.Empty;
                        baseContentControl.ResetValue(true);
                        repository.KeepDefaultValues = keepDefaultValues;
                    }
                    else
                    {
                        // Non-system fields are always cleared.
                        baseContentControl.XPath = string.Empty;
                        baseContentControl.ResetValue(true);
                    }
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(GetType(), ex);
                }
            }
            // Cleared only when the loop finishes without the early return above.
            basePanelUc.RecentApplyControls.Clear();
        }
        #region Custom Ribbon Event

        /// <summary>
        /// Create smart parts event
        /// </summary>
        private void BtnCreateSmartPartsClick(object sender, RibbonControlEventArgs e)
        {
            // Creation goes ahead only when the track-changes check passes.
            if (!ValidateTrackChanges(true))
                return;
            AutoCreateSmartPart();
        }

        private void AutoCreateSmartPart(bool fromWizard = false)
        {
            // Add-in events are suppressed for the whole run; the finally block always turns them
            // back on, even after an early return.
            Globals.ThisAddIn.IgnoreEvents = true;
            // Telemetry is timed only for direct calls. From the wizard t stays 0, and the end
            // call is skipped too.
            long t = 0;
            if (fromWizard == false)
                t = LoggingHelper.TelemeteryLogOperationStart();
            try
            {              
                var smartPanel = SmartWordAddin.BaseUc as SmartPanelUc;
                if (smartPanel == null || smartPanel.Repository == null)
                {
                    FromReloadTemplate = true;
                    try
                    {
                        FromReloadTemplate = false;
                    }
                    catch (Exception)
                    {
                    }
                }

                // Without a panel and repository there is nothing to build from; only the finally
                // block runs.
                if (smartPanel == null || smartPanel.Repository == null)
                    return;



                //Backing up the user selection
                int startPostition = SmartWordAddin.Application.Selection.Range.Start;
                // The user's selection is saved so it can be restored once the templates are
                // reloaded.
                int endPostition = SmartWordAddin.Application.Selection.Range.End;

                
                try
                {
                    // The selection is collapsed to position 1 before work starts; failures to
                    // move it are ignored.
                    SmartWordAddin.Application.Selection.SetRange(1, 1);
                }
                catch
                {
                }

                smartPanel.Repository.CachedRange = 1;

                if (fromWizard)
                {
                    try
                    {
                        // From the wizard, its templates are applied and the configuration saved
                        // before the content control count is checked; errors there are logged and
                        // creation carries on.
                        TemplateConfig currentConfiguration = SmartOfficeRibbonHelper.GetWizardTemplates();
                        List<CustomTemplate> templates = currentConfiguration.Templates;

                        UpdateCustomTemplates(templates, true);

                        SmartOfficeRibbonHelper.SaveConfig(currentConfiguration, smartPanel);
                    }
                    catch (Exception ex)
                    {
                        LoggingHelper.LogException(GetType(), ex);
                    }
                    catch
                    {
                    }
                }

                // A document with no content controls stops here, before the processing flag is
                // set.
                if (smartPanel.Repository.BaseContentControls.Count <= 0)
                    return;

                smartPanel.Repository.SmartPartProcessing = true;

                var existingProperties = smartPanel.Repository.EvlenoProperty;
                int quickpartsBefore = existingProperties.QuickParts.Count;

                // Header and footer sections are accessed only once per repository; the flag
                // records the result of the access call.
                if (smartPanel.Repository.HeaderFooterAccessed == false)
                {
                    var retValue = DocumentUtility.AccessHeaderFooterSections(SmartWordAddin.ActiveDocument);
                    smartPanel.Repository.HeaderFooterAccessed = retValue;
                }
                /* Reloading the smart parts to show the custom CCs */
                LoadAllDynamicTemplates(true);
                // An empty authoring templates menu after reloading ends the run here.
                var menuCount = menuAuthoringAvailableTemplates.Items.Count;
                if (menuCount == 0)
                    return;

                var newProperties = existingProperties.QuickParts;
                int quickpartsAfter = newProperties.Count;
                // The smart parts controls are disabled before the processing flag is cleared.
                EnableSmarParts(false);
               
                smartPanel.Repository.SmartPartProcessing = false;

                //Enable disable the popup on create smartpart
                smartPanel.Repository.DisablePopup = true;
                try
                {
                    // The saved selection is restored; errors are ignored because the saved range
                    // may no longer be valid.
                    SmartWordAddin.Application.Selection.SetRange(startPostition, endPostition);
                }
                catch
                {
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged; the untyped catch after it handles throws that are not
                // Exception objects and logs them as a COM error.
                LoggingHelper.LogException(GetType(), ex);
            }
            catch
            {
                LoggingHelper.LogError(GetType(), "COM exception");
            }
            finally
            {
                if (fromWizard == false)
                {
                    Dictionary<string, string> properties = new Dictionary<string, string>();
                    Dictionary<string, double> metrics = new Dictionary<string, double>();
                    // The operation end is logged with empty property and metric sets.
                    LoggingHelper.TelemeteryLogOperationEnd(t, SmartWordOperations.CreateSmartPart, properties, metrics);
                }
                Globals.ThisAddIn.IgnoreEvents = false;
            }

        }

        /// <summary>
        /// Create selection based smart parts event
        /// </summary>
        private void BtnSelectionBasedSmartPartsClick(object sender, RibbonControlEventArgs e)
        {
            try
            {
                // A panel that cannot be found or created ends the handler, and the ribbon state
                // is still refreshed in finally.
                var smartPanelUc = SmartWordAddin.BaseUc as SmartPanelUc ??
                                   SmartWordAddin.CreateBasePanelUc() as SmartPanelUc;

                if (smartPanelUc == null)
                    return;

                // Smart-part processing is flagged before the track-changes check and cleared only
                // after the selection-based creation has run.
                smartPanelUc.Repository.SmartPartProcessing = true;

                if (!ValidateTrackChanges(false))
                    return;

                long t = LoggingHelper.TelemeteryLogOperationStart();
                //Let the new created controls will be recorded ,not the existing one
                smartPanelUc.Repository.RecordNewControls(false);
                CreateTemplateBasedOnSelection();
                smartPanelUc.Repository.TerminateRecordingControls();

                smartPanelUc.Repository.SmartPartProcessing = false;

                Dictionary<string, string> properties = new Dictionary<string, string>();
                Dictionary<string, double> metrics = new Dictionary<string, double>();
                LoggingHelper.TelemeteryLogOperationEnd(t, SmartWordOperations.CreateSelectionBasedSmartPart, properties, metrics);
            }
            catch
            {
            }
            finally
            {
                // The ribbon state is refreshed for the active document however the handler ends.
                SmartWordAddin.SetRibbonState(SmartWordAddin.ActiveDocument);
            }

        }


        #endregion
    }
}
