/*
 * Publishes a Word document's data to the selected team project of a connection and then brings
 * the document's content controls back in line with the result. Publish drives the whole pass: it
 * adds default-value, common and hidden fields to the data XML, then builds a list of
 * DataReference entries from controls tagged with SysRef and from leaf XML elements that have no
 * control. It validates up front unless the team project runs a batch publish, then sends the data
 * and updates or filters that list. Finally it clears dirty flags, runs the workflow step and
 * embeds the properties XML. The DataReference list is the state that every private step reads and
 * changes in place, so the order of the steps matters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.Office.Interop.Word;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.TemplateLibrary;
using SmartWordInterface;
using EVLENO.Adaptor;
using EVLENO.BaseBusinessLogic;
using EVLENO.Domain;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using EVLENO.XSD;
using DataReference = SmartOffice.TFSLibrary.DataReference;
using ConnectionState = SmartOffice.TFSLibrary.ConnectionState;

namespace SmartOffice.Word.BusinessLogic
{
    public partial class SmartOfficeBusinessLogic : BaseBusinessLogic
    {
        public event ShowHidePublishRefreshButtons ShowHideButtons;
        public event DlgWordlMlGetter GetWordMl;

        /// <summary>
        /// Built on first read and then reused from a static field. It holds the lower-case and
        /// upper-case forms of every language-pack name for EditedOn and EditedBy, with duplicates
        /// removed. Distinct keeps the first occurrence, so the order is lower EditedBy, upper
        /// EditedBy, upper EditedOn, lower EditedOn. For example, the name "Edited On" adds "EDITED
        /// ON" and "edited on".
        /// </summary>
        public static List<string> ChangedDateListMultilingual
        {
            get
            {
                if (_changedDateMultilingual != null) return _changedDateMultilingual;

                var caseinsensiticeNames = LanguagePack.GetList(MyField.EditedOn).Select(x => x.ToLower()).ToList();
                var upperChangedDateListMultilingual = LanguagePack.GetList(MyField.EditedOn).Select(x => x.ToUpper()).ToList();
                var upperTaskCompletedDateListMultilingual = LanguagePack.GetList(MyField.EditedBy).Select(x => x.ToUpper()).ToList();
                var lowerTaskCompletedListMultilingual = LanguagePack.GetList(MyField.EditedBy).Select(x => x.ToLower()).ToList();
                
                var listCombined = new List<string>();
                listCombined.AddRange(lowerTaskCompletedListMultilingual);
                listCombined.AddRange(upperTaskCompletedDateListMultilingual);
                listCombined.AddRange(upperChangedDateListMultilingual);
                listCombined.AddRange(caseinsensiticeNames);

                _changedDateMultilingual = listCombined.Distinct().ToList();

                return _changedDateMultilingual;
            }
        }

        protected virtual string OnGetWordMl(string controlid)
        {
            // The delegate is copied to a local first, so an unsubscribe between the null check
            // and the call cannot leave a null to invoke. With no subscriber the result is an
            // empty string.
            var handler = GetWordMl;
            return handler != null ? handler(controlid) : string.Empty;
        }

        protected virtual void OnShowHideButtons(bool isshow)
        {
            var handler = ShowHideButtons;
            if (handler != null) handler(isshow);
        }


        public WorkFlowBusinessLogic WorkFlowBusinessLogic
        {
            get
            {
                // Created once per instance, on first access, and the same object is returned
                // after that.
                var bl = _workFlowBusinessLogic ?? (_workFlowBusinessLogic = new WorkFlowBusinessLogic());
                return bl;
            }
        }

        #region Constructors
        /// <summary>
        /// Initializes a new instance of <see cref="SmartOfficeBusinessLogic"/>
        /// </summary>
        public SmartOfficeBusinessLogic(IWordApplication wordApplication, string propertyXmlNamespace)
            : base(wordApplication)
        {
            // Both constructors set up the cache of after-save arguments and the lock object. Only
            // this overload stores the property XML namespace.
            _listCacheWorkitemFields = new List<AfterSaveArguments>();
            _lockVariable = new object();
            _wordSmartApplication = wordApplication;
            _propertyXmlNamespace = propertyXmlNamespace;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="SmartOfficeBusinessLogic"/>
        /// </summary>
        public SmartOfficeBusinessLogic(IWordApplication wordApplication)
            : base(wordApplication)
        {
            _listCacheWorkitemFields = new List<AfterSaveArguments>();
            _lockVariable = new object();
            _wordSmartApplication = wordApplication;
        }
        #endregion

        #region Publish
        public bool Publish(ConnectionInfo conn, XDocument dataDocument, Schema evlenoSchema, ContentControlRepository repository, Document document
            , bool enableHierarchy, Hashtable dataToControlMap, List<BaseContentControl> allDirtyControls, string comments, bool enableWorkFlow = false, object smartOfficeOperation = null)
        {
            // Each of these guards returns false before any XML or reference work is done, so
            // nothing is published or changed in the document.
            if (dataDocument == null) return false;
            if (conn == null || conn.State != ConnectionState.Connected) return false;
            if (document == null) return false;

            List<string> defaultFieldsToRefresh = new List<string>();
            // The list is passed in empty. Its entries are later matched against
            // DataReference.ObjectPath to force a refresh of default-value fields.
            dataDocument = CreateXmlForDefaultValueFields(evlenoSchema, conn, dataDocument, repository, defaultFieldsToRefresh, dataToControlMap);

            //Add common fields to data document which are not connected with any control
            dataDocument = CreateXmlForCommonFields(evlenoSchema, conn, dataDocument, comments);

            //Add filled hidden fields to data document back
            dataDocument = CreateXmlForHiddenFields(dataToControlMap, dataDocument, repository);

            //List of data references to be stored to the document as CCs and data reference specific to data document
            List<DataReference> listDataReferences = new List<DataReference>();

            //Create Data references for custom fields with attached SysRef
            var ccsWithSysRef = GetSysRef(repository, allDirtyControls);
            // References for leaf XML fields without a control are built only when at least one
            // dirty control carries SysRef data, because each one borrows its identity from an
            // existing reference.
            if (ccsWithSysRef != null && ccsWithSysRef.Count != 0)
            {
                // Controls whose SysRef Id sequences have the same contents fall into one group.
                // This relies on SequenceKeyComparer, because each Select call produces a new
                // sequence object.
                var filteredSysRef = GroupBySequence(ccsWithSysRef, obj => obj.SysRef.Select(sysRef => sysRef.Id)).Distinct();
                CreateDataReferences(filteredSysRef, listDataReferences, repository);
                //Create Data references for non-control fields
                CreateDataReferencesForNonControlFields(listDataReferences, repository, dataDocument, dataToControlMap);
            }

            //If any comment, then force HISTORY fields to publish
            if (!string.IsNullOrEmpty(comments))
            {
                // The field name is lowered first, so "History" and "HISTORY" also match.
                var cc = repository.BaseContentControls.FindAll(bcc => bcc.Element.FieldName.ToLower() == "history");

                // Marking these references dirty makes the history field publish along with the
                // comment even if the control itself did not change.
                listDataReferences.FindAll(dr => cc.Exists(b => b.Id == dr.ControlId)).ForEach(dr => dr.IsDirty = true);
            }

            //First find only valid fields
            List<XElement> invalidFields = new List<XElement>();
            var teamProject = conn.SelectedTeamProject;
            // The handler is attached so that this class gets the team project's after-save
            // notifications during the calls below.
            teamProject.OnWorkItemAfterSave += teamProject_OnWorkItemAfterSave;
            var dataDocuemntCreated = new DocumentData(dataDocument, dataToControlMap);
            IsBatchPublish = teamProject.IsBatchPublish;

            if (IsBatchPublish == false)
            {
                // Validation fills invalidFields. When it fails, those fields are handed to
                // HandleInvalidFields and the method returns before the try block, so nothing is
                // sent and no dirty flag is cleared.
                if (teamProject.WorkItemValidation(dataDocuemntCreated, enableHierarchy, listDataReferences, invalidFields) == false)
                {
                    HandleInvalidFields(invalidFields, repository, dataToControlMap);
                    return false;
                }
            }
            else
            {
                // In batch mode there is no up-front validation. The document data is handed to
                // the team project instead.
                teamProject.DocumentData = dataDocuemntCreated;
            }

            try
            {
                if (IsBatchPublish)
                {
                    teamProject.BatchCheckForUpdates(conn, listDataReferences, dataDocument, enableHierarchy, smartOfficeOperation);
                }
                else
                {
                    teamProject.CheckForUpdates(conn, listDataReferences, dataDocument, enableHierarchy);
                }

                //Create Data references for controls 
                //if publish passed
                UpdateDataReferenceListForPublish(listDataReferences, repository);

                //Tag all controls with SysRef
                //if publish passed
                SetSysRef(listDataReferences, repository);

                //Cache all read only fields value in cc metainfo cache variable
                CacheHtmlFieldsValue(repository, WordSmartApplication.GetType().Assembly, "TalleFen.Resources.TabularContentStructure.docx");
                // Both forcing steps run after SetSysRef, so they flag references that already
                // exist, including those added by UpdateDataReferenceListForPublish.
                SetDataReferenceForForcelyRefreshForDefaultFields(listDataReferences, repository, defaultFieldsToRefresh);
                SetDataReferenceForForcelyRefresh(listDataReferences, repository);

                // Only the order changes here: references with the same Id become adjacent.
                listDataReferences = FilterDataReferencesForPublishedAndDirtyControls(listDataReferences);

                List<BaseContentControl> controlsToBeReset = null;//Cache dirty controls to set Dirty property to false on publish.

                //Only need to execute within document
                if (_wordSmartApplication != null)
                {
                    // UnmarkDirtyControl clears the flags of published controls right away. It
                    // returns the controls that were not published yet, so they can be checked
                    // again after the workflow step.
                    controlsToBeReset = UnmarkDirtyControl(listDataReferences, repository);
                }

                //Invoke workflow for pending count and get Ignore option if enabled
                var retVal = GetReferenceProcess(conn, repository, listDataReferences, enableWorkFlow, false);

                //Reset the dirty data
                if (controlsToBeReset != null)
                {
                    // Each listed control is checked again after GetReferenceProcess. Dirty is
                    // cleared only if its reference now reports IsPublished, while IsFalseDirty is
                    // cleared in every case.
                    controlsToBeReset.ForEach(bcc =>
                    {
                        var dr = listDataReferences.Find(dr1 => dr1.ControlId == bcc.Id);
                        if (bcc.Dirty && dr.IsPublished)
                        {
                            bcc.Dirty = false;
                        }
                        bcc.MetaInfo.IsFalseDirty = false;
                    });
                }

                //Embed properties xml
                EmbedPropertiesXml(repository, document);
                // The caller gets the workflow step's result, not a fixed true.
                return retVal;
            }
            catch (Exception ex)
            {
                // Any failure in the send or in the steps after it is logged and shown as a
                // warning. The method then returns false, and later steps such as embedding the
                // properties XML are skipped.
                LoggingHelper.LogException(GetType(), ex);
                MessageBox.Show(ex.Message, @"SmartWord4DevOps", MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
            return false;
        }

        /// <summary>
        /// Each path in defaultFieldsToRefresh is compared to ObjectPath with exact, case-sensitive
        /// string equality. Only the first matching reference is flagged for a publish with
        /// refresh, and a path with no match is ignored.
        /// </summary>
        private void SetDataReferenceForForcelyRefreshForDefaultFields(List<DataReference> listDataReferences, ContentControlRepository repository, List<string> defaultFieldsToRefresh)
        {
            foreach(var field in defaultFieldsToRefresh)
            {
                var dataRef = listDataReferences.Find(ldr=>ldr.ObjectPath==field);
                if(dataRef!=null)
                {
                    dataRef.IsPublishedWithRefresh = true;
                }
            }
        }

        /// <summary>
        /// A reference is flagged for refresh when its control is a RichTextContentControl with
        /// ForcelyFetch set. Any exception ends the loop without an error, and the flags set up to
        /// that point are kept.
        /// </summary>
        private void SetDataReferenceForForcelyRefresh(List<DataReference> listDataReferences, ContentControlRepository repository)
        {
            try
            {
                foreach (var reference in listDataReferences)
                {
                    var baseContentControl = repository.BaseContentControls.FirstOrDefault(cc => cc.Id == reference.ControlId);
                    if (baseContentControl != null)
                    {
                        //use by ui to find the need of categorised and assigned in changed date fields
                        var richTextContentControl = baseContentControl as RichTextContentControl;
                        if (richTextContentControl != null && richTextContentControl.ForcelyFetch)
                            reference.IsPublishedWithRefresh = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            catch
            {
            }
        }


        /// <summary>
        /// Creates CustomField references for leaf XML elements (elements with no child elements)
        /// that no existing reference covers. Example: if the leaf /Root/Item[1]/Title has no
        /// reference and a control maps to /Root/Item[1]/State, the new reference copies that
        /// reference's Id, ProjectPath, SystemName, LastModifiedTime and SequenceNumber. It also
        /// gets ControlId "0" and is marked dirty and false-dirty.
        /// </summary>
        private void CreateDataReferencesForNonControlFields(List<DataReference> listDataReferences, ContentControlRepository repository,
            XDocument dataDocument, Hashtable dataToControlMap)
        {
            var xmlElementHavingOneChildAndIsText = dataDocument.XPathSelectElements("//*[count(child::*) < 1]");
            foreach (var xmlEle in xmlElementHavingOneChildAndIsText)
            {
                string par;
                var absoluteXPath = xmlEle.GetAbsoluteXPath();
                // The lookup is a reverse search of the map, comparing each value to the element's
                // absolute XPath. When nothing matches, the default DictionaryEntry has a null
                // Key, which the check below relies on.
                var actualMap = dataToControlMap.Cast<DictionaryEntry>().FirstOrDefault(de => de.Value.ToString() == absoluteXPath);
                DataReference foundDataRef = null;
                try
                {
                    if (actualMap.Key != null)
                    {
                        foundDataRef = listDataReferences.Find(ld => ld.ControlId == actualMap.Key.ToString());
                    }
                }
                catch
                {
                }

                if (foundDataRef == null)
                {
                    var absolueXPath = xmlEle.GetAbsoluteXPath();
                    var lastIndexofXPath = absolueXPath.LastIndexOf("/", StringComparison.Ordinal);
                    // The parent path keeps its trailing slash, for example "/Root/Item[1]/",
                    // which is the prefix form FindDataRef expects.
                    par = absolueXPath.Substring(0, lastIndexofXPath + 1);
                    var listFoundDataRef = listDataReferences.Find(dr => FindDataRef(dr, par, dataToControlMap));

                    if (listFoundDataRef != null)
                    {
                        var dataRef = new DataReference()
                        {
                            Name = xmlEle.Name.ToString(),
                            ObjectPath = absoluteXPath,
                            ProjectPath = listFoundDataRef.ProjectPath,
                            Id = listFoundDataRef.Id,
                            SystemName = listFoundDataRef.SystemName,
                            ReferenceType = ReferenceType.CustomField,
                            LastModifiedTime = listFoundDataRef.LastModifiedTime,
                            IsDirty = true,
                            ControlId = "0",
                            IsFalseDirty = true,
                            SequenceNumber = listFoundDataRef.SequenceNumber,
                        };
                        listDataReferences.Add(dataRef);
                    }
                }
            }
        }

        /// <summary>
        /// True only when the control's mapped XPath begins with xPath and has no further "/" from
        /// the position xPath.Length + 1 on. Example: for xPath "/R/I[1]/", the mapped path
        /// "/R/I[1]/State" matches, but "/R/I[1]/Sub/Name" finds a slash and is rejected. Controls
        /// not in the map never match.
        /// </summary>
        private bool FindDataRef(DataReference dataReferenced, string xPath, Hashtable dataToControlMap)
        {
            if (!dataToControlMap.ContainsKey(dataReferenced.ControlId)) return false;

            var actualMappedXPath = dataToControlMap[dataReferenced.ControlId] as string;
            var isStartWith = actualMappedXPath != null && actualMappedXPath.StartsWith(xPath);
            var hasIndex = true;
            if (isStartWith) hasIndex = actualMappedXPath.IndexOf("/", xPath.Length + 1, StringComparison.Ordinal) > 0;
            return isStartWith && hasIndex == false;
        }

        private void UpdateDataReferenceListForPublish(List<DataReference> listDataReferences, ContentControlRepository repository)
        {
            try
            {
                if (listDataReferences.Count <= 0) return;
                // The loop runs over a copy, because new references are added to
                // listDataReferences while it iterates.
                var newRefencesToSave = listDataReferences.ToList();

                // Deleted controls are left out, so they never get a ContentControl reference.
                var baseContentControls = repository.BaseContentControls.FindAll(cc => cc.Deleted == false);

                foreach (var reference in newRefencesToSave)
                {
                    var ccsWithReference = baseContentControls.FindAll(bcc => bcc.MetaInfo.SysRef.Exists(sys => sys.Id == reference.Id));

                    if (ccsWithReference.Count <= 0) continue;
                    foreach (var control in ccsWithReference)
                    {

                        if (control.MetaInfo == null || control.MetaInfo.SysRef == null) continue;
                        // The reference type is compared by name through ToString, along with the
                        // project path and system name. By operator precedence the return value
                        // means: any sequence number is accepted when MaxOccur is 1, otherwise the
                        // sequence numbers must be equal.
                        var relatedSysRef = control.MetaInfo.SysRef.Find(obj =>
                                                        {
                                                            if (obj.Id == reference.Id)
                                                                if (obj.ReferenceType.ToString() == reference.ReferenceType.ToString() &&
                                                                    obj.ProjectPath == reference.ProjectPath && obj.SystemName == reference.SystemName)
                                                                    return (control.Element.MaxOccur != 1 && obj.SequenceNumber == reference.SequenceNumber || control.Element.MaxOccur == 1 ? true : false);
                                                            return false;
                                                        });
                        if (relatedSysRef == null) continue;
                        // This is the control's own ContentControl reference. Its location comes
                        // from the control's SysRef, but it takes LastModifiedTime from the
                        // reference it matched.
                        var dataReference = new DataReference()
                        {
                            SystemName = relatedSysRef.SystemName,
                            ObjectPath = relatedSysRef.ObjectPath,
                            ProjectPath = relatedSysRef.ProjectPath,
                            Name = relatedSysRef.Name,
                            Id = relatedSysRef.Id,
                            Guid = relatedSysRef.Guid,
                            ControlId = control.Id,
                            LastModifiedTime = reference.LastModifiedTime,
                            ReferenceType = ReferenceType.ContentControl
                        };

                        // A new reference is added only when none already has the same Id,
                        // ObjectPath, ProjectPath, Name and SystemName, so repeated matches do not
                        // create duplicates.
                        if (!listDataReferences.Exists(dataRef => ((dataRef.Id == dataReference.Id)
                                                                   && (dataRef.ObjectPath == dataReference.ObjectPath)
                                                                   && (dataRef.ProjectPath == dataReference.ProjectPath)
                                                                   && (dataRef.Name == dataReference.Name)
                                                                   && (dataRef.SystemName == dataReference.SystemName)))
                            )
                        {
                            listDataReferences.Add(dataReference);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is only logged, and the references added before it remain in the list.
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        /// <summary>
        /// Groups references by Id. Each group is appended whole the first time one of its members
        /// is not yet in the result. The result lists references grouped by Id, with groups in the
        /// order in which each Id first appears.
        /// </summary>
        private static List<DataReference> FilterDataReferencesForPublishedAndDirtyControls(List<DataReference> listDataReferences)
        {
            //GroupBy{  GroupBy{ control object }  }
            var groupedData = listDataReferences.GroupBy(grp => grp.Id);
            List<DataReference> listDataReferences2 = new List<DataReference>();
            foreach (var group in groupedData)
            {
                foreach (var obj in group)
                {
                    try
                    {
                        if (obj == null) continue;
                        if (!listDataReferences2.Contains(obj))
                        {
                            listDataReferences2.AddRange(group);
                        }
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
            return listDataReferences2;
        }

        private List<BaseContentControl> UnmarkDirtyControl(List<DataReference> listDataReferences, ContentControlRepository repository)
        {
            // Returning null on an empty list or a missing repository makes Publish skip its later
            // reset loop.
            if (listDataReferences.Count == 0) return null;
            if (repository == null) return null;
            var controls = repository.BaseContentControls.FindAll(cc => (!cc.Deleted) && (!cc.IsHiddenField))
                                                        .FindAll(cc => listDataReferences.Exists(dataReference => dataReference.ControlId == cc.Id));

            var controlsToBeReset = new List<BaseContentControl>();
            foreach (var baseContentControl in controls)
            {
                var dataRefrence = listDataReferences.Find(dr => dr.ControlId == baseContentControl.Id);
                if (dataRefrence != null && !dataRefrence.IsPublished)
                {
                    controlsToBeReset.Add(baseContentControl);
                    continue;
                }
                // Controls whose reference is already published are cleaned right away. The other
                // controls keep their flags and are returned to the caller.
                baseContentControl.Dirty = false;
                baseContentControl.MetaInfo.IsFalseDirty = false;
            }
            return controlsToBeReset;
        }

        private static IEnumerable<IGrouping<IEnumerable<TKey>, TSource>> GroupBySequence<TSource, TKey>(IEnumerable<TSource> source, Func<TSource, IEnumerable<TKey>> keySelector)
        {
            // Without the sequence comparer, every new key sequence would be a distinct key, and
            // each element would form its own group.
            return source.GroupBy(keySelector, new SequenceKeyComparer<TKey>());
        }

        /// <summary>
        /// Compares key sequences (such as SysRef id sequences) by their contents
        /// </summary>
        public sealed class SequenceKeyComparer<T> : IEqualityComparer<IEnumerable<T>>
        {
            /// <summary>
            /// Two sequences are equal when their elements are equal in the same order, so {1,2}
            /// and {2,1} differ. One null sequence never equals a non-null one.
            /// </summary>
            public bool Equals(IEnumerable<T> x, IEnumerable<T> y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (x == null || y == null) return false;
                return x.SequenceEqual(y);
            }

            /// <summary>
            /// The hash folds each element in order as hash*31 + item hash, starting at 17, and
            /// lets overflow wrap. For int Ids {5,7} this gives 17*31+5 = 532, then 532*31+7 =
            /// 16499. Null sequences and null items count as 0.
            /// </summary>
            public int GetHashCode(IEnumerable<T> obj)
            {
                if (obj == null) return 0;
                unchecked
                {
                    var hash = 17;
                    foreach (var item in obj)
                        hash = hash * 31 + (item == null ? 0 : EqualityComparer<T>.Default.GetHashCode(item));
                    return hash;
                }
            }
        }

        #endregion
    }
}
