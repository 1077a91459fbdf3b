using System;

namespace SmartOffice.TFSLibrary2019
{
    /// <summary>
    /// Process template of this library, read from a project of this library, a template folder or
    /// a collection's template; the reading is the earlier library's.
    /// </summary>
    public class ProcessTemplate2019 : TFSLibrary2017.ProcessTemplate2017
    {
        public ProcessTemplate2019()
        {
        }

        public ProcessTemplate2019(string processTemplatePath)
            : base(processTemplatePath)
        {
        }

        public ProcessTemplate2019(TeamProject2019 project)
            : base(project)
        {
        }

        public ProcessTemplate2019(Uri projectCollectionUri, string processtemplateName)
            : base(projectCollectionUri, processtemplateName)
        {
        }

        public ProcessTemplate2019(string projectCollectionUri, string processtemplateName)
            : base(projectCollectionUri, processtemplateName)
        {
        }
    }
}
