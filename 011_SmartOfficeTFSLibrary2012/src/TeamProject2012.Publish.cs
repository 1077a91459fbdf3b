/*
 * Publishes the rows of an XML document to TFS as work items and writes the server's results back
 * into the document and its list of data references. CheckForUpdates handles the rows one at a
 * time: existing references are updated first, then every grandchild of the root is passed to
 * CreateWorkItem. BatchCheckForUpdates first collects new and changed work items into shared
 * dictionaries passed by ref. It then saves them all with one call in BatchPublisingProcess, which
 * opens a conflict dialog if any save fails. For each saved item,
 * SetDataReferencesOfPublishedWorkItems writes field values back into the XML and records
 * references. GetLinkedWorkItem loads hierarchy children that are not yet in a caller's running
 * list.
 */
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using EVLENO.Adaptor;
using ConnectionState = SmartOffice.TFSLibrary.ConnectionState;
using EVLENO.Utility;
using System.Windows.Forms;
using Microsoft.TeamFoundation.TestManagement.Client;
using Microsoft.TeamFoundation.Framework.Client;
using SmartOffice.TFSLibrary;
using DataReference = SmartOffice.TFSLibrary.DataReference;

namespace SmartOffice.TFSLibrary2012
{
    public partial class TeamProject2012 : TeamProject
    {
        /// <summary>
        /// Returns the work items linked by forward hierarchy links that are new to
        /// commulitiveList, and adds them to that list, so repeated calls with the same list never
        /// return an item twice. It returns null when the wrapper is not a 2012 wrapper, when
        /// nothing new is found, or when an exception occurs. For example, item 5 with forward
        /// links 5→7 and 5→9, where 9 is already listed, gives ids {5, 7, 9}. Removing 5 and 9
        /// leaves only 7 to query.
        /// </summary>
        protected List<WorkItemWrapper> GetLinkedWorkItem(WorkItemWrapper workitem, List<WorkItemWrapper> commulitiveList, List<GetWorkItemParameters> listForGetWorkItem)
        {
            try
            {
                List<int> relatedWorkItemIds = new List<int>();
                WorkItemWrapper2012 workItem = workitem as WorkItemWrapper2012;
                if (workItem == null)
                {
                    return null;
                }
                List<WorkItemLink> linkedWorkItems = workItem.WorkItem.WorkItemLinks.Cast<WorkItemLink>().ToList();
                // If the store has no hierarchy link type, hierarchyEnd is null and the filter
                // below keeps no links, so the method returns null.
                WorkItemLinkTypeEnd hierarchyEnd = TFSProject.Store.WorkItemLinkTypes.LinkTypeEnds.FirstOrDefault(le => le.ImmutableName == "System.LinkTypes.Hierarchy-Forward");
                List<WorkItemLink> wilList = linkedWorkItems.FindAll(wil => hierarchyEnd != null && wil.LinkTypeEnd == hierarchyEnd.LinkType.ForwardEnd);
                IEnumerable<int> sourceIds = wilList.Select(wil => wil.SourceId);
                IEnumerable<int> targetIds = wilList.Select(wil => wil.TargetId);
                // Both ends of each link are gathered, so the item's own id is among them; it is
                // removed just below.
                relatedWorkItemIds.AddRange(sourceIds);
                relatedWorkItemIds.AddRange(targetIds);
                List<int> distinctWorkItemIds = relatedWorkItemIds.Distinct().ToList();
                distinctWorkItemIds.RemoveAll(id => id == workitem.Id);
                distinctWorkItemIds.RemoveAll(id => commulitiveList.Exists(wi => wi.Id == id));
                if (distinctWorkItemIds.Count == 0)
                {
                    return null;
                }
                int[] workItemIds; int[] revisionIds; int[] ids;
                // The remaining ids are split into plain ids, queried at their current state, and
                // id/revision pairs, queried at a given revision; the two result sets are then
                // joined.
                GetWorkItemIdsAndTheirRevisionIds(listForGetWorkItem, distinctWorkItemIds, out ids, out workItemIds, out revisionIds);
                WorkItemCollection result = workItem.WorkItem.Project.Store.Query(ids, Query);
                WorkItemCollection result1 = workItem.WorkItem.Project.Store.Query(workItemIds, revisionIds, Query);
                var witList = result.Cast<WorkItem>().ToList();
                witList.AddRange(result1.Cast<WorkItem>().ToList());
                var listOfWorkItems = witList.Select(wi => new WorkItemWrapper2012(wi, this.ConnectionInfo.SelectedTeamProject)).Cast<WorkItemWrapper>().ToList();
                // The caller's list is changed in place; this is what keeps later calls from
                // fetching the same items again.
                commulitiveList.AddRange(listOfWorkItems);
                return listOfWorkItems;
            }
            catch (Exception ex)
            {
                // The failure is only logged, and the method falls through to return null, the
                // same as when nothing new is found.
                LoggingHelper.LogException(typeof(TfsHepler), ex);
            }
            return null;
        }

