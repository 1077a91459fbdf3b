using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2010
{
    /// <summary>
    /// Team project of a 2010 connection; projects, queries and publishing are handled as the
    /// 2012 library does.
    /// </summary>
    public class TeamProject2010 : TFSLibrary2012.TeamProject2012
    {
        public TeamProject2010(ConnectionInfo2010 connectionInfo, Project project)
            : base(connectionInfo, project)
        {
        }

        public override TfsServerVersions TfsServerVersion => TfsServerVersions.Tfs2010;
    }
}
