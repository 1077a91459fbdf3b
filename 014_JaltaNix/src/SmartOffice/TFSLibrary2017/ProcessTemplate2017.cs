using System;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2017
{
    /// <summary>
    /// Process template of this library, read from a project of this library, a template folder or
    /// a collection's template; the reading is the earlier library's.
    /// </summary>
    public class ProcessTemplate2017 : TFSLibrary2012.ProcessTemplate2012
    {
        public ProcessTemplate2017()
        {
        }

        public ProcessTemplate2017(string processTemplatePath)
            : base(processTemplatePath)
        {
        }

        public ProcessTemplate2017(TeamProject2017 project)
            : base(project)
        {
        }

        public ProcessTemplate2017(Uri projectCollectionUri, string processtemplateName)
            : base(projectCollectionUri, processtemplateName)
        {
        }

        public ProcessTemplate2017(string projectCollectionUri, string processtemplateName)
            : base(projectCollectionUri, processtemplateName)
        {
        }
    }
}
