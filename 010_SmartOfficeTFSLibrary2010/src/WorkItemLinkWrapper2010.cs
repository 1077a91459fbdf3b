using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace SmartOffice.TFSLibrary2010
{
    /// <summary>
    /// A work item link of a 2010 work item; its target wrapper is set by the caller.
    /// </summary>
    public class WorkItemLinkWrapper2010 : TFSLibrary2012.WorkItemLinkWrapper2012
    {
        public WorkItemLinkWrapper2010(WorkItemLink workItemLink)
            : base(workItemLink)
        {
        }
    }
}