        /// <summary>
        /// Publishes rows one at a time. It returns false when not connected, when the project is
        /// null, or when the connection is not a 2012 connection. Otherwise it returns the flag
        /// that UpdateWorkItem and CreateWorkItem set through the ref parameter.
        /// </summary>
        public override bool CheckForUpdates(ConnectionInfo connection, IList<DataReference> dataReferences, XDocument xDocument, bool supportHierarchySchema = true)
        {
            if (connection == null || connection.State != ConnectionState.Connected)
            {
                return false;
            }
            ConnectionInfo tfsConnection = connection;
            bool result = false;
            Project selectedProject = this.Project;

            if (tfsConnection.Schema == null)
            {
                // The schema is loaded on demand before any row is read; this happens even if the
                // project check below then returns false.
                GetSchemaTfs(connection, supportHierarchySchema);
            }

            if (selectedProject == null)
            {
                return false;
            }
            ITfsConnection2012 tfsConnection2012 = tfsConnection as ITfsConnection2012;
            if (tfsConnection2012 != null)
            {
                /////Added the code to get Test Manager for TFS 2012/2013
                tfsConnection2012.TfsTeamProjectCollection.GetService<ITestManagementService>().GetTeamProject(tfsConnection2012.SelectedProject.Name);
                // The cast gives null if the selected test project is not a 2012 test project, and
                // that null is passed on as is.
                TestManagementProject2012 tfs2012TestManagementProject = tfsConnection2012.SelectedTestProject as TestManagementProject2012;

                // Existing references are updated before any row is created, so rows that are
                // already referenced are handled first.
                if (dataReferences.Count > 0)
                {
                    UpdateWorkItem(tfsConnection, selectedProject, dataReferences, xDocument, tfs2012TestManagementProject, ref result);
                }
                // Selects the grandchildren of the root element; each one is treated as one row to
                // publish.
                var elements = xDocument.XPathSelectElements("/*/*/*");
                foreach (var element in elements)
                {
                    try
                    {
                        // A VerbatimMessageException stops the whole publish; any other failure on
                        // a row is ignored, and the loop goes on to the next row.
                        CreateWorkItem(tfsConnection, selectedProject, element, dataReferences, tfs2012TestManagementProject, ref result);
                    }
                    catch (VerbatimMessageException veex)
                    {
                        throw veex;
                    }
                    catch { }
                }
            }
            return result;
        }

