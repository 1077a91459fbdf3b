/*
 * Wraps a WorkItemLink for the WorkItemLinkWrapper base. The target id and the link end name are
 * read live from the link. The wrapped target item is held separately, and the caller can supply
 * it or set it later.
 */
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2012
{
    public class WorkItemLinkWrapper2012 : WorkItemLinkWrapper
    {
        private readonly WorkItemLink _workItemLink;
        private WorkItemWrapper _targetWorkItem;

        /// <summary>
        /// A null link leaves the field unset, so TargetWorkItemId and LinkTypeEndName would then
        /// throw on access.
        /// </summary>
        public WorkItemLinkWrapper2012(WorkItemLink workItemLink, WorkItemWrapper targetWI = null)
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

        public override int TargetWorkItemId
        {
            get { return _workItemLink.TargetId; }

        }

        /// <summary>
        /// Never loaded from the link itself; it stays null until passed to the constructor or set
        /// here.
        /// </summary>
        public override WorkItemWrapper TargetWorkItem
        {
            get { return _targetWorkItem; }
            set { _targetWorkItem = value; }
        }

        public override string LinkTypeEndName
        {
            get { return _workItemLink.LinkTypeEnd.Name; }
        }
    }

}
