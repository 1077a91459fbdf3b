/*
 * Prepares the data XML of a Word document's work items for publishing and detects which content
 * controls changed. Three static passes change a data XDocument in place and return that same
 * instance: one writes comment text into each non-empty work item's history field, one appends
 * hidden-field elements with their default values, and one fills or appends schema default values
 * unless the work item's control group has a system reference. Work item nodes are found as the
 * parents of leaf elements, and a work item whose fields are all empty is left alone by every
 * pass. Separately, a background worker fills each control's CachedValue from the document data
 * under a shared lock. The dirty check compares the stored and current document properties before
 * hashing rich controls and comparing the updated data XML with the uncompressed one.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using NTemplate;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.TemplateLibrary;
using EVLENO.BaseBusinessLogic;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Adaptor;
using EVLENO.DataGenerator;
using EVLENO.Utility;
using EVLENO.XSD;
using SmartWordInterface;
using SchemaElement = EVLENO.XSD.Element;

#endregion

namespace SmartOffice.Word.BusinessLogic
{
    /// <summary>
    /// This class has methods related to BusinessLogic for SmartOffice.
    /// </summary>
    public partial class SmartOfficeBusinessLogic : BaseBusinessLogic
    {
        #region Fields

        /// <summary>
        /// Namespace handed to BuildDataXml as the property XML namespace when the data XML is
        /// rebuilt on the backward-compatibility path.
        /// </summary>
        public static readonly string PropertyXmlNamespace = "http://www.vendor.example/SmartOfficeWord4TFS";

        private static readonly MD5 _md5 = MD5.Create();

        #endregion Fields

        #region Static Methods

        /// <summary>
        /// Sets each non-empty work item's history field to commentBoxText and returns the same
        /// document it was given. The history field comes from the first work item definition of
        /// the selected project's process template, so its element name is applied to every work
        /// item node in the data. A missing definition or a missing history field means nothing is
        /// written.
        /// </summary>
        public static XDocument CreateXmlForCommonFields(Schema schema, ConnectionInfo connectionInfo, XDocument dataXmlForRichText, string commentBoxText)
        {
            // Whitespace-only text counts as no comment, so the document is returned untouched.
            if (String.IsNullOrEmpty(commentBoxText) || String.IsNullOrWhiteSpace(commentBoxText))
            {
                return dataXmlForRichText;
            }
            try
            {
                // Only the first definition is consulted; with none, the document is returned
                // unchanged.
                WorkItemDefinition workItemDefinition = connectionInfo.SelectedTeamProject.ProcessTemplate.GetWorkItemDefinitions().FirstOrDefault();
                if (workItemDefinition == null)
                {
                    return dataXmlForRichText;
                }
                // Matched without regard to case by lowering the reference name; when no field
                // matches, historyField stays null and the loop below writes nothing.
                FieldDef historyField = workItemDefinition.Fields.FirstOrDefault(fd => fd.ReferenceName.ToLower() == @"system.history");
                //// Incase there is no Comments field update in any of the work item. then below LinQ will return null

                List<XElement> compNode = dataXmlForRichText.XPathSelectElements("//*[count(child::*) < 1]/..").ToList();
                // The XPath selects parents of leaf elements, so each node here has at least one
                // childless child; XPath yields each such parent once even when it has several
                // leaves.
                foreach (var x in compNode)
                {
                    // A work item whose fields are all empty, as judged by AreAllFieldsEmpty, gets
                    // no comment and so does not gain a history value.
                    if (IsWorkItemEmpty(x))
                    {
                        continue;
                    }

                    List<XElement> workItemNodes = x.Elements().ToList();
                    // The historyField null test inside the predicate makes the lookup return null
                    // instead of dereferencing a null field.
                    XElement ele = workItemNodes.Find(xe => historyField != null && xe.Name == historyField.Name);
                    if (null == ele)
                    {
                        if (null != historyField)
                        {
                            // Appended after the last existing child; x always has at least one
                            // child because the XPath picked it as a leaf's parent, so lastElement
                            // is present.
                            XElement newXelement = new XElement(historyField.Name, commentBoxText);
                            XElement lastElement = workItemNodes.LastOrDefault();
                            if (lastElement != null)
                            {
                                lastElement.AddAfterSelf(newXelement);
                            }
                        }
                    }
                    else
                    {
                        // An existing history element is overwritten, replacing any earlier value.
                        ele.Value = commentBoxText;
                    }
                }
                return dataXmlForRichText;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and the document is returned with whatever changes were
                // made before the failure.
                LoggingHelper.LogException(typeof(SmartOfficeBusinessLogic), ex);
            }
            return dataXmlForRichText;
        }

        /// <summary>
        /// Treats a node as empty when every child passes AreAllFieldsEmpty; TrueForAll returns
        /// true for an empty list, so a node with no children also counts as empty.
        /// </summary>
        private static bool IsWorkItemEmpty(XElement workItemDocNode)
        {
            List<XElement> elements = workItemDocNode.Elements().ToList();
            return elements.TrueForAll(AreAllFieldsEmpty);
        }

        /// <summary>
        /// Recursive emptiness test for one field. A leaf with empty text is empty; an element with
        /// children whose first node is not CDATA is empty when all its children are; a field whose
        /// first node is CDATA is empty when XmlUtility.ValidateSteps accepts its value. Because of
        /// the || chaining, FirstNode is read only when the element has children or non-empty text,
        /// so it is never null there.
        /// </summary>
        private static bool AreAllFieldsEmpty(XElement e)
        {
            var val1 = (!e.HasElements && string.IsNullOrEmpty(e.Value));
            var val2 = val1 || (e.HasElements && e.FirstNode.NodeType != XmlNodeType.CDATA && IsWorkItemEmpty(e));
            var val3 = val2 || (e.FirstNode.NodeType == XmlNodeType.CDATA && XmlUtility.ValidateSteps(e.Value));
            return val1 || val2 || val3;
        }
        /// <summary>
        /// Appends hidden-field elements, each holding the hidden control's default value or an
        /// empty string, to the work item that its group's visible control maps to. Only controls
        /// without system references are grouped, by GroupId. A group is handled only when it
        /// contains a hidden control and its first non-hidden control has an entry in hashtable,
        /// which is keyed by control id and holds a data XPath. The document is changed in place;
        /// any exception silently ends the pass, keeping the changes made so far.
        /// </summary>
        public static XDocument CreateXmlForHiddenFields(Hashtable hashtable, XDocument dataXmlForRichText, ContentControlRepository repository)
        {
            try
            {
                var groups = repository.BaseContentControls.FindAll(bcc => bcc.MetaInfo.SysRef.Count == 0).GroupBy(bcc => bcc.GroupId);
                foreach (var group in groups)
                {
                    var controls = group.ToList();

                    if (!controls.Exists(bcc => bcc.IsHiddenField))
                    {
                        // No hidden field in group so continue
                        continue;
                    }

                    var baseContentControl = controls.FindAll(bcc => !bcc.IsHiddenField).FirstOrDefault();
                    if (null == baseContentControl || !hashtable.Contains(baseContentControl.Id))
                    {
                        // If there is no control then it is nothing to do
                        // If there is no data xpath then it is nothing to do as it means that data is unavailable
                        continue;
                    }

                    // The XPath may use the ns prefix, which is bound to the schema's namespace
                    // URI; the matched field's parent is taken as the work item node, and no match
                    // leaves xElement null.
                    var xPath = (string)hashtable[baseContentControl.Id];
                    var nsmgr = new XmlNamespaceManager(new NameTable());
                    var uri = repository.EvlenoSchema.SchemaUri;
                    nsmgr.AddNamespace("ns", uri);
                    var xElement = dataXmlForRichText.XPathSelectElement(xPath, nsmgr)?.Parent;

                    if (null != xElement && IsWorkItemEmpty(xElement))
                    {
                        // If work item is empty then the do not add hidden fields.
                        continue;
                    }

                    foreach (var control in controls.FindAll(bcc => bcc.IsHiddenField))
                    {
                        //// Clubbing of original control and hidden field is done in WordSmartDesigner based on naming conventions.

                        if (null == control.Element)
                        {
                            continue;
                        }

                        // Controls lacking an element, an element name or MetaInfo are skipped, so
                        // no unnamed node is created.
                        var elementName = control.Element.Name;
                        if (elementName == null || control.MetaInfo == null)
                        {
                            continue;
                        }
                        var value = control.MetaInfo.DefaultValue ?? string.Empty;
                        var newXelement = new XElement(elementName, value);

                        //// Add new child node after the node having xpath
                        //// this will be in sync with EVLENO.
                        if (null != xElement)
                        {
                            // Elements() is read again for each hidden field, so each one goes
                            // after the one added before it and the group's control order is kept;
                            // when the XPath matched nothing, no element is added.
                            var lastElement = xElement.Elements().LastOrDefault();
                            if (lastElement != null)
                            {
                                lastElement.AddAfterSelf(newXelement);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return dataXmlForRichText;
        }

        /// <summary>
        /// Fills schema default values into each non-empty work item node whose name matches a
        /// complex type in the repository's schema. A work item is skipped when its XPath is the
        /// parent path of a data XPath whose control group has a system reference. Existing empty
        /// fields receive the default, and their absolute XPaths are added to
        /// defaultFieldsToRefresh; missing fields are appended but not recorded. The same document
        /// is returned, unchanged when the repository, its default value fields, its schema or the
        /// document is missing.
        /// </summary>
        public static XDocument CreateXmlForDefaultValueFields(Schema schema, ConnectionInfo currentConnection, XDocument dataXmlForRichText, ContentControlRepository repository, List<string> defaultFieldsToRefresh, Hashtable dataToControlMap)
        {
            var defaultValueField = repository?.DefaultValueFields;
            if (defaultValueField == null || dataXmlForRichText == null || repository.EvlenoSchema == null)
            {
                return dataXmlForRichText;
            }
            // Map from data XPath to whether that control's group has a system reference; it is
            // built before the try, and it is null when its own construction failed.
            var logRef = GetSysRefOfPublishingControls(repository, dataToControlMap);
            try
            {
                var work_Item_Nodes = dataXmlForRichText.XPathSelectElements("//*[count(child::*) < 1]/..");

                var complexTypes = repository.EvlenoSchema.ComplexTypes;

                foreach (var workItem in work_Item_Nodes)
                {

                    // Only nodes named like a schema complex type are treated as work items; other
                    // leaf parents are ignored.
                    var wit = complexTypes.Find(ct => ct.Name == workItem.Name);

                    if (wit == null)
                    {
                        continue;
                    }

                    var xPath = XmlUtility.GetAbsoluteXPath(workItem);
                    var updateSelf = false;
                    foreach (var item in logRef)
                    {
                        try
                        {
                            var sKey = item.Key;
                            // Strips the last step from the data XPath to get its work item path,
                            // so a key of /Root/Task/Title gives /Root/Task; a key without '/'
                            // gives index -1, Substring throws, and the catch below skips that
                            // key.
                            var index = sKey.LastIndexOf('/');
                            var strXPath = sKey.Substring(0, index);

                            if (strXPath != xPath)
                            {
                                continue;
                            }
                            // The first key under this work item decides: true means the group has
                            // a system reference, and defaults are not applied to this work item.
                            updateSelf = item.Value;
                            break;
                        }
                        catch
                        {
                            // ignored
                        }
                    }

                    if (updateSelf)
                    {
                        continue;
                    }
                    try
                    {
                        // this check is required because of the following scenario
                        // 1. Open existing wi in vso word
                        // 2. See that it has the history control and version control updated by default values
                        // 3. Save the doc in upload mode
                        // 4. Now publish mode see that the version control is already updated so default value is not updated
                        // 5. This problem also comes for any other requier field controls which are new (via evleno update) etc 
                        if (IsWorkItemEmpty(workItem))
                        {
                            continue;
                        }
                        
                        // Snapshot of the original children: lookups below see only the original
                        // fields, and each missing default is inserted right after the original
                        // last child, so several appended defaults end up in reverse order.
                        var workItemLevelElement = workItem.Elements().ToList();

                        var compContent = wit.Elements;
                        
                        foreach (var defaultFieldControl in defaultValueField.Fields)
                        {
                            //// Find the element which is having same reference as of defaultValueField control.
                            var xsdElement = compContent.Find(e => e.RefNameAppInfo == defaultFieldControl.ReferenceName);
                            if (null == xsdElement)
                            {
                                continue;
                            }

                            var xElement = workItemLevelElement.Find(xe => xe.Name == xsdElement.Name);

                            if (null != xElement)
                            {
                                // Only an empty value is replaced, so a value that is already
                                // present is kept.
                                if (string.IsNullOrEmpty(xElement.Value))
                                {
                                    xElement.Value = defaultFieldControl.Value;
                                    // The filled field's absolute XPath is recorded; if the list
                                    // is null this throws, and the catch below logs it and moves
                                    // to the next work item.
                                    defaultFieldsToRefresh.Add(XmlUtility.GetAbsoluteXPath(xElement));
                                }
                            }
                            else
                            {
                                var newXelement = new XElement(xsdElement.Name, defaultFieldControl.Value);

                                //// Add new child node after the node having xpath
                                //// this will be in sync with EVLENO.
                                var workItem1 = workItemLevelElement.LastOrDefault();
                                if (workItem1 != null)
                                {
                                    workItem1.AddAfterSelf(newXelement);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingHelper.LogException(typeof(SmartOfficeBusinessLogic), ex);
                        //// Resume to next What item.
                    }
                }
                return dataXmlForRichText;
            }
            catch (Exception ex)
            {
                // Failures outside the per-item handling, including iterating the map when it is
                // null, are logged and the document is returned as modified so far.
                LoggingHelper.LogException(typeof (SmartOfficeBusinessLogic), ex);
            }
            return dataXmlForRichText;
        }

        /// <summary>
        /// Maps each data xpath to whether any control of its group has a system reference.
        /// </summary>
        /// <returns></returns>
        private static Dictionary<string, bool> GetSysRefOfPublishingControls(ContentControlRepository repository, Hashtable dataToControlMap)
        {
            // Times the operation; the finally block logs its end on both the normal and the
            // exception path.
            long start = LoggingHelper.LogOperationStart(typeof(SmartOfficeBusinessLogic), "GetSysRefOfPublishingControls");
            try
            {
                var returnDictionary = new Dictionary<string, bool>();
                var hasSysRef = false;
                // Keys of dataToControlMap are control ids and values are data XPaths; ids with no
                // control in the repository add no entry.
                foreach (DictionaryEntry entry in dataToControlMap)
                {
                    string controlId = entry.Key.ToString();
                    BaseContentControl bccControl = repository.GetControlById(controlId);
                    if (bccControl == null)
                    {
                        continue;
                    }
                    List<BaseContentControl> controls = repository.GetBaseContentControlsForGroupId(bccControl.GroupId);
                    // Reset for each entry so one group's system reference does not carry over to
                    // the next.
                    hasSysRef = false;
                    foreach (var control in controls)
                    {
                        // A single control with a non-empty SysRef list marks the whole group.
                        if (control?.MetaInfo?.SysRef != null && control.MetaInfo.SysRef.Count > 0)
                        {
                            hasSysRef = true;
                            break;
                        }
                    }
                    // When several controls map to the same XPath, the entry enumerated last wins,
                    // and Hashtable enumeration order is not defined.
                    string xPath = entry.Value.ToString();
                    // If any step throws, the error is logged and null is returned.
                    returnDictionary[xPath] = hasSysRef;
                }
                return returnDictionary;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof (SmartOfficeBusinessLogic), ex);
                return null;
            }
            finally
            {
                LoggingHelper.LogOperationEnd(typeof(SmartOfficeBusinessLogic), start, "GetSysRefOfPublishingControls");
            }
        }

        #endregion Static Methods

        /// <summary>
        /// Starts a BackgroundWorker that fills each control's CachedValue from the document's data
        /// and returns without waiting for it. The argument order schema, repository, add-in,
        /// document must match the indexes read in worker_DoWorkLoadCachedValue.
        /// </summary>
        public void LoadCachedValue(Schema schema, Document document, ContentControlRepository repository, IWordApplication smartWordAddin)
        {
            try
            {
                var schemaParms = new List<dynamic>{ schema, repository, smartWordAddin, document};
                var bw = new BackgroundWorker();
                bw.DoWork += worker_DoWorkLoadCachedValue;
                bw.RunWorkerCompleted += worker_RunWorkerCompletedLoadCachedValue;
                bw.WorkerSupportsCancellation = true;
                bw.RunWorkerAsync(schemaParms);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        /// <summary>
        /// Runs on a worker thread and holds _lockVariable for the whole load, so loads started by
        /// LoadCachedValue or LoadCached run one after another. Any exception is logged and stops
        /// the remaining controls; nothing is passed back through e.Result.
        /// </summary>
        private void worker_DoWorkLoadCachedValue(object sender, DoWorkEventArgs e)
        {
            lock (_lockVariable)
            {
                try
                {
                    var argParms = e.Argument as List<dynamic>;
                    // Fewer than four arguments, or a wrong type for schema, repository or
                    // document, ends the work without any change.
                    if (argParms == null || argParms.Count <= 3)
                    {
                        return;
                    }

                    var schema = argParms[0] as Schema;
                    var repository = argParms[1] as ContentControlRepository;
                    var smartWordAddin = argParms[2];
                    var document = argParms[3] as Document;
                    if (schema == null || repository == null || document == null)
                    {
                        return;
                    }

                    // The data document read from the schema and the Word document is the first
                    // source.
                    var xmlData = GetDataDocument(schema, document);
                    var controlList = repository.BaseContentControls;
                    if (xmlData == null)
                    {
                        try
                        {

                            // Since data document is null but document still has word section which was generated from actual data
                            // fetch that data by custom xml editor

                            var cxa = controlList.Find(bcc => bcc.IsMapped).Control.XMLMapping;
                            var xmlDoc = cxa.CustomXMLPart;
                            if (xmlDoc != null)
                            {
                                xmlData = XDocument.Parse(xmlDoc.XML);
                            }
                        }
                            //// Eat-up any exception
                        catch
                        {
                        }
                    }


                    if (xmlData == null)
                    {
                        return;
                    }

                    foreach (var control in controlList)
                    {
                        // Controls without an XPath, or with the None value, have no data to
                        // cache.
                        if (string.IsNullOrEmpty(control.XPath) || control.XPath == None)
                        {
                           continue;
                        }

                        // If this lookup fails or finds no element, the exception reaches the
                        // outer catch, and controls later in the list keep their previous
                        // CachedValue.
                        var element = XmlUtility.GetElementByXPath(xmlData, control.XPath);
                        control.CachedValue = element.Value;
                    }

                    return;
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(GetType(), ex);
                }
            }

       }

        /// <summary>
        /// Empty completion handler; the worker's outcome and errors are not inspected here.
        /// </summary>
        void worker_RunWorkerCompletedLoadCachedValue(object sender, RunWorkerCompletedEventArgs e)
        {

        }

        /// <summary>
        /// Starts the same worker with the same argument order as LoadCachedValue and returns at
        /// once.
        /// </summary>
        public void LoadCached(Schema schema, Document document, ContentControlRepository repository, IWordApplication smartWordAddin)
        {
            try
            {
                var schemaParms = new List<dynamic> { schema, repository, smartWordAddin, document };
                var bw = new BackgroundWorker();
                bw.DoWork += worker_DoWorkLoadCachedValue;
                bw.RunWorkerCompleted += worker_RunWorkerCompletedLoadCachedValue;
                bw.WorkerSupportsCancellation = true;
                bw.RunWorkerAsync(schemaParms);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }

        }

        /// <summary>
        /// Finds the dirty controls of the updated work item by comparing the document properties and data xmls.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="updatedDataXml">The updated data XML.</param>
        /// <param name="uncompressedDataXml">The uncompressed data XML.</param>
        /// <param name="document">The document.</param>
        /// <param name="documentProperties"> Document properties datatore as xml </param>
        /// <param name="_smartWordAddin"></param>
        /// <param name="schema"></param>
        /// <param name="hashRichValue"></param>
        public void FindDirtyControlByComparingDataXmls(ContentControlRepository repository,
              XDocument updatedDataXml, XDocument uncompressedDataXml, Document document, XDocument documentProperties, IWordApplication _smartWordAddin, Schema schema, bool hashRichValue)
        {

            if (repository.EvlenoProperty.DocumentProperties == null)
            {
                // Do not delete it. This happens when file is saved on old build.
                LoggingHelper.LogDebug(GetType(), "Document saved on old build.");
                return;
            }

            var ccs = repository.BaseContentControls;


            // When upload checking is off in configuration, no comparison runs; only an implicit
            // compatibility change still rewrites rich content and the embedded data XML.
            if (!ResourceReaderUtility.ReadBooleanFromConfiguration(ConfigurationValues.WorkItemUploadCheck))
            { 
                if (repository.IsCompatibilityImplicitChange)
                {
                    UpdateRichContentAndEmbedDataXml(repository, document);
                }
                return;
            }
            // Called with false before any comparison, including the early returns that follow.
            OnShowHideButtons(false);        

            if (documentProperties.Root == null)
                return;

            var newValue = documentProperties.Root.ToString();

            // The stored properties string is compared with the serialized root of the current
            // properties; identical text means there is nothing to compare.
            if (repository.EvlenoProperty.DocumentProperties == newValue)
            {
                // If Properties are same then there is no need to go any further.
                return;
            }

            try
            {
                var existDoc = XDocument.Load(new StringReader(repository.EvlenoProperty.DocumentProperties));
                //column value 
                var nsmgr = new XmlNamespaceManager(new NameTable());
                var uri = repository.EvlenoSchema.SchemaUri;
                nsmgr.AddNamespace("ns", uri);
                // These XPaths carry no prefix, so the registered ns prefix is not used and the
                // elements must be in no namespace; a missing element throws on Value, and the
                // catch below skips straight to the data comparison.
                var newRevision = documentProperties.XPathSelectElement("/DocumentProperties/Revisionnumber", nsmgr);
                var newSave = documentProperties.XPathSelectElement("/DocumentProperties/Lastsavetime", nsmgr);
                var existSave = existDoc.XPathSelectElement("/DocumentProperties/Lastsavetime", nsmgr);

                var docTime = DateTime.MinValue;                
                string pTime = newSave.Value.Trim();

                // Each save time is parsed with the fixed millisecond pattern and then with
                // dateTimeFormat; if both fail, it stays DateTime.MinValue.
                try
                {
                    docTime = DateTime.ParseExact(pTime, "yyyy-MM-ddTHH:mm:ss.fff",
                                            CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    try
                    {
                        docTime = DateTime.ParseExact(pTime, dateTimeFormat, null);
                    }
                    catch(Exception ex)
                    {
                        LoggingHelper.LogDebug(GetType(), ex.Message);
                    }
                }                
                // Both times are formatted with the same pattern so that values stored in
                // different formats compare equal as strings.
                string strDocTime = docTime.ToString("yyyy-MM-ddTHH:mm:ss.fff");


                DateTime evlenoDocTime = DateTime.MinValue;
                string evlenoTime = existSave.Value.Trim();
                
                try
                {
                    evlenoDocTime = DateTime.ParseExact(evlenoTime, "yyyy-MM-ddTHH:mm:ss.fff",
                                            CultureInfo.InvariantCulture);
                }
                catch (Exception ex)
                {
                    try
                    {
                        evlenoDocTime = DateTime.ParseExact(evlenoTime, dateTimeFormat, null);
                    }
                    catch(Exception)
                    {
                        LoggingHelper.LogDebug(GetType(), ex.Message);
                    }
                }
                
                string strEVLENODocTime = evlenoDocTime.ToString("yyyy-MM-ddTHH:mm:ss.fff");


                LoggingHelper.LogDebug(this.GetType(), "evleno last save: " + strEVLENODocTime + "current doc last save:" + strDocTime);
                // Both revision numbers must parse for this check. Equal revisions end the method,
                // and different revisions with equal formatted save times also end it. If either
                // revision fails to parse, execution falls through to the full comparison.
                if (Int32.TryParse(newRevision.Value, out int intNewSave) 
                    && Int32.TryParse(existDoc.XPathSelectElement("/DocumentProperties/Revisionnumber", nsmgr).Value, out int intExistSave))
                {
                    LoggingHelper.LogDebug(this.GetType(), "EVLENO Revision Number: " + intExistSave.ToString(CultureInfo.InvariantCulture) 
                                            + "Current Document Revision Number:" + intNewSave.ToString(CultureInfo.InvariantCulture));
                    if (intExistSave == intNewSave)
                    {
                        LoggingHelper.LogDebug(this.GetType(), "Document Last Save Time and EVLENO Properties Last Save Time is same.");
                        return;
                    }
                    else
                    {
                        if (strDocTime == strEVLENODocTime)
                        {
                            LoggingHelper.LogDebug(this.GetType(), "Document Last Save Time and EVLENO Properties Last Save Time is same.");
                            return;
                        }
                        else
                        {
                            LoggingHelper.LogDebug(this.GetType(), "Last save time is not same. Document Time:" + strDocTime + ", EVLENO Properties Time: " + strEVLENODocTime);
                        }
                    }
                }
            }
            catch
            {
                // Eat up this exception.
            }

            // Handle backward compatibility for documents with an unknown or newer document version
            var result = Version.TryParse(repository.EvlenoProperty.DocumentVersion, out var ver);
            var currentVersion = Version.Parse("10.0.0.0");
            var fixBackwardCompat = ResourceReaderUtility.ReadBooleanFromConfiguration(ConfigurationValues.FixBackwardCompatibility1913);
            if ((!result || ver > currentVersion) && fixBackwardCompat)
            {
                // Every control's CachedValue and WordMlExists are reset before the data XML is
                // rebuilt from the controls, and the rebuilt document replaces the updatedDataXml
                // passed in.
                repository.BaseContentControls.ForEach(bcc => {
                    bcc.CachedValue = null;
                    bcc.WordMlExists = false;
                });

                updatedDataXml = BuildDataXml(schema, repository.BaseContentControls, repository, _smartWordAddin, PropertyXmlNamespace);
                if (updatedDataXml == null)
                {
                    // A null rebuild ends the check before any hashing or comparison.
                    return;
                }
            }


            // The uncompressed XML is hashed only when hashRichValue is set, while the updated XML
            // is always hashed.
            if(hashRichValue)
            {
                SetRichControlHashValue(repository, uncompressedDataXml);
            }

            SetRichControlHashValue(repository, updatedDataXml);


            // Reached only when none of the early returns applied; the updated and uncompressed
            // data trees are compared starting from their roots.
            DeepCompareAndMarkContentControl(repository, updatedDataXml.Root, uncompressedDataXml.Root);

        }

        /// <summary>
        /// Builds the data XML.
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="baseContentControls">The base content controls.</param>
        /// <param name="repository"></param>
        /// <param name="wordApplication"></param>
        /// <param name="propertyXmlNamespace"></param>
        /// <returns></returns>
        public XDocument BuildDataXml(Schema schema, List<BaseContentControl> baseContentControls, ContentControlRepository repository, IWordApplication wordApplication, string propertyXmlNamespace)
        {
            // Wraps the controls in a content control collection and lets an XmlDirector build the
            // data XML against the schema; the director is disposed when building ends.
            var exceptionTable = new Hashtable();
            var contentControlList = CreateContentControlCollection(baseContentControls, repository, wordApplication, propertyXmlNamespace);
            
            using (var xmlBuilder = new XmlDirector(contentControlList))
            {
                var xDoc = xmlBuilder.BuildXml(schema, null, exceptionTable, false, false);
                // A null result is returned as null without raising anything;
                // FindDirtyControlByComparingDataXmls stops when it receives null.
                if (xDoc == null && contentControlList != null && contentControlList.Count > 0)
                {
                    //// Data xml may return null if there are some bookmarks already present that we are deleting, 
                    //// so do no commit exception and continue
                    return null;
                }
                return xDoc;
            }
        }
    }
}
