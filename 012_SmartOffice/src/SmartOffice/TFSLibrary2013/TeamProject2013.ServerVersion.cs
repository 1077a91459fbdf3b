using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2013
{
    public partial class TeamProject2013
    {
        /// <summary>
        /// Constant, so every project of this library reports Tfs2013, whatever server answers.
        /// </summary>
        public override TfsServerVersions TfsServerVersion => TfsServerVersions.Tfs2013;
    }
}
