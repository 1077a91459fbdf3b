using System;
using System.Collections.Generic;
using System.IO;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2017
{
    /// <summary>
    /// Process template of this library, read from a project of this library, a template folder or
    /// a collection's template; the reading is the 2012 library's, which this one holds.
    /// </summary>
    public class ProcessTemplate2017 : ProcessTemplate
    {
        /// <summary>
        /// The 2012 library's template does all the reading. This class only forwards to it and
        /// mirrors back its state.
        /// </summary>
        private readonly TFSLibrary2012.ProcessTemplate2012.Shared _template;

        public ProcessTemplate2017()
        {
            _template = new TFSLibrary2012.ProcessTemplate2012.Shared();
            // Hooks this object's IsValidUser to the held template's license event. Every
            // constructor does the same.
            _template.ValidLicense += IsValidUser;
        }

        public ProcessTemplate2017(string processTemplatePath)
            : base(processTemplatePath)
        {
            _template = new TFSLibrary2012.ProcessTemplate2012.Shared(processTemplatePath);
            _template.ValidLicense += IsValidUser;
        }

        public ProcessTemplate2017(TeamProject2017 project)
            : base(project)
        {
            _template = new TFSLibrary2012.ProcessTemplate2012.Shared(project);
            _template.ValidLicense += IsValidUser;
            // Goes through Call only for the write-back, and the namespace it reads is discarded.
            // Only this constructor makes such a call; the others leave the inherited members
            // alone.
            Call(t => t.Namespace);
        }

        public ProcessTemplate2017(Uri projectCollectionUri, string processtemplateName)
            : base(projectCollectionUri, processtemplateName)
        {
            _template = new TFSLibrary2012.ProcessTemplate2012.Shared(projectCollectionUri, processtemplateName);
            _template.ValidLicense += IsValidUser;
        }

        public ProcessTemplate2017(string projectCollectionUri, string processtemplateName)
            : base(projectCollectionUri, processtemplateName)
        {
            _template = new TFSLibrary2012.ProcessTemplate2012.Shared(projectCollectionUri, processtemplateName);
            _template.ValidLicense += IsValidUser;
        }

        /// <summary>
        /// Every override comes through here. The held template gets this object's current
        /// definitions and a lambda. The lambda copies the definitions, namespace, name and server
        /// version it receives onto this object's inherited members, so the two stay in step.
        /// </summary>
        private T Call<T>(Func<TFSLibrary2012.ProcessTemplate2012.Shared, T> call)
        {
            return _template.Call(this, _workItemDefinitions, call, (definitions, space, name, version) =>
            {
                _workItemDefinitions = definitions;
                Namespace = space;
                ProcesstemplateName = name;
                TfsServerVersion = version;
            });
        }

        public override List<string> LoadHiddenWorkItemTypes() => Call(t => t.LoadHiddenWorkItemTypes());
        public override Dictionary<string, List<string>> GetCategoryVersusWiTypesCollection() => Call(t => t.GetCategoryVersusWiTypesCollection());
        public override List<string> GetListWorkItemType(List<string> categories) => Call(t => t.GetListWorkItemType(categories));
        public override List<WorkItemDefinition> GetWorkItemDefinitions() => Call(t => t.GetWorkItemDefinitions());
        /// <summary>
        /// Call needs a result type, so this void member and the other void overrides return a
        /// dummy true that is thrown away.
        /// </summary>
        public override void GetQueries() => Call(t => { t.GetQueries(); return true; });
        public override string GetFeedbackResponseWorkitemType() => Call(t => t.GetFeedbackResponseWorkitemType());
        public override string GetTestCaseWorkitemType() => Call(t => t.GetTestCaseWorkitemType());
        protected override void SelectProjectCollection() => Call(t => { t.SelectCollection(); return true; });
        protected override void LoadWorkItemDefinitionsFromWorkItemsXml(FileInfo workItemsxmlfile) => Call(t => { t.LoadDefinitionsFromXml(workItemsxmlfile); return true; });
        protected override FileInfo LoadWorkItemXmlFromProcessTemplateFolder() => Call(t => t.WorkItemXmlFromFolder());
        protected override DirectoryInfo LoadQueryXmlFromProcessTemplateFolder() => Call(t => t.QueryXmlFromFolder());
        protected override FileInfo LoadWorkItemXmlProjectCollection() => Call(t => t.WorkItemXmlOfCollection());
        protected override void LoadWorkItemDefinitionsFromProject() => Call(t => { t.LoadDefinitionsFromProject(); return true; });
        public override string ShowOnlyProjectCollectionForm() => Call(t => t.ShowOnlyProjectCollectionForm());
        public override bool LoadProcessTemplate() => Call(t => t.LoadProcessTemplate());
        public override string GetFieldNameByReference(string empty, string fieldReferenceName) => Call(t => t.GetFieldNameByReference(empty, fieldReferenceName));
    }
}
