using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2019
{
    /// <summary>
    /// Connection of this library: connects and selects projects as the 2017 library does, and
    /// hands out this library's team projects.
    /// </summary>
    public class ConnectionInfo2019 : TFSLibrary2017.ConnectionInfo2017
    {
        public ConnectionInfo2019()
        {
        }

        public ConnectionInfo2019(string connectionString)
            : base(connectionString)
        {
        }

        protected override TeamProject CreateTeamProject(object project)
        {
            return new TeamProject2019(this, project as Project);
        }
    }
}