        /// <summary>
        /// Batch form of CheckForUpdates. Update and create calls only fill the shared
        /// dictionaries; nothing is saved until BatchPublisingProcess. It returns false for the
        /// same guard cases, and also returns false when the connection is not a 2012 connection.
        /// </summary>
        public override bool BatchCheckForUpdates(ConnectionInfo connection, IList<DataReference> dataReferences, XDocument xDocument, bool supportHierarchySchema = true, object smartOfficeOperation = null)
        {
            if (connection == null || connection.State != ConnectionState.Connected)
            {
                return false;
            }
            bool result = false;
            ConnectionInfo tfsConnection = connection;
            Project selectedProject = this.Project;
            if (tfsConnection.Schema == null)
            {
                GetSchemaTfs(connection, supportHierarchySchema);
            }

            if (selectedProject == null)
            {
                return false;
            }
            ITfsConnection2012 tfsConnection2012 = tfsConnection as ITfsConnection2012;
            if (tfsConnection2012 == null)
            {
                return false;
            }

            /////Added the code to get Test Manager for TFS 2012/2013
            tfsConnection2012.TfsTeamProjectCollection.GetService<ITestManagementService>().GetTeamProject(tfsConnection2012.SelectedProject.Name);
            TestManagementProject2012 tfs2012TestManagementProject = tfsConnection2012.SelectedTestProject as TestManagementProject2012;

            var rows = xDocument.XPathSelectElements("/*/*/*");
            // These collections are filled by BatchUpdateWorkItem and BatchCreateWorkItem. They
            // are keyed by WorkItem instance: each item maps to its linked items, its data
            // references and its test case steps. The fields and element groups are used later to
            // write values back into the XML.
            Dictionary<WorkItem, List<WorkItem>> createdWorkItems = new Dictionary<WorkItem, List<WorkItem>>();
            var fields = new List<Field>();
            List<IGrouping<string, XElement>> elementGroup = new List<IGrouping<string, XElement>>();
            var dataReferenceValues = new Dictionary<WorkItem, IList<DataReference>>();
            var testCasesWithSteps = new Dictionary<WorkItem, TestCaseSteps>();
            if (dataReferences.Count > 0)
            {
                BatchUpdateWorkItem(tfsConnection, selectedProject, dataReferences, xDocument, tfs2012TestManagementProject, ref result, ref createdWorkItems, ref fields, ref elementGroup, ref dataReferenceValues, ref testCasesWithSteps);
            }
            foreach (var row in rows)
            {
                try
                {
                    // As in CheckForUpdates, a VerbatimMessageException stops the batch; other
                    // exceptions are logged and the row is skipped.
                    BatchCreateWorkItem(tfsConnection, selectedProject, row, dataReferences, tfs2012TestManagementProject,
                        ref result, ref createdWorkItems, ref fields, ref elementGroup, ref dataReferenceValues, ref testCasesWithSteps);
                }
                catch (VerbatimMessageException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(GetType(), ex);
                }
            }
            var store = selectedProject.Store;
            // Only the work items collected as keys are saved; each one starts unmarked and is
            // flagged by the save step.
            var publishingWorkItemList = createdWorkItems.Keys.ToList().Select(wi => new PublishWorkItem2012(wi, false)).ToList();
            var listAfterPublished = BatchPublisingProcess(publishingWorkItemList, store, tfsConnection, smartOfficeOperation);
            // Null means no work items were collected, so nothing was saved and result is returned
            // as the collection step left it.
            if (listAfterPublished == null)
            {
                return result;
            }
            var publishedWorkItems = new List<WorkItem>();
            foreach (var item in listAfterPublished)
            {
                if (item.IsPublished)
                {
                    publishedWorkItems.Add(item.WorkItem);
                    // Every published work item is expected to have an entry here, since both
                    // dictionaries are filled for the same items.
                    var dataRefList = dataReferenceValues[item.WorkItem];
                    if (dataRefList != null && item.Fields != null && item.Fields.Count > 0)
                    {
                        foreach (var dataReference in dataRefList)
                        {
                            var fieldList = item.Fields;
                            var name = dataReference.Name;
                            if (!string.IsNullOrEmpty(name))
                            {
                                var isFieldContained = fieldList.ContainsKey(name);
                                // A reference name that does not match a field is retried with its
                                // spaces removed. For example, "Assigned To" is not found, but
                                // "AssignedTo" is, so that entry's flag is used.
                                if (!isFieldContained && name.Contains(" "))
                                {
                                    var editedName = name.Replace(" ", string.Empty);
                                    var modifiedName = fieldList.ContainsKey(editedName);
                                    if (modifiedName)
                                    {
                                        isFieldContained = modifiedName;
                                        name = editedName;
                                    }
                                }
                                if (isFieldContained)
                                    dataReference.IsPublished = fieldList[name];
                            }
                        }
                    }
                }
                else
                {
                    // For a work item that failed to save, every reference with its id is removed.
                    // The loop runs over a copy from ToList, so removing items from the original
                    // list is allowed.
                    if (dataReferences.Count > 0)
                    {
                        dataReferences.ToList().ForEach(dr =>
                        {
                            if (dr.Id == item.WorkItem.Id.ToString())
                            {
                                dataReferences.Remove(dr);
                            }
                        });
                    }
                }
            }

            var tempDataRefList = new List<DataReference>();
            foreach (var workItem in publishedWorkItems)
            {
                // A positive Id means the server has given the item an id; linked items without
                // one are dropped before links are made.
                if (workItem.Id > 0 && createdWorkItems.ContainsKey(workItem))
                {
                    var linkedWorkItems = createdWorkItems[workItem];
                    if (linkedWorkItems != null)
                    {
                        linkedWorkItems = linkedWorkItems.FindAll(li => li.Id != 0);
                    }
                    var dataRefValues = dataReferenceValues[workItem];
                    // New references for each published item are gathered in tempDataRefList and
                    // merged into dataReferences only after all items are processed.
                    SetDataReferencesOfPublishedWorkItems(tfsConnection, selectedProject, tempDataRefList, ref result, workItem, workItem.Fields, linkedWorkItems, fields, elementGroup, dataRefValues.ToList(), xDocument, tfs2012TestManagementProject, testCasesWithSteps);
                }
            }

            // A new reference replaces an old one with the same ObjectPath and Id; any other
            // reference is appended. For example, an entry for path P and id 42 is swapped for the
            // new one, not duplicated.
            foreach (var dataReference in tempDataRefList)
            {
                if (dataReferences.Count > 0)
                {
                    var oldRef = dataReferences.ToList().Find(d => d.ObjectPath == dataReference.ObjectPath && d.Id == dataReference.Id);
                    if (oldRef != null)
                    {
                        dataReferences.Remove(oldRef);
                        dataReferences.Add(dataReference);
                        continue;
                    }
                }
                dataReferences.Add(dataReference);
            }

            return result;
        }

