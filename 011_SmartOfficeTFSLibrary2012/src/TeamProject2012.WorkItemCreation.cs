/*
 * Publishes one XML work-item node from a document into a team project, then records a data
 * reference tying each document element to the saved item. CreateWorkItem resolves the work item
 * type from the connection's schemas, maps each group of same-named child elements to a field,
 * sets values, and saves. It then creates nested nodes recursively, links them to the parent
 * through CreateLink, and writes the server values of fields it could not set back into the
 * document. CreateXmlNodeSet folds test steps into one CDATA element. GetSchemaTfs opens the
 * connection and fills the two schemas that CreateWorkItem reads, so it must run first.
 */
using SmartOffice.TFSLibrary;
namespace SmartOffice.TFSLibrary2012
{
    #region Imports

    #region System Imports

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;

    #endregion

    #region TFS Imports

    using Microsoft.TeamFoundation.Build.Client;
    using Microsoft.TeamFoundation.WorkItemTracking.Client;
    using Microsoft.TeamFoundation.TestManagement.Client;

    #endregion

    #region EVLENO Imports

    using EVLENO.XSD;
    using EVLENO.Adaptor;
    using ConnectionState = SmartOffice.TFSLibrary.ConnectionState;
    using EVLENO.Utility;

    #endregion

    #region TFSLibrary Imports

    using SmartOffice.TFSLibrary;
    using DataReference = SmartOffice.TFSLibrary.DataReference;

    #endregion

    #endregion

    /// <summary>
    /// Pulish data object in TFS
    /// </summary>
    public partial class TeamProject2012 : TeamProject
    {
        #region Methods

