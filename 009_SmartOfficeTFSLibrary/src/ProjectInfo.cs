/*
 * Holds the details of one connected project: its server address, collection, server, user,
 * process template and connection state. The constructor sets every value once, and the
 * System.ComponentModel attributes give a property grid or similar editor the group, label and
 * read-only flag it shows for each value.
 */
using System.ComponentModel;

namespace SmartOffice.TFSLibrary
{
    public class ProjectInfo
    {
        /// <summary>
        /// The parameters come in a different order from the assignments below, so callers must
        /// match them by position in this list; connectionString becomes Uri and connectedUser
        /// becomes CurrentUser.
        /// </summary>
        public ProjectInfo(string connectionString, string projectName, ConnectionState state, string connectedUser, string processTemplateName, string projectCollectionName, string serverName)
        {
            CurrentUser = connectedUser;
            ProcessTemplateName = processTemplateName;
            ProjectName = projectName;
            Uri = connectionString;
            State = state;
            ProjectCollectionName = projectCollectionName;
            ServerName = serverName;
        }

        [Category("Server Info")]
        [ReadOnly(true)]
        [DisplayName("URI")]
        public string Uri
        {
            get; private set;
        }

        [Category("Project Info")]
        [ReadOnly(true)]
        [DisplayName("Project Name")]
        public string ProjectName
        {
            get; private set;
        }

        [Category("Server Info")]
        [ReadOnly(true)]
        [DisplayName("Project Collection Name")]
        public string ProjectCollectionName
        {
            get; private set;
        }

        [Category("Server Info")]
        [ReadOnly(true)]
        [DisplayName("Server Name")]
        public string ServerName
        {
            get; private set;
        }

        [Category("User Info")]
        [ReadOnly(true)]
        [DisplayName("Current User")]
        public string CurrentUser
        {
            get; private set;
        }

        /// <summary>
        /// This is the one property with a public setter, so other code can change it after
        /// construction; ReadOnly(true) only stops editing through a designer.
        /// </summary>
        [Category("Project Info")]
        [ReadOnly(true)]
        [DisplayName("Process Template")]
        public string ProcessTemplateName
        {
            get; set;
        }

        [Category("Project Info")]
        [ReadOnly(true)]
        [DisplayName("State")]
        public ConnectionState State
        {
            get; private set;
        }
    }
}
