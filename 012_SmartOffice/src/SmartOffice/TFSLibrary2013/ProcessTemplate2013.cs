using System;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2013
{
    /// <summary>
    /// Process template of this library, read from a project of this library, a template folder or
    /// a collection's template; the reading is the earlier library's.
    /// </summary>
    public class ProcessTemplate2013 : TFSLibrary2012.ProcessTemplate2012
    {
        public ProcessTemplate2013()
        {
        }

        public ProcessTemplate2013(string processTemplatePath)
            : base(processTemplatePath)
        {
        }

        public ProcessTemplate2013(TeamProject2013 project)
            : base(project)
        {
        }

        public ProcessTemplate2013(Uri projectCollectionUri, string processtemplateName)
            : base(projectCollectionUri, processtemplateName)
        {
        }

        public ProcessTemplate2013(string projectCollectionUri, string processtemplateName)
            : base(projectCollectionUri, processtemplateName)
        {
        }
    }
}
