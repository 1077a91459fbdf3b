/*
 * Part of the business logic that pulls referenced values from a source XML document into the Word
 * content controls that point at them. GetReferenceProcess opens the connection, asks
 * GetReferencePathList for the project/root pairs and object paths of every control carrying
 * SysRef entries, and hands each pair to GetNewValues. ReadDataFromReference then locates the
 * matching XML elements and calls SetDataFromTfs, which decides per control whether the fetched
 * value is new and collects it in a control-to-value dictionary. InsertExtraParaInsideTableCell
 * adds a spacer paragraph after a control that sits inside a table cell, and GetNamespaceManager
 * and GetPatternIdentifier supply helpers used along the way.
 */
using wsdl = global::EVLENO.Utility.LanguagePack;
#region Namespaces
using Microsoft.Office.Interop.Word;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.TemplateLibrary;
using SmartWordInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using EVLENO.BaseBusinessLogic;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using EVLENO.XSD;
using Range = Microsoft.Office.Interop.Word.Range;
using ContentControl = global::EVLENO.Domain.ContentControl.Xml.ContentControl;
#endregion

namespace SmartOffice.Word.BusinessLogic
{
    public partial class SmartOfficeBusinessLogic : BaseBusinessLogic
    {
        /// <summary>
        /// Runs only when the control lies strictly inside the table cell of its first paragraph:
        /// it must start after the cell starts and end before the cell ends. Otherwise it returns
        /// without touching the document.
        /// </summary>
        private static void InsertExtraParaInsideTableCell(BaseContentControl baseContentControl)
        {
            try
            {
                if (baseContentControl == null)
                {
                    return;
                }
                Range ccRange = baseContentControl.Control.Range;
                if (ccRange.Tables == null)
                {
                    return;
                }
                if (ccRange.Tables.Count <= 0)
                {
                    return;
                }
                // Word collections are 1-based, so index 1 is the outermost table found in the
                // control's range.
                Table parentTable = ccRange.Tables[1];
                if (parentTable == null)
                {
                    return;
                }
                if (parentTable.Range.Cells.Count <= 0)
                {
                    return;
                }
                Cells parentCells = null;
                // Reading Cells throws when the paragraph is not in a table; the empty catch turns
                // that into a null and the early return below.
                try
                {
                    parentCells = ccRange.Paragraphs.First.Range.Cells;
                }
                catch
                {
                }
                if (parentCells == null)
                {
                    return;
                }
                Cell myCell = parentCells[1];
                if (baseContentControl.Control.Range.Start <= myCell.Range.Start)
                {
                    return;
                }
                if (baseContentControl.Control.Range.End >= myCell.Range.End)
                {
                    return;
                }
                // Adds a new paragraph after the last paragraph of the cell, so the extra
                // paragraph follows the control rather than sitting inside it.
                Paragraphs _paragraphColl = myCell.Range.Paragraphs.Last.Range.Paragraphs;
                Paragraph _paragraph = _paragraphColl.Add(Type.Missing);
                string paraText = _paragraph.Range.Text;
                // An empty paragraph, or one holding only a paragraph mark (with or without Word's
                // end-of-cell character), gets two spaces so it stays visible as a separate line.
                if (string.IsNullOrEmpty(paraText) || paraText == "\r\u0007" || paraText == "\r")
                {
                    _paragraph.Range.Text = "  ";
                }
                else if (paraText == "\u0007")
                {
                    Paragraphs _pCol = baseContentControl.Control.Range.Paragraphs;
                    if (_pCol.Last == null)
                    {
                        return;
                    }
                    Range _insertRng = _pCol.Last.Range.Paragraphs.Add(Type.Missing).Range;
                    Range _epRange = _insertRng.GoToEditableRange(Type.Missing);
                    if (_epRange != null)
                        _epRange.Text = "  ";
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(SmartOfficeBusinessLogic), ex);
            }
            catch { }
        }

