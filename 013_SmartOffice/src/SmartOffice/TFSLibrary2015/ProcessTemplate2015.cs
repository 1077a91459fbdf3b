using System;

namespace SmartOffice.TFSLibrary2015
{
    /// <summary>
    /// Process template of this library, read from a project of this library, a template folder or
    /// a collection's template; the reading is the earlier library's.
    /// </summary>
    public class ProcessTemplate2015 : TFSLibrary2013.ProcessTemplate2013
    {
        public ProcessTemplate2015()
        {
        }

        public ProcessTemplate2015(string processTemplatePath)
            : base(processTemplatePath)
        {
        }

        public ProcessTemplate2015(TeamProject2015 project)
            : base(project)
        {
        }

        public ProcessTemplate2015(Uri projectCollectionUri, string processtemplateName)
            : base(projectCollectionUri, processtemplateName)
        {
        }

        public ProcessTemplate2015(string projectCollectionUri, string processtemplateName)
            : base(projectCollectionUri, processtemplateName)
        {
        }
    }
}
