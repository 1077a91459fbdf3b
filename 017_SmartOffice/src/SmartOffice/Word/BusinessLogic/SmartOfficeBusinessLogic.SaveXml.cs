/*
 * Builds the data XML that mirrors a Word document's content controls and stores it in the
 * document's custom XML part. SaveXml is the entry point: it checks its inputs, then takes either
 * an optimized path that regenerates XML only for the controls the repository selects, or a full
 * save through SaveXmlWithMapping or SaveXmlWithOutMapping, chosen by KeepControlsBinding. On the
 * optimized path, SaveXmlWithOptimization merges the new XML into the existing part,
 * UpdateDirtyControlsXml pushes edited control text, and UpdateCompressedDataXml embeds the result
 * and stores a zipped copy in a repository property. CreateDataReferences and CreateDataXml turn
 * controls into DataReference records or an XDocument. Repository flags (IsHeirarchyChanged,
 * DataXml, CompresedDataXml) and the per-control flags IsXmlGenerated and UpdateControlXml carry
 * state between these steps.
 */
using Microsoft.Office.Core;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.TemplateLibrary;
using SmartWordInterface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using EVLENOAdaptor = EVLENO.Adaptor;
using EVLENO.BaseBusinessLogic;
using EVLENO.DataGenerator;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using EVLENO.XSD;
namespace SmartOffice.Word.BusinessLogic
{
    /// <summary>
    /// This class has the business logic for the EVLENO solution 
    /// </summary>
    public partial class SmartOfficeBusinessLogic : BaseBusinessLogic
    {
        /// <summary>
        /// Appends one DataReference to listDataReferences for every control in every group, taking
        /// path, sequence number, id, system name, name and time from the control's first SysRef
        /// entry. Without a repository, no missing time is looked up, no schema field name is used,
        /// and the dirty flag is just the control's IsDirty.
        /// </summary>
        public void CreateDataReferences(IEnumerable<IGrouping<IEnumerable<string>, ContentControl>> groupBy,
                                         List<DataReference> listDataReferences,
                                         ContentControlRepository repository = null)
        {
            // Stays null when no repository is given; both lookups below test for this before
            // using the list.
            List<BaseContentControl> baseContentControls = null;
            if (repository != null)
            {
                // Only controls not marked Deleted take part in the time lookup and the
                // default-value comparison.
                baseContentControls = repository.
                    BaseContentControls.FindAll(cc => cc.Deleted == false);
            }

            foreach (var grp in groupBy)
            {
                foreach (ContentControl cc in grp)
                {
                    // Each value comes from the first SysRef entry; a control with an empty SysRef
                    // makes First throw, which ends the whole loop.
                    var projectPath = cc.SysRef.Select(obj => obj.ProjectPath).ToList().First();
                    var seqNumber = cc.SysRef.Select(obj => obj.SequenceNumber).ToList().First();
                    var id = cc.SysRef.Select(obj => obj.Id).ToList().First();
                    var systemName = cc.SysRef.Select(obj => obj.SystemName).ToList().First();
                    var lastModifiedTime = cc.SysRef.Select(obj => obj.LastModifiedTime).ToList().First();

                    string fieldName;
                    bool isControlModified;

                    // A time of DateTime.MinValue is treated as unknown and is filled from a live
                    // control whose SysRef holds the same id with a real time; the time copied is
                    // that of the found control's first SysRef entry.
                    if (lastModifiedTime == DateTime.MinValue && baseContentControls != null && baseContentControls.Count > 0)
                    {
                        BaseContentControl bcc = baseContentControls.Find(cc1 => (cc1.MetaInfo != null
                            && cc1.MetaInfo.SysRef != null && cc1.MetaInfo.SysRef.Exists(sys => sys.Id == id
                            && sys.LastModifiedTime > DateTime.MinValue)));

                        if (bcc != null)
                        {
                            SysRef sysRef = bcc.MetaInfo.SysRef.FirstOrDefault();
                            if (sysRef != null)
                            {
                                lastModifiedTime = sysRef.LastModifiedTime;
                            }
                        }
                    }

                    // An empty SysRef name falls back to the schema element's FieldName found by
                    // the control's XsdTag, but only when a repository exists.
                    fieldName = cc.SysRef.Select(obj => obj.Name).ToList().First();
                    if (string.IsNullOrEmpty(fieldName))
                    {
                        if (repository != null) fieldName = repository.EvlenoSchema.GetElementByXsdTag(cc.XsdTag).FieldName;
                    }
                    // Starts as the control's own IsDirty flag; the block below can only raise it
                    // to true, never clear it.
                    isControlModified = cc.IsDirty;
                    // A control that is neither dirty nor false-dirty is still reported modified
                    // when the matching repository control holds a value other than the schema
                    // default. Example: default "" and stored value "Draft" gives true; default ""
                    // and stored value null differ, but both count as empty, so the flag stays
                    // false.
                    if (repository != null && !string.IsNullOrEmpty(fieldName) && !isControlModified && !cc.IsFalseDirty)
                    {
                        Element element = null;
                        // The element is looked up by XsdTag first, then by the control's
                        // ElementName, or by fieldName when ElementName is empty.
                        if (cc.XsdTag != null) element = repository.EvlenoSchema.GetElementByXsdTag(cc.XsdTag);
                        if (element == null) element = repository.EvlenoSchema.GetElementUsingString(string.IsNullOrEmpty(cc.ElementName) ? fieldName : cc.ElementName);

                        if (element != null)
                        {
                            // Any exception in the comparison is swallowed, and the flag keeps the
                            // value it had from IsDirty.
                            try
                            {
                                var defaultValue = element.DefaultValue;
                                var tag = cc.XsdTag;
                                // Repository controls are matched by XsdTag alone, and the first
                                // match wins.
                                BaseContentControl bcc = baseContentControls.Find(cc1 => cc1.XsdTag == tag);
                                if (bcc != null)
                                {
                                    var oldValue = bcc.GetValue();
                                    // String != compares values, not references.
                                    if (oldValue != defaultValue)
                                    {
                                        if (!string.IsNullOrEmpty(oldValue) || !string.IsNullOrEmpty(defaultValue))
                                        {
                                            isControlModified = true;
                                        }
                                    }
                                }
                            }
                            catch { }
                        }
                    }

                    bool isFalseDirty = cc.IsFalseDirty;
                    // ReferenceType is always Unknown here, and ObjectPath is the control's XPath.
                    var reference = new DataReference
                    {
                        Name = fieldName,
                        ObjectPath = cc.XPath,
                        ProjectPath = projectPath,
                        Id = id,
                        SystemName = systemName,
                        ReferenceType = EVLENOAdaptor.ReferenceType.Unknown,
                        LastModifiedTime = lastModifiedTime,
                        IsDirty = isControlModified,
                        ControlId = cc.Id,
                        IsFalseDirty = isFalseDirty,
                        SequenceNumber = seqNumber
                    };

                    listDataReferences.Add(reference);
                }
            }
        }


