/*
 * Base for loading a work-item tracking process template and answering questions about it.
 * Subclasses supply definitions, queries, categories and field names through abstract members,
 * while this class caches results behind lazy properties and filters hidden types out. Query
 * definitions come from a work items XML file. LoadWorkItemTracking must run first, since it loads
 * the document and sets ProjectPath, against which each query file is resolved. Folders are parsed
 * recursively, each query is classed as List, Tree or OneHop from its WIQL text, and most failures
 * are logged or swallowed, leaving empty or partial results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using EVLENO.Utility;

namespace SmartOffice.TFSLibrary
{
    public abstract class ProcessTemplate
    {
        /// <summary>
        /// Set only by the Uri-based constructors; the other constructors leave it null.
        /// </summary>
        private readonly Uri _projectCollectionUri;
        private string _processtemplateName;

        /// <summary>
        /// Root that query file names are combined with; LoadWorkItemTracking sets it to the parent
        /// of the folder holding the work items XML.
        /// </summary>
        protected string ProjectPath;
        private List<string> _hiddenWorkItemTypes;
        public List<string> HiddenWorkItemTypes
        {
            get
            {
                // A null result is not cached, so with the base LoadHiddenWorkItemTypes, which
                // returns null, every read calls the loader again.
                if(_hiddenWorkItemTypes == null)
                {
                    _hiddenWorkItemTypes = LoadHiddenWorkItemTypes();
                }
                return _hiddenWorkItemTypes;
            }
        }
        /// <summary>
        /// Returning null means no type is hidden; VisibleWorkItemDefinitions then returns the full
        /// list.
        /// </summary>
        public virtual List<string> LoadHiddenWorkItemTypes()
        {
            return null;
        }
        private int _allowedValuesCount;
        protected XmlDocument WorkItemTrackingXmlDocument;
        protected string _processTemplatePath;
        protected FileInfo _WorkItemXmlFolder;
        protected string _processTemplateFolder;
        public abstract Dictionary<string, List<string>> GetCategoryVersusWiTypesCollection();
        public abstract List<string> GetListWorkItemType(List<string> categories);
        private List<QueryInfo> _queries;
        protected List<WorkItemDefinition> _workItemDefinitions;
        public abstract List<WorkItemDefinition> GetWorkItemDefinitions();
        public abstract void GetQueries();
        public abstract string GetFeedbackResponseWorkitemType();
        public abstract string GetTestCaseWorkitemType();
        private const string RefName = "refname";
        private const string Name = "name";
        private const string CodeReviewRequestCategory = "Microsoft.CodeReviewRequestCategory";
        private const string CodeReviewResponseCategory = "Microsoft.CodeReviewResponseCategory";
        protected abstract void SelectProjectCollection();
        protected abstract void LoadWorkItemDefinitionsFromWorkItemsXml(FileInfo workItemsxmlfile);
        protected abstract FileInfo LoadWorkItemXmlFromProcessTemplateFolder();
        protected abstract DirectoryInfo LoadQueryXmlFromProcessTemplateFolder();
        
        protected abstract FileInfo LoadWorkItemXmlProjectCollection();
        protected abstract void LoadWorkItemDefinitionsFromProject();
        public abstract string ShowOnlyProjectCollectionForm();

		/// <summary>
		/// Handlers decide whether a user name is licensed; IsValidUser consults them.
		/// </summary>
		public delegate bool LicenseValidation(string userName);
		public event LicenseValidation ValidLicense;

        protected int AllowedValuesCount
        {
            get
            {
                // Zero marks the value as not yet read, so a configured 0 is re-read from
                // configuration on every access; a missing value falls back to 30 and is cached.
                if (_allowedValuesCount == 0)
                {
                    var allowedValuesCount = ResourceReaderUtility.ReadIntegerFromConfiguration(ConfigurationValues.GetLocalContextMenuPageSize);
                    return (int)(_allowedValuesCount = allowedValuesCount.GetValueOrDefault(30));
                }
                return _allowedValuesCount;
            }
        }

	    protected virtual bool IsValidUser(string username)
	    {
			// Copying the event to a local keeps the null check and the call on the same delegate
			// even if handlers unsubscribe in between. With no handlers the answer is false; with
			// several, the multicast call returns the last handler's result.
			var validLicense = ValidLicense;
			return validLicense != null && validLicense(username);
	    }

	    public List<WorkItemDefinition> WorkItemDefinitions
        {
            get
            {
                // The return value of GetWorkItemDefinitions is ignored here, so an implementation
                // must assign _workItemDefinitions itself, or this property stays null and calls
                // it again on every read.
                if (_workItemDefinitions == null)
                {
                    GetWorkItemDefinitions();
                }
                return _workItemDefinitions;
            }
            set { _workItemDefinitions = value; }
        }

        public List<WorkItemDefinition> VisibleWorkItemDefinitions
        {
            get
            {
                // Drops definitions whose Name appears in the hidden list, using exact,
                // case-sensitive matching. A null definition list yields null; a null hidden list
                // yields every definition.
                var workItemDefinitions = WorkItemDefinitions;
                var hiddenWorkItemTypes = HiddenWorkItemTypes;
                if (WorkItemDefinitions == null)
                    return null;
                if (HiddenWorkItemTypes == null)
                    return WorkItemDefinitions;
                return workItemDefinitions.FindAll(wid=> !hiddenWorkItemTypes.Contains(wid.Name)).ToList();
            }
        }

        public string Namespace { get; protected set; }
        public readonly string[] RefrenceNamesToAvoidDefault = new[] { "system.iterationpath", "system.areapath", "system.state", "microsoft.vsts.tcm.automationstatus", "system.reason" };
        protected virtual ProcessTemplateLibraryUc ProcessTemplateLibraryUc { get; set; }

        protected ProcessTemplate(string processTemplatePath)
        {
            _processTemplatePath = processTemplatePath;
            Namespace = processTemplatePath;
        }

        protected ProcessTemplate(TeamProject project)
        { }
        protected ProcessTemplate(Uri projectCollectionUri, string processtemplateName)
        {
            _projectCollectionUri = projectCollectionUri;
            _processtemplateName = processtemplateName;
        }

        /// <summary>
        /// new Uri throws on a null or malformed address before the other constructor runs.
        /// </summary>
        protected ProcessTemplate(string projectCollectionUri, string processtemplateName)
            : this(new Uri(projectCollectionUri), processtemplateName)
        {
        }

        protected ProcessTemplate()
        { }
        #region public properties
        public XDocument QueryHierarchyXml { get; set; }
        public List<QueryInfo> Queries
        {
            // Never returns null: a missing list is replaced by an empty one, which is kept.
            get { return _queries ?? (_queries = new List<QueryInfo>()); }
            set { _queries = value; }
        }
        public string ProcesstemplateName
        {
            get { return _processtemplateName; }
            protected set { _processtemplateName = value; }
        }
        public Uri ProjectCollectionUri
        {
            get { return _projectCollectionUri; }
        }
        public XmlSchema XmlSchema { get; set; }
        public TeamProject.TfsServerVersions TfsServerVersion { get; protected set; }

        #endregion

        #region protected methods
        /// <summary>
        /// Resolves a category reference name to its default work-item type name in two lookups.
        /// The first takes the first name attribute in or under the matching CATEGORY; the
        /// CATEGORY's own attribute precedes its descendants' in document order, so that is the one
        /// taken. The second reads DEFAULTWORKITEMTYPE from the CATEGORY bearing that name. A miss,
        /// a null document or any exception returns an empty string.
        /// </summary>
        protected string GetWorkitemTypeName(XmlDocument categoriesXml, string categoryName)
        {
            try
            {
                if (categoriesXml != null)
                {
                    var defaultRequestSelectionWorkItem = categoriesXml.SelectSingleNode("//CATEGORY[@refname = '" + categoryName + "']//@name");
                    if (defaultRequestSelectionWorkItem == null)
                        return string.Empty;
                    var defaultWorkItemTypeNameNode = categoriesXml.SelectSingleNode("//CATEGORY[@name='" + defaultRequestSelectionWorkItem.Value + "']/DEFAULTWORKITEMTYPE/@name");
                    return defaultWorkItemTypeNameNode != null ? defaultWorkItemTypeNameNode.Value : string.Empty;
                }
            }
            catch
            {
            }
            return string.Empty;
        }
        #endregion
        #region public methods
        public void ExportProcessConfiguration(string collectionUrl, string projectName, string filePath)
        {
            // witadmin is looked for only in the IDE folder under Program Files (x86) at the fixed
            // path built here.
            var currDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\Microsoft Visual Studio 11.0\\Common7\\IDE\\";

            var startInfo = new ProcessStartInfo(currDirectory + "witadmin",
                "exportcommonprocessconfig /collection:" + QuoteArgument(collectionUrl) + " /p:" + QuoteArgument(projectName) + " /f:" + QuoteArgument(filePath))
            {
                UseShellExecute = false
            };
            // Blocks until witadmin exits; its exit code and output are not read. With
            // UseShellExecute false, Process.Start throws if the executable is missing.
            var pProcess = Process.Start(startInfo);
            if (pProcess != null) pProcess.WaitForExit();
        }

        /// <summary>
        /// Strips every double quote and wraps the rest in quotes, so each value stays one
        /// command-line argument: a"b c becomes "ab c", and null becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty) + "\"";
        }

        public virtual bool LoadProcessTemplate()
        {
            return false;
        }

        public virtual void LoadProcessTemplateEnd(long telemeteryOpId)
        {
            // Sends the detected template language as a string property when closing the telemetry
            // operation, then logs it. Any exception is swallowed, so telemetry never disturbs the
            // caller.
            try
            {
                var stringPropertyBag = new Dictionary<string, string>();
                var doublePropertyBag = new Dictionary<string, double>();

                var processTemplateLang = GetProcessTemplateLanguage();
                stringPropertyBag["ProcessTemplateLanguage"] = processTemplateLang;

                LoggingHelper.TelemeteryLogOperationEnd(telemeteryOpId, SmartWordOperations.LoadProcessTemplateFromServer, stringPropertyBag, doublePropertyBag);
                LoggingHelper.Log(GetType(), "Process Template Language " + processTemplateLang);
            }
// ReSharper disable once EmptyGeneralCatchClause
            catch { }
        }

        /// <summary>
        /// Takes the display name of system.title and matches it, ignoring case, against the
        /// localized titles. An empty field name returns Unknown's name; no match or any exception
        /// returns an empty string. Example: a server field named TITLE matches a list entry Title,
        /// which GetLanguages then maps to its enum value.
        /// </summary>
        public string GetProcessTemplateLanguage()
        {
            try
            {
                var fieldName = GetFieldNameByReference(string.Empty, "system.title");
                var titles = LanguagePack.GetList(MyField.Title);
                if (string.IsNullOrEmpty(fieldName))
                    return MyLanguages.Unknown.ToString();

                var title = titles.Find(ti => ti.ToLower() == fieldName.ToLower());

                if (title != null)
                    return GetLanguages(title).ToString();
            }
            catch (Exception) { }
            return string.Empty;
        }

		/// <summary>
		/// Returns the first enum value whose localized title equals serverTitle exactly, or
		/// Unknown when none does.
		/// </summary>
		private MyLanguages GetLanguages(string serverTitle)
		{
			MyLanguages lang = MyLanguages.Unknown;
			foreach (var processLang in Enum.GetValues(typeof(MyLanguages)))
			{
				if (serverTitle == LanguagePack.Instance[(MyLanguages)processLang, MyField.Title])
				{
					lang = (MyLanguages)processLang;
					break;
				}
			}
			return lang;
		}

        public abstract string GetFieldNameByReference(string empty, string fieldReferenceName);

        /// <summary>
        /// Collects the default work-item type names of the code review request and response
        /// categories. Only the root CATEGORIES element is namespace-qualified in the path; the
        /// CATEGORY children are matched without a namespace. A null document, or a CATEGORY
        /// lacking a refname attribute, throws; the exception is logged, the scan ends, and the
        /// names gathered so far are returned.
        /// </summary>
        protected List<string> GetAllWorkItemsForChangedBy(XmlDocument categoriesXml)
        {
            var result = new List<string>();
            try
            {
                const string xPath = "//cat:CATEGORIES/CATEGORY";
                var nsmgr = new XmlNamespaceManager(categoriesXml.NameTable);
                nsmgr.AddNamespace("cat", "http://schemas.microsoft.com/VisualStudio/2008/workitemtracking/categories");
                var documentElement = categoriesXml.DocumentElement;
                if (documentElement == null)
                    return result;
                var nodes = documentElement.SelectNodes(xPath, nsmgr);
                if (nodes == null)
                    return result;
                foreach (XmlNode node in nodes)
                {
                    if (node.Attributes == null)
                        continue;
                    var attribute = node.Attributes[RefName];
                    if (attribute.Value == CodeReviewRequestCategory || attribute.Value == CodeReviewResponseCategory)
                    {
                        // Categories without a DEFAULTWORKITEMTYPE name are skipped rather than
                        // added as empty.
                        var defaultWorkItemNode = node.SelectSingleNode("DEFAULTWORKITEMTYPE/@name");
                        if (defaultWorkItemNode == null)
                            continue;
                        var nameNode = defaultWorkItemNode.Value;
                        result.Add(nameNode);
                    }
                }
            }
            catch (Exception exc)
            {
                LoggingHelper.LogException(GetType(), exc);
            }
            // ReSharper disable once RedundantEmptyGeneralCatchClause
            catch
            {
                // ReSharper restore RedundantEmptyGeneralCatchClause

                /*ignore*/
            }
            return result;
        }

        /// <summary>
        /// Returns the cached Queries when non-empty; the list built below is returned but not
        /// stored in Queries. Otherwise the result is null if the document cannot be loaded, or the
        /// folders followed by the top-level queries.
        /// </summary>
        protected List<QueryInfo> LoadQueriesDefinationWorkItemsXml(FileInfo workItemsxmlfile)
        {
            if (Queries != null && Queries.Count > 0)
                return Queries;
            
            // Must run before the query parsers, because it sets ProjectPath, which every query
            // fileName is resolved against.
            LoadWorkItemTracking(workItemsxmlfile);
            if (WorkItemTrackingXmlDocument == null)
                return null;
            var documentElement = WorkItemTrackingXmlDocument.DocumentElement;
            if (documentElement == null)
                return null;

            var folderNodes = documentElement.SelectNodes("//QUERIES/QueryFolder");
            // Only QueryFolder elements directly under QUERIES are taken here; nested folders are
            // reached by the recursion in CreateFolderNodes.
            var queryInfoList = CreateFolderNodes(folderNodes);
            // The return value is ignored, so if a top-level query file fails to load, the queries
            // added before it stay in the list.
            CreateQueryNodes(queryInfoList, documentElement);
            return queryInfoList;
        }

        /// <summary>
        /// Builds one folder QueryInfo per node, adding its subfolders before its own queries. An
        /// empty folder element is dropped, as is any folder whose query parsing fails, together
        /// with its subfolders. A folder node without a name attribute throws out of this method.
        /// </summary>
        private List<QueryInfo> CreateFolderNodes(XmlNodeList folderNodes)
        {
            List<QueryInfo> queryList = new List<QueryInfo>();
            if(folderNodes == null)
                return queryList;
            foreach (XmlNode folderNode in folderNodes)
            {
                if (folderNode.Attributes == null)
                    continue;
                var nameAttribute = folderNode.Attributes[Name];
                var folderName = nameAttribute.Value;
                QueryInfo folder = new QueryInfo(string.Empty, folderName, QueryDefination.Folder, string.Empty, null);
                if (folderNode.HasChildNodes)
                {
                    const string xPath = "QueryFolder";
                    var childFolders = folderNode.SelectNodes(xPath);
                    if (childFolders != null && childFolders.Count > 0)
                    {
                        var subFolders = CreateFolderNodes(childFolders);
                        folder.Queries.AddRange(subFolders);
                    }
                    if (CreateQueryNodes(folderNode, folder))
                        queryList.Add(folder);
                }
            }
            return queryList;
        }

        /// <summary>
        /// Adds each Query that has a fileName attribute and whose file has a Wiql element under
        /// its root. The type is Tree when the WIQL mentions Recursive, OneHop when it mentions
        /// both System.LinkTypes.Hierarchy-Forward and System.Links.LinkType, otherwise List. An
        /// exception is logged and yields false, but queries already added stay in the folder.
        /// </summary>
        private bool CreateQueryNodes(XmlNode folderNode, QueryInfo folder)
        {
            try
            {
                const string queryxPath = "Query";
                var queryElements = folderNode.SelectNodes(queryxPath);
                if (queryElements == null)
                    return true;
                foreach (XmlNode queryElement in queryElements)
                {
                    if (queryElement.Attributes == null)
                        continue;
                    var fileNameAttribute = queryElement.Attributes["fileName"];
                    if (fileNameAttribute != null)
                    {
                        var queryFileName = fileNameAttribute.Value;

                        var nameAttribute = queryElement.Attributes[Name];
                        var queryName = nameAttribute.Value;

                        var queryDefWiQLNode = XDocument.Load(Path.Combine(ProjectPath, queryFileName)).Root.Element("Wiql");
                        if (queryDefWiQLNode != null)
                        {
                            var queryType = "List";
                            if (queryDefWiQLNode.Value.Contains("Recursive"))
                                queryType = "Tree";
                            else if (!queryDefWiQLNode.Value.Contains("Recursive") && queryDefWiQLNode.Value.Contains("System.LinkTypes.Hierarchy-Forward") &&
                                     queryDefWiQLNode.Value.Contains("System.Links.LinkType"))
                                queryType = "OneHop";
                            var queryInfo = new QueryInfo(queryDefWiQLNode.Value, queryName, QueryDefination.Query, queryType, null);
                            folder.Queries.Add(queryInfo);
                        }
                    }
                }
                return true;
            }
            catch (Exception exc)
            {
                LoggingHelper.LogException(GetType(), exc);
            }
            return false;
        }

        /// <summary>
        /// Same parsing as the folder overload, for Query elements directly under QUERIES,
        /// appending to the given list.
        /// </summary>
        private bool CreateQueryNodes(List<QueryInfo> queryInfos, XmlElement documentElement)
        {
            try
            {
                var queryElements = documentElement.SelectNodes("//QUERIES/Query");
                if (queryElements == null)
                    return true;
                foreach (XmlNode queryElement in queryElements)
                {
                    if (queryElement.Attributes == null)
                        continue;
                    var fileNameAttribute = queryElement.Attributes["fileName"];
                    if (fileNameAttribute != null)
                    {
                        var queryFileName = fileNameAttribute.Value;

                        var nameAttribute = queryElement.Attributes[Name];
                        var queryName = nameAttribute.Value;

                        var queryDefWiQLNode = XDocument.Load(Path.Combine(ProjectPath, queryFileName)).Root.Element("Wiql");
                        if (queryDefWiQLNode != null)
                        {
                            var queryType = "List";
                            if (queryDefWiQLNode.Value.Contains("Recursive"))
                                queryType = "Tree";
                            else if (!queryDefWiQLNode.Value.Contains("Recursive") && queryDefWiQLNode.Value.Contains("System.LinkTypes.Hierarchy-Forward") &&
                            queryDefWiQLNode.Value.Contains("System.Links.LinkType"))
                                queryType = "OneHop";                                                        
                            var queryInfo = new QueryInfo(queryDefWiQLNode.Value, queryName, QueryDefination.Query, queryType, null);
                            queryInfos.Add(queryInfo);
                        }
                    }
                }
                return true;
            }
            catch (Exception exc)
            {
                LoggingHelper.LogException(GetType(), exc);
            }
            return false;
        }

        protected void LoadWorkItemTracking(FileInfo workItemsxmlfile)
        {
            // Loads at most once per instance; later calls, even with a different file, keep the
            // first document.
            if (WorkItemTrackingXmlDocument != null)
                return;
            if (workItemsxmlfile == null)
                return;
            var workItemsXmlpath = workItemsxmlfile.FullName;
            var dir = Directory.GetParent(workItemsXmlpath);
            if (!Directory.Exists(dir.FullName))
                return;
            if (dir.Parent == null)
                return;
            
            // ProjectPath is the grandparent of the XML file: C:\Tpl\WorkItem
            // Tracking\WorkItems.xml gives C:\Tpl.
            ProjectPath = dir.Parent.FullName;
            
            // The field is assigned before Load, so if Load throws, the empty document remains and
            // later calls stop at the first check.
            WorkItemTrackingXmlDocument = new XmlDocument();
            WorkItemTrackingXmlDocument.Load(workItemsXmlpath);
        }
        #endregion
    }
}
