using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2015
{
    /// <summary>
    /// Connection of this library: connects and selects projects as the 2013 library does, and
    /// hands out this library's team projects.
    /// </summary>
    public class ConnectionInfo2015 : TFSLibrary2013.ConnectionInfo2013
    {
        public ConnectionInfo2015()
        {
        }

        public ConnectionInfo2015(string connectionString)
            : base(connectionString)
        {
        }

        protected override TeamProject CreateTeamProject(object project)
        {
            return new TeamProject2015(this, project as Project);
        }
    }
}
