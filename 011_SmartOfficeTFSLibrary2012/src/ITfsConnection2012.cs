using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2012
{
    /// <summary>
    /// The connection members this library's team-project code reads. The connections of the
    /// libraries whose team projects build on this one's (each deriving directly from
    /// ConnectionInfo) provide them too.
    /// </summary>
    public interface ITfsConnection2012
    {
        Project SelectedProject { get; }
        TfsTeamProjectCollection TfsTeamProjectCollection { get; }
        TestManagementProject SelectedTestProject { get; }
        TeamProject SelectedTeamProject { get; }
        string ConnectionString { get; }
    }
}
