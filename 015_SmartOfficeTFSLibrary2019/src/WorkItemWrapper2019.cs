using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2019
{
    /// <summary>
    /// Work item wrapper of this library; the work item handling is the earlier library's.
    /// </summary>
    public class WorkItemWrapper2019 : TFSLibrary2017.WorkItemWrapper2017
    {
        public WorkItemWrapper2019(WorkItem workItem, TeamProject selectedTeamProject)
            : base(workItem, selectedTeamProject)
        {
        }
    }
}