        /// <summary>
        /// Returns true only when at least one project/root pair was found and processed. An
        /// explicitly empty listDataReferences on a non-refresh call returns false right after the
        /// connection is opened, and any exception also yields false.
        /// </summary>
        public bool GetReferenceProcess(ConnectionInfo connectionInfo, ContentControlRepository repository, List<DataReference> listDataReferences = null, bool enableWorkFlow = false, bool isRefresh = false)
        {
            IEnumerable<string> objectPath = null;

            try
            {
                connectionInfo.OpenExistingConnection();

                if (!isRefresh && listDataReferences != null && listDataReferences.Count == 0)
                {
                    return false;
                }

                // objectPath receives the object paths here but is not passed on; each
                // GetNewValues call gets the pair plus the original arguments.
                IEnumerable<KeyValuePair<string, string>> referencePathsWithRootName = GetReferencePathList(repository, out objectPath, isRefresh);
                if (referencePathsWithRootName != null && referencePathsWithRootName.Count() > 0)
                {
                    foreach (var item in referencePathsWithRootName)
                    {
                        GetNewValues(item, connectionInfo, repository, listDataReferences, enableWorkFlow, isRefresh);
                    }

                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Rewrites every SysRef.ProjectPath in the repository from backslashes to forward slashes
        /// as a side effect. It returns distinct (ProjectPath, RootName) pairs taken from each
        /// control's first SysRef only. With no control holding a SysRef, both out values and the
        /// result are null.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetReferencePathList(ContentControlRepository contentControlRepository,
            out IEnumerable<string> objectPathList, out IEnumerable<SysRef> sysRefList, List<DataReference> listDataReferences = null, bool isPublished = false)
        {
            var controls = contentControlRepository.EvlenoProperty.ContentControls.FindAll(_ => _.SysRef.Count > 0);
            if (controls.Count == 0)
            {
                objectPathList = null;
                sysRefList = null;
                return null;
            }

            foreach (var contentControl in controls)
            {
                foreach (var sysRef in contentControl.SysRef)
                {
                    sysRef.ProjectPath = sysRef.ProjectPath.Replace("\\", "/");
                }
            }

            // The pairs come only from the first SysRef of each control. A control whose later
            // SysRef entries point at another project adds no pair for that project.
            IEnumerable<KeyValuePair<string, string>> referencePathsWithRootName = controls.Cast<ContentControl>()
                .Select(_ => new KeyValuePair<string, string>(_.SysRef.First().ProjectPath, _.SysRef.First().RootName)).Distinct();
            var OPaths = controls.SelectMany(_ => _.SysRef.Select(his => his.ObjectPath)).Distinct();
            sysRefList = controls.SelectMany(_ => _.SysRef).Distinct();

            // Stays empty when listDataReferences is null or empty, which gives the result below
            // for the empty case.
            List<string> newOPaths = new List<string>();
            //check objectpath is there in listDataReferences
            if (listDataReferences != null && listDataReferences.Count > 0)
            {
                var allSysref = controls.SelectMany(_ => _.SysRef).Distinct();
                // Keeps the object path of each SysRef whose Id equals a requested DataReference
                // Id. For example, references with Ids A and B, where two SysRefs carry Id A with
                // paths /x[1] and /x[2], yield both paths once each.
                foreach (var dataRef in listDataReferences)
                {
                    foreach (SysRef s in allSysref.ToList().FindAll(_ => _.Id == dataRef.Id))
                    {
                        if (!newOPaths.Contains(s.ObjectPath))
                            newOPaths.Add(s.ObjectPath);
                    }
                }
                newOPaths = newOPaths.Distinct().ToList();
            }
            // A null list means no filter, so all object paths are returned. A non-null but empty
            // list returns an empty list rather than every path.
            objectPathList = listDataReferences == null ? OPaths.ToList() : newOPaths.ToList();
            return referencePathsWithRootName;
        }

        /// <summary>
        /// Returns null on missing input, when no element with any of the candidate tag names
        /// exists, or when SetDataFromTfs reports an empty picture value. Otherwise it returns the
        /// controls whose values should change, mapped to the new text.
        /// </summary>
        public virtual Dictionary<BaseContentControl, string> ReadDataFromReference(XDocument xDocument, IEnumerable<string> objectPath, string filepath, ContentControlRepository repository, IEnumerable<SysRef> sysRefs)
        {
            if (xDocument == null || xDocument.Root == null || !xDocument.Root.HasElements || objectPath == null || repository == null || sysRefs == null)
                return null;

            var dictData = new Dictionary<BaseContentControl, string>();
            var repoBaseContentControl = repository.BaseContentControls;
            string dummyPrefix;
            var namespaceManager = GetNamespaceManager(xDocument, out dummyPrefix);
            var listOfObjectPaths = objectPath as IList<string> ?? objectPath.ToList();

            if (listOfObjectPaths.Count > 0)
            {
                IEnumerable<XElement> nodes = null;

                // The candidate id tag names come from wsdl.GetList, so several spellings of the
                // field tag can be tried in order. The loop stops at the first tag name that
                // matches anything.
                var testTagList = wsdl.GetList(MyField.FieldsTag).Distinct().ToList();
                foreach (string tagName in testTagList)
                {
                    if (nodes != null && nodes.Any())
                        break;

                    // XPath 1.0 has no lower-case function, so translate lowercases the local name
                    // and the match becomes case-insensitive and namespace-agnostic. The
                    // exact-case query after it is tried if this finds nothing.
                    var xpath = "//*[translate(local-name(),'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz')= '" + tagName.ToLower() + "']";
                    nodes = xDocument.XPathSelectElements(xpath);
                    if (nodes != null && nodes.Any())
                        break;

                    xpath = "//*[local-name()= '" + tagName + "']";
                    nodes = xDocument.XPathSelectElements(xpath);
                }

                if (nodes == null)
                    return null;


                // Each SysRef is handled in its own try, so one bad reference is logged and the
                // rest are still processed.
                foreach (var sysRef in sysRefs)
                {
                    try
                    {

                        if (listOfObjectPaths.ToList().Find(obj =>
                        {
                            return obj == sysRef.ObjectPath;
                        }) == null)
                            continue;
                        // get the node based on the tagname
                        var node = nodes.ToList().Find(elem =>
                        {

                            return elem.Value == sysRef.Id;
                        });

                        if (node == null)
                            continue;

                        var parentNode = node.Parent;
                        if (parentNode == null)
                            continue;
                        var objectPath1 = sysRef.ObjectPath;
                        // this code is used to identify the index of the object path,
                        // for which the object value has been saved,since there could be
                        //multiple nodes in the content control with the same node name
                        var pos = objectPath1.LastIndexOf('[');
                        var pos1 = objectPath1.LastIndexOf(']');

                        var len = pos1 - pos - 1;
                        if (len < 0 || objectPath1.Length < pos + 1 + len)
                            continue;
                        int index;
                        int.TryParse(objectPath1.Substring(pos + 1, len), out index);
                        if (index <= 0)
                            continue;

                        index--;

                        var elemen =
                            repository.EvlenoSchema.GetElementByXpathNew(objectPath1, true);
                        if (elemen == null)
                            continue;
                        var fieldName = EVLENO.Utility.XmlUtility.RemoveIllegalCharacters(elemen.FieldName);
                        // Siblings match either the schema element name or its cleaned field name,
                        // compared without case. genericNodes[index] then picks the n-th such
                        // sibling; an index past the end throws and is logged by the catch below.
                        var genericNodes =
                            parentNode.Elements().ToList().FindAll(elem =>
                            {
                                return elem.Name.LocalName.ToLower() == elemen.Name.ToLower() || fieldName.ToLower() == elem.Name.LocalName.ToLower();
                            });

                        XElement genericNode = genericNodes.Count > 0
                                                    ? genericNodes[index]
                                                    : null;
                        if (genericNode == null)
                            continue;
                        // A true result means an empty picture value was found, and the whole read
                        // is abandoned by returning null instead of partial data.
                        if (SetDataFromTfs(filepath, repository, sysRef.ObjectPath, genericNode, dictData, repoBaseContentControl))
                        {
                            return null;
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingHelper.LogException(GetType(), ex);
                    }
                }

            }
            else
            {
                foreach (var path in listOfObjectPaths)
                {
                    XElement node = null;
                    try
                    {
                        var xpath1 = TfsHepler.GetGenericXpathVersion1(path);
                        node = xDocument.XPathSelectElement(xpath1) ?? xDocument.XPathSelectElement(xpath1, namespaceManager);

                        if (node == null)
                            continue;
                        var xpath = path;

                        if (SetDataFromTfs(filepath, repository, xpath, node, dictData, repoBaseContentControl))
                        {
                            return null;
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingHelper.LogException(GetType(), ex);
                    }
                    catch
                    {
                    }
                }
            }

            return dictData;
        }

        /// <summary>
        /// Works on every repository control that has a SysRef with this exact ObjectPath and
        /// ProjectPath. Each control is added to the dictionary at most once, keyed by its Word
        /// wrapper. The method returns true only for a picture control whose fetched value is
        /// empty, and false otherwise.
        /// </summary>
        private bool SetDataFromTfs(string filepath, ContentControlRepository repository, string xpath1, XElement node, Dictionary<BaseContentControl, string> dictionary, List<BaseContentControl> repoBaseContentControl)
        {
            foreach (var contentControl in repository.EvlenoProperty.ContentControls.FindAll(cc => cc.SysRef != null && cc.SysRef.ToList().Find(sysref => sysref.ProjectPath != null && sysref.ObjectPath.Equals(xpath1) && sysref.ProjectPath.Equals(filepath)) != null))
            {
                BaseContentControl wdContentControl =
                    repoBaseContentControl.Where(a => a.Id == contentControl.Id).FirstOrDefault();

                if (wdContentControl == null)
                    continue;
                // Dirty or newly created controls take the fetched value at once, before any of
                // the unchanged-value checks below.
                if (wdContentControl.Dirty || wdContentControl.MetaInfo.IsNew)
                {
                    if (!dictionary.ContainsKey(wdContentControl))
                    {
                        dictionary.Add(wdContentControl, node.Value);
                    }
                }
                // An empty value for a control still showing its placeholder would change nothing,
                // so the control is left alone.
                if (string.IsNullOrEmpty(node.Value) && wdContentControl.Control.ShowingPlaceholderText)
                    continue;

                //Let the change text to be added the dictionary before condition or checking is carried out.
                // 7.0.01 - Implemented as a fix for the in-corect publishing of Revision details and Outcome.
                // 10.0.0.4 - implemented Language pack
                if (!repository.Publishing)
                {
                    // Looks for a sibling element named like a modification or creation timestamp.
                    // A timestamp equal to the first SysRef's LastModifiedTime means this value
                    // was already imported.
                    var changedDateTimeList = wsdl.GetList(MyField.ModificationDateTime, MyField.CreationDateTime).Distinct().ToList();
                    var isValueAlreadyFetched = false;
                    foreach (string changedDateTime in changedDateTimeList)
                    {
                        if (node.Parent != null)
                        {
                            var modificationDateTimeElem =
                                node.Parent.Elements().FirstOrDefault(
                                    elem => elem.Name.LocalName.ToLower() == changedDateTime.ToLower());

                            if (modificationDateTimeElem != null && contentControl.SysRef.Count > 0)
                            {
                                try
                                {
                                    var LastModifiedTime = EVLENO.Utility.DocumentUtility.DateTimeParseExact(modificationDateTimeElem.Value) == contentControl.SysRef.FirstOrDefault().LastModifiedTime;
                                    // A matching timestamp still leads to a refetch when the
                                    // control shows only its placeholder but the source now has
                                    // text.
                                    if (LastModifiedTime && wdContentControl.Control.ShowingPlaceholderText && !string.IsNullOrEmpty(node.Value))
                                    {
                                        isValueAlreadyFetched = false;
                                        break;
                                    }
                                    if (LastModifiedTime)
                                    {
                                        isValueAlreadyFetched = true;

                                        // 9.740.0.0 - Modified the code to reimport the value if any change is detected in the cached value and the repository loaded value.
                                        // Only applicable for Revision Details, Cummunication Distribution list & Outcome
                                        if (!String.IsNullOrEmpty(wdContentControl.Element?.RefNameAppInfo))
                                        {
                                            // For these three RefNameAppInfo kinds the timestamp
                                            // alone is not trusted. The cached HTML is compared
                                            // with the source text, and any difference forces a
                                            // reimport.
                                            if (wdContentControl.Element.RefNameAppInfo.ToLower() == "torrarix.links"
                                                || wdContentControl.Element.RefNameAppInfo.ToLower() == "system.history"
                                                || wdContentControl.Element.RefNameAppInfo.ToLower() == "torrarix.outcome")
                                            {
                                                var cacheHtml = (wdContentControl as RichTextContentControl).CacheHtml;
                                                if (!String.Equals(cacheHtml, node.Value))
                                                {
                                                    isValueAlreadyFetched = false;
                                                }
                                            }
                                        }
                                        break;
                                        // End - 9.740.0.0
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LoggingHelper.LogException(typeof(BaseBusinessLogic), ex);
                                }
                            }
                        }
                    }

                    // Skips the control only when a matching timestamp was found and no override
                    // above cleared the flag.
                    if (isValueAlreadyFetched)
                        continue;
                }

                if (wdContentControl is SimpleTextContentControl)
                {
                    // Multi-line plain text controls hold line breaks as vertical tabs, so CRLF in
                    // the source is converted before comparing. Equal text means no update.
                    if (wdContentControl.Control.MultiLine)
                    {
                        if (wdContentControl.Control.Range.Text != null &&
                        wdContentControl.Control.Range.Text.Equals(node.Value.Replace("\r\n", "\v")))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (wdContentControl.Control.Range.Text != null &&
                        wdContentControl.Control.Range.Text.Equals(node.Value))
                        {
                            continue;
                        }
                    }
                }
                else if (wdContentControl is PictureContentControl)
                {
                    // An empty picture value stops the whole read: the true result makes
                    // ReadDataFromReference return null.
                    if (string.IsNullOrEmpty(node.Value))
                        return true;
                }
                else if (wdContentControl is RichTextContentControl)
                {
                    var richTextContentControl = wdContentControl as RichTextContentControl;
                    var cacheHtml = richTextContentControl.CacheHtml;
                    try
                    {
                        // The source HTML is normalised against the page width before comparing,
                        // so the cache is compared in the same form that was stored.
                        var editAreaWidth = repository.PageWidth;
                        var modifiedHtmlData = EVLENO.Utility.HtmlUtility.HtmlStylesValidation(node.Value, editAreaWidth);

                        if (cacheHtml != null && cacheHtml.Equals(modifiedHtmlData) && !wdContentControl.Dirty)
                        {
                            // ForcelyFetch lets an unchanged value through once and then clears
                            // itself. The next unchanged fetch is skipped as usual.
                            if (richTextContentControl.ForcelyFetch)
                                richTextContentControl.ForcelyFetch = false;
                            else
                                continue;
                        }
                    }
                    catch
                    {
                    }
                }
                // UpdateControlXml is set only when the control enters the dictionary here. A
                // dirty or new control added earlier keeps its flag unchanged.
                if (!dictionary.ContainsKey(wdContentControl))
                {
                    //Added UpdateInXml to handle if the cached value is '0' and the value in Xml is '1'.
                    wdContentControl.UpdateControlXml = true;
                    dictionary.Add(wdContentControl, node.Value);
                }
            }

            return false;
        }

        /// <summary>
        /// A stored smart part start and end are used for one call and then cleared, so the next
        /// call builds the identifier without them.
        /// </summary>
        public override PatternIdentifier GetPatternIdentifier(Schema schema, ContentControlRepository repository)
        {
            PatternIdentifier patternIdentifier;
            var smartPartProperties = GetSmartPartProperties(repository);
            if (repository.SmartPartStart != null && repository.SmartPartEnd != null)
            {
                patternIdentifier = new SmartOfficePatternIdentifier(repository, schema, smartPartProperties, _wordSmartApplication.ActiveDocument, repository.SmartPartStart, repository.SmartPartEnd);
                repository.SmartPartStart = null;
                repository.SmartPartEnd = null;
            }
            else
            {
                patternIdentifier = new SmartOfficePatternIdentifier(repository, schema, smartPartProperties, _wordSmartApplication.ActiveDocument);
            }

            return patternIdentifier;
        }

        /// <summary>
        ///     Obtains the namespace manager.
        /// </summary>
        /// <param name="xDocument">The current xml document.</param>
        /// <param name="prefixOfNamespace">The prefix of namespace of current xml document.</param>
        /// <returns>Namespace manager object instance.</returns>
        public virtual XmlNamespaceManager GetNamespaceManager(XDocument xDocument, out string prefixOfNamespace)
        {
            // A root element without a prefix maps its namespace to the empty prefix, which
            // registers it as the default namespace.
            var namespaceMgr = new XmlNamespaceManager(new NameTable());
            prefixOfNamespace = string.Empty;
            if (xDocument.Root == null)
            {
                return null;
            }

            var ns = xDocument.Root.Name.Namespace;

            prefixOfNamespace = xDocument.Root.GetPrefixOfNamespace(xDocument.Root.Name.Namespace) ?? string.Empty;
            namespaceMgr.AddNamespace(prefixOfNamespace, ns.NamespaceName);

            return namespaceMgr;
        }
    }
}