        /// <summary>
        /// Returns null for a null node, and the stored item for a node that already has a
        /// reference. Otherwise it builds, saves and returns a new item, appending its references
        /// to dataReferences. The method sets isPublishSuccessful to true on each save and never
        /// sets it back to false. When validation fails, it throws DataValidationFailedException
        /// without saving or adding references.
        /// </summary>
        protected WorkItem CreateWorkItem(ConnectionInfo tfsConnection, Project selectedProject, XElement workItemDocNode, IList<DataReference> dataReferences, TestManagementProject2012 testManager, ref bool isPublishSuccessful)
        {
            if (workItemDocNode == null)
            {
                return null;
            }

            // A node that IsWorkItemEmpty reports as empty is skipped the same way, with nothing
            // published.
            if (IsWorkItemEmpty(workItemDocNode))
            {
                return null;
            }

            DataReference existingDataReference = null;
            // A node already published is not created again; its recorded Id is parsed and the
            // stored item is returned instead.
            if (IsExistingDataReferenceElement(workItemDocNode, dataReferences, out existingDataReference))
            {
                int tempId = 0;
                // If the Id does not parse, TryParse leaves tempId at 0, and 0 is what GetWorkItem
                // receives.
                int.TryParse(existingDataReference.Id, out tempId);
                return selectedProject.Store.GetWorkItem(tempId);
            }

            // Grouping by local name gathers repeated elements of one name into a single group,
            // which maps to a single field.
            IEnumerable<IGrouping<string, XElement>> workItemData = workItemDocNode.Nodes().Cast<XElement>().GroupBy(k => k.Name.LocalName);
            // This materialized copy is walked again after saving, when failed fields are written
            // back into the document.
            List<IGrouping<string, XElement>> listXElement = workItemData.ToList();

            #region The element of EVLENO is "WorkItemType", So need to find the corresponding element in TFS schema file. This must be set correctly.

            // Finds the schema complex type named like the node and reads the TFS work item type
            // name from the inner text of the first appinfo markup in its annotation.
            var currentTFSWorkItemType = tfsConnection.Schema.SchemaTypes.Values.OfType<XmlSchemaComplexType>().ToList().Find(obj => obj.Name == workItemDocNode.Name.LocalName).Annotation.Items.Cast<XmlSchemaAppInfo>().First().Markup.First().InnerText;
            WorkItem newWorkItem = new WorkItem(selectedProject.WorkItemTypes[currentTFSWorkItemType]);

            // A non-null test case sends Microsoft.VSTS.TCM fields through SetTestCaseField and
            // limits saving to an unsaved item.
            ITestBase testCase = testManager.CreateCompatibleSteps(newWorkItem);

            FieldCollection fields = newWorkItem.Fields;
            List<DataReference> currentDataReferences = new List<DataReference>();
            List<Field> failedFieldItems = new List<Field>();
            List<XElement> shareStepNodeList = new List<XElement>();
            List<WorkItem> linkedWorkItems = new List<WorkItem>();
            // Each test-case field overwrites this flag, so it holds the result of the last
            // SetTestCaseField call.
            bool isHaveShareStep = false;

            #endregion

            #region Processing of fields

            foreach (IGrouping<string, XElement> xe in workItemData)
            {
                EVLENO.XSD.Element element = null;
                string parentField = xe.Key;

                try
                {
                    // A group whose first element has child elements is a nested work item. The
                    // whole group is queued and created only after this item is saved.
                    XElement parentTypeElement = xe.Select(item => item).FirstOrDefault();
                    if (parentTypeElement.HasElements)
                    {
                        shareStepNodeList.AddRange(xe);
                        continue;
                    }

                    // The element's absolute XPath finds its schema element, whose FieldName
                    // replaces the group's local name. Without a match, the local name is used as
                    // the field name.
                    string xpath = parentTypeElement.GetAbsoluteXPath();
                    element = tfsConnection.EvlenoSchema.GetElementByXpathNew(xpath, true);
                    if (element != null)
                    {
                        parentField = element.FieldName;
                    }
                }
                catch (Exception ex) 
                {
                    // A lookup failure is only logged, and processing goes on with whatever
                    // parentField holds.
                    LoggingHelper.LogException(typeof(DocumentUtility), ex);
                }

                // Groups that end up with an empty field name produce no references and set no
                // values.
                if (!string.IsNullOrEmpty(parentField))
                {
                    var evlenoField = fields.Contains(parentField) ? fields[parentField] : null;

                    // just in case the fieldname is not present in TFS and so not present in fields either, 
                    // skip those fields and continue.
                    if (!fields.Contains(parentField))
                    {
                        // Elements naming a field this type lacks still get references with
                        // IsPublished false, so they receive the new Id after the save.
                        foreach (XElement node in xe)
                        {
                            string contrlId = DocumentData.GetControlId(node.GetAbsoluteXPath());
                            DataReference dataReference = new DataReference
                            {
                                SystemName = "TFS",
                                ObjectPath = node.GetAbsoluteXPath(),
                                ProjectPath = tfsConnection.TargetNameSpace,
                                Name = parentField,
                                ReferenceType = ReferenceType.PartID,
                                ControlId = contrlId,
                                IsPublished = false
                            };

                            currentDataReferences.Add(dataReference);                          
                        }

                        continue;
                    }

                    // The definition supplies the allowed values, the reference name and the field
                    // type used below.
                    FieldDefinition fieldDef = newWorkItem.Store.FieldDefinitions[evlenoField.Name];

                    foreach (XElement node in xe)
                    {
                        string controlId = DocumentData.GetControlId(node.GetAbsoluteXPath());
                        DataReference dataReference = new DataReference
                        {
                            SystemName = "TFS",
                            ObjectPath = node.GetAbsoluteXPath(),
                            ProjectPath = tfsConnection.TargetNameSpace,
                            Name = evlenoField.Name,
                            ReferenceType = ReferenceType.PartID,
                            ControlId = controlId
                        };

                        currentDataReferences.Add(dataReference);
                        string fieldValue = node.Value;

                        bool isValid = true;
                        // A read-only field clears the element's text in the document itself and
                        // is marked invalid.
                        if (!evlenoField.IsEditable)
                        {
                            fieldValue = node.Value = string.Empty;
                            isValid = false;
                        }

                        // check if file is valid value for this workitem type
                        if (fieldDef.AllowedValues != null && fieldDef.AllowedValues.Count > 0)
                        {
                            // When allowed values exist, this result replaces the editable check
                            // instead of combining with it.
                            isValid = fieldDef.AllowedValues.Contains(fieldValue);
                        }

                        // only write to field if data is not null/empty or the element type maxoccur is not one which for TFS
                        // indicates it should be UNBOUNDED and thus requires elements to do reliable insert and update
                        if (((!String.IsNullOrEmpty(fieldValue)) && (isValid == true)) || (element != null && element.MaxOccur != 1))
                        {
                            // only attempt to set the value of the field if we really have a value to set, 
                            // and not if we don't just because we need an element to update it
                            if ((element != null && element.MaxOccur != 1) && (String.IsNullOrEmpty(fieldValue)))
                                fieldValue = string.Empty;
                            // A value the server rejects sends the field to failedFieldItems
                            // rather than aborting the whole item.
                            try
                            {
                                // Test step fields go into the test case's actions. The reference
                                // takes the Id of the last action as its sequence number.
                                if (fieldDef.ReferenceName.StartsWith("Microsoft.VSTS.TCM") && testCase != null)
                                {
                                    isHaveShareStep = SetTestCaseField(testCase, evlenoField, fieldDef, fieldValue);
                                    dataReference.SequenceNumber = testCase.Actions.LastOrDefault().Id.ToString();
                                    dataReference.IsPublished = true;
                                    dataReference.IsPublishedWithRefresh = true;
                                }
                                else
                                {
                                    // History text is HTML-converted first, with the conversion
                                    // chosen by server version: V3 uses one helper and every other
                                    // version uses the other.
                                    if (fieldDef.FieldType == FieldType.History)
                                    {
                                        LoggingHelper.LogDebug(GetType(), "TFS2012 HTML Conversion");
                                        if (!string.IsNullOrEmpty(fieldValue))
                                        {
                                            if (TFSVersion == BuildServerVersion.V3)
                                                fieldValue = HtmlUtility.ModifiedTelerikControlHtml(fieldValue);
                                            else
                                            {
                                                fieldValue = HtmlUtility.ModifiedTelerikControlHtmlForTfs(fieldValue);
                                            }
                                        }
                                    }

                                    // The indexer uses the resolved field name, so elements of a
                                    // repeated group assign in turn and the last one wins.
                                    newWorkItem[evlenoField.Name] = fieldValue;

                                    // Workaround for BI4.1 #DE1255
                                    if (evlenoField.ReferenceName.ToLower() != "system.history")
                                        dataReference.IsPublished = true;
                                }
                            }
                            catch (Exception)
                            {
                                // Nodes of one group each add their field, so a field can appear
                                // here more than once.
                                failedFieldItems.Add(evlenoField);
                            }
                        }
                        else
                        {
                            // Empty values, disallowed values and read-only fields that are not
                            // unbounded all land here and get the server value written back later.
                            failedFieldItems.Add(evlenoField);
                        }
                    }
                }
            }
            #endregion

            // The invalid fields are used only to build the error message when IsValid fails.
            var inValidFields = newWorkItem.Validate();

            #region If WorkItem has valid values
            if (newWorkItem.IsValid())
            {
                int newWorkItemId;
                if (testCase != null)
                {
                    // With a test case, saving happens only while Id is 0. Otherwise no save,
                    // import event or success flag occurs in this branch.
                    if (newWorkItem.Id == 0)
                    {
                        newWorkItem.Save();
                        isPublishSuccessful = true;

                        if (isHaveShareStep)
                        {
                            // Shared steps need a second pass. The compatible-steps item for the
                            // saved work item is saved, takes a copy of testCase's actions, and is
                            // saved again, with failures on that last save ignored.
                            var createdWi = testManager.GetCompatibleStepsWiByWiId(newWorkItem);
                            createdWi.Save();
                            CopyTestCaseValues(testCase, createdWi);
                            try
                            {
                                createdWi.Save();
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // The import event receives the Id just assigned by the save.
                        InvokeImportEvent(newWorkItem.Id.ToString());
                    }
                }
                else
                {
                    newWorkItem.Save();

                    isPublishSuccessful = true;

                    InvokeImportEvent(newWorkItem.Id.ToString());
                }

                // Runs after saving, so it receives the item as the server now holds it.
                CacheServerValues(newWorkItem, fields);

                // Children are created only after the parent is saved, so the parent has an Id to
                // link to. They share dataReferences and the success flag, and a failing child is
                // logged and left out of the links.
                foreach (XElement shareNode in shareStepNodeList)
                {
                    try
                    {
                        var addedWorkItem = CreateWorkItem(tfsConnection, selectedProject, shareNode, dataReferences, testManager, ref isPublishSuccessful);
                        if (addedWorkItem != null)
                            linkedWorkItems.Add(addedWorkItem);
                    }
                    catch (Exception ex)
                    {
                        LoggingHelper.LogException(typeof(TfsHepler), ex);
                    }
                }

                // Links are added and saved before newWorkItemId is read, so the Id stored in
                // references reflects the saved item.
                CreateLink(selectedProject, linkedWorkItems, newWorkItem, ref isPublishSuccessful);
                newWorkItemId = newWorkItem.Id;

                // For each failed field, the code finds groups whose schema FieldName matches
                // case-insensitively and copies the saved item's value into every element of the
                // group.
                foreach (Field fail in failedFieldItems)
                {
                    try
                    {
                        foreach (IGrouping<string, XElement> ieXElements in listXElement)
                        {
                            XElement xElement = ieXElements.FirstOrDefault();
                            if (xElement != null)
                            {
                                string xPath = xElement.GetAbsoluteXPath();
                                Element element = tfsConnection.EvlenoSchema.GetElementByXpathNew(xPath, true);
                                if (element != null && element.FieldName.ToLower().Equals(fail.Name.ToLower()))
                                {
                                    foreach (XElement xElementTemp in ieXElements)
                                    {
                                        object workItemValue = newWorkItem[fail.Name];
                                        XAttribute nilAttribute = xElementTemp.Attributes().FirstOrDefault(att => att.Name.LocalName == "nil");
                                        // Null and empty values both become an empty text here,
                                        // which drives the nil handling below.
                                        string text = workItemValue == null ? string.Empty : workItemValue.ToString();

                                        // Fix for: DE646
                                        if (nilAttribute != null && (workItemValue == null || string.IsNullOrEmpty(text)))
                                        {
                                            xElementTemp.SetValue(string.Empty);
                                            nilAttribute.SetValue(true);
                                            continue;
                                        }
                                        if (nilAttribute != null)
                                        {
                                            xElementTemp.SetValue(workItemValue);
                                            nilAttribute.SetValue(false);
                                        }
                                        else if (workItemValue != null)
                                        {
                                            xElementTemp.SetValue(workItemValue);
                                        }
                                        // End Fix
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                        //we cannot find field mapping to different workitem field
                    }
                }

                // References, including those for fields missing from the type, get the Id and
                // change date only here, after every save is done.
                foreach (DataReference dataReference in currentDataReferences)
                {
                    dataReference.Id = newWorkItemId.ToString();
                    dataReference.LastModifiedTime = newWorkItem.ChangedDate;
                    dataReferences.Add(dataReference);
                }
            }
                #endregion
            #region If WorkItem has V.V.
            else
            {
                // The message lists each invalid field name on its own line. Nothing has been
                // saved and no child nodes have been created at this point.
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Following field(s) have invalid values" + Environment.NewLine);

                foreach (Field field in inValidFields)
                {
                    sb.AppendLine(field.Name);
                }

                throw new DataValidationFailedException(sb.ToString(), null);
            }
            #endregion

            return newWorkItem;
        }

        /// <summary>
        /// Replaces the target's steps with copies of the source's, keeping their order. ToList
        /// snapshots the actions so removal does not change the collection being enumerated.
        /// </summary>
        private void CopyTestCaseValues(ITestBase sourceTestCase, ITestBase targetTestCase)
        {
            targetTestCase.Actions.ToList().ForEach(a => targetTestCase.Actions.Remove(a));

            foreach (ITestAction action in sourceTestCase.Actions.AsEnumerable())
            {
                var sourceTestAction = action.CopyToNewOwner(targetTestCase);
                targetTestCase.Actions.Add(sourceTestAction);
            }
        }

        /// <summary>
        /// Links the parent to each created child and saves once per child, setting
        /// isPublishSuccessful each time. An empty list leads to no save at all.
        /// </summary>
        private void CreateLink(Project selectedProject, List<WorkItem> linkedWorkItems, WorkItem workItem, ref bool isPublishSuccessful)
        {
            if (linkedWorkItems == null)
            {
                return;
            }

            // Reloads the item. If the revision matches and the copy has links, the fresh copy is
            // used, so existing links are visible to the duplicate check.
            WorkItem temp = selectedProject.Store.GetWorkItem(workItem.Id);
            if (temp != null && temp.Rev == workItem.Rev)
            {
                if (temp.WorkItemLinks.Count > 0)
                {
                    workItem = temp;
                }
            }

            foreach (WorkItem linkWorkItem in linkedWorkItems)
            {
                // The first link type in the store serves as a fallback end and also gates whether
                // any link is added.
                WorkItemLinkType wilt = selectedProject.Store.WorkItemLinkTypes.FirstOrDefault();
                WorkItemLinkTypeEndCollection linkTypeEnds = selectedProject.Store.WorkItemLinkTypes.LinkTypeEnds;

                // _parentLinkId is a field kept across calls. It is set once, to the reverse end
                // of the hierarchy link type, and reused on later calls.
                if (this._parentLinkId == 0)
                {
                    WorkItemLinkTypeEnd link = linkTypeEnds.FirstOrDefault(le => le.ImmutableName == "System.LinkTypes.Hierarchy-Forward");
                    if (link != null)
                        this._parentLinkId = link.LinkType.ReverseEnd.Id;
                }


                if (wilt != null)
                {
                    // Skips a child already joined to this item in either direction, which stops
                    // duplicate links when the same child is published again.
                    if (workItem.WorkItemLinks.Cast<WorkItemLink>().FirstOrDefault(itemLink => ((itemLink.SourceId == workItem.Id) && (itemLink.TargetId == linkWorkItem.Id)) || ((itemLink.SourceId == linkWorkItem.Id) && (itemLink.TargetId == workItem.Id))) != null)
                    {
                        continue;
                    }

                    // Looks for a link on the child whose end is the cached reverse-hierarchy end.
                    var wiwl = linkWorkItem.WorkItemLinks.Cast<WorkItemLink>().FirstOrDefault(lnk => lnk.LinkTypeEnd.Id == this._parentLinkId);
                    WorkItemLinkTypeEnd evleno_wows = null;

                    // If the child already has such a link from another item, the forward end of
                    // the first link type is used instead of the hierarchy forward end.
                    if (wiwl != null && wiwl.SourceId != workItem.Id)
                    {
                        evleno_wows = selectedProject.Store.WorkItemLinkTypes.LinkTypeEnds[wilt.ForwardEnd.Name];
                    }
                    else
                    {
                        WorkItemLinkTypeEnd link = linkTypeEnds.FirstOrDefault(le => le.ImmutableName == "System.LinkTypes.Hierarchy-Forward");
                        if (link != null)
                            evleno_wows = link.LinkType.ForwardEnd;
                    }

                    // evleno_wows stays null if neither end was found.
                    WorkItemLink linkUserStory = new WorkItemLink(evleno_wows, workItem.Id, linkWorkItem.Id);

                    if (!workItem.WorkItemLinks.Contains(linkUserStory))
                    {
                        workItem.WorkItemLinks.Add(linkUserStory);
                    }
                }

                // The item is saved for each child, even when the link-type guard skipped adding a
                // link.
                workItem.Save();

                isPublishSuccessful = true;
            }
        }

        /// <summary>
        /// Builds one element named tagName, prefixed ns and placed in the document's root
        /// namespace. Its only child is a CDATA section holding the steps. The list returned holds
        /// that single element, even when an exception cut the building short.
        /// </summary>
        protected override List<XmlElement> CreateXmlNodeSet(XmlNodeList xmlNodeList, XmlDocument document, string tagName, XmlNodeList allStepsIds)
        {
            var startTime = LoggingHelper.LogOperationStart(typeof(TfsHepler), "CreateXmlNodeSet");
            List<XmlElement> xmlElementList = new List<XmlElement>();

            // Fix for #DE870 - Appended start and close tags to the InnerText; Instead we could use CDataSection method to 
            // handle that. We dont have control over forming the source XMLDocument, hence using InnerText. 
            // Fix for #DE2754 - Replaces AlteredXmlDocument with new XmlElement method
            XmlElement xElement = document.CreateElement("ns",
                                  tagName, document.DocumentElement.NamespaceURI);
            // Accumulates the markup of every step, so several steps become one string of Action
            // and ExpectedResult pairs.
            string innerStepValue = string.Empty;
            // Used only as a factory for the temporary Action and ExpectedResult elements, which
            // are never attached to any document.
            XmlDocument alteredXmlDocument = new XmlDocument();

            try
            {
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    // Step nodes with empty inner XML add nothing.
                    if (document.DocumentElement != null && (xmlNode.InnerXml != string.Empty))
                    {
                        // Prefers parameterizedString/text nodes and falls back to
                        // parameterizedString when none exist. The first match is the action and
                        // the second, if present, the expected result.
                        XmlNodeList xmlShareStepCol = xmlNode.SelectNodes("parameterizedString/text");
                        if (xmlShareStepCol == null || xmlShareStepCol.Count == 0)
                        {
                            xmlShareStepCol = xmlNode.SelectNodes("parameterizedString");
                        }

                        if (xmlShareStepCol != null && xmlShareStepCol.Count != 0)
                        {
                            string actionString = xmlShareStepCol[0].InnerXml;
                            string expectedResultString = xmlShareStepCol.Count > 1 ? xmlShareStepCol[1].InnerXml : string.Empty;

                            var actionNode = alteredXmlDocument.CreateElement("Action");
                            var expectedResultNode = alteredXmlDocument.CreateElement("ExpectedResult");

                            // Assigning through InnerText escapes the markup. HtmlDecoding is then
                            // applied to the resulting OuterXml before it is appended.
                            actionNode.InnerText = actionString;
                            expectedResultNode.InnerText = expectedResultString;

                            string currentActionString = actionNode.OuterXml.HtmlDecoding();
                            string currentExpectedString = expectedResultNode.OuterXml.HtmlDecoding();
                            innerStepValue = innerStepValue + currentActionString + currentExpectedString;
                        }
                    }
                }

                // All steps go into a single CDATA section, so their markup is carried as text
                // rather than as child nodes.
                var innerStepValueCData = document.CreateCDataSection(innerStepValue);
                xElement.AppendChild(innerStepValueCData);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }

            xmlElementList.Add(xElement); // Add the XmlElement directly to the list

            LoggingHelper.LogOperationEnd(typeof(TfsHepler), startTime, "CreateXmlNodeSet");

            return xmlElementList;
        }
        /// <summary>
        /// Returns null for a null connection and opens one that is closed. The process template
        /// schema is built only while info.Schema is null, so later calls reuse the cached schemas.
        /// </summary>
        protected override Schema GetSchemaTfs(ConnectionInfo connection, bool enableHierarchy)
        {
            LoggingHelper.LogOperationStart(typeof(TeamProject), "GetSchemaTFS");

            ConnectionInfo info = connection;
            if (info == null)
                return null;

            if (info.State == ConnectionState.Closed)
            {
                info.Open(null, false, null);
            }

            if (info.Schema == null)
            {
                // Both the EVLENO schema and its XmlSchema are stored, and CreateWorkItem reads both.
                Schema ws = new ProcessTemplateSchema(ProcessTemplate, true, true).GetSchema();

                // If building yields null, both stored schemas are left as they were, and the
                // method returns whatever EvlenoSchema already held.
                if (ws != null)
                {
                    info.EvlenoSchema = ws;
                    info.Schema = ws.XmlSchema;
                }
            }

            return info.EvlenoSchema;
        }

        #endregion
    }
}
