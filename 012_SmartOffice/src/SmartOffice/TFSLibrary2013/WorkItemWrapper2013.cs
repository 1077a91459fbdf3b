using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2013
{
    /// <summary>
    /// Work item wrapper of this library; the work item handling is the earlier library's.
    /// </summary>
    public class WorkItemWrapper2013 : TFSLibrary2012.WorkItemWrapper2012
    {
        public WorkItemWrapper2013(WorkItem workItem, TeamProject selectedTeamProject)
            : base(workItem, selectedTeamProject)
        {
        }
    }
}
