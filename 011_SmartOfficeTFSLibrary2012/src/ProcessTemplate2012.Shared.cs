using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.Schema;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2012
{
    public partial class ProcessTemplate2012
    {
        /// <summary>
        /// This library's template reading, held by the later libraries' process templates: each of
        /// them derives directly from ProcessTemplate (the type TFSObjectFactory looks for) and hands
        /// its calls on to one of these, taking the state read back with <see cref="Call{T}"/>.
        /// </summary>
        public sealed class Shared : ProcessTemplate2012
        {
            public Shared() { }
            public Shared(string processTemplatePath) : base(processTemplatePath) { }
            public Shared(TeamProject2012 project) : base(project) { }
            public Shared(Uri projectCollectionUri, string processtemplateName) : base(projectCollectionUri, processtemplateName) { }
            public Shared(string projectCollectionUri, string processtemplateName) : base(projectCollectionUri, processtemplateName) { }

            public List<WorkItemDefinition> LoadedDefinitions { get { return _workItemDefinitions; } set { _workItemDefinitions = value; } }

            public void SelectCollection() { SelectProjectCollection(); }
            public void LoadDefinitionsFromXml(FileInfo workItemsxmlfile) { LoadWorkItemDefinitionsFromWorkItemsXml(workItemsxmlfile); }
            public FileInfo WorkItemXmlFromFolder() { return LoadWorkItemXmlFromProcessTemplateFolder(); }
            public DirectoryInfo QueryXmlFromFolder() { return LoadQueryXmlFromProcessTemplateFolder(); }
            public FileInfo WorkItemXmlOfCollection() { return LoadWorkItemXmlProjectCollection(); }
            public void LoadDefinitionsFromProject() { LoadWorkItemDefinitionsFromProject(); }

            /// <summary>
            /// Runs <paramref name="call"/> on this template with the holder's queries, query
            /// hierarchy, schema and definitions, and gives the holder back what it read. One call at
            /// a time (the connection's telemetry thread reads the template while the caller does).
            /// </summary>
            public T Call<T>(ProcessTemplate holder, List<WorkItemDefinition> definitions, Func<Shared, T> call, Action<List<WorkItemDefinition>, string, string, TeamProject.TfsServerVersions> readBack)
            {
                lock (this)
                {
                    QueryHierarchyXml = holder.QueryHierarchyXml;
                    XmlSchema = holder.XmlSchema;
                    Queries = holder.Queries;
                    _workItemDefinitions = definitions;
                    var result = call(this);
                    holder.QueryHierarchyXml = QueryHierarchyXml;
                    holder.XmlSchema = XmlSchema;
                    holder.Queries = Queries;
                    readBack(_workItemDefinitions, Namespace, ProcesstemplateName, TfsServerVersion);
                    return result;
                }
            }
        }
    }
}