        /// <summary>
        /// Create Data Xml string from control values
        /// </summary>
        /// <param name="contentControls">List of Controls</param>
        /// <param name="wordApplication">Smart Word Application</param>
        /// <param name="schema">XSD Schema in XML format</param>
        /// <param name="contentControlRepository">Control Repository for wich DataXml is to be Generated</param>
        /// <param name="hashtable">Hastable of History of Elements</param>
        /// <param name="propertyXmlNameSpace">Property XML Name Space</param>
        /// <returns>Data Xml</returns>
        public XDocument CreateDataXml(List<BaseContentControl> contentControls, IWordApplication wordApplication, Schema schema, ContentControlRepository contentControlRepository, Hashtable hashtable, string propertyXmlNameSpace, bool ignoreRichText = false)
        {
            // Remaps stale tags, wraps the controls as ContentControlEx, and builds the document
            // with XmlDirector, passing the history hashtable through.
            long operationId = LoggingHelper.LogOperationStart(typeof(SmartOfficeBusinessLogic), "CreateDataXml");

            // Runs first so that the wrappers and the XML use the tags of the current schema; it
            // changes the passed controls in place.
            UpdateBaseContentControlsTags(contentControls, schema);
            //Converting base control collection into contentcontrolex collection
            List<ContentControlEx> contentControlExCollection = CreateContentControlCollection(contentControls, contentControlRepository, wordApplication, propertyXmlNameSpace);
            XDocument outputDoc;
            using (XmlDirector xmlDirector = new XmlDirector(contentControlExCollection))
            {
                outputDoc = xmlDirector.BuildXml(schema, null, hashtable, false, ignoreRichText);
                // A null result from a non-empty collection returns null at once; this return
                // skips the reset of ContentControlEx.DataXml and the end log below.
                if (outputDoc == null && contentControlExCollection != null && contentControlExCollection.Count > 0)
                {
                    return null;
                }
            }
            // DataXml is static on ContentControlEx, so it is shared by all wrappers and is reset
            // here once the director has been disposed.
            ContentControlEx.DataXml = null;

            LoggingHelper.LogOperationEnd(typeof(SmartOfficeBusinessLogic), operationId, "CreateDataXml");

            return outputDoc;
        }

