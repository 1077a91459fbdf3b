/*
 * Builds or updates a work item from an XML node. It first finds the schema complex type named
 * after the node, which gives the work item type, and may load an existing item through a matching
 * data reference. It then copies each child element's value into the matching editable field.
 * Child elements that contain elements are processed recursively as their own work items. Each
 * item goes to the valid or invalid list, and for invalid items the offending XML elements are
 * collected. Empty elements are added to the node for failing fields it lacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using System.Xml.Schema;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.TestManagement.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;
using Convert = System.Convert;
using EVLENO.XSD;
using EVLENO.Utility;

namespace SmartOffice.TFSLibrary2012
{
    public partial class TeamProject2012 : TeamProject
    {
        /// <summary>
        /// Treats two identities as equal when their display names match, so identities with the
        /// same display name collapse into one in sets or Distinct; the hash uses the same display
        /// name to stay consistent with Equals.
        /// </summary>
        protected class UserComparer : IEqualityComparer<Identity>
        {
            public bool Equals(Identity x, Identity y)
            {
                return x.DisplayName == y.DisplayName;
            }

            public int GetHashCode(Identity obj)
            {
                return obj.DisplayName.GetHashCode();
            }
        }

        // *** validate work items ***
        protected WorkItem ValidateWorkItem(ConnectionInfo tfsConnection,
            Project selectedProject, XElement workItemDocNode, TestManagementProject2012 testProject, List<WorkItem> validWorkItems,
            List<WorkItem> inValidWorkItems, List<DataReference> dataReferences = null,
            List<XElement> invalidElement = null)
        {
            // Null means no work item was produced; the recursive call below relies on that to
            // skip a child.
            if (workItemDocNode == null)
                return null;

            // Computed first so that an empty node can be skipped when no existing work item is
            // found for it.
            var isWorkItemEmpty = IsWorkItemEmpty(workItemDocNode);
            // Groups child elements by local name so repeated elements feeding one field are
            // handled together, e.g. two Step elements form one group keyed Step.
            var groupedConfigNodeChildNodes = workItemDocNode.Nodes().Cast<XElement>()
                .GroupBy(k => k.Name.LocalName);

            // The schema complex type whose name equals the node's local name holds the work item
            // type name in the first appinfo of its annotation; that name selects the project's
            // WorkItemType.
            var selectedComplexType = tfsConnection.Schema.SchemaTypes.Values.OfType<XmlSchemaComplexType>().ToList()
                .Find(obj => obj.Name.ToString() == workItemDocNode.Name.LocalName);
            var firstOrDefault = selectedComplexType.Annotation.Items.Cast<XmlSchemaAppInfo>().First().Markup;
            var selectedType = firstOrDefault.First().InnerText;
            WorkItemType selectedWITy = selectedProject.WorkItemTypes[selectedType];

            WorkItem validWi = null;
            // A matching data reference supplies the id of an existing work item to update;
            // TryParse leaves the id at 0 when the stored id is not numeric. An empty node still
            // loads the existing item when a reference matches, but produces nothing without one.
            if (dataReferences != null && dataReferences.Count > 0)
            {
                DataReference returnvalue;
                bool gen = IsExistingDataReferenceElement(workItemDocNode, dataReferences, out returnvalue);
                if (gen)
                {
                    int workitemId;
                    int.TryParse(returnvalue.Id, out workitemId);
                    validWi = selectedProject.Store.GetWorkItem(workitemId);
                }
                else if (isWorkItemEmpty) //For empty steps with no data reference
                    return null;
            }
            else if (isWorkItemEmpty) //For empty steps with no data reference
                return null;
            // Otherwise a new, unsaved item of the resolved type is created.
            if (validWi == null)
                validWi = new WorkItem(selectedWITy);

            // Test-step object for the item's kind (test case or shared step), or null; it is used
            // only for fields whose reference name starts with Microsoft.VSTS.TCM.
            ITestBase compatibleSteps = testProject.CreateCompatibleSteps(validWi);

            FieldCollection flds = validWi.Fields;
            var childWorkItems = new List<WorkItem>();
            // Each group maps to one field; the name starts as the element's local name and is
            // replaced by the schema's FieldName when the element is found in the schema.
            foreach (var confignode in groupedConfigNodeChildNodes)
            {
                string fieldName = confignode.Key;
                #region config node restructure
                try
                {
                    XElement reqdelem = confignode.Select(element => element).FirstOrDefault();

                    // An element with children is a nested work item: every element of the group
                    // is validated recursively with the same lists, failures are logged and
                    // skipped, and the group is not used as a field.
                    if (reqdelem != null && reqdelem.HasElements)
                    {
                        foreach (XElement xElement in confignode)
                        {
                            try
                            {
                                WorkItem validateWorkItem = ValidateWorkItem(tfsConnection, selectedProject, xElement, testProject, validWorkItems, inValidWorkItems, dataReferences, invalidElement);
                                if (validateWorkItem != null)
                                    childWorkItems.Add(validateWorkItem);
                            }
                            catch (Exception ex)
                            {
                                LoggingHelper.LogException(typeof(TfsHepler), ex);
                            }
                        }
                        continue;
                    }
                    if (reqdelem != null)
                    {
                        // The element's absolute XPath locates its schema definition; an element
                        // with no definition is not used as a field.
                        string xpath = XmlUtility.GetAbsoluteXPath(reqdelem);
                        Element newElement = tfsConnection.EvlenoSchema.GetElementByXpathNew(xpath, true);
                        if (newElement == null)
                            continue;
                        if (newElement != null)
                        {
                            if (newElement.Type != null)
                            {
                                //To remove setup step default values
                                if ((!string.IsNullOrEmpty(newElement.Type.AppInfoTabularColumns)) && (reqdelem.Parent != null))
                                {
                                    // For a tabular column element, the whole work item is dropped
                                    // (null is returned) when every other sibling has a different
                                    // name and an empty value and XmlUtility.ValidateSteps returns
                                    // true for the element's value.
                                    List<XElement> siblings = reqdelem.Parent.Elements().ToList();
                                    siblings.Remove(reqdelem);
                                    bool isValueEmpty = siblings.TrueForAll(s => s.Name.LocalName.ToLower() != reqdelem.Name.LocalName.ToLower() && String.IsNullOrEmpty(s.Value));
                                    var flag1 = XmlUtility.ValidateSteps(reqdelem.Value);
                                    if (isValueEmpty && flag1) return null;
                                }
                            }

                            fieldName = newElement.FieldName;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(typeof(DocumentUtility), ex);
                }
                catch
                {
                }
                #endregion

                // Only fields that exist on the item's type and are editable receive values; other
                // groups are ignored.
                bool fldExists = flds.Contains(fieldName);
                Microsoft.TeamFoundation.WorkItemTracking.Client.Field fld = fldExists ? flds[fieldName] : null;
                if (fldExists && fld.IsEditable)
                {
                    var fldDef = validWi.Store.FieldDefinitions[fld.Name];
                    // Every element of the group writes to the same field, so for ordinary fields
                    // the last non-empty allowed value is what remains.
                    foreach (XElement element in confignode)
                    {
                        string fldValue = element.Value;

                        bool isAllowedValue = true;
                        var complexelem = tfsConnection.EvlenoSchema.GetElementByXpathNew(XmlUtility.GetAbsoluteXPath(element), false);
                        // A value outside a non-empty allowed-values list is not written; an empty
                        // or missing list accepts any value.
                        if (fldDef.AllowedValues != null && fldDef.AllowedValues.Count > 0)
                        {
                            isAllowedValue = fldDef.AllowedValues.Contains(fldValue);
                        }

                        // On an existing item, a differing string value is overwritten before the
                        // checks below, even when the new value is empty, so an empty element
                        // clears that field.
                        if (validWi.Id > 0)
                        {
                            string existingValue = validWi[fld.Name] as string;
                            if (existingValue != null && existingValue != fldValue)
                            {
                                validWi[fld.Name] = fldValue;
                            }
                        }
                        if ((!string.IsNullOrEmpty(fldValue)) && isAllowedValue)
                        {
                            try
                            {
                                // Test management fields go through SetTestCaseField with the step
                                // object instead of direct assignment; errors from either path are
                                // swallowed and the field keeps its prior value.
                                if (fldDef.ReferenceName.StartsWith("Microsoft.VSTS.TCM"))
                                    SetTestCaseField(compatibleSteps, fld, fldDef, fldValue);
                                else
                                    validWi[fld.Name] = fldValue;
                            }
                            catch { }
                        }
                    }
                }
            }
            // IsValid decides which output list receives the item; when no invalidElement list is
            // given, nothing more is done for an invalid item.
            if (validWi.IsValid())
            {
                validWorkItems.Add(validWi);
            }
            else
            {
                inValidWorkItems.Add(validWi);
                if (invalidElement == null) return validWi;
                // For each failing field, the node's direct child elements whose local name or
                // schema-mapped field name equals the field name are collected.
                foreach (Field errorField in validWi.Validate())
                {
                    List<XElement> elements = workItemDocNode.Elements().ToList();
                    bool isElementExists = elements.Exists(elem => elem.Name.LocalName == errorField.Name);
                    foreach (XElement element in elements)
                    {
                        string fieldName = errorField.Name;
                        if (element.Name.LocalName == fieldName)
                        {
                            invalidElement.Add(element);
                            isElementExists = true;
                        }
                        else
                        {
                            string xpath = XmlUtility.GetAbsoluteXPath(element);
                            Element newElement = tfsConnection.EvlenoSchema.GetElementByXpathNew(xpath, false);

                            if (newElement != null && fieldName == newElement.FieldName)
                            {
                                invalidElement.Add(element);
                                isElementExists = true;
                            }
                        }
                    }
                    // When no child matches, the schema element mapped to that field's definition
                    // is found, and an empty element with that name is appended to the node and
                    // collected, so the caller can point at the missing value.
                    if (!isElementExists)
                    {
                        var typeElement =
                            tfsConnection.EvlenoSchema.ComplexTypes.Where(
                                ct => ct.Name == workItemDocNode.Name.LocalName).FirstOrDefault()
                                .Elements.Where(e => e.FieldName == errorField.FieldDefinition.Name)
                                .FirstOrDefault();
                        if (typeElement == null)
                            continue;
                        XElement missingElement =
                            new XElement(typeElement.Name);
                        workItemDocNode.Add(missingElement);
                        invalidElement.Add(missingElement);
                    }

                }
            }

            // Returned whether valid or not; nothing here saves the item.
            return validWi;
        }

        /// <summary>
        /// For a valid item, collects its History-typed fields as name to string value (null for
        /// non-string values) and raises the after-save event with the item id; no event is raised
        /// when there are none.
        /// </summary>
        private void CacheServerValues(WorkItem workItem, FieldCollection fieldCollection)
        {
            if (workItem.IsValid())
            {
                var fields = fieldCollection.Cast<Field>().ToList().FindAll(f => f.FieldDefinition.FieldType == FieldType.History);
                if (fields.Count > 0)
                {
                    var list = new Dictionary<string, string>();
                    foreach (var field in fields)
                    {
                        list.Add(field.Name, field.Value as string);
                    }
                    OnOnWorkItemAfterSave(new AfterSaveArguments() { WorkitemId = workItem.Id, FieldWithValue = list });
                }
            }
        }
    }
}
