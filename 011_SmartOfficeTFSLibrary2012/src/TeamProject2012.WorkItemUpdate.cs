using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.TestManagement.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;
using EVLENO.Utility;
using ConnectionState = SmartOffice.TFSLibrary.ConnectionState;
using DataReference = SmartOffice.TFSLibrary.DataReference;

namespace SmartOffice.TFSLibrary2012
{
    public partial class TeamProject2012
    {
        /// <summary>
        /// Version of the collection's build server, which tells how html values are cleaned.
        /// </summary>
        private BuildServerVersion TFSVersion
        {
            get
            {
                var connection = ConnectionInfo as ITfsConnection2012;
                var buildServer = connection?.TfsTeamProjectCollection?.GetService<IBuildServer>();
                return buildServer == null ? BuildServerVersion.V3 : buildServer.BuildServerVersion;
            }
        }

        /// <summary>
        /// Writes a test case field as a step action: a value naming shared steps ("Shared Steps: 42")
        /// becomes a reference to them (returns true); the Steps field starts a new step with the
        /// value as its action, any other test case field gives the last step its expected result.
        /// </summary>
        private bool SetTestCaseField(ITestBase testCase, Field field, FieldDefinition fieldDef, string value)
        {
            if (SetSharedSteps(testCase, new XElement(field.ReferenceName.Replace('.', '_'), value)))
                return true;

            var lastStep = testCase.Actions.LastOrDefault() as ITestStep;
            if (fieldDef.ReferenceName != "Microsoft.VSTS.TCM.Steps" && lastStep != null && string.IsNullOrEmpty(lastStep.ExpectedResult.ToPlainText()))
            {
                lastStep.ExpectedResult = GetTestCaseHtmlValue(value);
                return false;
            }

            var step = testCase.CreateTestStep();
            step.Title = GetTestCaseHtmlValue(value);
            testCase.Actions.Add(step);
            return false;
        }

        /// <summary>
        /// Applies the document's values to the work items it already published: each data
        /// reference that carries a work item id and a field name is looked up by its element path,
        /// and a changed value is written to the item, which is then saved. A row that changed sets
        /// <paramref name="isUpdated"/>.
        /// </summary>
        protected void UpdateWorkItem(ConnectionInfo tfsConnection, Project selectedProject, IList<DataReference> dataReferences,
            XDocument xDocument, TestManagementProject2012 testManager, ref bool isUpdated)
        {
            foreach (var workItemReferences in ReferencesByWorkItem(dataReferences))
            {
                var workItem = selectedProject.Store.GetWorkItem(workItemReferences.Key);
                if (workItem == null || !ApplyDocumentValues(workItem, workItemReferences, xDocument))
                    continue;

                if (!workItem.IsValid())
                    continue;

                workItem.Save();
                isUpdated = true;
                InvokeImportEvent(workItem.Id.ToString());
            }
        }

        /// <summary>
        /// As <see cref="UpdateWorkItem"/>, but changed items are not saved here: they are handed to
        /// the batch (with their references) that saves every new and changed item at once.
        /// </summary>
        protected void BatchUpdateWorkItem(ConnectionInfo tfsConnection, Project selectedProject, IList<DataReference> dataReferences,
            XDocument xDocument, TestManagementProject2012 testManager, ref bool isUpdated,
            ref Dictionary<WorkItem, List<WorkItem>> createdWorkItems, ref List<Field> fields,
            ref List<IGrouping<string, XElement>> elementGroup, ref Dictionary<WorkItem, IList<DataReference>> dataReferenceValues,
            ref Dictionary<WorkItem, TestCaseSteps> testCasesWithSteps)
        {
            foreach (var workItemReferences in ReferencesByWorkItem(dataReferences))
            {
                var workItem = selectedProject.Store.GetWorkItem(workItemReferences.Key);
                if (workItem == null || !ApplyDocumentValues(workItem, workItemReferences, xDocument))
                    continue;

                fields.AddRange(workItem.Fields.Cast<Field>().Where(f => f.IsDirty));
                createdWorkItems[workItem] = new List<WorkItem>();
                dataReferenceValues[workItem] = workItemReferences.ToList();
                isUpdated = true;
            }
        }

        private static IEnumerable<IGrouping<int, DataReference>> ReferencesByWorkItem(IList<DataReference> dataReferences)
        {
            return dataReferences
                .Where(r => r != null && !string.IsNullOrEmpty(r.Name) && string.IsNullOrEmpty(r.SequenceNumber))
                .Where(r => int.TryParse(r.Id, out var id) && id > 0)
                .GroupBy(r => int.Parse(r.Id));
        }

        /// <summary>
        /// Copies each referenced element's value into its field when it differs; read-only and
        /// unknown fields and elements no longer in the document are skipped. A control's element
        /// is found at the path the publish data gave it (it holds only the changed items, so a
        /// second item of a type may be the first there); other references by their own path. True
        /// when a field changed.
        /// </summary>
        private bool ApplyDocumentValues(WorkItem workItem, IEnumerable<DataReference> references, XDocument xDocument)
        {
            var changed = false;
            foreach (var reference in references)
            {
                var path = DocumentData?.GetXpath(reference.ControlId);
                var element = xDocument.Descendants().FirstOrDefault(e => e.GetAbsoluteXPath() == (string.IsNullOrEmpty(path) ? reference.ObjectPath : path));
                if (element == null || !workItem.Fields.Contains(reference.Name))
                    continue;

                var field = workItem.Fields[reference.Name];
                if (!field.IsEditable)
                    continue;

                var value = element.Value;
                if (field.FieldDefinition.FieldType == FieldType.Html || field.FieldDefinition.FieldType == FieldType.History)
                {
                    value = TFSVersion == BuildServerVersion.V3
                        ? HtmlUtility.ModifiedTelerikControlHtml(value)
                        : HtmlUtility.ModifiedTelerikControlHtmlForTfs(value);
                }

                if (Convert.ToString(field.Value) == value)
                    continue;

                try
                {
                    workItem[field.Name] = value;
                    changed = true;
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(GetType(), ex);
                }
            }
            return changed;
        }

        /// <summary>
        /// Adds the node of one item of the query tree under <paramref name="parentNode"/>: the tree's
        /// root names the document's root element, a folder becomes a "folder" element and a query a
        /// "query" element (name, id, type, text) that is also listed in <paramref name="queryParentFolder"/>.
        /// Returns the node its children go under.
        /// </summary>
        private XElement CreateQueryItemNode(QueryItem queryItem, XElement parentNode, XDocument queryDocument, QueryInfo queryParentFolder)
        {
            if (queryItem is QueryHierarchy)
            {
                parentNode.SetAttributeValue("name", Project.Name);
                return parentNode;
            }

            var folder = queryItem as QueryFolder;
            if (folder != null)
            {
                var folderNode = new XElement("folder", new XAttribute("name", folder.Name));
                parentNode.Add(folderNode);
                return folderNode;
            }

            var query = (QueryDefinition)queryItem;
            var queryNode = new XElement("query",
                new XAttribute("name", query.Name),
                new XAttribute("id", query.Id.ToString()),
                new XAttribute("type", query.QueryType.ToString()),
                query.QueryText);
            parentNode.Add(queryNode);
            queryParentFolder.Queries.Add(new QueryInfo(query.QueryText, query.Name, query.Id.ToString(), query.Path, query.QueryType.ToString()));
            return queryNode;
        }
    }
}
