using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2017
{
    public partial class TeamProject2017
    {
        /// <summary>
        /// Constant, so every project of this library reports Tfs2017, whatever server answers.
        /// </summary>
        public override TfsServerVersions TfsServerVersion => TfsServerVersions.Tfs2017;
    }
}
