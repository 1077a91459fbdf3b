using Microsoft.TeamFoundation.Client;

namespace SmartOffice.TFSLibrary2017
{
    /// <summary>
    /// A team of the selected project of this library's connection.
    /// </summary>
    public class TeamFoundationTeam2017 : TFSLibrary2012.TeamFoundationTeam2012
    {
        public TeamFoundationTeam2017(TeamFoundationTeam team, ConnectionInfo2017 connectionInfo, bool isDefault)
            : base(team, connectionInfo, isDefault)
        {
        }
    }
}