        /// <summary>
        /// Moves controls whose XsdTag has more than four dash-separated parts onto the matching
        /// element of the current schema. For each one, it looks up the level-1 element above the
        /// control's parent and searches its sub-elements. A match is the same FieldName ignoring
        /// case, or, when both elements are leaves, the same RefNameAppInfo ignoring case. Example:
        /// a tag with five parts is processed; one with four parts is not.
        /// </summary>
        private void UpdateBaseContentControlsTags(List<BaseContentControl> contentControls, Schema schema)
        {
            long operationId = LoggingHelper.LogOperationStart(GetType(), "UpdateBaseContentControlsTags");
            try
            {
                // A control with a null XsdTag throws here, and the outer catch then ends the
                // remap for all controls.
                List<BaseContentControl> contentControlsWithoutMiscalculatedTag = contentControls.FindAll(c => c.XsdTag.Split('-').Length > 4);

                foreach (BaseContentControl bcc in contentControlsWithoutMiscalculatedTag)
                {
                    // Errors are caught per control, so one failing control is logged and the rest
                    // are still remapped.
                    try
                    {
                        Element newelement;
                        Element oldElement = bcc.Element;

                        Element parentElement = null;

                        parentElement = oldElement.ParentElement;
                        Element fieldNameElement = schema.GetXsdElementByLevel(parentElement, 1);
                        newelement = fieldNameElement.SubElements.Find(newElement =>
                        {
                            if (newElement.FieldName.ToLower() == oldElement.FieldName.ToLower())
                            {
                                return true;
                            }
                            else if ((newElement.SubElements == null || newElement.SubElements.Count == 0)
                                && (oldElement.SubElements == null || oldElement.SubElements.Count == 0)
                                && (oldElement.RefNameAppInfo != null && newElement.RefNameAppInfo.ToLower() == oldElement.RefNameAppInfo.ToLower()))
                            {
                                return true;
                            }
                            return false;
                        });
                        if (newelement == null)
                        {
                            // Skips this control only, so controls after an unmatched one are
                            // still remapped.
                            continue;
                        }

                        string newTag = newelement.XsdTag.TagString;
                        string oldTag = bcc.ControlTag;

                        // A control whose tag already matches the schema is left untouched.
                        if (newTag == oldTag) continue;
                        // The new control tag is built from both the old and the new tag through
                        // GeneralUtitlity.UpdateControlTagWithExistingGuid.
                        string controlTag = GeneralUtitlity.UpdateControlTagWithExistingGuid(oldTag, newTag);

                        // The control tag, MetaInfo XsdTag, group tag and Element are all updated
                        // together, so the control and its metadata point to the same schema
                        // element.
                        bcc.ControlTag = controlTag;
                        bcc.MetaInfo.XsdTag = newTag;
                        bcc.MetaInfo.XsdGroupTag = newelement.XsdTag.GroupTag;
                        bcc.Element = newelement;
                        // If the old element was read-only, the Word control's contents stay
                        // locked after the remap.
                        if (oldElement.Readonly)
                        {
                            bcc.Control.LockContents = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingHelper.LogException(GetType(), ex);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), operationId, "UpdateBaseContentControlsTags");
            }
        }

        /// <summary>
        /// This method saves the Data XML in the document.
        /// </summary>
        /// <param name="schema">XSD schema for the data template</param>
        /// <param name="smartWordAddin">Word Application</param>
        /// <param name="repository">List of all controls in documents</param>
        public bool SaveXml(Schema schema, IWordApplication
            smartWordAddin, ContentControlRepository repository, bool useSaveOptimization = true, bool ignoreRichText = false)
        {
            // Every return path yields false, including a successful save. Failures are logged,
            // and the nested finally still tidies up the repository.
            long operationId = LoggingHelper.LogOperationStart(GetType(), "SaveXml");

            try
            {
                if (repository == null)
                {
                    return false;
                }

                // With no active document, a message box tells the user and nothing is saved.
                if (smartWordAddin.ActiveDocument == null)
                {
                    System.Windows.Forms.MessageBox.Show(DocumentNotFound, "SmartWord4DevOps", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    return false;
                }

                if (schema == null)
                {
                    return false;
                }

                List<BaseContentControl> contentControls = repository.BaseContentControls;
                // Taken before any save step; the finally below uses it to decide whether to
                // delete the stored XML.
                int controlsCount = contentControls.Count;

                try
                {
                    int currentVersion = smartWordAddin.OfficeVersion;
                    // The compatibility mode is read only when OfficeVersion is above 12,
                    // otherwise it is -1. Example: version 15 with mode 14 gives lessThan2013
                    // true; version 15 with mode 15 gives false; version 12 gives mode -1 and so
                    // true.
                    int compatibilityMode = (currentVersion > 12) ? smartWordAddin.ActiveDocument.CompatibilityMode : -1;


                    //Less than 2013 document are saved in 2013 compatibility
                    bool lessThan2013 =
                        (currentVersion <= 14) || !(compatibilityMode > 14);


                    // A changed control hierarchy always forces the full save.
                    bool saveOptimization = useSaveOptimization && !repository.IsHeirarchyChanged;

                    if (saveOptimization)
                    {
                        var controlsForDataGeneration = repository.GetContentControlsForDataGeneration(contentControls, lessThan2013);
                        int controlCount = controlsForDataGeneration.Count;

                        // When every control would be regenerated anyway, the optimized path is
                        // dropped in favour of the full save.
                        if (controlCount == controlsCount) saveOptimization = false;

                        LoggingHelper.LogDebug(GetType(), "controlsForDataGeneration count: " + controlCount);
                        LoggingHelper.LogDebug(GetType(), "baseContentControls count: " + controlsCount);

                        if (saveOptimization)
                        {
                            XDocument dataXml = null;
                            // With no controls to regenerate, saveOptimization stays true, so only
                            // the dirty-control update and the compression run.
                            if (controlCount > 0)
                            {
                                CustomXMLPart dataXmlPart = GetDataXmlPart(schema, smartWordAddin, out dataXml);
                                // A missing part or unreadable XML turns the optimization off, and
                                // the code falls through to the full save.
                                saveOptimization = dataXmlPart != null && dataXml != null;

                                if (saveOptimization)
                                    saveOptimization = SaveXmlWithOptimization(smartWordAddin, repository, controlsForDataGeneration, dataXmlPart, schema, contentControls, ignoreRichText, dataXml);
                            }

                            // UpdateDirtyControlsXml replaces dataXml through its out parameter;
                            // if it comes back null, UpdateCompressedDataXml returns at once and
                            // the repository copy is kept.
                            if (saveOptimization)
                            {
                                //update if control date bound or content is updated
                                UpdateDirtyControlsXml(schema, smartWordAddin, lessThan2013, contentControls, compatibilityMode, repository, out dataXml);

                                //Compress for Document Level XML
                                UpdateCompressedDataXml(repository, dataXml, smartWordAddin, schema);
                            }

                            // The repository's DataXml is only ever replaced, never cleared, here.
                            if (dataXml != null) repository.DataXml = dataXml;
                        }
                    }

                    // Reached when optimization is off, not possible, or failed; binding decides
                    // which full save runs.
                    if (!saveOptimization)
                    {
                        if (repository.KeepControlsBinding)
                        {
                            SaveXmlWithMapping(schema, smartWordAddin, repository, controlsCount, currentVersion, compatibilityMode, contentControls);
                        }
                        else
                        {
                            SaveXmlWithOutMapping(schema, smartWordAddin, repository, controlsCount, currentVersion, compatibilityMode, contentControls);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(GetType(), ex);
                }
                finally
                {
                    // When the document has no controls, the schema's XML part is deleted and the
                    // compressed copy cleared, even if saving threw.
                    if (controlsCount == 0)
                    {
                        DocumentUtility.DeleteXmlFromInteropDocument(smartWordAddin.ActiveDocument, repository.EvlenoSchema.SchemaUri, null);
                        repository.EvlenoProperty.CompresedDataXml = null;
                    }
                    // Reset on every path, so the next save may use the optimization again.
                    repository.IsHeirarchyChanged = false;
                }

                return false;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
                return false;
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), operationId, "SaveXml");
            }
        }

        /// <summary>
        /// This method saves the Data XML in the document for get and query.
        /// </summary>
        /// <param name="schema">XSD schema for the data template</param>
        /// <param name="smartWordAddin">Word Application</param>
        /// <param name="contentControlRepository">List of all controls in documents</param>
        /// <param name="allControls">List of controls</param>
        public void SaveXmlForGetAndQuery(Schema schema, IWordApplication smartWordAddin, ContentControlRepository contentControlRepository, List<BaseContentControl> allControls, bool useSaveOptimization = true, bool ignoreRichText = false)
        {
            // Re-embeds the full data XML with an empty history hashtable, then marks every passed
            // control as generated.
            long operationId = LoggingHelper.LogOperationStart(GetType(), "SaveXmlForGetAndQuery");

            try
            {
                EmbedDataXml(smartWordAddin, contentControlRepository, schema, new Hashtable(), smartWordAddin.PropertyXmlNamespace, false, false);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            finally
            {
                // Runs in finally, so the flags are cleared even when embedding threw.
                allControls.ForEach(bcc =>
                {
                    bcc.IsXmlGenerated = true;
                    bcc.UpdateControlXml = false;
                });
            }

            LoggingHelper.LogOperationEnd(GetType(), operationId, "SaveXmlForGetAndQuery");
        }

        /// <summary>
        /// Returns true when the part was updated in place or fully re-embedded; false makes
        /// SaveXml fall back to a full save. It builds XML for only the selected controls, merges
        /// it into the existing XML through DataImportBusinessLogic, and then rewrites the part's
        /// element children from the merged document.
        /// </summary>
        private bool SaveXmlWithOptimization(IWordApplication smartWordAddin, ContentControlRepository repository, List<BaseContentControl> controlsForDataGeneration, CustomXMLPart dataXmlPart, Schema schema, List<BaseContentControl> baseContentControls, bool ignoreRichText, XDocument dataXml)
        {
            try
            {
                Hashtable hsContentCache = new Hashtable();
                List<ContentControlEx> contentControlExs = null;

                try
                {
                    DataImportBusinessLogic dataImportBusinessLogic = new SmartOffice.Word.BusinessLogic.DataImportBusinessLogic(smartWordAddin, null, smartWordAddin.ActiveDocument, false);

                    bool result;
                    Hashtable hsNewControlInContenCache = new Hashtable();
                    // Also returns the ContentControlEx wrappers, which are needed to map new
                    // controls and are cleared in finally.
                    XDocument newDataXml = CreateDataXml(controlsForDataGeneration, smartWordAddin, repository, hsContentCache, smartWordAddin.PropertyXmlNamespace, out contentControlExs, false);

                    bool recreate;
                    // Merges newDataXml into dataXml, fills hsNewControlInContenCache with
                    // controls that need mapping, and sets recreate when the part must be rebuilt.
                    result = dataImportBusinessLogic.UpdateDataXmlPart(baseContentControls, newDataXml, dataXml, dataXmlPart, hsContentCache, hsNewControlInContenCache, repository, out recreate);

                    LoggingHelper.LogDebug(GetType(), "recreating Xml:" + recreate);

                    // A rebuild embeds the whole XML and returns true at once, without resetting
                    // the controls' flags.
                    if (recreate)
                    {
                        EmbedDataXml(smartWordAddin, repository, schema, new Hashtable(),
                            smartWordAddin.PropertyXmlNamespace, false, false);
                        return true;
                    }

                    if (dataXml.Root != null && result)
                    {
                        var customXmlNode = dataXmlPart.DocumentElement;

                        var opDelChildNodes = LoggingHelper.LogOperationStart(GetType(),
                            "Deleting child nodes.");
                        var nodelist = new List<CustomXMLNode>();
                        // CustomXMLNodes is indexed from 1; element nodes are collected first and
                        // deleted afterwards, because deleting inside this loop would shift the
                        // indexes. Non-element nodes are kept.
                        for (int i = 1; i <= customXmlNode.ChildNodes.Count; i++)
                        {
                            var node = customXmlNode.ChildNodes[i];
                            if (node.NodeType == MsoCustomXMLNodeType.msoCustomXMLNodeElement)
                                nodelist.Add(node);
                        }

                        for (int i = 0; i < nodelist.Count; i++)
                            nodelist[i].Delete();
                        LoggingHelper.LogOperationEnd(GetType(), opDelChildNodes,
                            "Deleting child nodes.");

                        var opAddChildNodes = LoggingHelper.LogOperationStart(GetType(),
                            "append childnodes in dataXmlPart.");
                        // Each top-level element is appended as a serialized subtree; the part's
                        // root node itself is kept.
                        foreach (XElement element in dataXml.Root.Elements())
                        {
                            customXmlNode.AppendChildSubtree(element.ToString());
                        }
                        LoggingHelper.LogOperationEnd(GetType(), opAddChildNodes,
                            "append childnodes in dataXmlPart.");
                    }

                    try
                    {
                        // Mapping runs only when the merge succeeded and produced new controls.
                        if (result && hsNewControlInContenCache.Count > 0)
                        {
                            SetMappingForNewControls(baseContentControls, contentControlExs, smartWordAddin, repository, schema, dataXml,
                                hsNewControlInContenCache, smartWordAddin.PropertyXmlNamespace, ignoreRichText);
                        }

                        controlsForDataGeneration.ForEach(bcc =>
                        {
                            bcc.IsXmlGenerated = true;
                            bcc.UpdateControlXml = false;
                        });
                    }
                    catch
                    {
                        // A failure while mapping or resetting flags returns false, so the caller
                        // runs the full save.
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(typeof(SmartOfficeBusinessLogic), ex);
                    return false;
                }
                finally
                {
                    if (contentControlExs != null)
                    {
                        contentControlExs.Clear();
                    }

                    // With no controls left, the XML part and the compressed copy are removed,
                    // just as in SaveXml's finally.
                    if (baseContentControls.Count == 0)
                    {
                        var deleteXml = LoggingHelper.LogOperationStart(GetType(), "Deleting Dataxml.");

                        //Clean the document as there are not control left in the document
                        DocumentUtility.DeleteXmlFromInteropDocument(smartWordAddin.ActiveDocument, repository.EvlenoSchema.SchemaUri, null);
                        repository.EvlenoProperty.CompresedDataXml = null;

                        LoggingHelper.LogOperationEnd(GetType(), deleteXml, "Deleting Dataxml.");
                    }
                }
                // Also reached when UpdateDataXmlPart reports false; the part is then left
                // unchanged and no new mapping is done.
                return true;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
                return false;
            }
        }

        /// <summary>
        /// Returns at once for null XML; otherwise embeds it as a unique part under the schema URI
        /// with the XSI namespace, and stores a zipped copy.
        /// </summary>
        private void UpdateCompressedDataXml(ContentControlRepository repository, XDocument xmlDocument,
            IWordApplication wordApplication, Schema schema)
        {
            if (xmlDocument == null) return;

            try
            {
                var compOp = LoggingHelper.LogOperationStart(typeof(SmartOfficeBusinessLogic), "Zipping dataxml.");

                DocumentUtility.EmbedUniqueXml(wordApplication.ActiveDocument, xmlDocument, "http://www.w3.org/2001/XMLSchema-instance",
                    schema.SchemaUri);

                //Compressed XML - zip data xml and store it in custom property as byte array
                try
                {
                    // Rich-control hash values are set before the zipped copy is stored.
                    SetRichControlHashValue(repository, xmlDocument);

                    // The whole document is serialized to a string and zipped to bytes; if this
                    // fails, the error is logged or swallowed and the previous compressed value is
                    // kept.
                    byte[] zippedDataXml = ZipUtility.Zip(xmlDocument.ToString());
                    repository.EvlenoProperty.CompresedDataXml = zippedDataXml;
                }
                catch (System.Runtime.InteropServices.COMException cex)
                {
                    LoggingHelper.LogException(typeof(SmartOfficeBusinessLogic), cex);
                }
                catch (OutOfMemoryException mex)
                {
                    LoggingHelper.LogException(typeof(SmartOfficeBusinessLogic), mex);
                }
                catch { }

                LoggingHelper.LogOperationEnd(typeof(SmartOfficeBusinessLogic), compOp, "Zipping dataxml.");
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        /// <summary>
        /// Returns null for null or empty input; otherwise hashes the string's ASCII bytes with the
        /// shared _md5 instance. Characters outside ASCII are encoded as '?' before hashing.
        /// </summary>
        private byte[] GetHashValue(string value)
        {
            if (string.IsNullOrEmpty(value)) return null;
            byte[] input = ASCIIEncoding.ASCII.GetBytes(value);
            return _md5.ComputeHash(input);
        }

        // 1. Update modified control's xml in dataxmlpart if that controls are bound to the content.
        // 2. When no data document is found, update rich control xml with changed control text.
        private static void UpdateDirtyControlsXml(Schema schema, IWordApplication wordApplication, bool lessThan2013, List<BaseContentControl> baseContentControls, int compatibilityMode, ContentControlRepository contentControlRepository, out XDocument dataXml)
        {
            // Stays null on every early return, which makes the caller skip compression.
            dataXml = null;
            try
            {
                // Processes pending Windows messages before the control flags are read.
                Application.DoEvents();

                List<BaseContentControl> modifiedControls = baseContentControls.FindAll(bcc => bcc.UpdateControlXml);

                // With binding kept, the update runs only for documents below 2013 and only for
                // rich text controls.
                if (contentControlRepository.KeepControlsBinding)
                {
                    if (!lessThan2013) return;
                    modifiedControls = modifiedControls.FindAll(bcc => bcc is RichTextContentControl);
                }

                // A null result means no data document exists, and the code goes on to update
                // repository.DataXml instead.
                dataXml = GetDataDocument(schema, wordApplication.ActiveDocument);

                if (dataXml != null)
                {
                    CustomXMLPart dataXmlPart = GetDataXmlPart(schema, wordApplication, out dataXml);

                    // The part and dataXml are read again, and this dataXml is what the caller
                    // compresses.
                    if (dataXmlPart == null || dataXml == null) return;

                    if (modifiedControls.Count > 0)
                    {
                        try
                        {
                            // Update dataxml based on modified controls
                            foreach (BaseContentControl bcc in modifiedControls)
                            {
                                // Each modified control writes its own value into the part and the
                                // XML, using the compatibility mode.
                                bcc.UpdateBoundDataXmlInXmlPart(dataXmlPart, dataXml, compatibilityMode);
                            }
                        }
                        catch (Exception ex)
                        {
                            LoggingHelper.LogException(typeof(SmartOfficeBusinessLogic), ex);
                        }
                        catch { }
                        finally
                        {
                            // Removes the generated controls from this local list only; the
                            // repository list is unchanged.
                            modifiedControls.RemoveAll(bCc => bCc.MetaInfo.IsXmlGenerated);
                        }
                    }

                    return;
                }

                // Update rich control content in dataxml with control contents
                if (contentControlRepository.DataXml != null)
                {
                    // Without a data document, the modified controls write their text into
                    // repository.DataXml; the out dataXml stays null, so the caller neither
                    // compresses it nor replaces repository.DataXml.
                    try
                    {
                        foreach (BaseContentControl bcc in modifiedControls)
                        {
                            bcc.UpdateXmlWithControlText(contentControlRepository.DataXml);
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingHelper.LogException(typeof(SmartOfficeBusinessLogic), ex);
                    }
                    catch { }
                    finally
                    {
                        modifiedControls.RemoveAll(bCc => bCc.MetaInfo.IsXmlGenerated);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(SmartOfficeBusinessLogic), ex);
            }
        }
    }
}
