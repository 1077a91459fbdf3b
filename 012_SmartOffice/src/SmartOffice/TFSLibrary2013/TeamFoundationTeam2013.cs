using Microsoft.TeamFoundation.Client;

namespace SmartOffice.TFSLibrary2013
{
    /// <summary>
    /// A team of the selected project of this library's connection.
    /// </summary>
    public class TeamFoundationTeam2013 : TFSLibrary2012.TeamFoundationTeam2012
    {
        public TeamFoundationTeam2013(TeamFoundationTeam team, ConnectionInfo2013 connectionInfo, bool isDefault)
            : base(team, connectionInfo, isDefault)
        {
        }
    }
}
