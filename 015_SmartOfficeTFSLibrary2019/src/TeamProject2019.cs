using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2019
{
    /// <summary>
    /// Team project of this library; its work items are wrapped as this library's work items.
    /// </summary>
    public class TeamProject2019 : TFSLibrary2017.TeamProject2017
    {
        public TeamProject2019(TFSLibrary2017.ConnectionInfo2017 connectionInfo, Project project)
            : base(connectionInfo, project)
        {
        }

        public override TfsServerVersions TfsServerVersion => TfsServerVersions.Tfs2019;

        protected override ProcessTemplate CreateProcessTemplate()
        {
            return new ProcessTemplate2019(this);
        }

        public override WorkItemWrapper GetNewWorkItemWrapper(string workItemType)
        {
            return new WorkItemWrapper2019(Project.WorkItemTypes[workItemType].NewWorkItem(), ConnectionInfo.SelectedTeamProject);
        }

        /// <summary>
        /// Null when the store has no such item.
        /// </summary>
        public override WorkItemWrapper GetWorkItemById(int workItemId)
        {
            try
            {
                return new WorkItemWrapper2019(Project.Store.GetWorkItem(workItemId), ConnectionInfo.SelectedTeamProject);
            }
            catch
            {
                return null;
            }
        }
    }
}
