/*
 * Runs a work-item query picked in the panel through a background worker behind a modal progress
 * form, and compares the panel's schema with a target schema. ExecuteQuery reads schema,
 * connection and templates from the active SmartPanelUc, updates any matching query block, takes
 * the import settings from a dialog, the stored block or an external invocator, and packs them
 * into a DataImportContext for WorkerDoWork. The repository flags IsQueryOrGet and
 * IgnoreDeletingControl stay set only while a query runs, and each telemetry start is paired with
 * an end on every exit. The schema checks match complex types by AppInfo and fields by name,
 * ignoring case, and rename source fields to near matches. Misses are collected per complex type
 * AppInfo, GetStringForMissingFields turns them into a numbered text, and ResetSmartConrols
 * removes the repository controls bound to one such entry.
 */
using SmartOffice.TFSComponent;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.BusinessLogic;
using SmartOffice.Word.TemplateLibrary;
using TalleFen.Forms;
using TalleFen.UC;
using SmartWordInterface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using EVLENO.Adaptor;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using EVLENO.XSD;
using Microsoft.Office.Core;
using WE = Microsoft.Office.Interop.Word;
using System.Xml.Serialization;
using EVLENO.BaseBusinessLogic;
using Microsoft.Office.Tools.Word;

namespace TalleFen
{
    /// <summary>
    /// Helper class for Smart Office Ribbon
    /// </summary>
    public partial class SmartOfficeRibbonHelper
    {
        /// <summary>
        /// Execute query selected by the user and pastes the results in the document
        /// </summary>
        /// <param name="queryInfo">Query Information</param>
        internal void ExecuteQuery(QueryInfo queryInfo, ExternalInvocator externalInvocator = null)
        {
            //Checking if User Control is empty. If so then returning.
            SmartPanelUc userControlActive = _smartWordAddin.BaseUc as SmartPanelUc ?? _smartWordAddin.CreateBasePanelUc() as SmartPanelUc;
            // The fallback creates the base panel when none exists yet. If neither panel is a
            // SmartPanelUc the method returns before telemetry starts, so no end event is written.
            if (userControlActive == null)
            {
                return;
            }

            // Paired with TelemeteryLogOperationEnd on every exit, so the end is logged
            // even when the query fails.
            long operationId = LoggingHelper.TelemeteryLogOperationStart();

            #region setting block properties for telemetery
            ContentControlRepository repository = (ContentControlRepository)userControlActive.Repository;
            // Reset to false on every exit. The flag stays set only while this query runs.
            repository.IsQueryOrGet = true;

            // These are read here on the calling thread, and the same references travel to the
            // worker inside the DataImportContext below.
            Schema schema = userControlActive.Schema;
            bool isQueryEmpty = userControlActive.IsQueryEmpty;
            ConnectionInfo connectionInfo = userControlActive.CurrentConnection;
            List<DynamicTemplate> dynamicTemplates = userControlActive.DynamicTemplates;
            IEnumerable<NTemplate.ITemplate<DataContextTag, string>> allTemplates = userControlActive.GetAllTemplates();
            #endregion
            // A block that has a stored QueryPath must match both name and hierarchy, while a
            // block without a path matches on name alone. For example, a block named "Bugs" with
            // an empty path matches a query "Bugs" from any folder and then takes that folder's
            // path below.
            var queryBlock = repository.QueryBlockControls.Find(qBlock =>
            {
                if (!string.IsNullOrEmpty(qBlock.QueryPath))
                {
                    return qBlock.QueryName == queryInfo.QueryName && qBlock.QueryPath == queryInfo.QueryHierarchy;
                }

                return qBlock.QueryName == queryInfo.QueryName;
            });
            if (queryBlock != null)
            {
                // The stored block is refreshed with the query's current path, text and type.
                // Because a block was found, the dialog further down is not shown and the block's
                // own settings are used.
                queryBlock.QueryPath = queryInfo.QueryHierarchy;
                queryBlock.QueryString = queryInfo.QueryText;
                queryBlock.QueryType = queryInfo.QueryType;
            }
            // The count stays 0 when there is no connection or no selected team project. It is
            // shown in the dialog and reported as the WorkItemCount metric on every exit.
            int totalWiCount = 0;
            if (connectionInfo != null && connectionInfo.SelectedTeamProject != null)
            {
                totalWiCount = connectionInfo.SelectedTeamProject.GetQueryCount(queryInfo.QueryText);
            }

            // preferPosition and isEmptyBlock keep false unless the dialog sets them. isReadOnly
            // and filterTeamDefaultValues are assigned on each branch below, which the compiler
            // requires before they are read.
            bool isEmptyBlock = false;
            bool isReadOnly;
            bool filterTeamDefaultValues;
            bool preferPosition = false;
            #region Query Prior Information dialog
            // Settings come from one of three places: the dialog for a new block, the stored block
            // for a known one, or the external invocator. The invocator path shows no UI, never
            // inserts at the cursor, never creates an empty block and never filters team defaults.
            if (externalInvocator == null)
            {
                var dialog = new PreQueryDialog(queryInfo, totalWiCount);

                if (queryBlock == null)
                {
                    // OK takes the cursor-position choice, and Cancel clears the flag, ends
                    // telemetry and returns. Any other result falls through with preferPosition
                    // false but still reads the dialog's other options.
                    DialogResult resultPrompt = dialog.ShowDialog();
                    if (resultPrompt == DialogResult.OK)
                    {
                        preferPosition = dialog.CursorPosition;
                    }
                    else if (resultPrompt == DialogResult.Cancel)
                    {
                        repository.IsQueryOrGet = false;
                        LoggingHelper.TelemeteryLogOperationEnd(operationId, SmartWordOperations.QueryResults, new Dictionary<string, string>(), new Dictionary<string, double> { { "WorkItemCount", totalWiCount } });
                        return;
                    }

                    isEmptyBlock = dialog.EmptyBlock;
                    isReadOnly = dialog.IsReadOnly;
                    filterTeamDefaultValues = dialog.FilterTeamDefaultValues;
                }
                else
                {
                    // For a known block the dialog is constructed but never shown. isEmptyBlock
                    // stays false, and the read-only and filter settings come from the block.
                    isReadOnly = queryBlock.IsReadOnlyProcess;
                    filterTeamDefaultValues = queryBlock.FilterTeamDefaultValues;
                }
            }
            else
            {
                isReadOnly = externalInvocator.IsReadOnlyReport;
                isEmptyBlock = false;
                filterTeamDefaultValues = false;
            }
            #endregion
            // The selection is checked only when inserting at the cursor. When
            // HeaderFooterValidation returns true for it, the query is refused with an "Invalid
            // Range" message, and the flag and telemetry are closed the same way as a cancel.
            if (preferPosition)
            {
                WE.Range selectedRange = _smartWordAddin.ActiveDocument.Application.Selection.Range;
                if (HeaderFooterValidation(selectedRange))
                {
                    MessageBox.Show("Invalid Range", _smartWordAddin.MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    repository.IsQueryOrGet = false;
                    LoggingHelper.TelemeteryLogOperationEnd(operationId, SmartWordOperations.QueryResults, new Dictionary<string, string>(), new Dictionary<string, double> { { "WorkItemCount", totalWiCount } });
                    return;
                }
            }

            #region Interaction with the user
            // The worker supports cancellation so that the progress form's cancel handler,
            // CancelBackGroundWorker, can stop it.
            BackgroundWorker bw = new BackgroundWorker { WorkerSupportsCancellation = true };
            // Progress form to show while executing query.
            var progressForm = new CancelableProgressStatusForm(bw, repository);
            try
            {
                // The finally block clears this flag together with IsQueryOrGet and
                // IgnoreContentUpdating, so all three are false after the method returns, however
                // the run ended.
                repository.IgnoreDeletingControl = true;
                progressForm.SetProgressBarToMarquee();
                progressForm.CancelExecutionHandler += CancelBackGroundWorker;
                progressForm.UpdateProgress("Executing Query");
                // WorkerDoWork receives the context below as its argument, and
                // WorkerRunWorkerCompleted runs when it finishes. All three handlers are detached
                // again in finally.
                bw.DoWork += WorkerDoWork;
                bw.RunWorkerCompleted += WorkerRunWorkerCompleted;
                // IsQueryResultShow carries the dialog's EmptyBlock choice and IsReportingProcess
                // carries the read-only choice, whichever of the three sources set them.
                bw.RunWorkerAsync(new DataImportContext
                {
                    IsQueryResultShow = isEmptyBlock,
                    ProgressStatusForm = progressForm,
                    QueryInfo = queryInfo,
                    IsRefreshProcess = false,
                    Repository = repository,
                    Schema = schema,
                    IsQueryEmpty = isQueryEmpty,
                    CurrentConnection = connectionInfo,
                    DynamicTemplates = dynamicTemplates,
                    AllTemplates = allTemplates,
                    SmartPanelUc = userControlActive,
                    PreferPosition = preferPosition,
                    IsReportingProcess = isReadOnly,
                    FilterTeamDefaultValues = filterTeamDefaultValues,
                    TotalWiCount = totalWiCount
                });

                // ShowDialog blocks here until the progress form closes, and only then do the
                // resets in finally run.
                progressForm.ShowDialog();
                progressForm.Update();
            }
            catch (Exception ex)
            {
                // Exceptions from setup or from the modal form are logged and not rethrown, so
                // callers see a normal return.
                LoggingHelper.LogException(GetType(), ex);
            }
            finally
            {
                repository.IsQueryOrGet = false;
                repository.IgnoreDeletingControl = false;
                repository.IgnoreContentUpdating = false;
                progressForm.CancelExecutionHandler -= CancelBackGroundWorker;
                bw.DoWork -= WorkerDoWork;
                bw.RunWorkerCompleted -= WorkerRunWorkerCompleted;
                // Focus goes back to the Word window. The end event reports the same WorkItemCount
                // metric as the early exits.
                _smartWordAddin.Application.ActiveWindow.SetFocus();
                Dictionary<string, string> properties = new Dictionary<string, string>();
                Dictionary<string, double> metrics = new Dictionary<string, double>();
                metrics["WorkItemCount"] = totalWiCount;
                LoggingHelper.TelemeteryLogOperationEnd(operationId, SmartWordOperations.QueryResults, properties, metrics);
            }
            #endregion
        }

        /// <summary>
        /// Returns true only when every non-complex field of every source complex type, and every
        /// sub-element of the source's first root element, has a counterpart in the target. It
        /// stops at the first missing type or field. A near match renames the source field to the
        /// target's name and sets fieldMismatch. Null schemas or an exception give false with
        /// fieldMismatch false, although renames already made stay in the schema.
        /// </summary>
        private static bool CheckRootElementAndAllComplexTypeExistence(SmartPanelUc smartPanelUc, Schema targetSchema, string processTemplateName, out bool fieldMismatch)
        {
            try
            {
                Schema sourceSchema = smartPanelUc.Schema;
                if (sourceSchema != null && targetSchema != null)
                {
                    bool allComplexTypeExists = true;
                    bool rootElementExists = true;
                    bool allFieldsExist = true;
                    fieldMismatch = false;
                    LoggingHelper.Log(typeof(SmartOfficeRibbonHelper), "Process TemplateName:" + processTemplateName);

                    List<ComplexType> sourceComplexTypes = sourceSchema.ComplexTypes.ToList();
                    List<ComplexType> targetComplexTypes = targetSchema.ComplexTypes.ToList();

                    foreach (var ct in sourceComplexTypes)
                    {
                        // The break below for a missing field exits only the inner field loop, so
                        // this check ends the outer type loop on its next pass.
                        if (!allFieldsExist)
                        {
                            break;
                        }

                        // Types are paired by AppInfo ignoring case. A source type with no partner
                        // sets allComplexTypeExists and stops the walk.
                        var tct = targetComplexTypes.Find(te => te.AppInfo.ToLower() == ct.AppInfo.ToLower());
                        if (tct != null)
                        {
                            var sourceFields = ct.Elements;
                            var targetFields = tct.Elements;
                            foreach (var sourceElement in sourceFields)
                            {
                                // Only leaf fields are compared. Fields whose type is itself a
                                // complex type are passed over.
                                if (sourceElement.Type is ComplexType)
                                {
                                    continue;
                                }

                                // An exact match ignoring case is tried first, and the near-match
                                // search below runs only when that fails.
                                bool res = targetFields.Exists(el => el.FieldName.ToLower() == sourceElement.FieldName.ToLower());
                                if (!res)
                                {
                                    // Find returns the first target in list order that passes, so
                                    // list order decides ties. With a template name such as
                                    // "agile" and source field "priority", target "priorityagile2"
                                    // passes the first test and "prioritylevel" the second. For
                                    // source "priorityagile" and target "priority", the template
                                    // branch passes because the source starts with the target
                                    // name.
                                    var targetElement = targetFields.Find(targetEl =>
                                    {
                                        if (!string.IsNullOrEmpty(processTemplateName))
                                        {
                                            string wizardField = string.Format("{0}{1}", sourceElement.FieldName.ToLower(), processTemplateName.ToLower());
                                            if (targetEl.FieldName.ToLower().StartsWith(wizardField))
                                            {
                                                LoggingHelper.Log(typeof(SmartOfficeRibbonHelper), "Target Element:" + targetEl.FieldName.ToLower());
                                                LoggingHelper.Log(typeof(SmartOfficeRibbonHelper), "Source Element:" + sourceElement.FieldName.ToLower());
                                                return true;
                                            }
                                            else if (targetEl.FieldName.ToLower().StartsWith(sourceElement.FieldName.ToLower()))
                                            {
                                                return true;
                                            }
                                            else if (sourceElement.FieldName.ToLower().EndsWith(processTemplateName.ToLower()))
                                            {
                                                try
                                                {
                                                    string targetWizardField = string.Format("{0}{1}", targetEl.FieldName.ToLower(), processTemplateName.ToLower());
                                                    if (targetEl.FieldName.ToLower().StartsWith(targetWizardField))
                                                    {
                                                        LoggingHelper.Log(typeof(SmartOfficeRibbonHelper), "Target Element:" + targetEl.FieldName.ToLower());
                                                        LoggingHelper.Log(typeof(SmartOfficeRibbonHelper), "Source Element:" + sourceElement.FieldName.ToLower());
                                                        return true;
                                                    }
                                                    else if (sourceElement.FieldName.ToLower().StartsWith(targetEl.FieldName.ToLower()))
                                                    {
                                                        return true;
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Without a template name, either name being a prefix
                                            // of the other is enough. For example, "state" and
                                            // "statereason" match in both directions.
                                            if (targetEl.FieldName.ToLower().StartsWith(sourceElement.FieldName.ToLower()))
                                            {
                                                LoggingHelper.Log(typeof(SmartOfficeRibbonHelper), "Target Element:" + targetEl.FieldName.ToLower());
                                                LoggingHelper.Log(typeof(SmartOfficeRibbonHelper), "Source Element:" + sourceElement.FieldName.ToLower());
                                                return true;
                                            }
                                            else if (sourceElement.FieldName.ToLower().StartsWith(targetEl.FieldName.ToLower()))
                                            {
                                                LoggingHelper.Log(typeof(SmartOfficeRibbonHelper), "Target Element:" + targetEl.FieldName.ToLower());
                                                LoggingHelper.Log(typeof(SmartOfficeRibbonHelper), "Source Element:" + sourceElement.FieldName.ToLower());
                                                return true;
                                            }
                                        }

                                        return false;
                                    });

                                    res = targetElement != null;
                                    if (res)
                                    {
                                        // The element in the panel's schema is renamed in place,
                                        // so later lookups use the target's spelling.
                                        // fieldMismatch tells the caller that such a rename
                                        // happened.
                                        sourceElement.FieldName = targetElement.FieldName;
                                        fieldMismatch = true;
                                    }
                                    else
                                    {
                                        LoggingHelper.Log(typeof(SmartOfficeRibbonHelper), "Source Element:" + sourceElement.FieldName.ToLower() + " not found in targeted Schema");
                                    }
                                }

                                if (!res)
                                {
                                    allFieldsExist = false;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            allComplexTypeExists = false;
                            LoggingHelper.Log(typeof(SmartOfficeRibbonHelper), "Source Complex Type:" + ct.AppInfo.ToLower() + " not found in targeted Schema");
                            break;
                        }
                    }

                    // Root elements are compared only when all types and fields matched, and only
                    // the first root of each schema is used. With no source root, or one without
                    // sub-elements, this passes. With no target root, any source sub-element fails
                    // it.
                    if (allComplexTypeExists && allFieldsExist)
                    {
                        var rootElement = sourceSchema.RootElements.FirstOrDefault();
                        var targetRootElement = targetSchema.RootElements.FirstOrDefault();
                        if (rootElement != null)
                        {
                            foreach (var ele in rootElement.SubElements)
                            {
                                // A sub-element matches when the names are equal ignoring case, or
                                // on the same prefix rules as above. With a template name, the
                                // target must start with source plus template. Without one, the
                                // target must start with the source. Unlike the field check,
                                // nothing is renamed here.
                                if (targetRootElement == null || !targetRootElement.SubElements.Exists(elem =>
                                    {
                                        if (elem.FieldName.ToLower() == ele.FieldName.ToLower())
                                        {
                                            return true;
                                        }
                                        else if (!string.IsNullOrEmpty(processTemplateName))
                                        {
                                            string wizardField = string.Format("{0}{1}", ele.FieldName.ToLower(), processTemplateName.ToLower());
                                            if (elem.FieldName.ToLower().StartsWith(wizardField))
                                            {
                                                return true;
                                            }
                                        }
                                        else
                                        {
                                            return elem.FieldName.ToLower().StartsWith(ele.FieldName.ToLower());
                                        }

                                        return false;
                                    }))
                                {
                                    rootElementExists = false;
                                    break;
                                }
                            }
                        }
                    }

                    if (allComplexTypeExists && rootElementExists && allFieldsExist)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(SmartOfficeRibbonHelper), ex);
            }

            // Reached for null schemas, a failed check or an exception. The out parameter must be
            // assigned on this path before returning.
            fieldMismatch = false;
            return false;
        }

        /// <summary>
        /// Unlike the first overload, this one does not stop at a miss. It walks every source type
        /// and field and records each missing type, or each missing field, under its complex type's
        /// AppInfo. It skips the root-element check and uses GetTargetElement as the fallback. The
        /// dictionary is created first, so callers get a non-null one even after an exception.
        /// </summary>
        private static bool CheckRootElementAndAllComplexTypeExistence(SmartPanelUc smartPanelUc, Schema targetSchema, string processTemplateName, out bool fieldMismatch, out Dictionary<string, List<string>> elementsNotFoundInTarget)
        {
            elementsNotFoundInTarget = new Dictionary<string, List<string>>();
            try
            {
                Schema sourceSchema = smartPanelUc.Schema;
                if (sourceSchema != null && targetSchema != null)
                {
                    bool allComplexTypeExists = true;
                    bool allFieldsExist = true;
                    fieldMismatch = false;
                    LoggingHelper.Log(typeof(SmartOfficeRibbonHelper), "Process TemplateName:" + processTemplateName);

                    List<ComplexType> sourceComplexTypes = sourceSchema.ComplexTypes.ToList();
                    List<ComplexType> targetComplexTypes = targetSchema.ComplexTypes.ToList();

                    foreach (var ct in sourceComplexTypes)
                    {
                        var tct = targetComplexTypes.Find(te => te.AppInfo.ToLower() == ct.AppInfo.ToLower());
                        if (tct != null)
                        {
                            var sourceFields = ct.Elements;
                            var targetFields = tct.Elements;
                            foreach (var sourceElement in sourceFields)
                            {
                                if (sourceElement.Type is ComplexType)
                                {
                                    continue;
                                }

                                bool res = targetFields.Exists(el => el.FieldName.ToLower() == sourceElement.FieldName.ToLower());
                                if (!res)
                                {
                                    // The fallback is GetTargetElement, which pairs by
                                    // RefNameAppInfo, not the prefix rules of the first overload.
                                    var targetElement = GetTargetElement(processTemplateName, targetFields, sourceElement);

                                    res = targetElement != null;

                                    if (res)
                                    {
                                        sourceElement.FieldName = targetElement.FieldName;
                                        fieldMismatch = true;
                                    }
                                    else
                                    {
                                        LoggingHelper.Log(typeof(SmartOfficeRibbonHelper), "Source Element:" + sourceElement.FieldName.ToLower() + " not found in targeted Schema");
                                        // Each unmatched field is recorded once under its type. A
                                        // later rename of another field does not remove it.
                                        AddElementInDictionary(elementsNotFoundInTarget, ct, sourceElement.FieldName);
                                    }
                                }

                                if (!res)
                                {
                                    allFieldsExist = false;
                                }
                            }
                        }
                        else
                        {
                            // A missing type is recorded with an empty field list.
                            // ResetSmartConrols reads an empty list as "remove every control of
                            // this type".
                            AddElementInDictionary(elementsNotFoundInTarget, ct);
                            allComplexTypeExists = false;
                            LoggingHelper.Log(typeof(SmartOfficeRibbonHelper), "Source Complex Type:" + ct.AppInfo.ToLower() + " not found in targeted Schema");
                        }
                    }

                    // The result ignores root elements. fieldMismatch can be true while the result
                    // is false, because renames are kept even when other fields are missing.
                    return allComplexTypeExists && allFieldsExist;
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(SmartOfficeRibbonHelper), ex);
            }

            fieldMismatch = false;
            return false;
        }
        /// <summary>
        /// Get Target Element
        /// </summary>
        /// <param name="processTemplateName"></param>
        /// <param name="targetFields"></param>
        /// <param name="sourceElement"></param>
        /// <returns></returns>
        private static Element GetTargetElement(string processTemplateName, List<Element> targetFields, Element sourceElement)
        {
            // Returns the first target leaf whose RefNameAppInfo equals the source's ignoring
            // case, or whose FieldName does when the source has no RefNameAppInfo. If the source
            // has sub-elements, nothing qualifies and null comes back. Its caller runs it only
            // after no FieldName matched exactly, so there a result comes through the
            // RefNameAppInfo comparison. An exception, such as one from a target whose
            // RefNameAppInfo is null, is logged and gives null.
            try
            {
                foreach (Element targetEl in targetFields)
                {
                    //sourecElement should not have any sub elements, targetEl should not have any subElement
                    if ((targetEl.SubElements == null || targetEl.SubElements.Count == 0)
                        && (sourceElement.SubElements == null || sourceElement.SubElements.Count == 0))
                    {
                        if (sourceElement.RefNameAppInfo != null)
                        {
                            if (targetEl.RefNameAppInfo.ToLower() != sourceElement.RefNameAppInfo.ToLower())
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (targetEl.FieldName.ToLower() != sourceElement.FieldName.ToLower())
                            {
                                continue;
                            }
                        }

                        return targetEl;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(SmartOfficeRibbonHelper), ex);
            }

            return null;
        }

        /// <summary>
        /// Reads the panel's WizarConfig XML as a TemplateConfig and collects the schema elements
        /// its templates refer to into allElements. A null panel or config leaves the list
        /// unchanged. An exception is logged, and elements added before it stay in the list.
        /// </summary>
        private static void GetWizardUniqueElements(SmartPanelUc smartPanelUc, Schema sourceSchema, List<Element> allElements)
        {
            try
            {
                if (smartPanelUc == null || smartPanelUc.WizarConfig == null)
                {
                    return;
                }

                XmlSerializer serializer = new XmlSerializer(typeof(TemplateConfig));
                TemplateConfig tempConfig = (TemplateConfig)serializer.Deserialize(smartPanelUc.WizarConfig.CreateReader()) ?? new TemplateConfig();

                GetWizardTemplatesElements(sourceSchema, tempConfig.Templates, allElements);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(SmartOfficeRibbonHelper), ex);
            }
        }

        /// <summary>
        /// Walks the templates depth first, each template's nested Templates after its own fields.
        /// Each resolved element is added once per complex type AppInfo and field name, ignoring
        /// case. For example, two templates both naming field "Title" on type "Bug" add one
        /// element. An exception ends the whole walk but keeps what was added.
        /// </summary>
        private static void GetWizardTemplatesElements(Schema sourceSchema, List<CustomTemplate> customTemplates, List<Element> allElements)
        {
            try
            {
                foreach (CustomTemplate cTemplate in customTemplates)
                {
                    foreach (var fTemplate in cTemplate.Fields)
                    {
                        // GetElement can return null. Such a field is skipped and the walk goes on.
                        var element = GetElement(sourceSchema, cTemplate.ComplexType, fTemplate.ElementName);
                        if (element == null)
                        {
                            continue;
                        }

                        // The duplicate test reads ComplexType.AppInfo from each element, so every
                        // element in the list needs a complex type.
                        var existingElement = allElements.FirstOrDefault(e => e.ComplexType.AppInfo.ToLower() == element.ComplexType.AppInfo.ToLower() && e.FieldName.ToLower() == element.FieldName.ToLower());
                        if (existingElement == null)
                        {
                            allElements.Add(element);
                        }
                    }

                    GetWizardTemplatesElements(sourceSchema, cTemplate.Templates, allElements);
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(SmartOfficeRibbonHelper), ex);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Unlike the checks above, this lookup is exact and case-sensitive. The type may match by
        /// AppInfo or by Name, and the field matches by Name, not FieldName. An empty type or field
        /// name gives null.
        /// </summary>
        private static Element GetElement(Schema schema, string complexType, string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName) || string.IsNullOrEmpty(complexType))
            {
                return null;
            }

            var cType = schema.ComplexTypes.Find(compl => compl.AppInfo == complexType || compl.Name == complexType);
            if (cType == null)
            {
                return null;
            }

            return cType.Elements.Find(elem => elem.Name == fieldName);
        }

        /// <summary>
        /// Builds one numbered line per complex type, "1) Key", followed by each of its missing
        /// fields on its own line. Each field line is indented by the key's length plus 12 spaces,
        /// so under key "Bug" the fields start after 15 spaces. Entries follow the dictionary's
        /// enumeration order. Null is returned only when an exception was logged.
        /// </summary>
        private static StringBuilder GetStringForMissingFields(Dictionary<string, List<string>> elementsNotFoundInTarget)
        {
            long operationId = LoggingHelper.LogOperationStart(typeof(SmartOfficeRibbonHelper), "GetStringForMissingFields");
            try
            {
                StringBuilder sb = new StringBuilder();
                for (int count = 0; count < elementsNotFoundInTarget.Count; count++)
                {
                    var dict = elementsNotFoundInTarget.ElementAt(count);
                    // LINQ Count over the string counts its characters, the same value as Length.
                    var length = dict.Key.Count();
                    sb.AppendLine((count + 1).ToString(CultureInfo.InvariantCulture) + ") " + dict.Key);
                    var values = dict.Value;
                    for (int count1 = 0; count1 < values.Count; count1++)
                    {
                        for (int i = 0; i < length + 12; i++)
                        {
                            sb.Append(" ");
                        }

                        sb.AppendLine(values[count1]);
                    }
                }

                return sb;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(SmartOfficeRibbonHelper), ex);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(typeof(SmartOfficeRibbonHelper), operationId, "GetStringForMissingFields");
            }

            return null;
        }

        /// <summary>
        /// Creates the list under the type's AppInfo on first use, so a call without fieldName only
        /// ensures that the key exists with a possibly empty list. Field names are added once,
        /// compared with case.
        /// </summary>
        private static void AddElementInDictionary(Dictionary<string, List<string>> elementsNotFoundInTarget, ComplexType parentComplextType, string fieldName = null)
        {
            try
            {
                string parentkeyQuery = parentComplextType.AppInfo;
                List<string> elementsNames;
                if (elementsNotFoundInTarget.ContainsKey(parentkeyQuery))
                {
                    elementsNames = elementsNotFoundInTarget[parentkeyQuery];
                }
                else
                {
                    elementsNames = new List<string>();
                    elementsNotFoundInTarget.Add(parentkeyQuery, elementsNames);
                }

                if (!string.IsNullOrEmpty(fieldName))
                {
                    if (!elementsNames.Contains(fieldName))
                    {
                        elementsNames.Add(fieldName);
                    }
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(SmartOfficeBusinessLogic), exception);
            }
        }

        /// <summary>
        /// remove smart controls that are belongs to fields those are missing in removed/new schema from the Repository
        /// </summary>
        /// <param name="complextTypeKeyValue">new removed missing fields from schema</param>
        /// <param name="repository">Repository</param>
        /// <returns>is any app info field is removed</returns>
        private static bool ResetSmartConrols(KeyValuePair<string, List<string>> complextTypeKeyValue, ContentControlRepository repository)
        {
            // Finds controls whose element's complex type AppInfo equals the key ignoring case.
            // With an empty field list, every such control is removed and the result is true. With
            // names, only controls whose FieldName is listed, ignoring case, are removed and the
            // result stays false. An empty key returns false at once.
            bool complexTypeRemove = false;
            try
            {
                string complexTypeName;
                if (string.IsNullOrEmpty(complextTypeKeyValue.Key))
                {
                    return complexTypeRemove;
                }

                complexTypeName = complextTypeKeyValue.Key.ToLower();
                List<string> fieldNames = complextTypeKeyValue.Value;
                var baseControls = repository.BaseContentControls;
                var baseControlsToBeDeleted = baseControls.FindAll(bc =>
                {
                    if (bc.Element != null && bc.Element.ComplexType != null && !string.IsNullOrEmpty(bc.Element.ComplexType.AppInfo))
                    {
                        return bc.Element.ComplexType.AppInfo.ToLower() == complexTypeName;
                    }

                    return false;
                });

                bool hasFieldNames = fieldNames.Count > 0;
                // GroupBy builds its groups when the foreach starts, so ParentId values cleared
                // inside the loop do not change the grouping.
                var baseControlsToBeDeletedGroupedByParentId = baseControlsToBeDeleted.GroupBy(bc => bc.ParentId);
                foreach (var baseControlsToBeDeletedGroupParent in baseControlsToBeDeletedGroupedByParentId)
                {
                    if (!hasFieldNames)
                    {
                        //remove parentId for child controls of controls that we want to remove
                        string parentId = baseControlsToBeDeletedGroupParent.Key;
                        // The group key is the ParentId shared by the controls being removed, so
                        // this clears ParentId on every repository control with that same parent.
                        RemoveParentId(baseControls, parentId);
                        complexTypeRemove = true;
                    }

                    var baseControlsToBeDeletedGroup = baseControlsToBeDeletedGroupParent.ToList();
                    foreach (BaseContentControl baseContentControl in baseControlsToBeDeletedGroup)
                    {
                        // Each control has its own try block, so one failing removal is logged and
                        // the rest still go ahead.
                        try
                        {
                            if (baseContentControl.Element != null)
                            {
                                if (hasFieldNames && string.IsNullOrEmpty(fieldNames.FirstOrDefault(fieldName => fieldName.ToLower() == baseContentControl.Element.FieldName.ToLower())))
                                {
                                    // skip controls whose field is not among the missing fields
                                    continue;
                                }

                                // The FieldName test above must run before Element is set to null
                                // here. The control is emptied of tag, SysRef, element and XPath
                                // and marked Deleted before the repository removes it.
                                baseContentControl.ControlTag = string.Empty;
                                baseContentControl.MetaInfo.SysRef = null;
                                baseContentControl.MetaInfo.Deleted = true;
                                baseContentControl.Element = null;
                                baseContentControl.XPath = string.Empty;
                                repository.Remove(baseContentControl);
                            }
                            else
                            {
                                LoggingHelper.Log(typeof(SmartOfficeRibbonHelper), complextTypeKeyValue.Key + " found in document.");
                            }
                        }
                        catch (Exception rEx)
                        {
                            LoggingHelper.LogException(typeof(SmartOfficeRibbonHelper), rEx);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(SmartOfficeRibbonHelper), ex);
            }

            return complexTypeRemove;
        }

        /// <summary>
        /// Remove ParentId
        /// </summary>
        /// <param name="baseContentControls">base content controls</param>
        /// <param name="parentId">parent id to remove</param>
        private static void RemoveParentId(List<BaseContentControl> baseContentControls, string parentId)
        {
            // Compares ParentId by plain string equality. A null group key therefore matches
            // controls whose ParentId is null, and those are set to the empty string.
            try
            {
                foreach (var parentBaseControl in baseContentControls)
                {
                    if (parentBaseControl.ParentId == parentId)
                    {
                        parentBaseControl.ParentId = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(SmartOfficeRibbonHelper), ex);
            }
        }
    }
}
