using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.BusinessLogic;
using SmartOffice.Word.OpenXml.BusinessLogic;
using TalleFen.UC;
using SmartWordInterface;
using EVLENO.BaseWordAddIn;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;

namespace TalleFen
{
    /// <summary>
    /// The helper's add-in and the worker that reads work items from the server into the document.
    /// </summary>
    public partial class SmartOfficeRibbonHelper
    {
        /// <summary>
        /// The add-in the helper works for.
        /// </summary>
        private readonly BaseSmartWordAddin _smartWordAddin;

        /// <summary>
        /// The query type of a flat list query (the others are Tree and OneHop).
        /// </summary>
        private const string ListQueryType = "List";

        /// <summary>
        /// Runs a query or a refresh on the worker thread: a query's work items are read from the server, turned
        /// into data XML and imported into the document; a refresh reads the new values of the work items the
        /// smart parts refer to into their controls. The context is handed on as the result.
        /// </summary>
        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            var methodToken = LoggingHelper.LogOperationStart(GetType(), "WorkerDoWork");
            var dataImportContext = e.Argument as DataImportContext;
            e.Result = dataImportContext;
            try
            {
                if (dataImportContext == null || dataImportContext.CurrentConnection == null || dataImportContext.Repository == null)
                {
                    return;
                }

                _bgThread = Thread.CurrentThread;
                var connection = dataImportContext.CurrentConnection;
                var repository = dataImportContext.Repository;
                var teamProject = connection.SelectedTeamProject;

                if (dataImportContext.IsRefreshProcess)
                {
                    // A refresh reads the new values of the work items the document's smart parts refer to (all, or
                    // those in the selection) into their controls.
                    List<DataReference> dataReferences = null;
                    List<QueryBlockControl> queryBlockControls;
                    if (dataImportContext.IsSelectedRefresh && SelectedRefreshProcess(dataImportContext, repository, repository, out dataReferences, out queryBlockControls))
                    {
                        return;
                    }
                    dataImportContext.IsQueryEmpty = !new SmartOfficeBusinessLogic(_smartWordAddin).GetReferenceProcess(connection, repository, dataReferences, false, true);
                    return;
                }

                var workItems = teamProject.GetWorkItemByQuery(dataImportContext.QueryInfo.QueryText);
                if (workItems == null || workItems.Count == 0)
                {
                    dataImportContext.IsQueryEmpty = true;
                    return;
                }

                var genericRepository = repository as GenericControlRepository;
                if (genericRepository != null)
                {
                    // The import lays a query's items out as a list unless the query is a tree or one-hop query.
                    var queryType = dataImportContext.QueryInfo?.QueryType;
                    genericRepository.DataImportContext = new SmartWordInterface.DataImportContext
                    {
                        IsQuery = true,
                        IsList = string.IsNullOrEmpty(queryType) || queryType == ListQueryType
                    };
                }

                var smartPanelUc = dataImportContext.SmartPanelUc;
                var filteredFields = smartPanelUc == null ? null : GetFilteredServerFields(smartPanelUc, repository);
                XDocument generateData = teamProject.GenerateData(workItems, filteredFields);
                ImportData(generateData, _smartWordAddin, connection, repository, new BusinessLogic(_smartWordAddin), workItems.Count,
                    CreateHyperlinkUri(workItems, connection));
            }
            catch (ThreadAbortException)
            {
                e.Cancel = true;
                Thread.ResetAbort();
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), methodToken, "WorkerDoWork");
            }
        }

        /// <summary>
        /// The work item id of the smart part under the cursor, or 0.
        /// </summary>
        private int CheckWorkItemId(SmartPanelUc smartPanelUc)
        {
            if (smartPanelUc?.Repository == null || smartPanelUc.CurrentConnection == null)
            {
                return 0;
            }
            var control = smartPanelUc.Repository.RangeInsideControl(_smartWordAddin.Application.Selection.Range);
            return CheckWorkItemId(control);
        }

        /// <summary>
        /// Adds a row to the table smart part the cursor is in.
        /// </summary>
        internal void AddNewRow()
        {
            var smartPanelUc = _smartWordAddin.BaseUc as SmartPanelUc;
            if (smartPanelUc?.Repository == null)
            {
                return;
            }
            var businessLogic = new SmartOfficeBusinessLogic(_smartWordAddin, _smartWordAddin.PropertyXmlNamespace);
            businessLogic.CreateTableRowOnTabPress(_smartWordAddin.Application.Selection.Range, smartPanelUc.Repository, smartPanelUc.DynamicTemplates);
        }
    }
}
