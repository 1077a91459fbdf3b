/*
 * Adapts a TFS client WorkItemLink to the library's WorkItemLinkWrapper. The target id and link
 * end name are read from the wrapped link on each access, while the target item's wrapper is kept
 * separately and can be set later, since the link itself gives only the id.
 */
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2019
{
    public class WorkItemLinkWrapper2019 : WorkItemLinkWrapper
    {
        private readonly Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLink _workItemLink;
        private WorkItemWrapper _targetWorkItem;

        /// <summary>
        /// Both arguments are optional; a null argument just leaves its field unset.
        /// </summary>
        public WorkItemLinkWrapper2019(Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLink workItemLink,
            WorkItemWrapper targetWI = null)
        {
            if (workItemLink != null)
            {
                _workItemLink = workItemLink;
            }

            if(targetWI != null)
            {
                _targetWorkItem = targetWI;
            }
            
        }

        public override int TargetWorkItemId
        {
            get { return _workItemLink.TargetId; }
        }

        public override WorkItemWrapper TargetWorkItem
        {
            get { return _targetWorkItem; }
            set { _targetWorkItem = value;  }
        }

        public override string LinkTypeEndName
        {
            get { return _workItemLink.LinkTypeEnd.Name; }
        }
    }
}
