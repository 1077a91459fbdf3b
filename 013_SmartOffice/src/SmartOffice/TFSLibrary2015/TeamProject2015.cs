using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2015
{
    /// <summary>
    /// Team project of this library; its work items are wrapped as this library's work items.
    /// </summary>
    public class TeamProject2015 : TFSLibrary2013.TeamProject2013
    {
        public TeamProject2015(TFSLibrary2013.ConnectionInfo2013 connectionInfo, Project project)
            : base(connectionInfo, project)
        {
        }

        public override TfsServerVersions TfsServerVersion => TfsServerVersions.Tfs2015;

        protected override ProcessTemplate CreateProcessTemplate()
        {
            return new ProcessTemplate2015(this);
        }

        public override WorkItemWrapper GetNewWorkItemWrapper(string workItemType)
        {
            return new WorkItemWrapper2015(Project.WorkItemTypes[workItemType].NewWorkItem(), ConnectionInfo.SelectedTeamProject);
        }

        /// <summary>
        /// Null when the store has no such item.
        /// </summary>
        public override WorkItemWrapper GetWorkItemById(int workItemId)
        {
            try
            {
                return new WorkItemWrapper2015(Project.Store.GetWorkItem(workItemId), ConnectionInfo.SelectedTeamProject);
            }
            catch
            {
                return null;
            }
        }
    }
}
