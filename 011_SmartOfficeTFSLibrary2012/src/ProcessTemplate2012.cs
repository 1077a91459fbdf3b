/*
 * Loads a process template's work item type definitions, category document and stored queries from
 * one of three sources: a live team project, a process template folder on disk, or a template
 * downloaded from a project collection and unzipped to a temporary folder. GetWorkItemDefinitions
 * is the entry point. Under a lock it fills the cached definition list once, choosing the source
 * by which of _project, _processTemplatePath and _projectCollection is set, and it prompts with a
 * collection picker or template dialog when neither a project nor a path was given. Loading also
 * fills _categoriesXml, which the category lookups read; each lookup triggers loading first while
 * that document is still null. Stored queries become an XML tree plus a matching QueryInfo
 * hierarchy, with the project name in query text swapped for a placeholder. The other members read
 * FieldDefinition properties by reflection, look up field names by reference name and serialize
 * objects to XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;
using EVLENO.Utility;
using ProcessTemplateLibrary2012UC = SmartOffice.TFSLibrary2012.ConfigurationWizard.ProcessTemplateLibrary2012UC;

namespace SmartOffice.TFSLibrary2012
{
    public partial class ProcessTemplate2012 : ProcessTemplate
    {
        /// <summary>
        ///     The microsoftTestcasecategory.
        /// </summary>
        private const string microsoftTestcasecategory = "Microsoft.TestCaseCategory";

        /// <summary>
        ///     The microsoftFeedbackresponsecategory.
        /// </summary>
        private const string microsoftFeedbackresponsecategory = "Microsoft.FeedbackResponseCategory";

        /// <summary>
        /// The _project
        /// </summary>
        protected Project _project;

        /// <summary>
        ///     The _project collection.
        /// </summary>
        protected TfsTeamProjectCollection _projectCollection;

        /// <summary>
        /// The _categories XML
        /// </summary>
        private XmlDocument _categoriesXml;

        /// <summary>
        /// The is user name field name
        /// </summary>
        private const string IsUserNameFieldName = "IsUserNameField";

        /// <summary>
        /// The is used in global workflow field name
        /// </summary>
        private const string IsUsedInGlobalWorkflowFieldName = "IsUsedInGlobalWorkflow";

        /// <summary>
        /// The _field definition type
        /// </summary>
        private Type _fieldDefinitionType;

        /// <summary>
        /// The _method infos
        /// </summary>
        private Dictionary<string, System.Reflection.MethodInfo> _methodInfos;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ProcessTemplate2012" /> class.
        /// </summary>
        /// <param name="processTemplatePath">The process template path.</param>
        public ProcessTemplate2012(string processTemplatePath)
            : base(processTemplatePath)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ProcessTemplate2012" /> class.
        /// </summary>
        /// <param name="project">The project.</param>
        public ProcessTemplate2012(TeamProject2012 project)
            : base(project)
        {
            // The project source is chosen later only because _project is non-null. This
            // constructor does not set _projectCollection, so the collection download path in
            // GetWorkItemDefinitions returns no file for project-backed instances.
            this._project = project.TFSProject;
            // The project URI becomes the Namespace, so definitions loaded from different projects
            // carry distinct namespaces.
            Namespace = _project.Uri.AbsoluteUri;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ProcessTemplate2012" /> class.
        /// </summary>
        /// <param name="projectCollectionUri">The project collection URI.</param>
        /// <param name="processtemplateName">Name of the processtemplate.</param>
        public ProcessTemplate2012(Uri projectCollectionUri, string processtemplateName)
            : base(projectCollectionUri, processtemplateName)
        {
            // A null URI leaves _projectCollection unset, so a later GetWorkItemDefinitions call
            // with no project or path falls through to the interactive collection picker.
            if (projectCollectionUri != null)
            {
                // Only the connection object is created here; authentication is deferred until
                // LoadWorkItemXmlProjectCollection or SelectProcessTemplate calls
                // EnsureAuthenticated.
                this._projectCollection = new TfsTeamProjectCollection(projectCollectionUri);
            }
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ProcessTemplate2012" /> class.
        /// </summary>
        /// <param name="projectCollectionUri">The project collection URI.</param>
        /// <param name="processtemplateName">Name of the processtemplate.</param>
        public ProcessTemplate2012(string projectCollectionUri, string processtemplateName)
            : base(projectCollectionUri, processtemplateName)
        {
            // Same as the Uri overload, but the string is parsed with new Uri, which throws on a
            // malformed non-null value.
            if (projectCollectionUri != null)
            {
                this._projectCollection = new TfsTeamProjectCollection(new Uri(projectCollectionUri));
            }
        }

        /// <summary>
        /// Loads the hidden work item types.
        /// </summary>
        /// <returns>List<System.String>.</returns>
        public override List<string> LoadHiddenWorkItemTypes()
        {
            // The call is made for its side effect: loading fills _categoriesXml, and the returned
            // definitions are ignored.
            GetWorkItemDefinitions();
            // Null means no source produced a category document, for example a cancelled dialog or
            // a failed export.
            if (_categoriesXml == null)
            {
                return null;
            }

            // The path continues with //@name, which is descendant-or-self, so the hidden
            // category's own name attribute is returned along with the names of its type entries.
            // For example, a category named Hidden with types TypeA and TypeB yields Hidden,
            // TypeA, TypeB.
            XmlNodeList hiddenNode = this._categoriesXml.SelectNodes("//CATEGORY[@refname = 'Microsoft.HiddenCategory']//@name");
            if (hiddenNode != null)
            {
                // Each attribute node's Value is its text, so the list holds plain names in
                // document order.
                return
                    hiddenNode.Cast<XmlNode>().Select(
                        n => n.Value).ToList();
            }

            return null;
        }

        /// <summary>
        /// Gets the category versus wi types collection.
        /// </summary>
        /// <returns>Dictionary<System.String, List<System.String>>.</returns>
        public override Dictionary<string, List<String>> GetCategoryVersusWiTypesCollection()
        {
            // As in LoadHiddenWorkItemTypes, null is returned if no categories were loaded.
            GetWorkItemDefinitions();
            if (_categoriesXml == null)
            {
                return null;
            }

            // Every CATEGORY element's display name is collected first, and each name is then used
            // to query that category's children.
            XmlNodeList catnode = this._categoriesXml.SelectNodes("//CATEGORY/@name");
            if (catnode != null)
            {
                // The catnode variable is reused below for the per-category queries, so the
                // category names are copied into a list first.
                List<string> catnodesList =
                    catnode.Cast<XmlNode>().Select(
                        n => n.Value).ToList();
                string catname;
                // The variable is replaced on each iteration by the DEFAULTWORKITEMTYPE query
                // result, so each category gets its own list object.
                List<string> tmpLIst = new List<string>();
                Dictionary<string, List<string>> retCollection = new Dictionary<string, List<string>>();
                for (int i = 0; i < catnodesList.Count; i++)
                {
                    catname = catnodesList[i];
                    // Categories without a name attribute value are skipped and get no dictionary
                    // entry.
                    if (!string.IsNullOrEmpty(catname))
                    {
                        // The category name is placed inside single quotes in the XPath, so a name
                        // containing an apostrophe changes the expression.
                        catnode =
                            this._categoriesXml.SelectNodes("//CATEGORY[@name='" + catname +
                                                                  "']/DEFAULTWORKITEMTYPE/@name");
                        if (catnode != null)
                        {
                            // Default type names come first. For a category with default Bug and
                            // another entry Issue, the list is Bug, Issue.
                            tmpLIst = catnode.Cast<XmlNode>().Select(
                                    n => n.Value).ToList();
                        }

                        catnode =
                           this._categoriesXml.SelectNodes("//CATEGORY[@name='" + catname +
                                                                 "']/WORKITEMTYPE/@name");
                        if (catnode != null)
                        {
                            // Non-default WORKITEMTYPE names are appended after the defaults in
                            // document order.
                            tmpLIst.AddRange(catnode.Cast<XmlNode>().Select(
                                    n => n.Value).ToList());
                        }

                        // Dictionary.Add throws ArgumentException when two categories share the
                        // same name attribute.
                        retCollection.Add(catname, tmpLIst);
                    }
                }

                return retCollection;
            }

            return null;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ProcessTemplate2012" /> class.
        /// </summary>
        public ProcessTemplate2012()
        {
        }

        /// <summary>
        ///     The load queries from project.
        /// </summary>
        private void LoadQueriesFromProject()
        {
            // Query loading is only possible from a live project; folder and collection sources
            // fill Queries through LoadQueriesDefinationWorkItemsXml instead.
            if (_project == null)
            {
                return;
            }

            XDocument queryDocument;
            // If the hierarchy XML was already built, the method returns without rebuilding it or
            // adding another root QueryInfo.
            if (QueryHierarchyXml != null)
            {
                queryDocument = QueryHierarchyXml;
                return;
            }

            QueryHierarchy queryHierarchy = this._project.QueryHierarchy;
            // The root name is read before Refresh so the root QueryInfo carries the name shown
            // before the server reload.
            string oldname = this._project.QueryHierarchy.Name;
            // Refresh reloads the hierarchy from the server, so queries changed since the project
            // was opened are included.
            queryHierarchy.Refresh();

            var queryFolder = queryHierarchy;
            queryDocument = new XDocument();
            var rootNode = new XElement("project");

            // This QueryInfo stands for the top-level folder and collects every first-level query
            // and subfolder during the recursive walk.
            var query = new QueryInfo(string.Empty, oldname, QueryDefination.Folder, string.Empty, null);
            queryDocument.Add(rootNode);

            // The empty project element is passed as parent, so the root folder's name is written
            // onto it rather than onto a nested folder element.
            queryDocument = this.LoadQueries(queryFolder, rootNode, queryDocument, query);

            // The built tree is cached here; this is what the early return above checks on later
            // calls.
            this.QueryHierarchyXml = queryDocument;
            // Only the root QueryInfo is added; nested queries are reached through its Queries
            // list.
            Queries.Add(query);
        }

        /// <summary>
        ///     The load queries.
        /// </summary>
        /// <param name="queryFolder">The query folder.</param>
        /// <param name="parentNode">The parent node.</param>
        /// <param name="queryDocument">The query document.</param>
        /// <param name="queryParentFolder">The Query Parent Folder.</param>
        /// <returns>The Query Document.</returns>
        private XDocument LoadQueries(QueryFolder queryFolder, XElement parentNode, XDocument queryDocument, QueryInfo queryParentFolder)
        {
            // For the root folder this returns the project element itself; for nested folders it
            // returns a new folder element that children are attached under.
            XElement node = this.CreateQueryItemNode(queryFolder, parentNode, queryDocument, queryParentFolder);

            // The loop walks the folder's direct children in the order the client library
            // enumerates them.
            foreach (QueryItem query in queryFolder)
            {
                if (query is QueryFolder)
                {
                    // Subfolders get a QueryInfo keyed by Path, which CreateQueryItemNode later
                    // compares so the folder does not list itself among its own children.
                    var queryInfo = new QueryInfo(string.Empty, query.Name, QueryDefination.Folder, string.Empty, null);
                    queryInfo.QueryHierarchy = query.Path;
                    // Contains relies on QueryInfo equality, so an equal entry already present is
                    // not added twice.
                    if (!queryParentFolder.Queries.Contains(queryInfo))
                    {
                        queryParentFolder.Queries.Add(queryInfo);
                    }

                    // Recursion passes the new folder's QueryInfo, so queries found deeper are
                    // attached to their own folder and not to the root.
                    this.LoadQueries((QueryFolder)query, node, queryDocument, queryInfo);
                }
                else
                {
                    // The returned element is ignored because query definitions are leaves with no
                    // children.
                    this.CreateQueryItemNode(query, node, queryDocument, queryParentFolder);
                }
            }

            // The same document instance is returned at every level; elements are added in place.
            return queryDocument;
        }

        /// <summary>
        ///     The create query item node.
        /// </summary>
        /// <param name="query">
        ///     The query.
        /// </param>
        /// <param name="parentNode">
        ///     The parent node.
        /// </param>
        /// <param name="queryDocument">The query document.</param>
        /// <param name="parentFolder">The parent folder.</param>
        /// <returns>The Query Item Node.</returns>
        private XElement CreateQueryItemNode(QueryItem query, XElement parentNode, XDocument queryDocument, QueryInfo parentFolder)
        {
            XElement node = null;
            // Definitions become query elements with their text as content; any other item is
            // treated as a folder.
            if (query is QueryDefinition)
            {
                var queryNode = query as QueryDefinition;
                node = new XElement("query");

                node.Add(new XAttribute("name", queryNode.Name), new XAttribute("id", queryNode.Id),
                    new XAttribute("type", queryNode.QueryType));

                // The query text is read as stored on the server, with the literal project name
                // inside.
                string queryText = queryNode.QueryText;
                if (_project != null)
                {
                    // The project name after an opening quote is swapped for a placeholder so the
                    // text can be used with another project. For project Alpha,
                    // "[System.TeamProject] = 'Alpha'" becomes "[System.TeamProject] =
                    // '$$PROJECTNAME$$'".
                    queryText = queryText.Replace("'" + _project.Name, "'$$PROJECTNAME$$");
                }

                // The element stores the placeholder version, matching the text given to QueryInfo
                // on the next line.
                node.SetValue(queryText);
                // The third argument is the query Id as a string, unlike folders, which pass
                // QueryDefination.Folder there.
                var queryInfo = new QueryInfo(queryText, queryNode.Name, queryNode.Id.ToString(), queryNode.Path, queryNode.QueryType.ToString());

                // Equal entries are skipped based on QueryInfo's equality.
                if (!parentFolder.Queries.Contains(queryInfo))
                {
                    parentFolder.Queries.Add(queryInfo);
                }
            }
            else
            {
                // for the first folder, add the name attribute
                if (parentNode.Parent == null && !parentNode.HasAttributes)
                {
                    // Only the first folder handled reaches this branch, because afterwards the
                    // root element has a name attribute. The root folder is thus merged into the
                    // project element and registered nowhere.
                    parentNode.Add(new XAttribute("name", query.Name));
                    return parentNode;
                }

                // Nested folders get their own element; LoadQueries then attaches their children
                // under it.
                node = new XElement("folder");
                node.Add(new XAttribute("name", query.Name));
                var queryinfo = new QueryInfo(string.Empty, query.Name, QueryDefination.Folder, string.Empty, null);
                queryinfo.QueryHierarchy = query.Path;

                // When called from LoadQueries with the folder's own QueryInfo, the paths match
                // and the folder is not added to itself; the comparison ignores case.
                if (!string.Equals(parentFolder.QueryHierarchy, queryinfo.QueryHierarchy, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!parentFolder.Queries.Contains(queryinfo))
                    {
                        parentFolder.Queries.Add(queryinfo);
                    }
                }
            }

            // Both query and folder elements are attached to the parent here, after their
            // attributes and content are set.
            parentNode.Add(node);
            return node;
        }

        /// <summary>
        ///     The get queries.
        /// </summary>
        public override void GetQueries()
        {
            // The lock is on the instance, the same object GetWorkItemDefinitions locks. Monitor
            // locks are reentrant, so the call from inside that method does not block.
            lock (this)
            {
                // Any existing query list counts as loaded, including one filled from a template
                // folder or collection.
                if (Queries != null && Queries.Count > 0)
                {
                    return;
                }

                // Without a project nothing is loaded here, and Queries stays as it was.
                if (_project != null)
                {
                    LoadQueriesFromProject();
                }
            }
        }

        /// <summary>
        /// Gets the work item definitions.
        /// </summary>
        /// <returns>List<WorkItemDefinition>.</returns>
        public override List<WorkItemDefinition> GetWorkItemDefinitions()
        {
            // The lock makes concurrent callers wait while the first one loads and then share its
            // cached result.
            lock (this)
            {
                // The cache is only reset to null by code outside this method, so the sources
                // below are read at most once per instance unless that happens.
                if (_workItemDefinitions != null)
                {
                    return this._workItemDefinitions;
                }

                FileInfo xmlFile;
                // Project source wins over a folder path when both are present.
                if (_project != null)
                {
                    LoadWorkItemDefinitionsFromProject();
                }
                else if (_processTemplatePath != null)
                {
                    // The folder path sets _processTemplateFolder and Namespace as a side effect
                    // before the work items file is parsed.
                    FileInfo workItemWorkItemsXmlFile = LoadWorkItemXmlFromProcessTemplateFolder();
                    LoadWorkItemDefinitionsFromWorkItemsXml(workItemWorkItemsXmlFile);
                }

                  // Project is not passed so asking for team collection information user
                else if (_projectCollection == null)
                  {
                    // This branch runs only when there is no project, no path and no collection.
                    // It opens the collection picker, which may leave _projectCollection null on
                    // cancel or an invalid user.
                    SelectProjectCollection();
                  }

                // This runs for every source. It returns null without a collection and may show
                // the template dialog when no template name is known.
                xmlFile = LoadWorkItemXmlProjectCollection();

                // Definitions from the collection template replace any loaded above when a
                // collection is set.
                if (_projectCollection != null)
                {
                    LoadWorkItemDefinitionsFromWorkItemsXml(xmlFile);
                }

                // Queries are replaced here for every source. The call that follows rebuilds them
                // from the project when this list comes back empty.
                this.Queries = this.LoadQueriesDefinationWorkItemsXml(xmlFile);
                // For a project source with no queries from the XML, this loads them from the
                // server hierarchy.
                GetQueries();

                return this._workItemDefinitions;
            }
        }

        /// <summary>
        ///     The select project collection.
        /// </summary>
        protected override void SelectProjectCollection()
        {
            // NoProject mode lets the user pick only a collection, and false disables multiple
            // selection.
            TeamProjectPicker tpp = new TeamProjectPicker(TeamProjectPickerMode.NoProject, false);
            DialogResult result = tpp.ShowDialog();

            // Cancelling leaves _projectCollection unchanged, which is null on the path from
            // GetWorkItemDefinitions.
            if (result == DialogResult.Cancel)
            {
                return;
            }

            if (tpp.SelectedTeamProjectCollection != null)
            {
                // UniqueName is the signed-in identity's account name; an empty one ends the
                // selection without connecting.
                string name = tpp.SelectedTeamProjectCollection.AuthorizedIdentity.UniqueName;

                if (string.IsNullOrEmpty(name))
                {
                    return;
                }

                // IsValidUser decides whether the identity may proceed; a rejected user leaves no
                // collection connection.
                if (!this.IsValidUser(name))
                {
                    return;
                }
            }

            // A new connection is created from the picker's URI and credentials, so the user is
            // not prompted again for the same collection.
            this._projectCollection = new TfsTeamProjectCollection(tpp.SelectedTeamProjectCollection.Uri, tpp.SelectedTeamProjectCollection.Credentials);
            // The server version is derived from the build service, which is why this follows the
            // connection.
            this.SetTfsServerVersion();
        }

        /// <summary>
        ///     Sets the tfs server version.
        /// </summary>
        private void SetTfsServerVersion()
        {
            try
            {
                // BuildServerVersion is used to tell server releases apart. V1 maps to TFS2005, V2
                // to TFS2008, V3 to VSTS2010 and V4 to TFS2012.
                switch (this._projectCollection.GetService<Microsoft.TeamFoundation.Build.Client.IBuildServer>().BuildServerVersion)
                {
                    case Microsoft.TeamFoundation.Build.Client.BuildServerVersion.V1:
                        this.TfsServerVersion = TeamProject.TfsServerVersions.TFS2005;
                        break;
                    case Microsoft.TeamFoundation.Build.Client.BuildServerVersion.V2:
                        this.TfsServerVersion = TeamProject.TfsServerVersions.TFS2008;
                        break;
                    case Microsoft.TeamFoundation.Build.Client.BuildServerVersion.V3:
                        this.TfsServerVersion = TeamProject.TfsServerVersions.VSTS2010;
                        break;
                    case Microsoft.TeamFoundation.Build.Client.BuildServerVersion.V4:
                        this.TfsServerVersion = TeamProject.TfsServerVersions.TFS2012;
                        break;
                    // Any unrecognised newer build version is treated as TFS2012.
                    default:
                        this.TfsServerVersion = TeamProject.TfsServerVersions.TFS2012;
                        break;
                }
            }
            catch (Exception e)
            {
                // On failure, such as an unavailable build service, the error is logged and
                // TfsServerVersion keeps its previous value.
                LoggingHelper.LogException(this.GetType(), e);
                return;
            }
            catch
            {
                // The parameterless catch only receives exceptions not derived from Exception;
                // these are dropped without logging.
                return;
            }
        }

        /// <summary>
        ///     The load work item definitions from work items xml.
        /// </summary>
        /// <param name="workItemsxmlfile">
        ///     The work items xml file.
        /// </param>
        protected override void LoadWorkItemDefinitionsFromWorkItemsXml(FileInfo workItemsxmlfile)
        {
            // The base call is expected to parse the work items file into
            // WorkItemTrackingXmlDocument; every check below depends on that document.
            base.LoadWorkItemTracking(workItemsxmlfile);

            // When the file could not be read, _workItemDefinitions and _categoriesXml are left
            // untouched.
            if (this.WorkItemTrackingXmlDocument == null)
            {
                return;
            }

            XmlElement root = this.WorkItemTrackingXmlDocument.DocumentElement;
            if (root == null)
            {
                return;
            }

            // The path starts with //, so it finds WORKITEMTYPES anywhere in the document and not
            // only under the root.
            XmlNodeList nodelist = root.SelectNodes("//WORKITEMTYPES/WORKITEMTYPE");

            if (nodelist == null)
            {
                return;
            }

            // A fresh list replaces any earlier definitions only once the XML has been read.
            this._workItemDefinitions = new List<WorkItemDefinition>();
            foreach (XmlNode node in nodelist)
            {
                if (node.Attributes != null)
                {
                    // Each WORKITEMTYPE entry names its definition file through the fileName
                    // attribute.
                    string filename = node.Attributes["fileName"].Value;
                    // The file name is resolved against ProjectPath, so that property must point
                    // at the unzipped or local template root.
                    string path = Path.Combine(ProjectPath, filename);
                    try
                    {
                        XmlDocument xd = new XmlDocument();
                        // Load parses the whole file; a malformed file raises XmlException, while
                        // a missing file raises a different exception that is not caught here.
                        xd.Load(path);

                        this._workItemDefinitions.Add(new WorkItemDefinition() 
                        {  DefinationXml = xd });
                    }
                    catch (XmlException exp)
                    {
                        // The XML error is wrapped with the failing file path, and the original is
                        // kept as inner exception.
                        throw new InvalidProcessTemplateException(
                            "Invalid Process Tempalte definition, error in loading WorkItem definition file " +
                            Environment.NewLine + path + Environment.NewLine + Environment.NewLine + exp.Message, exp);
                    }
                }
            }

            // Without a directory there is nowhere to find categories.xml, so _categoriesXml is
            // left unchanged.
            if (workItemsxmlfile.Directory == null)
            {
                return;
            }

            // categories.xml is expected next to the work items file. A missing file throws from
            // Load after the definitions are already stored.
            var catFilePath = workItemsxmlfile.Directory.FullName + "/categories.xml";
            this._categoriesXml = new XmlDocument();
            this._categoriesXml.Load(catFilePath);
        }

        /// <summary>
        ///     The load work item xml from process template folder.
        /// </summary>
        /// <returns>
        /// The FileInfo.
        /// </returns>
        protected override FileInfo LoadWorkItemXmlFromProcessTemplateFolder()
        {
            // The same path is used as template folder and Namespace, so later query lookups
            // search under it.
            var dirRootInfo = new DirectoryInfo(this._processTemplatePath);
            this._processTemplateFolder = this._processTemplatePath;
            Namespace = this._processTemplatePath;
            FileInfo workItemWorkItemsXmlFile;
            // TfsHepler.GetDirectory fills the out parameter with the work items file located
            // under the template root.
            TfsHepler.GetDirectory(dirRootInfo, out workItemWorkItemsXmlFile);
            return workItemWorkItemsXmlFile;
        }

        /// <summary>
        ///     The load queries from work item xml.
        /// </summary>
        /// <returns>
        /// The DirectoryInfo.
        /// </returns>
        protected override DirectoryInfo LoadQueryXmlFromProcessTemplateFolder()
        {
            // The folder is set only by LoadWorkItemXmlFromProcessTemplateFolder or the collection
            // download, so this returns null until one of them has run.
            if (this._processTemplateFolder == null)
            {
                return null;
            }

            var dirRootInfo = new DirectoryInfo(this._processTemplateFolder);
            Namespace = this._processTemplateFolder;

            DirectoryInfo queryDirectory;
            // The out parameter receives the queries directory found under the template folder.
            TfsHepler.GetQueryDirectory(dirRootInfo, out queryDirectory);
            return queryDirectory;
        }

        /// <summary>
        ///     The load work item xml project collection. This method will copy the work item definitions from the remote server to
        ///     a local folder
        /// </summary>
        /// <returns>
        ///     The File info
        /// </returns>
        protected override FileInfo LoadWorkItemXmlProjectCollection()
        {
            // Without a collection this returns null, which GetWorkItemDefinitions passes on to
            // LoadQueriesDefinationWorkItemsXml.
            if (this._projectCollection == null)
            {
                return null;
            }

            // EnsureAuthenticated may prompt for credentials before any service call.
            this._projectCollection.EnsureAuthenticated();
            IProcessTemplates processTemplate = this._projectCollection.GetService<IProcessTemplates>();
            TemplateHeader header;

            // The base property may hold a control from another version, so the as cast yields
            // null in that case.
            var processTemplateLibraryUc = ProcessTemplateLibraryUc as ProcessTemplateLibrary2012UC;
            // A known template name, or a selection already made in an existing dialog control,
            // skips the dialog.
            if (!string.IsNullOrEmpty(this.ProcesstemplateName) || (processTemplateLibraryUc != null && processTemplateLibraryUc.SelectedTemplate != null))
            {
                // An explicit ProcesstemplateName wins; the control's selection is used only when
                // no name is set.
                if (string.IsNullOrEmpty(this.ProcesstemplateName) && processTemplateLibraryUc != null && processTemplateLibraryUc.SelectedTemplate != null)
                {
                    this.ProcesstemplateName = processTemplateLibraryUc.SelectedTemplate.Name;
                }

                // Headers are matched by exact, case-sensitive name. No match leaves header null
                // and the method returns null below.
                header = processTemplate.TemplateHeaders().FirstOrDefault(th => th.Name == this.ProcesstemplateName);
            }
            else
            {
                // No template is known, so a modal form hosting the library control lets the user
                // choose one from this collection.
                var formProcessTemplateLibraryForm = new Form();
                ProcessTemplateLibraryUc = new ProcessTemplateLibrary2012UC { Dock = DockStyle.Fill };
                processTemplateLibraryUc = ProcessTemplateLibraryUc as ProcessTemplateLibrary2012UC;

                formProcessTemplateLibraryForm.Controls.Add(processTemplateLibraryUc);
                processTemplateLibraryUc.ProjectCollection = this._projectCollection;
                formProcessTemplateLibraryForm.StartPosition = FormStartPosition.CenterParent;
                formProcessTemplateLibraryForm.Text = this._projectCollection.Name;
                formProcessTemplateLibraryForm.Height = 300;
                formProcessTemplateLibraryForm.Width = 530;

                // Cancel returns null; the control stays assigned to ProcessTemplateLibraryUc, so
                // a later call may reuse its selection.
                DialogResult r = formProcessTemplateLibraryForm.ShowDialog();
                if (r == DialogResult.Cancel)
                {
                    return null;
                }

                // The name is stored so later calls go straight to the header lookup without
                // showing the dialog.
                header = processTemplateLibraryUc.SelectedTemplate;
                this.ProcesstemplateName = processTemplateLibraryUc.SelectedTemplate.Name;
            }

            if (header != null)
            {
                string name = header.Name;

                // Namespace is the collection URI followed by a slash and the template name,
                // keeping templates from different collections apart.
                this.Namespace = this._projectCollection.Uri.AbsoluteUri + "/" + name;
                // The template is downloaded by index, so the name is first turned into its
                // server-side index.
                int index = processTemplate.GetTemplateIndex(name);
                // The template data comes as a zip archive; UnZip extracts it to a folder and
                // returns null on failure.
                var tempFolder = ZipUtility.UnZip(processTemplate.GetTemplateData(index), null);

                if (tempFolder == null)
                {
                    return null;
                }

                // This folder is what LoadQueryXmlFromProcessTemplateFolder searches later.
                this._processTemplateFolder = tempFolder.FullName;
                // The located work items file is kept in a field as well as returned.
                TfsHepler.GetDirectory(tempFolder, out this._WorkItemXmlFolder);

                 return this._WorkItemXmlFolder;
            }

            return null;
        }
        
        /// <summary>
        /// Serializes the specified object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="ns">The ns.</param>
        /// <returns>The StringWriter.</returns>
        public static StringWriter Serialize(object obj, XmlSerializerNamespaces ns)
        {
            // The serializer is built from the runtime type, so derived objects are serialized
            // with their own members.
            var serializer = new XmlSerializer(obj.GetType());
            var stringWriter = new StringWriter();
            // Passing ns controls which namespace prefixes appear in the output.
            serializer.Serialize(stringWriter, obj, ns);
            // The writer is returned unclosed, so the caller reads it with ToString and owns
            // disposing it.
            return stringWriter;
        }

        /// <summary>
        /// Gets the field reflection values.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="fieldItem">The field item.</param>
        /// <returns>The Get Field Reflection Values.</returns>
        public object GetFieldReflectionValues(string fieldName, FieldDefinition fieldItem)
        {
            // The start counter is paired with both LogOperationEnd calls below, so timing is
            // logged on success and on failure.
            long methodExecutionStartCounter = LoggingHelper.LogOperationStart(this.GetType(), "GetFieldReflectionValues Method");
            try
            {
                // The getter cache is created on first use and kept for the instance's lifetime.
                if (this._methodInfos == null)
                {
                    this._methodInfos = new Dictionary<string, System.Reflection.MethodInfo>();
                }

                // Keys are property names as given, so different casing produces a separate
                // lookup.
                bool containsKey = this._methodInfos.ContainsKey(fieldName);
                System.Reflection.MethodInfo mi = null;
                object objRet = null;
                if (containsKey)
                {
                    mi = this._methodInfos[fieldName];
                }
                else
                {
                    if (this._fieldDefinitionType == null)
                    {
                        this._fieldDefinitionType = typeof(FieldDefinition);
                    }

                    // NonPublic is included, so internal or private properties of FieldDefinition
                    // can be read too.
                    var pi = this._fieldDefinitionType.GetProperty(fieldName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                    if (pi != null)
                    {
                        // Passing true to GetGetMethod returns a non-public getter as well.
                        mi = pi.GetGetMethod(true);
                        // Only found properties are cached; an unknown name is looked up again on
                        // every call and yields null.
                        this._methodInfos.Add(fieldName, mi);
                    }
                }

                // A property without a getter leaves mi null, and the result is null.
                if (mi != null)
                {
                    // The getter is invoked on fieldItem. For example, asking for ReferenceName
                    // returns that field's reference name as an object.
                    objRet = mi.Invoke(fieldItem, null);
                }

                LoggingHelper.LogOperationEnd(this.GetType(), methodExecutionStartCounter, "GetFieldReflectionValues Method");
                return objRet;
            }
            catch (Exception exc)
            {
                // Errors, including those thrown inside the getter, are logged and turned into a
                // null result.
                LoggingHelper.LogException(this.GetType(), exc);
            }

            LoggingHelper.LogOperationEnd(this.GetType(), methodExecutionStartCounter, "GetFieldReflectionValues Method");
            return null;
        }

        /// <summary>
        /// The load work item definitions from project.
        /// </summary>
        protected override void LoadWorkItemDefinitionsFromProject()
        {
            // A configuration flag chooses between per-type processing and plain XML export of
            // each type.
            if (ResourceReaderUtility.ReadBooleanFromConfiguration(ConfigurationValues.UseNewEngine))
            {
                long methodExecutionStartCounter = LoggingHelper.LogOperationStart(this.GetType(), "LoadWorkItemDefinitionsFromProject()");
                try
                {
                    // The list is cleared first, so on a failure it holds only the types processed
                    // before the error.
                    this._workItemDefinitions = new List<WorkItemDefinition>();
                    XmlDocument remoteCategoryItem = null;

                    // Including list of changed By field to the trees
                    List<string> changedBYFieldDisplayNames = null;
                    // Category export failures are only logged, leaving both values null so type
                    // processing still runs.
                    try
                    {
                        remoteCategoryItem = this._project.Categories.Export();
                        // The changed-by field display names are derived from the category
                        // document and passed to each type's processing.
                        changedBYFieldDisplayNames = this.GetAllWorkItemsForChangedBy(remoteCategoryItem);
                    }
                    catch (Exception exceptionLoading)
                    {
                        LoggingHelper.LogException(typeof(ProcessTemplate2012), exceptionLoading);
                    }

                    // OfType filters the collection to WorkItemType instances and lets LINQ
                    // enumerate it.
                    var workItemTypeCollection = this._project.WorkItemTypes.OfType<WorkItemType>();
                    List<object> names = null;
                    AllowedValuesCollection values = null;
                    foreach (var workItemType in workItemTypeCollection)
                    {
                        // names is threaded through the loop by return value and values by ref, so
                        // each type can build on state from the ones before it.
                        names = this.ProcessWorkItemDefinition(workItemType, names, changedBYFieldDisplayNames, ref values);
                    }

                    // This is assigned only after all types are processed; if the export failed,
                    // the category document becomes null.
                    this._categoriesXml = remoteCategoryItem;
                }
                catch (Exception exc)
                {
                    // Any failure in the engine path is logged and the method still returns
                    // normally with what was loaded.
                    LoggingHelper.LogException(this.GetType(), exc);
                }
                catch
                {
                    // This catch receives only exceptions not derived from Exception; it logs a
                    // fixed message.
                    LoggingHelper.LogError(this.GetType(), "Exception raised in This method LoadWorkItemDefinitionsFromProject()");
                }

                LoggingHelper.LogOperationEnd(this.GetType(), methodExecutionStartCounter, "LoadWorkItemDefinitionsFromProject()");
                return;
            }

            // The plain path stores each type's exported definition XML unchanged.
            this._workItemDefinitions = new List<WorkItemDefinition>();

            foreach (WorkItemType wit in this._project.WorkItemTypes.OfType<WorkItemType>())
            {
                try
                {
                    // Null entries are skipped without adding anything.
                    if (wit == null)
                    {
                        continue;
                    }

                    // Export(true) includes global lists in the exported definition.
                    this._workItemDefinitions.Add(
                        new WorkItemDefinition() { DefinationXml = wit.Export(true) });
                }
                catch (Exception exc)
                {
                    // A type that fails to export is logged and skipped, so the list may be
                    // shorter than the project's type count.
                    LoggingHelper.LogException(typeof(TeamProject), exc);
                }
            }

            // This export is outside the loop's try, so a failure here propagates to the caller.
            this._categoriesXml = this._project.Categories.Export();
        }

        /// <summary>
        ///     The get feedback response workitem type.
        /// </summary>
        /// <returns>
        ///     The feedback response workitem type.
        /// </returns>
        public override string GetFeedbackResponseWorkitemType()
        {
            // Reloads from the project when there is one. With a folder or collection source the
            // regular definition loading is used instead.
            if (this._categoriesXml == null)
            {
                // The project reload bypasses the cache in GetWorkItemDefinitions and replaces
                // _workItemDefinitions as well.
                if (this._project != null)
                {
                    this.LoadWorkItemDefinitionsFromProject();
                }
                else
                {
                    this.GetWorkItemDefinitions();
                }
            }

            // If loading still left no category document, GetWorkitemTypeName receives null.
            return this.GetWorkitemTypeName(this._categoriesXml, microsoftFeedbackresponsecategory);
        }

        /// <summary>
        /// Gets the test case workitem type.
        /// </summary>
        /// <returns>
        /// The Test Case Work Item Type.
        /// </returns>
        public override string GetTestCaseWorkitemType()
        {
            // The lazy load here follows the same rules as for the feedback response type.
            if (this._categoriesXml == null)
            {
                if (this._project != null)
                {
                    this.LoadWorkItemDefinitionsFromProject();
                }
                else
                {
                    this.GetWorkItemDefinitions();
                }
            }

            // The reference name of the test case category selects which type name is returned.
            return this.GetWorkitemTypeName(this._categoriesXml, microsoftTestcasecategory);
        }

        /// <summary>
        /// Gets the list work item type.
        /// </summary>
        /// <param name="categories">The categories.</param>
        /// <returns>The List Work Item Type.</returns>
        public override List<string> GetListWorkItemType(List<string> categories)
        {
            // The result keeps the input order and has one entry per requested category,
            // duplicates included.
            List<string> workItemCategories = new List<string>();

            if (this._categoriesXml == null)
            {
                if (this._project != null)
                {
                    this.LoadWorkItemDefinitionsFromProject();
                }
                else
                {
                    this.GetWorkItemDefinitions();
                }
            }

            // A null categories list throws here, after categories may already have been loaded.
            foreach (string header in categories)
            {
                workItemCategories.Add(this.GetWorkitemTypeName(this._categoriesXml, header));
            }

            // An empty input gives an empty list, though the loading above still runs.
            return workItemCategories;
        }

        /// <summary>
        /// Shows the only project collection form.
        /// </summary>
        /// <returns>The Project Collection Form.</returns>
        public override string ShowOnlyProjectCollectionForm()
        {
            // Any failure, including picker errors, yields an empty string.
            try
            {
                // The picker offers collections only, as in SelectProjectCollection, but nothing
                // is stored on the instance.
                TeamProjectPicker tpp = new TeamProjectPicker(TeamProjectPickerMode.NoProject, false);
                DialogResult result = tpp.ShowDialog();

                if (result == DialogResult.Cancel)
                {
                    return string.Empty;
                }

                if (tpp.SelectedTeamProjectCollection != null)
                {
                    // The returned value is the signed-in identity's unique name, not the
                    // collection name or URI.
                    string name = tpp.SelectedTeamProjectCollection.AuthorizedIdentity.UniqueName;

                    if (!string.IsNullOrEmpty(name))
                    {
                        return name;
                    }
                }
            }
            catch
            {
                //Exception is deliberately absorbed
            }

            // Cancel, no selection and an empty identity all end here with an empty string.
            return string.Empty;
        }

        /// <summary>
        /// Loads the process template.
        /// </summary>
        /// <returns><c>true</c> if a process template is selected, <c>false</c> otherwise.</returns>
        public override bool LoadProcessTemplate()
        {
            // The picker opens only when no collection exists; a cancelled picker makes
            // SelectProcessTemplate return false.
            if (this._projectCollection == null)
            {
                this.SelectProjectCollection();
            }

            return this.SelectProcessTemplate();
        }

        /// <summary>
        /// Gets the name of the field by reference.
        /// </summary>
        /// <param name="workItemTypeName">Name of the work item type.</param>
        /// <param name="fieldReferenceName">Name of the field reference.</param>
        /// <returns>The Field Name by Reference.</returns>
        public override string GetFieldNameByReference(string workItemTypeName, string fieldReferenceName)
        {
            // Lookup needs a live project with at least one work item type; otherwise the result
            // is an empty string.
            if (this._project == null || this._project.WorkItemTypes == null || this._project.WorkItemTypes.Count == 0)
            {
                return string.Empty;
            }

            // A blank or whitespace type name falls back to the project's first type. The name
            // must not be null, because Trim is called on it.
            WorkItemType workItemTypeObject = string.IsNullOrEmpty(workItemTypeName.Trim()) ? this._project.WorkItemTypes[0] : this._project.WorkItemTypes[workItemTypeName.Trim()];

            if (workItemTypeObject == null)
            {
                return string.Empty;
            }

            // Only the stored reference name is lowercased, so fieldReferenceName must already be
            // lowercase to match.
            FieldDefinition field = workItemTypeObject.FieldDefinitions.Cast<FieldDefinition>().FirstOrDefault(fd => fd.ReferenceName.ToLower() == fieldReferenceName);
            if (field == null)
            {
                return string.Empty;
            }

            // The display name is returned; for example, a field with reference name system.title
            // returns its Name.
            return field.Name;
        }

        /// <summary>
        /// Selects the process template.
        /// </summary>
        /// <returns>The bool Select Process Template.</returns>
        private bool SelectProcessTemplate()
        {
            // Without a collection no template can be chosen, and false is returned.
            if (this._projectCollection == null)
            {
                return false;
            }

            // EnsureAuthenticated may prompt for credentials before the dialog lists the
            // collection's templates.
            this._projectCollection.EnsureAuthenticated();
            this._projectCollection.GetService<IProcessTemplates>();

            // When a template name is already set, it is accepted without checking that it exists
            // on the server.
            if (string.IsNullOrEmpty(this.ProcesstemplateName))
            {
                var formProcessTemplateLibraryForm = new Form();
                ProcessTemplateLibraryUc = new ProcessTemplateLibrary2012UC { Dock = DockStyle.Fill };
                var processTemplateLibraryUc = ProcessTemplateLibraryUc as ProcessTemplateLibrary2012UC;
                formProcessTemplateLibraryForm.Controls.Add(processTemplateLibraryUc);
                processTemplateLibraryUc.ProjectCollection = this._projectCollection;
                formProcessTemplateLibraryForm.StartPosition = FormStartPosition.CenterParent;
                formProcessTemplateLibraryForm.Text = this._projectCollection.Name;
                formProcessTemplateLibraryForm.Height = 300;
                formProcessTemplateLibraryForm.Width = 530;

                // The dialog is modal, and the selection is read from the control after it closes.
                DialogResult r = formProcessTemplateLibraryForm.ShowDialog();
                // The telemetry counter starts after the dialog closes, so the user's time in the
                // dialog is not measured.
                long methodExecutionStartCounter = LoggingHelper.TelemeteryLogOperationStart();
                // On cancel the counter is not closed and ProcesstemplateName stays empty, so a
                // later call shows the dialog again.
                if (r == DialogResult.Cancel)
                {
                    return false;
                }

                // LoadProcessTemplateEnd receives the counter started above, so the time recorded
                // covers the work after the dialog closed.
                this.LoadProcessTemplateEnd(methodExecutionStartCounter);
                // The chosen name is stored so LoadWorkItemXmlProjectCollection can download this
                // template without asking again.
                this.ProcesstemplateName = processTemplateLibraryUc.SelectedTemplate.Name;
            }

            return true;
        }
    }
}
