/*
 * Turns a list of work item requests into a map from work item id to requested revision.
 * GetTopLevelWorkItemIds walks ListForGetWorkItem once and returns null, not an empty map, when
 * the list is null or empty or when any step throws.
 */
using System;
using System.Collections.Generic;
using EVLENO.Utility;

namespace SmartOffice.TFSLibrary
{
    public class GetWorkItemParametersContainer
    {
        #region Properties
        public List<GetWorkItemParameters> ListForGetWorkItem { get; set; }

        #endregion
        public Dictionary<int, int> GetTopLevelWorkItemIds()
        {
            Dictionary<int, int> workitemParameters = new Dictionary<int, int>();
            try
            {
                if (ListForGetWorkItem == null || ListForGetWorkItem.Count == 0)
                {
                    return null;
                }

                foreach (GetWorkItemParameters tmpWrkItemsToGet in ListForGetWorkItem)
                {
                    // -1 marks "no revision given", but TryParse on a non-numeric string
                    // overwrites it with 0.
                    int workItemRevision = -1;
                    int workItemId = Convert.ToInt32(tmpWrkItemsToGet.WorkItemId);
                    if (!String.IsNullOrEmpty(tmpWrkItemsToGet.RevisionId))
                    {
                        Int32.TryParse(tmpWrkItemsToGet.RevisionId, out workItemRevision);
                    }
                    // A duplicate id keeps the revision of its first entry, so entries (5,"3")
                    // then (5,"7") map 5 to 3.
                    if (!workitemParameters.ContainsKey(workItemId))
                    {
                        workitemParameters.Add(workItemId, workItemRevision);
                    }
                }
                return workitemParameters;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
            }
            return null;
        }
    }
}
