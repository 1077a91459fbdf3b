/*
 * Cleans up configuration that still refers to a complex type, or to some of its fields, after the
 * XSD schema changes. It also rebinds wizard XSD tags from one schema to another, saves the
 * template config into the document, and opens the links, property and feedback features. The
 * reset methods all take a pair whose Key is the complex type name and whose Value lists field
 * names; a null or empty list means the whole type is reset. ResetSmartPartsContent drives
 * GetRemovedQuickParts, which walks the DynamicTemplate tree and calls ExistsInDeletedElements,
 * DeleteHiddenFields, UpdateRepeatableQuickPart and GetAllChildTemplates. Most methods catch and
 * log exceptions, so a failure part way through leaves the changes made up to that point in place.
 */
using SmartOffice.TFSComponent;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.BusinessLogic;
using SmartOffice.Word.OpenXml.BusinessLogic;
using SmartOffice.Word.TemplateLibrary;
using TalleFen.UC;
using SmartWordInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using EVLENO.BaseWordAddIn.UC;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using EVLENO.XSD;

namespace TalleFen
{    
    public partial class SmartOfficeRibbonHelper
    {
        /// <summary>
        /// Removes auto-tag mappings whose WorkItemType matches the key, ignoring case. When field
        /// names are given, a mapping triggers the removal only if its RichTextField is in the
        /// list. It then removes table mappings for a whole-type reset, or blanks matching table
        /// columns for a field reset.
        /// </summary>
        private void ResetAutoTagMappings(ContentControlRepository repository, KeyValuePair<string, List<string>> elementKeyValue)
        {
            try
            {
                var autoTagMappings = repository.EvlenoProperty.AutoTagMapping;
                var complexTypeName = elementKeyValue.Key;
                var mappedTypes = elementKeyValue.Value;
                // resetAll is true when the list is null or empty. For example, Value = null
                // resets everything for the type, while Value = ["Title"] limits the reset to that
                // field.
                var resetAll = !((mappedTypes?.Count ?? 0) > 0);
                var childAutoTagMappings = new List<AutoTagMapping>();
                if (autoTagMappings != null && autoTagMappings.Count > 0)
                {
                    foreach (var autoTagMapping in autoTagMappings)
                    {
                        // The comparison ignores case, so a key "Bug" matches a mapping typed
                        // "bug".
                        if (complexTypeName.ToLower() == autoTagMapping.WorkItemType.ToLower())
                        {
                            if (resetAll || !string.IsNullOrEmpty(mappedTypes.FirstOrDefault(f => f.ToLower() == autoTagMapping.RichTextField.ToLower())))
                            {
                                // A triggering mapping pulls in every mapping at its own level or
                                // deeper, whatever its work item type, and itself too. For
                                // example, a trigger at Level 1 collects all mappings at levels 1,
                                // 2, 3 and so on.
                                childAutoTagMappings.AddRange(autoTagMappings.Where(childLevelMapping => childLevelMapping.Level >= autoTagMapping.Level));
                            }
                        }
                    }
                    // Removal waits until the loop ends, because removing from the list while
                    // foreach enumerates it would throw.
                    childAutoTagMappings.ForEach(atm => autoTagMappings.Remove(atm));
                }

                var autoTagTableMappings = repository.EvlenoProperty.AutoTagTableMapping;
                var deletedAutoTagTableMappings = new List<AutoTagTableMapping>();
                if (autoTagTableMappings != null && autoTagTableMappings.Count > 0)
                {
                    foreach (var autoTagTableMapping in autoTagTableMappings)
                    {
                        // Table mappings are matched on their workitem value, again ignoring case.
                        if (complexTypeName.ToLower() == autoTagTableMapping.workitem.ToLower())
                        {
                            if (resetAll)
                            {
                                //removing atm of workitem, if whole workitem mapping is reset
                                deletedAutoTagTableMappings.Add(autoTagTableMapping);
                            }

                            // This also runs on a whole-type reset with an empty but non-null
                            // list. It changes nothing there, because Find on an empty list
                            // returns null.
                            if (mappedTypes != null)
                            {
                                //resetting column fields
                                if (autoTagTableMapping.ColumnFields != null && autoTagTableMapping.ColumnFields.Count > 0)
                                {
                                    var deletedColumnFields = new List<string>();
                                    foreach (var columnField in autoTagTableMapping.ColumnFields)
                                    {
                                        // Column fields are matched to the list ignoring case;
                                        // null or empty column entries are skipped.
                                        if (!string.IsNullOrEmpty(columnField) && !string.IsNullOrEmpty(mappedTypes.Find(f => f.ToLower() == columnField.ToLower())))
                                        {
                                            deletedColumnFields.Add(columnField);
                                        }
                                    }

                                    deletedColumnFields.ForEach(f =>
                                        {
                                            // The field is overwritten with a placeholder instead
                                            // of being removed, so the positions of the other
                                            // columns stay the same. If a field appears twice, the
                                            // first pass replaces the first copy and the second
                                            // IndexOf finds the next one.
                                            var index = autoTagTableMapping.ColumnFields.IndexOf(f);
                                            autoTagTableMapping.ColumnFields[index] = "<Select Field>";
                                        });
                                }
                            }
                        }
                    }

                    // Whole table mappings are removed only after enumeration, for the same reason
                    // as the auto-tag list above.
                    deletedAutoTagTableMappings.ForEach(attm => autoTagTableMappings.Remove(attm));
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        /// <summary>
        /// Rewrites each field template's XsdTag and XsdGroupTag. For each field it looks up the
        /// element in the source schema and copies the tag of its equivalent in the target schema,
        /// then recurses into nested templates. Each recursive call has its own catch, so an error
        /// in a subtree stops only that subtree's loop.
        /// </summary>
        private void UpdateWizardConfigurationXsdTags(IEnumerable<CustomTemplate> customTemplates, Schema sourceSchema, Schema targetSchema)
        {
            try
            {
                foreach (CustomTemplate customTemplate in customTemplates)
                {
                    foreach (FieldTemplate fieldTemplate in customTemplate.Fields)
                    {
                        var oldXsdTag = fieldTemplate.XsdTag;
                        var sourceElement = sourceSchema.GetElementByXsdTag(oldXsdTag);
                        // If no equivalent is returned, reading its XsdTag throws. The catch logs
                        // the error and the remaining templates at this level are skipped.
                        var targetElement = targetSchema.FindEquivalentElement(sourceElement);
                        fieldTemplate.XsdTag = targetElement.XsdTag.TagString;
                        fieldTemplate.XsdGroupTag = targetElement.XsdTag.GroupTag;
                    }

                    UpdateWizardConfigurationXsdTags(customTemplate.Templates, sourceSchema, targetSchema);
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
        }

        /// <summary>
        /// Removes wizard templates, or field templates inside them, that belong to the reset
        /// complex type, recursing through nested templates. A whole-type reset removes the
        /// template from its parent list. A field list removes the field templates whose schema
        /// element has a listed FieldName, ignoring case.
        /// </summary>
        private void ResetWizardTemplatesFields(Schema sourceSchema, List<CustomTemplate> customTemplates, KeyValuePair<string, List<string>> elementKeyValue)
        {
            var operationId = LoggingHelper.LogOperationStart(GetType(), "ResetWizardTemplatesFields");
            try
            {
                var complexTypeName = elementKeyValue.Key;
                var mappedTypes = elementKeyValue.Value;
                var resetAll = !((mappedTypes?.Count ?? 0) > 0);
                var deletedTemplates = new List<CustomTemplate>();
                foreach (CustomTemplate customTemplate in customTemplates)
                {
                    // A template stores the type's Name, but the key is compared with the type's
                    // DisplayName. The source schema lookup connects the two, and templates whose
                    // type is not found are left alone.
                    var complextype = sourceSchema.ComplexTypes.FirstOrDefault(ct => ct.Name.ToLower() == customTemplate.ComplexType.ToLower());
                    if (complextype != null && complextype.DisplayName.ToLower() == complexTypeName.ToLower())
                    {
                        if (resetAll)
                        {
                            deletedTemplates.Add(customTemplate);
                        }

                        if (mappedTypes != null)
                        {
                            if (customTemplate.Fields != null && customTemplate.Fields.Count > 0)
                            {
                                var deletedFieldTemplates = new List<FieldTemplate>();
                                foreach (FieldTemplate fieldTemplate in customTemplate.Fields)
                                {
                                    if (fieldTemplate != null)
                                    {
                                        // The field's element is resolved through the source
                                        // schema, because the field names to remove come from
                                        // there.
                                        var element = sourceSchema.GetElementByXsdTag(fieldTemplate.XsdTag);
                                        if (!string.IsNullOrEmpty(mappedTypes.Find(f => f.ToLower() == element.FieldName.ToLower())))
                                        {
                                            deletedFieldTemplates.Add(fieldTemplate);
                                        }
                                    }
                                }

                                deletedFieldTemplates.ForEach(f => customTemplate.Fields.Remove(f));
                            }
                        }
                    }

                    // Children are visited before this level's removals, including children of
                    // templates about to be deleted.
                    ResetWizardTemplatesFields(sourceSchema, customTemplate.Templates, elementKeyValue);
                }

                // Templates are removed from the caller's list after the loop; nested calls do the
                // same on their own child lists.
                deletedTemplates.ForEach(ctemplate => customTemplates.Remove(ctemplate));
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
            finally
            {
                // Runs on every recursive call, so each nested level logs its own start and end
                // pair.
                LoggingHelper.LogOperationEnd(GetType(), operationId, "ResetWizardTemplatesFields");
            }
        }

        /// <summary>
        /// Removes the quick parts tied to the reset type or fields from the repository, and drops
        /// their hidden-field groups. It does nothing when there is no repository, no properties or
        /// no quick parts.
        /// </summary>
        private void ResetSmartPartsContent(SmartPanelUc smartPanelUc, Schema sourceXsdSchema, KeyValuePair<string, List<string>> complexTypeKeyValue)
        {
            try
            {
                ContentControlRepository repository = smartPanelUc.Repository;
                if (repository?.EvlenoProperty == null || repository.EvlenoProperty.QuickParts.Count <= 0)
                {
                    return;
                }

                List<DynamicTemplate> templates = smartPanelUc.DynamicTemplates;
                EVLENOProperties evlenoProperties = repository.EvlenoProperty;
                // The XPath selects every content control at any depth in the document body of the
                // package XML stored in each quick part's WordMl.
                List<QuickPart> removedQuickParts = GetRemovedQuickParts(sourceXsdSchema, complexTypeKeyValue, "/pkg:package/pkg:part/pkg:xmlData/w:document/w:body//w:sdt", templates, evlenoProperties);
                if (removedQuickParts.Count > 0)
                {
                    foreach (QuickPart removedQuickPart in removedQuickParts)
                    {
                        evlenoProperties.QuickParts.Remove(removedQuickPart);
                        HiddenFields quickPartHiddenFields = null;
                        // Only the first hidden-fields group holding a control whose XsdGroupTag
                        // equals the quick part's XsdTag is removed for each quick part.
                        foreach (HiddenFields hiddenFields in evlenoProperties.HiddenFieldsCollection)
                        {
                            if (hiddenFields.HiddenFieldsCollection.Exists(cc => cc.XsdGroupTag == removedQuickPart.XsdTag))
                            {
                                quickPartHiddenFields = hiddenFields;
                                break;
                            }
                        }

                        if (quickPartHiddenFields != null)
                        {
                            evlenoProperties.HiddenFieldsCollection.Remove(quickPartHiddenFields);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
        }

        /// <summary>
        /// Gets all the deleted QuickParts for the complex types which were deleted in the
        /// updated schema.
        /// OR
        /// Gets all the deleted QuickParts for the fields which were deleted in updated schema.
        /// </summary>
        /// <param name="sourceXsdSchema">Schema before updation</param>
        /// <param name="complexTypeKeyValue">KeyValuePair of ComplexTypeName and FieldName. FieldName can be null if reset is for ComplexType</param>
        /// <param name="xpathForContentControl">XPath for the smart parts content control</param>
        /// <param name="templates">Collection of DynamicTemplate</param>
        /// <param name="evlenoProperties">EVLENOProperty reference</param>
        /// <returns>Collection of deleted QuickParts</returns>
        private List<QuickPart> GetRemovedQuickParts(Schema sourceXsdSchema, KeyValuePair<string, List<string>> complexTypeKeyValue, string xpathForContentControl, List<DynamicTemplate> templates, EVLENOProperties evlenoProperties)
        {
            // Walks the template tree depth first and returns the quick parts to delete. Along the
            // way it edits the XML of quick parts that only lose some fields, and it removes the
            // affected hidden fields.
            var complexTypeDeleted = false;
            var deletedQuickParts = new List<QuickPart>();
            //check each QuickPart in EVLENOProperties
            foreach (DynamicTemplate dynamicTemplate in templates)
            {
                try
                {
                    // Reset for each template so a result left from a sibling cannot skip this
                    // template's children.
                    complexTypeDeleted = false;
                    var currQp = dynamicTemplate.QuickPart;
                    var repeatableQp = dynamicTemplate.RepeatableQp;
                    HiddenFields quickPartHiddenFields = null;
                    foreach (HiddenFields hiddenFields in evlenoProperties.HiddenFieldsCollection)
                    {
                        // Finds the hidden-fields group for this quick part, the same way
                        // ResetSmartPartsContent does later.
                        if (hiddenFields.HiddenFieldsCollection.Exists(cc => cc.XsdGroupTag == currQp.XsdTag))
                        {
                            quickPartHiddenFields = hiddenFields;
                            break;
                        }
                    }

                    var isReferencedQp = false;
                    var deletedTags = new List<string>();
                    var xmlDoc = new XmlDocument();
                    // Invalid XML throws here. The empty catch below swallows the error, and this
                    // template's children are still scanned after it.
                    xmlDoc.LoadXml(currQp.WordMl);
                    XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(xmlDoc.NameTable);
                    xmlNamespaceManager.AddNamespace("pkg", "http://schemas.microsoft.com/office/2006/xmlPackage");
                    xmlNamespaceManager.AddNamespace("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
                    var nodes = xmlDoc.SelectNodes(xpathForContentControl, xmlNamespaceManager);
                    // A quick part without content controls has nothing to clean itself, so only
                    // its child templates are processed before moving on.
                    if (nodes != null && nodes.Count <= 0)
                    {
                        deletedQuickParts.AddRange(GetRemovedQuickParts(sourceXsdSchema, complexTypeKeyValue, xpathForContentControl, dynamicTemplate.Templates, evlenoProperties));
                        continue;
                    }

                    if (nodes != null)
                    {
                        foreach (XmlNode node in nodes.Cast<XmlNode>().ToList())
                        {
                            XmlElement sdtPrElement = node.ChildNodes.OfType<XmlElement>().ToList().Find(elem => elem.Name == "w:sdtPr");
                            if (sdtPrElement != null)
                            {
                                XmlElement tagElement = sdtPrElement.ChildNodes.OfType<XmlElement>().ToList().Find(elem => elem.Name == "w:tag");
                                if (tagElement != null)
                                {
                                    XmlAttribute tagAttrib = tagElement.Attributes.Cast<XmlAttribute>().ToList().Find(att => att.Name == "w:val");
                                    // Only tags with at least two comma-separated parts are
                                    // examined, and the second part is used as the XSD tag. For
                                    // example, "a,T1" looks up element T1.
                                    var xmlTagValues = tagAttrib.Value.Split(',');
                                    if (xmlTagValues.Count() > 1)
                                    {
                                        Element oldElement = sourceXsdSchema.GetElementByXsdTag(xmlTagValues[1]);
                                        // The out value is overwritten for each control checked.
                                        if (ExistsInDeletedElements(oldElement, complexTypeKeyValue, out complexTypeDeleted))
                                        {
                                            if (complexTypeDeleted)
                                            {
                                                // For a whole-type reset, the list starts with this
                                                // template's quick part and repeatable part;
                                                // GetAllChildTemplates adds every descendant's pair,
                                                // and nulls are filtered out.
                                                var repeatableQpCol = new List<QuickPart>
                                                {
                                                    currQp,
                                                    repeatableQp
                                                };
                                                var childTemplates = dynamicTemplate.Templates;
                                                GetAllChildTemplates(childTemplates, repeatableQpCol);
                                                deletedQuickParts.AddRange(repeatableQpCol.Where(qp => qp != null));
                                                // When the whole complex type is gone, this quick
                                                // part, its repeatable part and all its descendants'
                                                // quick parts and repeatable parts are marked for
                                                // removal. The rest
                                                // of its controls are not scanned.
                                                break;
                                            }

                                            // For a field reset, the tag text is recorded and then
                                            // blanked. The control stays in the quick part XML but
                                            // loses its binding.
                                            if (!string.IsNullOrEmpty(tagAttrib.Value))
                                            {
                                                deletedTags.Add(tagAttrib.Value);
                                            }

                                            tagAttrib.Value = string.Empty;
                                            isReferencedQp = true;
                                        }

                                        // Runs for every control with a two-part tag, whether or
                                        // not it matched. Its return value is ignored, and because
                                        // the flag is passed by value the local complexTypeDeleted
                                        // does not change.
                                        DeleteHiddenFields(sourceXsdSchema, complexTypeKeyValue, quickPartHiddenFields, complexTypeDeleted);
                                    }
                                }
                            }
                        }

                        if (isReferencedQp)
                        {
                            // The edited XML is saved only when some tag was blanked. The
                            // repeatable part then gets the same tags blanked.
                            currQp.WordMl = xmlDoc.OuterXml;
                            UpdateRepeatableQuickPart(repeatableQp, deletedTags, xpathForContentControl);
                        }

                        // Skips the recursion below, because the descendants were already
                        // collected.
                        if (complexTypeDeleted)
                        {
                            continue;
                        }
                    }
                }
                catch (Exception)
                {
                }

                // Child templates are processed here too when the try block threw, because the
                // empty catch lets execution reach this line.
                var childDeletedQuickParts = GetRemovedQuickParts(sourceXsdSchema, complexTypeKeyValue, xpathForContentControl, dynamicTemplate.Templates, evlenoProperties);
                deletedQuickParts.AddRange(childDeletedQuickParts);
            }

            return deletedQuickParts;
        }

        /// <summary>
        /// Removes from the hidden-fields group every control whose source element is in the reset
        /// type or field list. The return value is the match flag from the last control checked.
        /// When the group is null or empty it is the value passed in, and false after a logged
        /// exception.
        /// </summary>
        private bool DeleteHiddenFields(Schema sourceXsdSchema, KeyValuePair<string, List<string>> complexTypeKeyValue, HiddenFields quickPartHiddenFields, bool complexTypeDeleted)
        {
            try
            {
                if (quickPartHiddenFields != null && quickPartHiddenFields.HiddenFieldsCollection.Count > 0)
                {
                    List<ContentControl> deletedContentControls = new List<ContentControl>();
                    foreach (ContentControl contentControl in quickPartHiddenFields.HiddenFieldsCollection)
                    {
                        Element oldElement = sourceXsdSchema.GetElementByXsdTag(contentControl.XsdTag);
                        if (ExistsInDeletedElements(oldElement, complexTypeKeyValue, out complexTypeDeleted))
                        {
                            // Matches are collected first and removed afterwards, so the
                            // collection is not changed while it is enumerated.
                            deletedContentControls.Add(contentControl);
                        }
                    }

                    foreach (ContentControl deletedContentControl in deletedContentControls)
                    {
                        quickPartHiddenFields.HiddenFieldsCollection.Remove(deletedContentControl);
                    }
                }

                return complexTypeDeleted;
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }

            return false;
        }

        /// <summary>
        /// Blanks, in the repeatable quick part, any tag whose full value exactly matches
        /// (including case) one blanked in the main quick part, so the two stay consistent.
        /// </summary>
        private void UpdateRepeatableQuickPart(QuickPart repeatableQp, List<string> updatedTags, string xpathForContentControl)
        {
            try
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(repeatableQp.WordMl);
                XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(xmlDoc.NameTable);
                xmlNamespaceManager.AddNamespace("pkg", "http://schemas.microsoft.com/office/2006/xmlPackage");
                xmlNamespaceManager.AddNamespace("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
                var nodes = xmlDoc.SelectNodes(xpathForContentControl, xmlNamespaceManager);
                // With no content controls the stored XML is left untouched.
                if (nodes == null || nodes.Count <= 0)
                {
                    return;
                }

                foreach (XmlNode node in nodes.Cast<XmlNode>().ToList())
                {
                    XmlElement sdtPrElement = node.ChildNodes.OfType<XmlElement>().ToList().Find(elem => elem.Name == "w:sdtPr");
                    XmlElement tagElement = sdtPrElement?.ChildNodes.OfType<XmlElement>().ToList().Find(elem => elem.Name == "w:tag");
                    if (tagElement != null)
                    {
                        XmlAttribute tagAttrib = tagElement.Attributes.Cast<XmlAttribute>().ToList().Find(att => att.Name == "w:val");
                        if (!string.IsNullOrEmpty(tagAttrib.Value) && updatedTags.Exists(t => t == tagAttrib.Value))
                        {
                            tagAttrib.Value = string.Empty;
                        }
                    }
                }

                // Once content controls exist, the XML is written back even when no tag changed.
                repeatableQp.WordMl = xmlDoc.OuterXml;
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
        }

        /// <summary>
        /// Adds the quick part and repeatable part of every descendant template, depth first. Null
        /// entries are added as they are, and the caller filters them out.
        /// </summary>
        private void GetAllChildTemplates(List<DynamicTemplate> childTemplates, List<QuickPart> deletedQuickParts)
        {
            try
            {
                foreach (DynamicTemplate childTemplate in childTemplates)
                {
                    deletedQuickParts.Add(childTemplate.QuickPart);
                    deletedQuickParts.Add(childTemplate.RepeatableQp);
                    var nestedChildTemplates = childTemplate.Templates;
                    GetAllChildTemplates(nestedChildTemplates, deletedQuickParts);
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
        }

        /// <summary>
        /// An element counts as deleted when its complex type's AppInfo equals the key, ignoring
        /// case. A null or empty field list then marks the whole type as deleted. Otherwise the
        /// element must have a listed FieldName. For example, key "Bug" with list ["Title"] and an
        /// element with AppInfo "bug" and FieldName "TITLE" returns true, with complexTypeDeleted
        /// false.
        /// </summary>
        private bool ExistsInDeletedElements(Element oldElement, KeyValuePair<string, List<string>> complexTypeKeyValue, out bool complexTypeDeleted)
        {
            complexTypeDeleted = false;
            try
            {
                var complexTypeName = complexTypeKeyValue.Key;
                var deletedFieldNames = complexTypeKeyValue.Value;
                if (oldElement != null && oldElement.ComplexType != null && oldElement.ComplexType.AppInfo.ToLower() == complexTypeName.ToLower())
                {
                    if (deletedFieldNames == null || deletedFieldNames.Count == 0)
                    {
                        complexTypeDeleted = true;
                        return true;
                    }

                    if (deletedFieldNames.Any(deletedField => oldElement.FieldName.ToLower() == deletedField.ToLower()))
                    {
                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }

            return false;
        }

        /// <summary>
        /// Serializes the template config to an XDocument, embeds it in the active document under
        /// the given namespace and name, and stores it on the panel.
        /// </summary>
        public void SaveConfig(TemplateConfig templateConfig, SmartPanelUc smartPanelUc)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(TemplateConfig));
                var document = new XDocument();

                // The writer must be disposed before the document is used, because an XDocument
                // writer fills the document only when it is flushed or closed.
                using (XmlWriter writer = document.CreateWriter())
                {
                    serializer.Serialize(writer, templateConfig);
                }

                _smartWordAddin.ActiveDocument.EmbedUniqueXml(document, "http://www.w3.org/2001/XMLSchema-instance", "smartword4TFS_template_config");
                // The panel's copy is updated only after embedding succeeded.
                smartPanelUc.WizarConfig = document;
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Method used to show all the links to the currently open workitem
        /// </summary>

        internal void ShowAllLinks()
        {
            // Opens the links panel for the work item the panel reports, using the existing panel
            // or a newly created one. Exceptions are swallowed, and the finally block always ends
            // the telemetry operation with empty properties and metrics.
            long logId = LoggingHelper.TelemeteryLogOperationStart();
            try
            {
                SmartPanelUc smartPanelUc = _smartWordAddin.BaseUc as SmartPanelUc ?? _smartWordAddin.CreateBasePanelUc() as SmartPanelUc;
                if (smartPanelUc == null)
                {
                    return;
                }

                if (smartPanelUc.CurrentConnection == null)
                {
                    return;
                }

                // Opens the stored connection before its State is checked, so only an open
                // connection continues.
                smartPanelUc.CurrentConnection.OpenExistingConnection();
                ConnectionInfo connection = smartPanelUc.CurrentConnection;
                if (connection != null && connection.State == ConnectionState.Open)
                {
                    int workItemId = CheckWorkItemId(smartPanelUc);
                    // Only a positive work item id opens the links panel.
                    if (workItemId > 0)
                    {
                        ShowAllLinksPanelForSingleWorkitem(workItemId, smartPanelUc, false);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                Dictionary<string, string> properties = new Dictionary<string, string>();
                Dictionary<string, double> metricas = new Dictionary<string, double>();
                LoggingHelper.TelemeteryLogOperationEnd(logId, SmartWordOperations.WordShowAllLinks, properties, metricas);
            }
        }

        internal void ShowPropertyUc(BaseContentControl baseContentControl)
        {
            // Uses the existing base panel or creates one; the hard cast throws if it is not a
            // SmartPanelUc.
            var baseUc = (SmartPanelUc)(Globals.ThisAddIn.BaseUc ?? Globals.ThisAddIn.CreateBasePanelUc());
            var activeControlOfPanel = GetAcitveControlOfPanel(baseUc);
            // When a different kind of control is active in the panel, the property view is not
            // shown and that control stays in front.
            if (activeControlOfPanel != null && activeControlOfPanel.GetType() != typeof(ControlPropUc))
            {
                return;
            }

            Control controlOfType;
            ShowControlNew(typeof(ControlPropUc), baseUc, out controlOfType);
            // If showing the control did not yield a ControlPropUc, one is created through the
            // add-in and added to the panel. This works only when the add-in is a ThisAddIn;
            // otherwise the method returns below.
            if (controlOfType as ControlPropUc == null)
            {
                var app = _smartWordAddin as ThisAddIn;
                if (app != null)
                {
                    controlOfType = (ControlPropUc)app.CreateControPropUc();
                    baseUc.Controls.Add(controlOfType);
                }
            }

            var controlPropUc = controlOfType as ControlPropUc;
            if (controlPropUc == null)
            {
                return;
            }

            // The content control is assigned before the view is made visible and brought to the
            // front.
            controlPropUc.SetObject(baseContentControl);
            controlPropUc.Visible = true;
            controlPropUc.BringToFront();
        }

        /// <summary>
        /// Check if the feedback request is allow for a current user or not.
        /// 
        /// Following checks should be applied.
        /// Feedback response workitem type should be allowed in current process template.
        /// Feedback Response workitem should have Rating and Description fields in WIT.
        /// </summary>
        /// <param name="smartPanelUc">The current SmartPanelUc instance.</param>
        /// <returns>Return true if feedback is allowed else return false</returns>
        internal bool IsFeedbackAllow(SmartPanelUc smartPanelUc)
        {
            if (smartPanelUc == null || smartPanelUc.CurrentConnection == null || smartPanelUc.CurrentConnection.SelectedTeamProject == null)
            {
                return false;
            }

            var processTemplate = smartPanelUc.CurrentConnection.SelectedTeamProject.ProcessTemplate;
            if (processTemplate == null)
            {
                return false;
            }

            //workitem type
            string type = processTemplate.GetFeedbackResponseWorkitemType();
            // An empty or null feedback response type means feedback is not allowed.
            bool isAllow = !string.IsNullOrEmpty(type);
            if (isAllow)
            {
                var workItemWrapper = smartPanelUc.CurrentConnection.SelectedTeamProject.GetNewWorkItemWrapper(type);
                // Feedback fails here only when a wrapper exists but has no rating allowed values;
                // a null wrapper does not clear isAllow.
                if (workItemWrapper != null && workItemWrapper.RatingAllowedValues == null)
                {
                    isAllow = false;
                    LoggingHelper.Log(GetType(), "Feedback Response rating field doesn't exist in process template.");
                }

                // The definition is looked up by exact, case-sensitive name, unlike the
                // description check below.
                var workItemDefinition = processTemplate.GetWorkItemDefinitions().Find(wi => wi != null && wi.Name == type);
                if (workItemDefinition != null)
                {
                    // A failed description check also clears isAllow. The description must
                    // appear on the form layout, compared case-insensitively. When no definition
                    // is found, the earlier result stands.
                    if (!workItemDefinition.GetWorkItemFormLayoutFields().Exists(fl => fl != null && fl.ReferenceName.ToLower() == DescriptionReference.ToLower()))
                    {
                        isAllow = false;
                        LoggingHelper.Log(GetType(), "Feedback Response's description field doesn't exist in formlayout.");
                    }
                }
            }
            else
            {
                LoggingHelper.Log(GetType(), "Feedback Response workitem doesn't exist in process template.");
            }

            return isAllow;
        }
    }
}
