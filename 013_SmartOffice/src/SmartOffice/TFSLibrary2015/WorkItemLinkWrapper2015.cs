/*
 * Wraps one work item link: the target id and link-end name are read from the link itself, and a
 * separately supplied target item wrapper is kept, which stays null until it is given or set.
 */
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;
using SmartOffice.TFSLibrary2015;

namespace SmartOffice.TFSLibrary2015
{
    public class WorkItemLinkWrapper2015 : WorkItemLinkWrapper
    {
        private readonly WorkItemLink _workItemLink;
        private WorkItemWrapper _targetWorkItem;

        public WorkItemLinkWrapper2015(WorkItemLink workItemLink, WorkItemWrapper targetWI = null)
        {
            if (workItemLink != null)
            {
                _workItemLink = workItemLink;
            }

            if (targetWI != null)
            {
                _targetWorkItem = targetWI;
            }
        }

        /// <summary>
        /// Both link reads need a non-null link from the constructor; only the target wrapper may
        /// be left null.
        /// </summary>
        public override int TargetWorkItemId
        {
            get
            {

                return _workItemLink.TargetId;
            }
        }

        public override WorkItemWrapper TargetWorkItem
        {
            get { return _targetWorkItem; }
            set { _targetWorkItem = value; }
        }

        public override string LinkTypeEndName
        {
            get
            {
                return _workItemLink.LinkTypeEnd.Name;
            }
        }



    }
}