        /// <summary>
        /// Saves all work items with one BatchSave call using MergeAll. An item is marked published
        /// when no batch error carries its id. It returns null when the store is null or the list
        /// is empty. On any error it returns the list held by the conflict dialog after it closes;
        /// otherwise it returns the input list.
        /// </summary>
        protected List<PublishWorkItem2012> BatchPublisingProcess(List<PublishWorkItem2012> workItems, WorkItemStore workItemStore, ConnectionInfo connection, object smartOfficeOperation = null)
        {
            if (workItemStore == null || workItems.Count <= 0)
            {
                return null;
            }

            var workItemsArray = workItems.Select(wi => wi.WorkItem).ToArray();
            var batchErrors = workItemStore.BatchSave(workItemsArray, SaveFlags.MergeAll);
            
            foreach (var list in workItems)
            {
                var item = batchErrors.ToList()
                    .Find(err => err.WorkItem.Id == list.WorkItem.Id);
                list.IsPublished = item == null;
            }

            var conflictedWorkItems = batchErrors.ToList();

            if (batchErrors != null && batchErrors.Count() > 0)
            {
                if (ShowHide != null)
                {
                    // The ShowHide callback is called with false before the modal dialog is shown.
                    ShowHide(false);
                }
                
                // The start value is passed to TelemeteryLogOperationEnd once the dialog closes,
                // so the logged time includes how long the user spent in the dialog.
                long telemetryAccumulatedTime = LoggingHelper.TelemeteryLogOperationStart();

                var confilctResolutionUC = new ConflictResolutionUC2012
                {
                    Dock = DockStyle.Fill,
                    ConnectionInfo = connection
                };

                Form frm = new Form
                {
                    Size = new System.Drawing.Size(569, 448),
                    MinimumSize = new System.Drawing.Size(569, 448),
                    ShowIcon = false,
                    ShowInTaskbar = false,
                    Text = "Work Item Publishing Errors",
                    MaximizeBox = false,
                    MinimizeBox = false,
                    StartPosition = FormStartPosition.CenterScreen
                };
                // Closing from inside the control closes the form, which lets ShowDialog below
                // return.
                confilctResolutionUC.DialogClose += frm.Close;
                confilctResolutionUC.TotalWorkItems = workItemsArray.Count();
                // For example, 10 work items with 3 batch errors show 7 as published.
                confilctResolutionUC.PublishedWorkitemsCount = workItemsArray.Count() - conflictedWorkItems.Count;
                confilctResolutionUC.PublishWorkItemList = workItems;
                confilctResolutionUC.PopulateConflictDataGrid(conflictedWorkItems);

                frm.Controls.Add(confilctResolutionUC);
                frm.ShowDialog();

                // The result is whatever list the control holds after the dialog closes, not the
                // list that was passed in.
                var publishedWorkitemList = confilctResolutionUC.PublishWorkItemList;
                var properties = new Dictionary<string, string>();
                var metrics = new Dictionary<string, double>();
                LoggingHelper.TelemeteryLogOperationEnd(telemetryAccumulatedTime, smartOfficeOperation, properties, metrics);

                return publishedWorkitemList;
            }
            else
            {
                // if bath save is successful, work items should be published
                foreach (var wi in workItems)
                {
                    wi.IsPublished = true;
                }
                return workItems;
            }
        }

