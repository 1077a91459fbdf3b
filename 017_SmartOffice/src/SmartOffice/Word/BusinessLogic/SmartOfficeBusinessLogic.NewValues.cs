/*
 * Refreshes Word content controls with values fetched from a team project. GetNewValues turns a
 * master item path into reference ids, joins them into a filter, and fetches one XDocument. It
 * maps each control to a value from that document and writes it through either the bound or the
 * unbound path, which is chosen by the repository. When workflow is enabled, a second pass over
 * another set of reference paths fills dropdown and combo box choices and stamps SysRef dates.
 * UpdateSysRef and SetChangedateFromXElement set the LastModifiedTime of a control's first SysRef,
 * taken from the XML or from the work item. Separate helpers turn HTML into cached WordML and
 * attach schema elements to the repository's controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using SmartOffice.TFSLibrary;
using SmartWordInterface;
using EVLENO.Adaptor;
using EVLENO.BaseBusinessLogic;
using EVLENO.XSD;
using EVLENO.Domain.ContentControl;
using EVLENO.Utility;
using EVLENO.Domain.ContentControl.Word;
using Element = EVLENO.XSD.Element;
using DataReference = SmartOffice.TFSLibrary.DataReference;
using ConnectionState = SmartOffice.TFSLibrary.ConnectionState;
using ContentControl = Microsoft.Office.Interop.Word.ContentControl;
using Microsoft.Office.Interop.Word;
using System.Collections;
using EVLENO.Domain.ContentControl.Xml;
using System.Configuration;
using System.Globalization;
using System.Reflection;

namespace SmartOffice.Word.BusinessLogic
{
    public partial class SmartOfficeBusinessLogic : BaseBusinessLogic
    {
        /// <summary>
        /// Runs the whole refresh for one reference path. Any exception is logged by the outer
        /// catch and never reaches the caller. Only referencePath.Key is read; the Value of the
        /// pair is unused here.
        /// </summary>
        internal void GetNewValues(KeyValuePair<string, string> referencePath, ConnectionInfo connection, ContentControlRepository repository, List<DataReference> listDataReferences = null, bool enableWorkFlow = false, bool isRefresh = false)
        {
            try
            {
                List<string> arrayOfDataReferenceIds = null;
                // A null listDataReferences leaves the id list null and the adaptor list empty, so
                // the id lookup gets no restriction from explicit references.
                if (listDataReferences != null)
                {
                    arrayOfDataReferenceIds = new List<string>();
                    // Null references are skipped for the id list, but the Cast below still takes
                    // every element, nulls included.
                    arrayOfDataReferenceIds.AddRange(listDataReferences.Where(reference => reference != null).Select(reference => reference.Id));
                }
                List<EVLENO.Adaptor.DataReference> listTFSDatRef = new List<EVLENO.Adaptor.DataReference>();
                string sRefMasterItemPath = referencePath.Key;
                if (listDataReferences != null)
                {
                    listTFSDatRef = listDataReferences.Cast<EVLENO.Adaptor.DataReference>().ToList();
                }
                IList<string> referenceIds = GetReferenceIDsForProjectPath(sRefMasterItemPath, repository, arrayOfDataReferenceIds, listTFSDatRef, isRefresh);

                // With no ids there is nothing to query, so the method returns before the
                // connection is checked or anything is fetched.
                if (referenceIds.Count == 0)
                {
                    return;
                }

                // Create filter
                var filter = new GenericDataFilter();
                // Each id is followed by a comma, so ids "12" and "15" give the condition "12,15,"
                // with a trailing comma.
                var condition = referenceIds.Aggregate(string.Empty, (current, id) => current + id + ",");
                filter.Condition = condition;

                // A connection that is not Opened ends the refresh quietly. The filter built above
                // is then discarded.
                if (connection.State != ConnectionState.Opened)
                {
                    return;
                }

                TeamProject project = connection.SelectedTeamProject;

                var fieldFilter = GetFieldFilterForDataReferences(listDataReferences, repository);
                filter.FieldsFilter = fieldFilter;

                // This single fetch feeds both passes and every UpdateSysRef call below, so the
                // data is never fetched again within one refresh.
                var xDocument = project.GetDataXml(filter);


                IEnumerable<string> refPaths;
                IEnumerable<SysRef> sysRefs;

                // Remembers the last rich text control handled in the unbound branch. It is used
                // for the selection nudge after the loop.
                RichTextContentControl richTextContentControl = null;
                // The final false picks the first set of reference paths. The workflow pass
                // repeats this call with true.
                GetReferencePathList(repository, out refPaths, out sysRefs, listDataReferences, false);
                var referencePaths = refPaths.ToList();
                var properties = ReadDataFromReference(xDocument, referencePaths, sRefMasterItemPath, repository, sysRefs);

                if (properties != null && properties.Count > 0)
                {
                    // Get value against each property xpath in xml
                    foreach (var valuePair in properties)
                    {
                        // KeepControlsBinding decides the write path for every control in this
                        // loop. The bound path also receives the project and the XDocument.
                        if (repository.KeepControlsBinding)
                        {
                            PerformGetNewValueOndataReference(connection, repository, listDataReferences, enableWorkFlow, valuePair.Key, connection, valuePair, project, xDocument);
                        }
                        else
                        {
                            if (valuePair.Key is RichTextContentControl)
                                richTextContentControl = valuePair.Key as RichTextContentControl;
                            PerformGetNewValueOndataReferenceForUnbinded(connection, repository, listDataReferences,enableWorkFlow, valuePair.Key,valuePair,xDocument);
                        }
                    }

                    // The selection is moved to just inside the remembered rich text control, one
                    // position past its start, and is then put back on the user's original range.
                    // Any failure here is ignored so the refresh still continues.
                    try
                    {
                        //Content Control border issue handling
                        if (richTextContentControl != null)
                        {
                            ContentControl document = richTextContentControl.Control;
                            var selectionRange = WordSmartApplication.Application.Selection.Range;
                            WordSmartApplication.Application.Selection.SetRange(document.Range.Start + 1, document.Range.Start + 1);
                            WordSmartApplication.Application.Selection.SetRange(selectionRange.Start, selectionRange.End);
                        }
                    }
                    catch (Exception e)
                    {
                    }
                }
                // Without workflow, the refresh ends after the value pass.
                if (!enableWorkFlow)
                {
                    return;
                }

                // Reads a second set of controls and values from the same XDocument, without
                // fetching again.
                GetReferencePathList(repository, out refPaths, out sysRefs, listDataReferences, true);
                referencePaths = refPaths.ToList();
                properties = ReadDataFromReference(xDocument, referencePaths, sRefMasterItemPath, repository, sysRefs);

                if (properties == null || properties.Count == 0)
                {
                    return;
                }

                foreach (var valuePair in properties)
                {
                    // Each control has its own empty catch. A failure on one control does not stop
                    // the others from getting SysRef updates.
                    try
                    {
                        var baseControl = valuePair.Key;
                        // Only dropdown lists and combo boxes are refilled with allowed values.
                        // Every control in this pass still reaches UpdateSysRef.
                        if (baseControl.Control.Type == WdContentControlType.wdContentControlDropdownList ||
                            baseControl.Control.Type == WdContentControlType.wdContentControlComboBox)
                        {
                            try
                            {
                                this.WorkFlowBusinessLogic.FillControlWithAllowedValues(connection, baseControl);
                            }
                            catch { }
                        }
                        UpdateSysRef(xDocument, baseControl, connection, listDataReferences);
                    }
                    catch { }



                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
            }
        }

        /// <summary>
        /// Writes one value into an unbound control according to its Word control type and then
        /// updates the SysRef date. A read-only element is unlocked first, and the finally block
        /// locks it again on every exit, including the early returns and the catch.
        /// </summary>
        private void PerformGetNewValueOndataReferenceForUnbinded(ConnectionInfo connectionInfo, ContentControlRepository contentControlRepository, List<DataReference> listDataReferences, bool enableWorkFlow, BaseContentControl baseContentControl, KeyValuePair<BaseContentControl, string> valuePair, XDocument xDocument)
        {
            try
            {
                if (baseContentControl.Element.Readonly)
                    baseContentControl.Control.LockContents = false;

                // Picture controls get no value written here, but they still go through
                // UpdateSysRef and have Dirty cleared.
                if (baseContentControl.Control.Type != WdContentControlType.wdContentControlPicture)
                {
                    if (baseContentControl.Control.Type == WdContentControlType.wdContentControlDropdownList ||
                              baseContentControl.Control.Type == WdContentControlType.wdContentControlComboBox)
                    {
                        try
                        {
                            // Allowed values are loaded before matching, so a value that is
                            // already among the allowed entries can be found and selected.
                            if (enableWorkFlow)
                            {
                                this.WorkFlowBusinessLogic.FillControlWithAllowedValues(connectionInfo, baseContentControl);
                            }

                            var newValue = valuePair.Value;

                            IEnumerable<ContentControlListEntry> entries = baseContentControl.Control.DropdownListEntries.Cast<ContentControlListEntry>();
                            // An empty or null value resets the control and returns at once. That
                            // exit skips UpdateSysRef.
                            if (string.IsNullOrEmpty(newValue))
                            {
                                if (baseContentControl.Dirty)
                                {
                                    baseContentControl.Dirty = false;
                                }
                                baseContentControl.ResetValue(false);
                                return;
                            }
                            // An entry matches when its Value or its Text equals the new value
                            // exactly (case-sensitive). The first match found wins.
                            var listMatched = entries.FirstOrDefault((obj) =>
                            {
                                return
                                    (obj.Value != null && obj.Value == newValue) ||
                                    (obj.Text == newValue);
                            });
                            if (listMatched != null)
                            {
                                listMatched.Select();
                            }
                            else
                            {
                                // If nothing matches, an entry whose text and value are both the
                                // new value is added and selected, so the control still shows the
                                // fetched value.
                                baseContentControl.Control.DropdownListEntries.Add(newValue, newValue, 0).Select();
                            }
                        }
                        catch (Exception ex)
                        {
                            LoggingHelper.LogException(this.GetType(), ex);
                            // A failure in the list branch is logged and returns before
                            // UpdateSysRef.
                            return;
                        }
                    }
                    else if (baseContentControl is RichTextContentControl)
                    {
                        baseContentControl.SetControlValueUnbinded(valuePair.Value);
                    }
                    else
                    {
                        string[] controlValues = new string[] { };

                        var value = valuePair.Value;

                        // CRLF pairs become vertical tabs, which Word treats as manual line
                        // breaks. For example "a\r\nb" becomes "a\vb". That result holds no \r or
                        // \n, so controlValues stays empty.
                        if (valuePair.Value != null && valuePair.Value.Contains(Environment.NewLine))
                        {
                            value = valuePair.Value.Replace("\r\n", "\v");
                        }

                        try
                        {
                            // A lone \r or \n left after the replacement fills controlValues. This
                            // drives the multiline switch below. A null value throws here; the
                            // catch logs it and returns without updating SysRef.
                            if (value.Contains("\r"))
                            {
                                controlValues = value.Split('\r');
                            }
                            else if (value.Contains("\n"))
                            {
                                controlValues = value.Split('\n');
                            }
                            // Handle for Multiline.
                            if (baseContentControl.Control.MultiLine)
                            {
                                DocumentUtility.MoveRichToNextLineIfLabelBeforeRich(baseContentControl.Control);

                                baseContentControl.Control.Range.Text = value;
                            }
                            else if (controlValues.Count() > 0)
                            {
                                baseContentControl.Control.MultiLine = true;
                                DocumentUtility.MoveRichToNextLineIfLabelBeforeRich(baseContentControl.Control);
                                baseContentControl.Control.Range.Text = value;
                            }
                            else if (!string.IsNullOrEmpty(baseContentControl.Element.BaseType) && baseContentControl.Element.BaseType.ToLower() == "string" && baseContentControl.Element.FieldName.ToLower() == "history")
                            {
                                baseContentControl.Control.Range.Text = string.Empty;
                            }
                            else
                            {
                                // For the system.id field, the text is rewritten only when it
                                // differs ignoring case. For example, "ABC" stays as it is when
                                // the value is "abc".
                                if (baseContentControl.Element != null && !string.IsNullOrEmpty(baseContentControl.Element.RefNameAppInfo) && baseContentControl.Element.RefNameAppInfo.ToLower() == "system.id")
                                {
                                    if (baseContentControl.Control.Range.Text.ToLower() != value.ToLower())
                                        baseContentControl.Control.Range.Text = value;
                                }
                                else
                                {
                                    // Date controls get their placeholder set before the text is
                                    // written.
                                    if (baseContentControl is DateContentControl)
                                    {
                                        baseContentControl.SetPlaceHolder();
                                    }
                                    baseContentControl.Control.Range.Text = value;
                                }

                                bool isIdHyperlink;
                                // A missing or unparsable IsIdHyperlink setting leaves the flag
                                // false. When it is true, every control reaching this branch is
                                // given the hyperlink step, not only id fields.
                                bool.TryParse(ConfigurationManager.AppSettings.Get("IsIdHyperlink"), out isIdHyperlink);
                                if (isIdHyperlink)
                                {
                                    MakeHyperlinkControl(baseContentControl, value, connectionInfo.SelectedTeamProject);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            LoggingHelper.LogException(this.GetType(), e);
                            return;
                        }
                    }
                }

                // Runs after a successful write, or for picture controls. Dirty is cleared only
                // after the SysRef update.
                UpdateSysRef(xDocument, baseContentControl, connectionInfo, listDataReferences);
                if (baseContentControl.Dirty)
                {
                    baseContentControl.Dirty = false;
                }
                return;
            }
            catch
            {
                return;
            }
            finally
            {
                if (baseContentControl.Element.Readonly)
                    baseContentControl.Control.LockContents = true;
            }
        }

        /// <summary>
        /// Converts a rich text control's HTML value into WordML. It cleans styles against the page
        /// width, swaps image URLs, keeps the text outside the html tag in front of the body
        /// content, and fixes blockquotes, rich text issues and empty paragraphs. After conversion
        /// it fixes RTL paragraphs and adds an extra paragraph.
        /// </summary>
        private string SetHtmlToWordML(ContentControlRepository contentControlRepository, KeyValuePair<BaseContentControl, string> valuePair, RichTextContentControl richTextContentControl)
        {
            #region Preprocess HTML
            float pageWidth = contentControlRepository.PageWidth;
            string modifiedHtml = HtmlUtility.HtmlStylesValidation(valuePair.Value, pageWidth);
            string html = GetImageUrlReplacedHtml(modifiedHtml, contentControlRepository);
            string htmlHeader = HtmlUtility.GetHtmlOutsideHtmlTag(html);
            string extractedBodyHtml = HtmlUtility.ExtractBodyTag(html);
            extractedBodyHtml = htmlHeader + extractedBodyHtml;
            #endregion
            extractedBodyHtml = HtmlUtility.ReplacingBlockquoteTagwithDivTag(extractedBodyHtml);
            string handledHtml = HtmlUtility.HandleRichTextIssues(extractedBodyHtml);
            handledHtml = HtmlUtility.ModifyEmptyParagraph(handledHtml, true);
            string wordMl = GetWordMlUsingHtml(handledHtml, valuePair.Value, richTextContentControl, contentControlRepository.OfficeVersion);
            wordMl = XmlUtility.ValidateRtlParagraphs(wordMl);
            wordMl = XmlUtility.InsertExtraPara(wordMl);

            // Note that the cached HTML is the style-validated text from before image URL
            // replacement. The cached value is the final WordML that is also returned.
            richTextContentControl.CacheHtml = modifiedHtml;
            richTextContentControl.CachedValue = wordMl;

            return wordMl;
        }
        
        /// <summary>
        /// Sets up the arguments for the tabular HTML-to-WordML conversion. A null control, or an
        /// element with no Type, yields an empty string.
        /// </summary>
        private string GetWordMlUsingHtml(string modifiedHtml, string controlValue, RichTextContentControl contentControl, int officeVersion)
        {
            var field = contentControl?.Element.Type;

            if (field == null)
            {
                return string.Empty;
            }

            var contentControlRepository = contentControl.Repository;
            var tabularFieldColumns = field.TabularFieldColumns;
            var wordAssembly = WordSmartApplication.GetType().Assembly;
            var isTabularHtml = contentControlRepository.IsTabularHtml;

            var maxGroup = GroupManager.GetMaxGroup(contentControlRepository.EvlenoProperty, true);
            // localId is the element's position among its parent's sub-elements, written without
            // culture formatting.
            var localId = contentControl.Element.ParentElement.SubElements.IndexOf(contentControl.Element).ToString(CultureInfo.InvariantCulture);

            int combinedTableId;
            // The table id is made by joining the digits "9", maxGroup and localId. For example,
            // maxGroup 3 and localId 2 give 932. If the text is not a valid int (too long, or "-1"
            // when the element is missing), TryParse leaves 0.
            int.TryParse("9" + maxGroup + localId, out combinedTableId);
            float totalWidthPoints = contentControlRepository.PageWidth;

            // Counts as a work item refresh while the repository is either refreshing or
            // publishing.
            var isWorkItemRefresh = contentControlRepository.IsRefreshing || contentControlRepository.Publishing;
            return XmlUtility.HandleAndConvertTabularHtmlToWordMl(modifiedHtml, controlValue, tabularFieldColumns, wordAssembly,
                officeVersion, "TalleFen.Resources.TabularContentStructure.docx", isTabularHtml, isWorkItemRefresh, combinedTableId, totalWidthPoints, contentControl.ContainerWidth, false);
        }


        /// <summary>
        /// Sets LastModifiedTime on the first SysRef of a control. It tries, in order, a
        /// changed-date sibling of the matching ID element, a changed-date sibling of a related
        /// element, and finally the work item's ChangedDate from the server. A control with no
        /// SysRef list is left untouched.
        /// </summary>
        private void UpdateSysRef(XDocument xDocument, BaseContentControl baseContentControl, ConnectionInfo connectionInfo, List<DataReference> listDataReferences)
        {
            var metaInfo = baseContentControl?.MetaInfo?.SysRef;
            if (metaInfo == null)
            {
                return;
            }
            //when the control is dirty and the refresh is triggered, this control should not be updated again here.
            if (listDataReferences != null)
            {
                // A control tied to a reference that is IsFalseDirty but not IsDirty is skipped,
                // as the comment above explains.
                var falsedirtyRefs = listDataReferences.FindAll(dr => dr.IsFalseDirty && !dr.IsDirty);
                var isDirty = falsedirtyRefs.Exists(dr => dr.ControlId == baseContentControl.Id);
                if (isDirty)
                {
                    return;
                }
            }

            
            var sysRef = baseContentControl.MetaInfo.SysRef.FirstOrDefault();
            if (sysRef == null)
            {
                return;
            }

            var refId = sysRef.Id;
            // Finds an element named ID or id whose text equals the SysRef id. For example, id
            // "42" matches <ID>42</ID> anywhere in the document.
            var xPath = "//*[(local-name()='ID' or local-name()='id') and text()='" + refId + "'][1]";
            var element = xDocument.XPathSelectElement(xPath);
            var listSysref = baseContentControl.MetaInfo.SysRef;
            if (listSysref.Count == 0)
            {
                return;
            }
            var id = listSysref[0].Id;
            if (element != null)
            {
                
                // Passes the matched ID element and its siblings, which is the record that holds
                // it, to the changed-date search.
                var currentElement = element.Parent?.Elements().ToList();
               
                var func = SetChangedateFromXElement(baseContentControl, currentElement);
                if (func)
                {
                    return;
                }

                if (element.Parent == null)
                {
                    return;
                }

                XElement relatedWorkItem = null;

                // Both lists come from the language pack's names for ChangedDate. The first holds
                // lower-cased names and the second upper-cased ones.
                var upperCaseChangedDateList = EVLENO.Utility.LanguagePack.GetList(MyField.ChangedDate).Select(x=>x.ToLower()).Distinct().ToList();
                var lowerCaseChangedDateList = EVLENO.Utility.LanguagePack.GetList(MyField.ChangedDate).Select(x=> x.ToUpper()).Distinct().ToList();
                foreach (var changedDateMultilingual in upperCaseChangedDateList)
                {
                    // Looks for an element whose local name is one of those changed-date names and
                    // whose text equals the SysRef id.
                    var xpath2 = "//*[local-name()= '" + changedDateMultilingual + "' and text()='" + id + "']";
                    relatedWorkItem = xDocument.XPathSelectElement(xpath2);

                    if (relatedWorkItem != null)
                        break;
                }

                if (relatedWorkItem == null)
                {
                    foreach (var changedDateMultilingual in lowerCaseChangedDateList)
                    {
                        // Repeats the search with the upper-cased names when the lower-cased ones
                        // found nothing.
                        var xpath2 = "//*[local-name()= '" + changedDateMultilingual.ToUpper() + "' and text()='" + id + "']";
                        relatedWorkItem = xDocument.XPathSelectElement(xpath2);

                        if (relatedWorkItem != null)
                            break;
                    }
                }

                if (relatedWorkItem == null)
                {
                    return;
                }

                var relatedworkItem=    relatedWorkItem.Parent?.Elements().ToList();
                // Tries the related element's siblings for a changed date before falling back to
                // the server.
                var func2 = SetChangedateFromXElement(baseContentControl, relatedworkItem);
                if (func2)
                {
                    return;
                }

                // The related element's text is parsed as a work item id. The item's ChangedDate
                // is then fetched and used.
                var workItemId = int.Parse(relatedWorkItem.Value);
                var result = connectionInfo.SelectedTeamProject.GetWorkItemById(workItemId);
                if (result == null)
                {
                    return;
                }

              var sysRef1 = baseContentControl.MetaInfo.SysRef.FirstOrDefault();
                if (sysRef1 != null) sysRef1.LastModifiedTime = result.ChangedDate;
            }
            else
            {
                // With no ID element in the XML, the date comes from the work item whose reference
                // Id matches the SysRef id. A non-numeric Id or a missing work item leaves the
                // date unchanged.
                if (listDataReferences != null && listDataReferences.Count > 0)
                 {
                    if (baseContentControl.MetaInfo.SysRef == null || baseContentControl.MetaInfo.SysRef.Count <= 0)
                    {
                        return;
                    }

                    var tfsSysRef = baseContentControl.MetaInfo.SysRef.FirstOrDefault();
                    var array = listDataReferences.Find((li) => tfsSysRef != null && (li.Id == tfsSysRef.Id));
                    if (array == null)
                    {
                        return;
                    }

                    int relatedId;
                    if (!int.TryParse(array.Id, out relatedId))
                    {
                        return;
                    }
                    var result = connectionInfo.SelectedTeamProject.GetWorkItemById(relatedId);
                    if (result == null)
                    {
                        return;
                    }
                    var sysRef1 = baseContentControl.MetaInfo.SysRef.FirstOrDefault();
                    if (sysRef1 != null) sysRef1.LastModifiedTime = result.ChangedDate;
                }
            
            }
        }

        /// <summary>
        /// Returns true only when a changed date was found and stored on the first SysRef. Empty
        /// values, DateTime.MinValue, a missing SysRef and any exception all return false.
        /// </summary>
        private static bool SetChangedateFromXElement(BaseContentControl baseContentControl, List<XElement> xElements)
        {
            try
            { 
                // Element names are compared to every known multilingual changed-date name,
                // ignoring case. The first matching element is used.
                var changedDateElement = xElements?.Find(e => ChangedDateListMultilingual.Exists(cd => cd.ToLower() == e.Name.LocalName.ToLower()));
                if (string.IsNullOrEmpty(changedDateElement?.Value))
                {
                    return false;
                }

                // Convert.ToDateTime parses with the current culture, so the accepted date formats
                // depend on the machine's settings.
                var dateTime = Convert.ToDateTime(changedDateElement.Value);

                if (dateTime == DateTime.MinValue)
                {
                    return false;
                }
                // Round-tripping through a millisecond format cuts off any sub-millisecond ticks.
                // For example, 10:00:00.1234567 becomes 10:00:00.123.
                var temp = dateTime.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
                DateTime.TryParse(temp, out DateTime dt);

                var sysRef = baseContentControl.MetaInfo.SysRef.FirstOrDefault();
                if (sysRef == null)
                {
                    return false;
                }

                sysRef.LastModifiedTime = dt;
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Attaches a schema element to every control in the repository that is neither null nor
        /// deleted. A temporary business logic instance is built on the given Word application to
        /// resolve the elements.
        /// </summary>
        public static void SetElementOfBaseContentControls(ContentControlRepository contentControlRepository, Schema schema, IWordApplication wordApplication)
        {
            try
            {
                long logId = LoggingHelper.LogOperationStart(typeof(SmartOfficeBusinessLogic), "SetElementOfBaseContentControls");
                // A null repository returns right after the start is logged, without logging the
                // end of the operation.
                if (contentControlRepository == null)
                {
                    return;
                }
                var bl = new SmartOfficeBusinessLogic(wordApplication);

                if (contentControlRepository.BaseContentControls != null)
                {
                    var baseContentControls = contentControlRepository.BaseContentControls.ToList().FindAll(cc => cc != null && !cc.Deleted);
                    if (baseContentControls.Count == 0)
                    {
                        // Only the empty-list path logs the count and the end of the operation.
                        LoggingHelper.Log(typeof(SmartOfficeBusinessLogic), "baseContentControl count :" + baseContentControls.Count);
                        LoggingHelper.LogOperationEnd(typeof(SmartOfficeBusinessLogic), logId, "SetElementOfBaseContentControls");
                        return;
                    }
                    baseContentControls.ToList().ForEach(cc =>
                    {
                        // Each control's Element is replaced with the one resolved from the
                        // schema, including null if the lookup finds none.
                        cc.Element = bl.GetElementFromContentControl(cc, schema);
                    });
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so controls already processed keep their
                // new elements.
                LoggingHelper.LogException(typeof(SmartOfficeBusinessLogic), ex);
            }
        }
    }
}
