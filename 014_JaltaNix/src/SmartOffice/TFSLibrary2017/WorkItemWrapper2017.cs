using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2017
{
    /// <summary>
    /// Work item wrapper of this library; the work item handling is the earlier library's.
    /// </summary>
    public class WorkItemWrapper2017 : TFSLibrary2012.WorkItemWrapper2012
    {
        public WorkItemWrapper2017(WorkItem workItem, TeamProject selectedTeamProject)
            : base(workItem, selectedTeamProject)
        {
        }
    }
}