        /// <summary>
        /// Finishes one saved work item. It saves its test steps if there are any, caches server
        /// values and creates links. It then copies field values into the matching XML elements,
        /// gives the pending references the work item's id and change date, and raises the import
        /// event.
        /// </summary>
        protected void SetDataReferencesOfPublishedWorkItems(ConnectionInfo tfsConnection, Project selectedProject,
            IList<DataReference> dataReferences, ref bool isPublishSuccessful, WorkItem workItem,
            FieldCollection fieldCollection, List<WorkItem> linkedWorkItems,
            List<Field> defaultValuesList, List<IGrouping<string, XElement>> elementGroupList,
            List<DataReference> tempRefList, XDocument xdocument, TestManagementProject2012 testManager, Dictionary<WorkItem, TestCaseSteps> testCasesWithSteps)
        {
            if (testCasesWithSteps.ContainsKey(workItem))
            {
                // The test is saved once before the steps are copied and again after. If the
                // second save fails, the error is ignored and workItem keeps its earlier instance.
                ITestBase oldTest = testManager.GetCompatibleStepsWiByWiId(workItem);
                TestCaseSteps testCaseStepsModel = testCasesWithSteps[workItem];
                oldTest.Save();
                CopyTestCaseValues(testCaseStepsModel.SourceTestCase, oldTest);
                try
                {
                    oldTest.Save();
                    // Later steps use the test's work item, so the cached values and links come
                    // from the saved test.
                    workItem = oldTest.WorkItem;
                }
                catch (Exception)
                {
                }
            }
            CacheServerValues(workItem, fieldCollection);
            CreateLink(selectedProject, linkedWorkItems, workItem, ref isPublishSuccessful);
            var id = workItem.Id;
            var xmlNsManager = new XmlNamespaceManager(new NameTable());
            // With no root element, the method returns before any references are added or the
            // import event is raised.
            if (xdocument.Root == null)
            {
                return;
            }

            var ns = xdocument.Root.Name.Namespace;
            var prefix = xdocument.Root.GetPrefixOfNamespace(xdocument.Root.Name.Namespace) ?? string.Empty;
            xmlNsManager.AddNamespace(prefix, ns.NamespaceName);

            foreach (var field in defaultValuesList)
            {
                try
                {
                    // A field that belongs to another work item is skipped; a field with no work
                    // item is applied to this one.
                    if (field.WorkItem != null && field.WorkItem.Id != workItem.Id)
                    {
                        continue;
                    }

                    if (elementGroupList == null || elementGroupList.Count <= 0)
                    {
                        continue;
                    }
                    foreach (var elementGroup in elementGroupList)
                    {
                        var element = elementGroup.FirstOrDefault();
                        if (element == null)
                        {
                            continue;
                        }
                        // Each group is matched by the absolute XPath of its first element. Its
                        // schema element's FieldName is compared to the field name without regard
                        // to case, and on a match every element in the group gets the value.
                        var rootXpath = XmlUtility.GetAbsoluteXPath(element);
                        var allElementList = tfsConnection.EvlenoSchema.GetElementByXpathNew(rootXpath, true);
                        var tsElement = allElementList;
                        if (tsElement != null && tsElement.FieldName.ToLower().Equals(field.Name.ToLower()))
                        {
                            foreach (var el in elementGroup)
                            {
                                var val = workItem[field.Name];
                                var nilAtt = el.Attributes().FirstOrDefault(att => att.Name.LocalName == "nil");
                                var emptyStr = (val == null) ? string.Empty : val.ToString();
                                // If an element has a nil attribute and the value is empty, the
                                // element is cleared and nil is set to true. A non-empty value is
                                // written and nil is set to false. Without a nil attribute, a null
                                // value leaves the element unchanged.
                                if (nilAtt != null)
                                {
                                    if (val == null || string.IsNullOrEmpty(emptyStr))
                                    {
                                        el.SetValue(string.Empty);
                                        nilAtt.SetValue(true);
                                        continue;
                                    }
                                }
                                if (nilAtt != null)
                                {
                                    el.SetValue(val);
                                    nilAtt.SetValue(false);
                                }
                                else if (val != null)
                                {
                                    el.SetValue(val);
                                }
                            }
                        }
                    }

                }
                catch { }
            }
            // The same reference objects are given the work item's id and change date, then
            // appended to the caller's list.
            foreach (var temprefItem in tempRefList)
            {
                temprefItem.Id = id.ToString();
                temprefItem.LastModifiedTime = workItem.ChangedDate;
                dataReferences.Add(temprefItem);
            }

            // The import event is raised with the id of the work item in use after any test save.
            InvokeImportEvent(workItem.Id.ToString());
        }
    }
}
