/*
 * Adapts a TFS WorkItemLink to the library's WorkItemLinkWrapper. The target id and link end name
 * are read straight from the link, while the target work item is an optional wrapper, passed in or
 * set later and null until then.
 */
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;
namespace SmartOffice.TFSLibrary2013
{
	public class WorkItemLinkWrapper2013 : WorkItemLinkWrapper
	{
		private readonly WorkItemLink _workItemLink;
		private WorkItemWrapper _targetWorkItem; 
		public  WorkItemLinkWrapper2013(WorkItemLink workItemLink, WorkItemWrapper targetWI = null)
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

		public override WorkItemWrapper TargetWorkItem
		{
			get
			{
				return _targetWorkItem;
			}
			set
			{
				_targetWorkItem = value;
			}
		}

		public override string LinkTypeEndName
		{
			get { return _workItemLink.LinkTypeEnd.Name; }
		}
	}
}
