/*
 * Holds a work item id and a revision id as strings, plus an optional nested list of further such
 * id pairs.
 */
using System.Collections.Generic;

namespace SmartOffice.TFSLibrary
{
    public class GetWorkItemParameters
    {
        #region Public Prop

        public string WorkItemId { get; set; }
        public string RevisionId { get; set; }
        public List<GetWorkItemParameters> ListForGetWorkItem { get; set; }

        #endregion
    }
}
