using System.Collections.Generic;
using System.Xml.Linq;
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
        /// Publishes on this project's own connection (the 2017 library's, which the 2017 code casts the given
        /// connection to) when given the 2019 connection that holds it.
        /// </summary>
        public override bool CheckForUpdates(ConnectionInfo connection, IList<DataReference> dataReferences, XDocument xDocument, bool supportHierarchySchema = true)
        {
            return base.CheckForUpdates(connection is ConnectionInfo2019 ? ConnectionInfo : connection, dataReferences, xDocument, supportHierarchySchema);
        }

        public override bool BatchCheckForUpdates(ConnectionInfo connection, IList<DataReference> dataReferences, XDocument xDocument, bool supportHierarchySchema = true, object smartOfficeOperation = null)
        {
            return base.BatchCheckForUpdates(connection is ConnectionInfo2019 ? ConnectionInfo : connection, dataReferences, xDocument, supportHierarchySchema, smartOfficeOperation);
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
