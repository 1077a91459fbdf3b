using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2015
{
    /// <summary>
    /// Work item wrapper of this library; the work item handling is the earlier library's.
    /// </summary>
    public class WorkItemWrapper2015 : TFSLibrary2013.WorkItemWrapper2013
    {
        public WorkItemWrapper2015(WorkItem workItem, TeamProject selectedTeamProject)
            : base(workItem, selectedTeamProject)
        {
        }
    }
}
