/*
 * Turns data saved back from work items, and the reference metadata on content controls, into
 * document state around a publish. Saved work-item fields are queued by the after-save handler and
 * later drained by CacheHtmlFieldsValue. That method converts HTML values into cached WordML on
 * matching rich-text controls, or marks them for a forced fetch. GetSysRef and SetSysRef spread
 * and merge SysRef entries on the repository's controls. HandleInvalidFields moves the Word
 * selection to the earliest control behind a failed XML element. EmbedPropertiesXml writes the
 * repository's property XML into the active document under this class's property namespace.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Configuration;
using SmartOffice.ControlLibrary;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.TemplateLibrary;
using SmartWordInterface;
using EVLENO.Adaptor;
using EVLENO.BaseBusinessLogic;
using EVLENO.DataGenerator;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using EVLENO.XSD;

namespace SmartOffice.Word.BusinessLogic
{
    /// <summary>
    /// This class is the business logic composite facade.
    /// This takes care of all the Smart Doc actions by invoking the respective Services.
    /// </summary>
    public partial class SmartOfficeBusinessLogic : BaseBusinessLogic
    {

        /// <summary>
        /// Cache value 
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="WordApplicationAssembly"></param>
        /// <param name="TabularContentStructureResource"></param>
        private void CacheHtmlFieldsValue(ContentControlRepository repository, Assembly WordApplicationAssembly,
                                         string TabularContentStructureResource)
        {
            // With nothing queued, or no repository to apply values to, the queue is still cleared
            // so stale save results are not applied on a later call.
            if (_listCacheWorkitemFields.Count <= 0 || repository == null)
            {
                _listCacheWorkitemFields.Clear();
                return;
            }
            List<BaseContentControl> listBaseContentControls = repository.BaseContentControls;

            // Each queued entry describes one saved work item: its id plus a map from field name
            // to saved value.
            foreach (AfterSaveArguments afterSaveArguments in _listCacheWorkitemFields)
            {
                // Only rich-text controls whose SysRef list holds an entry with this work item's
                // id are candidates; other control types and controls without references are
                // dropped here.
                List<BaseContentControl> listControls = listBaseContentControls.FindAll(delegate(BaseContentControl cc)
                {
                    RichTextContentControl control = cc as RichTextContentControl;
                    if (control != null && control.MetaInfo?.SysRef != null)
                    {
                        // The id is formatted with the invariant culture so it compares against
                        // the stored string id regardless of the user's locale.
                        return control.MetaInfo.SysRef.Any(sref => sref.Id == afterSaveArguments.WorkitemId.ToString(CultureInfo.InvariantCulture));
                    }
                    return false;
                });

                foreach (var fieldWithValue in afterSaveArguments.FieldWithValue)
                {
                    List<BaseContentControl> listFilterControls = listControls.FindAll(delegate(BaseContentControl cc)
                    {
                        return cc.Element.FieldName == fieldWithValue.Key;
                    });
                    // Fields with no bound control, or whose value is not HTML, leave the existing
                    // control content untouched.
                    if (listFilterControls.Count == 0 || HtmlUtility.IsValueHtml(fieldWithValue.Value) == false)
                        continue;

                    // When several controls show the same field, one the user has edited (Dirty)
                    // is preferred; otherwise the first match is used.
                    RichTextContentControl baseContentControl = listFilterControls.Find(bcc => bcc.Dirty) as RichTextContentControl ??
                                                                listFilterControls.FirstOrDefault() as RichTextContentControl;
                    if (baseContentControl == null)
                        continue;

                    string value = fieldWithValue.Value;

                    #region CONTROL FETCH CHECK

                    bool isUlExist = IsBulletExist(value);
                    bool isTableExist = XmlUtility.IsTableExistInHtml(value);
                    // HTML holding lists or tables is not converted here; the control is flagged
                    // so the value is fetched again later, and the loop moves on.
                    bool needToForceFetch = isUlExist || isTableExist;

                    baseContentControl.ForcelyFetch = needToForceFetch;

                    #endregion
                    if (needToForceFetch)
                        continue;

                    // Image URLs in the saved HTML are rewritten against the repository first,
                    // then only the body content is kept and rich-text quirks are adjusted before
                    // conversion.
                    var cleanHtml = HtmlUtility.HandleRichTextIssues(HtmlUtility.ExtractBodyTag(this.GetImageUrlReplacedHtml(fieldWithValue.Value,repository)));
                    
                    string groupId = baseContentControl.GroupId;

                    string groupIndex = baseContentControl.Element.ParentElement.SubElements.IndexOf(baseContentControl.Element).ToString(CultureInfo.InvariantCulture);
                    // The image id is the group id and the element's position among its siblings
                    // joined as text, e.g. group "12" and index 3 give "123", so 123. A
                    // non-numeric group id, or a joined value beyond int range, makes
                    // Convert.ToInt32 throw.
                    int imageId = Convert.ToInt32($"{groupId}{groupIndex}");

                    float pageWidth = repository.PageWidth;
                    string updatedWordMl =
                        XmlUtility.HandleAndConvertTabularHtmlToWordMl(cleanHtml, cleanHtml, null, WordApplicationAssembly,
                                                                       repository.OfficeVersion,
                                                                       TabularContentStructureResource,
                                                                       repository.IsTabularHtml, repository.IsRefreshing, imageId
                                                                        , pageWidth, baseContentControl.ContainerWidth, repository.Publishing);

                    // The raw HTML is kept alongside the converted WordML so both forms travel
                    // with the control.
                    baseContentControl.CacheHtml = fieldWithValue.Value;
                    baseContentControl.CachedValue = updatedWordMl;

                    // Other controls bound to the same field have their caches cleared, so only
                    // the chosen control carries the new value.
                    listFilterControls.Where(bcc => bcc != baseContentControl && bcc is RichTextContentControl).Cast<RichTextContentControl>().ToList().ForEach(
                        b =>
                            {
                                b.CachedValue = null;
                                b.CacheHtml = null;
                            });
                }
            }
            // The queue is emptied once every entry has been applied, so each save result is
            // processed a single time.
            _listCacheWorkitemFields.Clear();
        }

        /// <summary>
        /// Returns true when the HTML holds a ul, ol or li element with a matching closing tag;
        /// null or empty input gives false.
        /// </summary>
        private bool IsBulletExist(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return false;
            }
            try
            {
                // Singleline lets the pattern span line breaks, and IgnoreCase accepts upper-case
                // tags such as <UL>.
                bool dpOoxBulletInPage = Regex.IsMatch(html, @"<ul([^>]*)>(.*)</ul>",
                                                                  RegexOptions.IgnoreCase | RegexOptions.Singleline);
                bool isBulletedListExist = Regex.IsMatch(html, @"<ol([^>]*)>(.*)</ol>",
                                                         RegexOptions.IgnoreCase | RegexOptions.Singleline);
                bool isBulletExist = Regex.IsMatch(html, @"<li([^>]*)>(.*)</li>",
                                                   RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (dpOoxBulletInPage || isBulletedListExist || isBulletExist)
                    return true;
            }
            catch (Exception exception)
            {
                // A regex failure is logged and reported as "no bullets", so the caller goes on to
                // convert the HTML.
                LoggingHelper.LogException(GetType(), exception);
            }
            return false;
        }

        /// <summary>
        /// Save results are only queued here; CacheHtmlFieldsValue applies and clears them later.
        /// </summary>
        private void teamProject_OnWorkItemAfterSave(AfterSaveArguments arguments)
        {
            _listCacheWorkitemFields.Add(arguments);
        }

        /// <summary>
        /// Handle the Invalid elements.
        /// </summary>
        /// <param name="invalidElement"></param>
        /// <param name="contentControlRepository"></param>
        /// <param name="dataToControlMap"></param>
        private void HandleInvalidFields(IEnumerable<XElement> invalidElement, ContentControlRepository contentControlRepository,
            Hashtable dataToControlMap)
        {
            // Each invalid element is mapped back to a control id through dataToControlMap, whose
            // values are XPaths and whose keys are looked up as control ids in the repository.
            var invalidControls = new List<string>();
            foreach (XElement element in invalidElement)
            {
                string audrionwXPath = XmlUtility.GetAbsoluteXPath(element.Parent);
                string evlenoXPath = XmlUtility.GetAbsoluteXPath(element);

                string key = string.Empty;
                // The first pass looks for a control bound to exactly the invalid element's XPath.
                foreach (DictionaryEntry de in dataToControlMap)
                {
                    string value = de.Value as string;
                    if (value == evlenoXPath)
                    {
                        key = de.Key as string;
                        invalidControls.Add(key);
                        break;
                    }
                }
                // When no exact match exists, the fallback looks for a control bound to a direct
                // child of the element's parent.
                if (key == string.Empty)
                {
                    foreach (DictionaryEntry de in dataToControlMap)
                    {
                        string value = de.Value as string;
                        if (value != null && value.StartsWith(audrionwXPath))
                        {
                            // A value counts as a direct child when its last '/' sits right after
                            // the parent path. With parent "/a/b", the value "/a/b/c" has its last
                            // '/' at index 4, equal to the length 4, so it matches. "/a/b/c/d" has
                            // it at 6, so it does not.
                            int aLength = audrionwXPath.Length;
                            int iLastIndexOf = value.LastIndexOf("/", StringComparison.Ordinal);
                            if (aLength == iLastIndexOf)
                            {
                                key = de.Key as string;
                                invalidControls.Add(key);
                                break;
                            }
                        }
                    }

                }
            }

            List<BaseContentControl> invalidFolloupActions = new List<BaseContentControl>();
            foreach (string invalidControl in invalidControls)
            {
                BaseContentControl control = contentControlRepository[invalidControl];
                invalidFolloupActions.Add(control);
            }
            // Sorting by start position makes the first entry the invalid control that appears
            // earliest in the document.
            invalidFolloupActions.Sort(SortControls);

            BaseContentControl firstInvalidControl = invalidFolloupActions.FirstOrDefault();

            if (firstInvalidControl == null)
            {
                return;
            }

            try
            {
                // A collapsed range at the control's start places the cursor there; any failure
                // from Word while selecting is ignored.
                int start = firstInvalidControl.Control.Range.Start;
                _wordSmartApplication.ActiveDocument.Range(start, start).Select();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Orders controls by StartRange ascending, for use with List.Sort.
        /// </summary>
        private int SortControls(BaseContentControl x, BaseContentControl y)
        {
            return x.StartRange.CompareTo(y.StartRange);
        }

        /// <summary>
        /// Get the content controls need to create/delete sysref from current document.
        /// </summary>
        /// <param name="controlRepository"></param>
        /// <param name="dirtyControls"></param>
        /// <returns></returns>
        public List<EVLENO.Domain.ContentControl.Xml.ContentControl> GetSysRef(ContentControlRepository controlRepository, List<BaseContentControl> dirtyControls)
        {
            if (controlRepository == null)
            {
                return null;
            }

            // The Xml-side control list is filtered further down by the ids of the dirty controls.
            List<EVLENO.Domain.ContentControl.Xml.ContentControl> wsdxmlControls = controlRepository.EvlenoProperty.ContentControls;

            List<BaseContentControl> baseContentControls = dirtyControls;
            // Within each group, the first dirty control that has references supplies them to its
            // group members.
            var groupedControls = baseContentControls.GroupBy(cc => cc.GroupId);
            foreach (IGrouping<string, BaseContentControl> baseContentControlGroups in groupedControls)
            {
                BaseContentControl tblControl = baseContentControlGroups.FirstOrDefault(bcc => bcc.MetaInfo != null && bcc.MetaInfo.SysRef != null && bcc.MetaInfo.SysRef.Count > 0);
                foreach (
                    BaseContentControl baseContentControl in
                        baseContentControlGroups.Where(
                            bcc => bcc.MetaInfo == null || bcc.MetaInfo.SysRef == null || bcc.MetaInfo.SysRef.Count == 0))
                {
                    // Only members whose SysRef list exists but is empty receive copies; members
                    // with no MetaInfo or a null list are passed over.
                    if (baseContentControl.MetaInfo != null && baseContentControl.MetaInfo.SysRef != null && tblControl != null)
                    {
                        foreach (SysRef sysRef in tblControl.MetaInfo.SysRef)
                        {
                            SysRef aSysRef = new SysRef();
                            aSysRef.SystemName = sysRef.SystemName;
                            aSysRef.Id = sysRef.Id;
                            aSysRef.ProjectPath = sysRef.ProjectPath;
                            aSysRef.ReferenceType = sysRef.ReferenceType;
                            aSysRef.LastModifiedTime = sysRef.LastModifiedTime;
                            // Each copy keeps the source's system, id, project and reference type,
                            // but takes its object path, XPath and name from the receiving
                            // control.
                            aSysRef.ObjectPath = baseContentControl.XPath;
                            aSysRef.Name = baseContentControl.ElementName;
                            
                            
                            aSysRef.XPath = baseContentControl.XPath;
                            baseContentControl.MetaInfo.SysRef.Add(aSysRef);
                        }
                    }
                }
            }
            //Find all the dirty controls.
            List<EVLENO.Domain.ContentControl.Xml.ContentControl> dirtyContentControl = wsdxmlControls.FindAll(delegate(EVLENO.Domain.ContentControl.Xml.ContentControl cc)
            {
                // A dirty control is matched to its Xml counterpart by Id; null entries on either
                // side are ignored.
                return cc != null && baseContentControls.Exists(delegate(BaseContentControl baseControl)
                {
                    return baseControl != null && baseControl.Id == cc.Id;
                });
            });

            // Only live controls that carry a reference other than a static-query one are returned.
            // When no control in the list matches, null is returned rather than an empty list.
            if (dirtyContentControl.Count > 0)
            {
                // A matched list can still produce an empty result when every match is deleted or
                // carries only static-query references.
                string refType = EVLENO.Adaptor.ReferenceType.StaticQuery.ToString();
                return dirtyContentControl.FindAll(cc => cc.Deleted == false &&
                                                         cc.SysRef.Exists(obj => obj.ReferenceType != refType));
            }
            return null;
        }

        /// <summary>
        /// Set the sys reference details.
        /// </summary>
        /// <param name="listDataReferences"></param>
        /// <param name="repository"></param>
        internal void SetSysRef(List<SmartOffice.TFSLibrary.DataReference> listDataReferences, ContentControlRepository repository)
        {
            // Merges one data reference per control into that control's SysRef list; an empty
            // input changes nothing.
            if (listDataReferences.Count == 0)
            {
                return;
            }

            if (repository == null)
            {
                return;
            }

            // Only non-deleted controls that some data reference names by ControlId are processed,
            // and Find below takes the first such reference.
            foreach (BaseContentControl baseContentControl in repository.BaseContentControls.FindAll(cc => cc.Deleted == false).FindAll(cc => listDataReferences.Exists(dataReference => dataReference.ControlId == cc.Id)))
            {
                // ToList builds a new list holding the same SysRef objects. Edits to an existing
                // entry therefore reach the control at once, while an added entry needs the list
                // assigned back.
                List<SysRef> sysRef = baseContentControl.MetaInfo.SysRef?.ToList() ?? new List<SysRef>();

                BaseContentControl control = baseContentControl;
                EVLENO.Adaptor.DataReference dataReference = listDataReferences.Find(list => list.ControlId == control.Id);
                string strReferencetype = dataReference.ReferenceType.ToString();
                SysRef aSysRef = new SysRef(){SystemName = dataReference.SystemName,  ProjectPath = dataReference.ProjectPath, ObjectPath = control.XPath, Id = dataReference.Id, Name = dataReference.Name, ReferenceType = strReferencetype, SequenceNumber = dataReference.SequenceNumber, LastModifiedTime = dataReference.LastModifiedTime                   
                };

                // True when an equal entry already exists: same id, name, type, project and
                // system. For a repeating element (MaxOccur other than 1) the sequence number must
                // also match; for a single element it is ignored.
                bool bIsNewRef = sysRef.Exists(obj => obj.Id == aSysRef.Id &&
                                                   obj.Name == aSysRef.Name &&
                                                   obj.ReferenceType == aSysRef.ReferenceType &&
                                                   obj.ProjectPath == aSysRef.ProjectPath &&
                                                   obj.SystemName == aSysRef.SystemName && (baseContentControl.Element.MaxOccur != 1 && obj.SequenceNumber == aSysRef.SequenceNumber || baseContentControl.Element.MaxOccur == 1));

                // Checks whether any entry on the control already carries this reference's
                // modification time.
                bool bIsDirtmodifier = sysRef.Exists(obj => obj.LastModifiedTime == aSysRef.LastModifiedTime);
                    

                // With no equal entry, the new reference is appended and the list is stored back
                // on the control.
                if (bIsNewRef == false)
                {
                    aSysRef.LastModifiedTime = dataReference.LastModifiedTime;
                    sysRef.Add(aSysRef);
                    baseContentControl.MetaInfo.SysRef = sysRef;
                }
                if (bIsNewRef && bIsDirtmodifier == false && baseContentControl.MetaInfo.SysRef != null)
                {
                    // This Find ignores SequenceNumber, so for a repeating element the first entry
                    // with the same five fields gets the new modification time.
                    var data = sysRef.Find(obj => obj.Id == aSysRef.Id &&
                                                   obj.Name == aSysRef.Name &&
                                                   obj.ReferenceType == aSysRef.ReferenceType &&
                                                   obj.ProjectPath == aSysRef.ProjectPath &&
                                                   obj.SystemName == aSysRef.SystemName);
                    
                    data.LastModifiedTime = dataReference.LastModifiedTime;
                    
                }
            }
        }


        /// <summary>
        /// Embed the properties xml.
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="activeDocument"></param>
        public void EmbedPropertiesXml(ContentControlRepository repository, Microsoft.Office.Interop.Word.Document activeDocument)
        {
            if (repository == null || repository.EvlenoProperty == null || repository.EvlenoSchema == null)
            {
                return;
            }
            //Generate and set the document unique guid.
            if (string.IsNullOrEmpty(repository.EvlenoProperty.DocumentGuid))
            {
                repository.EvlenoProperty.DocumentGuid = Guid.NewGuid().ToString();
            }
            // Quick parts built from the template still embed the template GUID in their WordML;
            // it is replaced by the document's own GUID.
            if (repository.EvlenoProperty.DocumentGuid != repository.TemplateGuid)
            {
                repository.EvlenoProperty.QuickParts.ForEach(qp => { qp.WordMl = qp.WordMl.Replace(repository.TemplateGuid, repository.EvlenoProperty.DocumentGuid); });
            }
            //Set OfficeVersion( Word 2003 or Word 2007)
            repository.EvlenoProperty.OfficeVersion = repository.OfficeVersion.ToString();

            bool isNonSmartProcess;
            // A missing or unparsable NonSmartWordProcess setting leaves the flag false, so
            // document properties are gathered only when it is explicitly "true".
            bool.TryParse(ConfigurationManager.AppSettings.Get("NonSmartWordProcess"),   out isNonSmartProcess);
            Dictionary<string, string> dictPropertValues = null;
            if (isNonSmartProcess)
            {
                var data = SetDocumentProperties(activeDocument, ref dictPropertValues);
                if (data.Root != null)
                {
                    var strValue = data.Root.ToString();
                    LoggingHelper.LogDebug(GetType(), strValue);
                    repository.EvlenoProperty.DocumentProperties = strValue;
                }

            }

            // The properties XML comes from the repository as a stream and is read from its start,
            // since it may be positioned at its end.
            var memoryStream = repository.GetMemoryStreamForProperties();
            if (memoryStream == null)
            {
                return;
            }
            memoryStream.Seek(0, SeekOrigin.Begin);
            var docProperties = XDocument.Load(XmlReader.Create(memoryStream));
            XNamespace xn = _propertyXmlNamespace;
            // The namespace is swapped by plain text replacement over the whole serialized XML,
            // followed by a reparse, so every occurrence of the fixed URI takes the configured
            // namespace.
            docProperties = XDocument.Parse(docProperties.ToString().Replace("http://www.docvendor.example/DocumentProperties",xn.NamespaceName));
            // The XML is embedded once per namespace through DocumentUtility.EmbedUniqueXml,
            // together with the XML Schema instance namespace.
            DocumentUtility.EmbedUniqueXml(activeDocument, docProperties, "http://www.w3.org/2001/XMLSchema-instance", _propertyXmlNamespace);
        }


        /// <summary>
        /// Update the last save time of the document.
        /// </summary>
        /// <param name="documentProperties"></param>
        /// <param name="evlenoSchema"></param>
        /// <returns></returns>
        private XDocument UpdateLastSaveTimeOfDocument(XDocument documentProperties, Schema evlenoSchema)
        {
            // Returns the same document with its Lastsavetime set, or null when the update fails.
            XDocument doc = null;
            try
            {
                XmlNameTable nameTable = new NameTable();
                XmlNamespaceManager xnManager = new XmlNamespaceManager(nameTable);
                string schemaUri = evlenoSchema.SchemaUri;
                xnManager.AddNamespace("ns", schemaUri);
                // The XPath carries no prefix, so the "ns" mapping is not used and only
                // unqualified DocumentProperties/Lastsavetime elements are found.
                XElement xe = documentProperties.XPathSelectElement("/DocumentProperties/Lastsavetime", xnManager);
                // The time is converted to UTC and written with milliseconds but no zone
                // designator, in the pattern yyyy-MM-ddTHH:mm:ss.fff.
                string lastSaveTimeWithTimeZone = DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff");
                xe.Value = lastSaveTimeWithTimeZone;
                doc = documentProperties;
            }
            catch (Exception exception)
            {
                // A missing Lastsavetime element leaves xe null; the resulting exception is logged
                // here and null is returned.
                LoggingHelper.LogException(GetType(), exception);
            }
            return doc;
        }
    }
}
