namespace SmartOffice.TFSLibrary
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Globalization;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.XPath;
    using EVLENO.Utility;
    using EVLENO.XSD;

    /// <summary>
    /// Abstract object that encapsulates the team client API's.
    /// </summary>
    public abstract class TeamProject
    {
        #region Delegate

        public delegate bool WiLimitExceeds(string message);

        public delegate void ApplyGroup(string message);

        public delegate void WorkItemDescriptionAfterSave(AfterSaveArguments arguments);

        public delegate void ShowHideProgressBar(bool isShow);
        #endregion

        #region Events
        public event WiLimitExceeds LimitCountExceeds;

        public virtual event ApplyGroup GroupApplied;

        public event WorkItemDescriptionAfterSave OnWorkItemAfterSave;

        public virtual event ShowHideProgressBar ShowHide;
        #endregion

        #region Protected Event RCalls

        protected virtual void OnOnWorkItemAfterSave(AfterSaveArguments arguments)
        {
            // The handler is copied to a local first so an unsubscribe between the check and the
            // call cannot leave it null.
            WorkItemDescriptionAfterSave handler = this.OnWorkItemAfterSave;
            if (handler != null)
            {
                handler(arguments);
            }
        }

        /// <summary>
        /// OnLimitCount
        /// On LimitCount Initiate the LimitCountExceeds event handler,
        /// initiate the instance of OnLimitCount with respect to the value of Limit count.
        /// </summary>
        protected virtual bool OnLimitCount(string message)
        {
            // With no subscriber the operation is not cancelled.
            bool isCancel = false;
            WiLimitExceeds limitCountExceeds = this.LimitCountExceeds;
            if (limitCountExceeds != null)
            {
                isCancel = limitCountExceeds(message);
            }

            return isCancel;
        }

        #endregion

        /// <summary>
        /// Gets or sets the value of the QueryWorkItemCount using the encapsulated field QueryWorkItemsCount
        /// </summary>
        public int QueryWorkItemsCount { get; set; }

        #region Protected Members

        /// <summary>
        /// Field to store the TFS name space
        /// </summary>
        protected const string MicrosoftVstsTcm = @"Microsoft.VSTS.TCM";

        /// <summary>
        /// Field to store the Schema File suffix
        /// </summary>
        protected const string GeneratedSchemaDotXsd = " GeneratedSchema.xsd";

        /// <summary>
        /// Field to store the xsi prefix
        /// </summary>
        protected const string XsiPrefix = "xsi";

        /// <summary>
        /// Field to store the Schema Location Attribute
        /// </summary>
        protected const string SchemaLocationAttribute = "schemaLocation";

        /// <summary>
        /// Field to store the Xml Instance URI (Universal Resource Identifier (URI))
        /// For example "http://www.w3.org/2001/XMLSchema-instance"
        /// </summary>
        protected const string XmlInstanceURI = @"http://www.w3.org/2001/XMLSchema-instance";

        /// <summary>
        /// Field to store the Root Element name
        /// </summary>
        protected const string RootElementName = "Root";

        /// <summary>
        /// Field to store the Prefix
        /// </summary>
        protected const string Prefix = "ns";

        /// <summary>
        /// Field to store the WorkItem type
        /// </summary>
        protected const string WorkitemType = "System.WorkItemType";

        /// <summary>
        /// Field to store Process Template for the team project
        /// </summary>
        protected ProcessTemplate processTemplate;

        /// <summary>
        /// Field to store the Group
        /// </summary>
        protected const string Group = "Group";

        /// <summary>
        /// Field to store the Local Data Source
        /// </summary>
        protected const string LocalDataSource = "Microsoft.VSTS.TCM.LocalDataSource";

        /// <summary>
        /// Field to store the Test Step
        /// </summary>
        protected const string TestStep = "Microsoft.VSTS.TCM.Steps";

        #region Regex to get the Shared Steps Number
        /// <summary>
        /// Field to store the Regex Shared Steps
        /// </summary>
        protected const string RegexSharedSteps = @"(Shared\s*Steps\s*:)\s*\d*";

        /// <summary>
        /// Field to store the Regex Shared Steps without the colon
        /// </summary>
        protected const string RegexSharedSteps2 = @"(Shared\s*Steps\s*)\s*\d*";
        #endregion

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the new Work Item Wrapper using the Work Item Type.
        /// </summary>
        /// <param name="workItemType">Work Item Type</param>
        /// <returns>New Work Item Wrapper object</returns>
        public abstract WorkItemWrapper GetNewWorkItemWrapper(string workItemType);

        /// <summary>
        /// Gets the value of the Team Foundation Server Versions
        /// </summary>
        public abstract TfsServerVersions TfsServerVersion { get; }

        /// <summary>
        /// Opens the Web Access for the Work item id
        /// </summary>
        /// <param name="workItemId">WorkItem Id</param>
        public abstract void OpenInWebAccess(int workItemId = 0);

        /// <summary>
        /// Opens the Query Editor of the Web Access for the Query path.
        /// </summary>
        /// <param name="queryPath">Query path</param>
        public abstract void OpenQueryEditorOfWebAccess(string queryPath = "");


        /// <summary>
        /// Gets the list of Project user identity
        /// </summary>
        /// <returns>List of Project user identity</returns>
        public abstract List<UserIdentity> GetProjectUsers();

        ///<summary>
        /// To get the Project Area Paths for the current SmartOffice connection
        ///</summary>
        ///<param name="currentConnection">SmartOffice connection that writes or reads requirements hierarchy to or from Application Lifecycle Management storage systems.</param>
        ///<returns>List of Work Item area paths</returns>
        public abstract List<string> GetProjectAreaPaths(ConnectionInfo currentConnection);

        /// <summary>
        /// To get iterations for current connection
        /// </summary>
        /// <param name="currentConnection">current connection</param>
        /// <returns></returns>
        public abstract List<string> GetProjectIterations(ConnectionInfo currentConnection);

        /// <summary>
        /// Gets the Tfs Team
        /// </summary>
        /// <returns>List of Tfs Team</returns>
        public abstract List<TfsTeam> GetTfsTeams();

        /// <summary>
        /// Gets the Work Item End Link Type immutable name
        /// </summary>
        /// <param name="linkName">Link Name to get the immutable name</param>
        /// <returns>Name</returns>
        public abstract string GetWorkItemLinkTypeEndImmutableName(string linkName);

        /// <summary>
        /// Build query for Query Hierarchy
        /// </summary>
        /// <returns>Query hierarchy</returns>
        public abstract XDocument BuildQueryHierarchy();

        /// <summary>
        /// To check for the validation of the work item
        /// </summary>
        /// <param name="documentData">Document Data</param>
        /// <param name="supportHierarchySchema">Flag to indicate Hierarchy support</param>
        /// <param name="listDataReferences">List of Data Reference</param>
        /// <param name="invalidElement">List of invalid element</param>
        /// <returns>true if valid</returns>
        public abstract bool WorkItemValidation(DocumentData documentData, bool supportHierarchySchema = true, List<DataReference> listDataReferences = null, List<XElement> invalidElement = null);

        /// <summary>
        /// Gets the Work Item Types
        /// </summary>
        /// <returns>List of Work Item Types</returns>
        public abstract List<string> GetWorkItemTypes();

        /// <summary>
        /// Gets the Work Item Link Types
        /// </summary>
        /// <returns>List of Work Item Link Types</returns>
        public abstract List<string> GetWorkItemLinkTypes();

        /// <summary>
        /// Gets all Work Item Fields
        /// </summary>
        /// <returns>List of Work Item fields</returns>
        public abstract List<string> GetAllWorkItemsFields();

        /// <summary>
        /// Gets all the NonRichText Work Item Fields
        /// </summary>
        /// <returns>List of  NonRichText Work Item fields</returns>
        public abstract List<string> GetAllNonRichTextWorkItemsFields();

        /// <summary>
        /// Gets the Allowed Values of the field
        /// </summary>
        /// <param name="fieldName">Field name used for allowed values</param>
        /// <returns>List of allowed values</returns>
        public abstract List<string> GetAllowedValues(string fieldName);

        /// <summary>
        /// Check the Work Item Field of Enum
        /// </summary>
        /// <param name="name">Name of the Work Item</param>
        /// <returns>true if the field belong to Enum</returns>
        public abstract bool IsWorkItemsFieldsIsEnum(string name);

        /// <summary>
        /// Gets the work item field type found with the corresponding work item name
        /// </summary>
        /// <param name="name">Work item name</param>
        /// <returns>Work Item Field Type</returns>
        public abstract WorkItemFieldType GetWorkItemsFieldType(string name);

        /// <summary>
        /// Gets the Work Item Wrapper object using the work item id
        /// </summary>
        /// <param name="workItemId">Work Item Id</param>
        /// <returns>Work item Wrapper object</returns>
        public abstract WorkItemWrapper GetWorkItemById(int workItemId);

        /// <summary>
        /// Gets the allowed values depending on the connection info, 
        /// the work item type, the source field name and target field name with their respective values
        /// </summary>
        /// <param name="connectionInfo">Connection info encapsulating all the tfs connection information</param>
        /// <param name="workItemType">Work Item type of the source field properties</param>
        /// <param name="sourceFieldName">Source field name</param>
        /// <param name="value">Source field value</param>
        /// <param name="targetFieldName">Target field name</param>
        /// <returns>List of allowed values</returns>
        public abstract IList<string> GetAllowedValues(ConnectionInfo connectionInfo, string workItemType,
            string sourceFieldName, object value = null, string targetFieldName = null);

        /// <summary>
        /// Gets the allowed values depending on the connection info, 
        /// the work item id, the source field name and target field name with their respective values
        /// </summary>
        /// <param name="connectionInfo">Connection info encapsulating all the tfs connection information</param>
        /// <param name="workItemId">Work Item Id of the source field properties</param>
        /// <param name="sourceFieldName">Source field name</param>
        /// <param name="value">Source field value</param>
        /// <param name="targetFieldName">Target field name</param>
        /// <returns>List of allowed values</returns>
        public abstract IList<string> GetAllowedValues(ConnectionInfo connectionInfo, int workItemId, string sourceFieldName, object value = null, string targetFieldName = null);

        /// <summary>
        /// Exports the work item definitions of the project to the folder path.
        /// </summary>
        /// <param name="folderPath">Target folder path</param>
        public abstract void ExportProjectWorkItemDefinitions(string folderPath);


        /// <summary>
        /// Gets the list of work item wrapper object using the work item ids
        /// </summary>
        /// <param name="idList">List of work item ids</param>
        /// <param name="columnsList">List of columns</param>
        /// <returns></returns>
        public abstract List<WorkItemWrapper> GetWorkItemByQuery(int[] idList, List<string> columnsList = null);


        /// <summary>
        /// Gets the list of work item wrapper object using the query Id's and their Revision Id's
        /// </summary>
        /// <param name="revWiIds"></param>
        /// <param name="revIds"></param>
        /// <returns></returns>
        public abstract System.Collections.Generic.List<WorkItemWrapper> GetWorkItemByQueryWithRevIds(int[] revWiIds, int[] revIds);

        /// <summary>
        /// Creates the Process Template
        /// </summary>
        /// <returns>Process template of the team project</returns>
        protected virtual ProcessTemplate CreateProcessTemplate()
        {
            return null;
        }


        #endregion

        #region Protected Members 

        /// <summary>
        /// Creates the Hierarchy data Xml
        /// </summary>
        /// <param name="tfsConnection">TFS Connection to Servers</param>
        /// <param name="commulitiveList">Work Item Wrapper list</param>
        /// <param name="list">List of Work Item wrapper</param>
        /// <param name="targetDataXml">Work Item Xml Document</param>
        /// <param name="hierarchy">Flag to indicate Hierarchy support</param>
        /// <param name="stackLevel">stack level</param>
        /// <param name="serverfieldsfiltered">list of server fields filter</param>
        protected abstract void CreateHierarchyDataXml(ConnectionInfo tfsConnection, List<WorkItemWrapper> commulitiveList,
            IEnumerable<WorkItemWrapper> list, XmlDocument targetDataXml, bool hierarchy,
            int stackLevel = 0, Dictionary<string, List<string>> serverfieldsfiltered = null);

        /// <summary>
        /// Creates the Hierarchy data Xml
        /// </summary>
        /// <param name="tfsConnection">TFS Connection to Servers</param>
        /// <param name="list">List of Work Item wrapper</param>
        /// <param name="targetDataXml">Work Item Xml Document</param>
        /// <param name="listForGetWorkItem">List for the get item</param>
        /// <param name="targetElement">Target element</param>
        /// <param name="stackLevel">stack level</param>
        /// <param name="serverfieldsfiltered">list of server fields filter</param>
        protected abstract void CreateHierarchyDataXml(ConnectionInfo tfsConnection, IEnumerable<WorkItemWrapper> list, XmlDocument targetDataXml,
            List<GetWorkItemParameters> listForGetWorkItem, XmlElement targetElement, int stackLevel = 8, Dictionary<string, List<string>> serverfieldsfiltered = null);

        /// <summary>
        /// To update or create all filters in xml
        /// </summary>
        /// <param name="xElement">X element</param>
        /// <param name="dataReferences">List of data references</param>
        /// <param name="dataReference">Output reference</param>
        /// <returns>true is existing data reference element</returns>
        protected abstract bool IsExistingDataReferenceElement(XElement xElement, IList<DataReference> dataReferences, out DataReference dataReference);

        /// <summary>
        /// Creates the xml Node set using Xml node list
        /// </summary>
        /// <param name="xmlNodeList">Xml node list</param>
        /// <param name="document">Xml document</param>
        /// <param name="tagName">Tag name</param>
        /// <param name="allStepsIds">Xml node list of all steps Id</param>
        /// <returns>List of Xml element</returns>
        protected abstract List<XmlElement> CreateXmlNodeSet(XmlNodeList xmlNodeList, XmlDocument document, string tagName, XmlNodeList allStepsIds);

        /// <summary>
        /// Gets the team project schema
        /// </summary>
        /// <param name="connection">Connection information encapsulating all the Tfs connection information </param>
        /// <param name="enableHierarchy">Flag to indicate enable Hierarchy</param>
        /// <returns>Schema</returns>
        protected abstract Schema GetSchemaTfs(ConnectionInfo connection, bool enableHierarchy);

        /// <summary>
        /// set the shared step reference
        /// </summary>
        /// <param name="testCase">Testcase object</param>
        /// <param name="id">Work Item Id</param>
        /// <returns>true if the shared step reference is updated</returns>
        protected abstract bool SetSharedStepReference(object testCase, int id);

        #endregion

        #region Public Properties

        /// <summary>
        /// A teambuilder name of the project. The team builder project doesn't have to be bound to a particular TFS Team Project.
        /// Therefore, a team builder name may reference one team project or another. For example, a TestDev team builder name may be
        /// associated with a Webdev team project. Or, if I create a new team builder project, I can point that to a particular team project.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Gets the Team project collection name 
        /// A unique LinearName path refers to each instance name of the team project collection associated with all known instances of TFS Server.
        /// </summary>
        public abstract string ProjectCollectionName { get; }

        /// <summary>
        /// Gets the Server name.
        /// This is the name of the TFS Server that houses the team builder project.
        /// </summary>
        public abstract string ServerName { get; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="TeamProject"/> class.
        /// </summary>
        /// <param name="connectionInfo">Connection details for TFS</param>
        protected TeamProject(ConnectionInfo connectionInfo)
        {
            this._connectionInfo = connectionInfo;
        }

        /// <summary>
        /// Gets the Process Template encapsulating the process template information based on the process user's information
        /// </summary>
        public ProcessTemplate ProcessTemplate
        {
            get
            {
                // The template is created on first read. A null result from CreateProcessTemplate
                // is not cached, so it is requested again on every read.
                if (this.processTemplate == null)
                {
                    this.processTemplate = this.CreateProcessTemplate();
                }

                return this.processTemplate;
            }
        }

        /// <summary>
        /// Gets Team project connection information as value of type private field _connectionInfo
        /// </summary>
        /// <example> 
        ///<code>
        ///TeamProject teamProject = new TeamProject(ConnectionInfo);
        ///</code>
        /// </example>
        public ConnectionInfo ConnectionInfo
        {
            get
            {
                return this._connectionInfo;
            }
        }

        /// <summary>
        /// Gets the image using uri
        /// </summary>
        /// <param name="uri">Uri to get the image</param>
        /// <param name="imagePath">Path for storing the image</param>
        /// <returns>Flag to indicate the success status of the get image</returns>
        public virtual bool GetImage(Uri uri, string imagePath)
        {
            return false;
        }

        /// <summary>
        /// Gets the work item link type name based on the link type given.
        /// </summary>
        /// <param name="linkType">Work item link type</param>
        /// <returns>Work item link type name</returns>
        public virtual string GetWorkItemLinkTypeName(LinkType linkType)
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets the data reference for the data
        /// </summary>
        /// <param name="data">linked xml data</param>
        /// <param name="supportHierarchySchema">Flag to indicate Schema Hierarchy support</param>
        /// <returns>Data reference</returns>
        public virtual DataReference GetDataReference(XObject data, bool supportHierarchySchema = true)
        {
            ConnectionInfo connection = this.ConnectionInfo;
            if (connection == null)
            {
                return null;
            }

            Schema schema = this.GetSchemaTfs(connection, supportHierarchySchema);
            if (schema == null)
            {
                return null;
            }

            string fieldPath = string.Empty;
            string fieldName = string.Empty;
            string workItemId = string.Empty;
            string fieldType = string.Empty;
            if (data.NodeType == XmlNodeType.Element)
            {
                XElement node = data as XElement;
                if (node != null)
                {
                    fieldPath = XmlUtility.GetAbsoluteXPath(node);
                    fieldName = node.Name.LocalName;
                    XElement parent = node.Parent;
                    if (parent != null)
                    {
                        string witName = parent.Name.LocalName;

                        // Title aliases are compared in lower case, so the match on the id node
                        // ignores case.
                        IEnumerable<string> witNames = LanguagePack.GetList(MyField.WorkItemTitle).ToList().Select(s => s.ToLower()).Distinct();
                        // The work item id is read from the sibling element named by a title
                        // alias. Without one, no reference can be built and null is returned.
                        XElement idNode = parent.Elements().ToList().Find(item => witNames.Contains(item.Name.LocalName.ToLower()));
                        if (idNode == null)
                        {
                            return null;
                        }

                        workItemId = idNode.Value;
                        // The type and the field must both exist in the schema, compared
                        // case-insensitively. Either one missing gives null.
                        ComplexType ct = schema.ComplexTypes.Find(ct1 => ct1.Name.ToLower() == witName.ToLower());
                        if (ct == null)
                        {
                            return null;
                        }

                        Element element = ct.Elements.Find(el => el.Name.ToLower() == fieldName.ToLower());
                        if (element == null)
                        {
                            return null;
                        }

                        fieldType = element.BaseType;
                    }
                }
            }

            // For an attribute only the name is filled in; the object path and the work item id
            // stay empty.
            if (data.NodeType == XmlNodeType.Attribute)
            {
                var node = data as XAttribute;
                if (node != null)
                {
                    fieldName = node.Name.LocalName;
                }
            }

            // Null is returned only on the early exits. Any other node type yields a reference
            // with empty path, name and id.
            return new DataReference
            {
                SystemName = "TFS",
                ObjectPath = fieldPath,
                ProjectPath = connection.TargetNameSpace,
                Name = fieldName,
                Id = workItemId
            };
        }

        /// <summary>
        /// Gets the data xml element for the XDocument
        /// </summary>
        /// <param name="xdocument">xml document</param>
        /// <param name="nsMgr">Name space manager</param>
        /// <param name="prefixOfNamespace">Name prefix</param>
        /// <param name="dataReference">Data reference</param>
        /// <returns>X element</returns>
        protected virtual XElement GetXElement(XDocument xdocument, XmlNamespaceManager nsMgr, string prefixOfNamespace, DataReference dataReference)
        {
            XElement element = null;
            string xpath = @"/" + prefixOfNamespace + @":";
            string repXpath = @"/";
            string xpath1 = dataReference.ObjectPath.Replace(xpath, repXpath);
            xpath1 = this.GetGenericXpathVersion1(dataReference.ObjectPath);
            // A ControlId of "0" means the stored object path is used. Any other id is resolved to
            // an xpath through the document data, and an unknown id returns null.
            if (dataReference.ControlId == "0")
            {
                element = xdocument.XPathSelectElement(xpath1);
                return element;
            }

            // Failures resolving or evaluating the control xpath are swallowed, so the caller
            // simply gets null.
            try
            {
                string xpath2 = this._documentData.GetXpath(dataReference.ControlId);
                if (string.IsNullOrEmpty(xpath2))
                {
                    return null;
                }

                xpath1 = this.GetGenericXpathVersion1(xpath2);
                element = xdocument.XPathSelectElement(xpath1);
            }
            catch
            {
            }

            return element;
        }


        /// <summary>
        /// Convert xpath into generic version
        /// i/p : /steps/step[3]
        /// o/p: /*[local-name()='steps']/*[local-name()='step'][3]
        /// </summary>
        /// <param name="inputXpath">Input xpath</param>
        /// <returns>Generic xpath</returns>
        public virtual string GetGenericXpathVersion1(string inputXpath)
        {
            string localName = "/*[local-name()='";
            if (string.IsNullOrEmpty(inputXpath))
            {
                return string.Empty;
            }

            string output = string.Empty;
            // Empty segments from leading or doubled slashes are ignored, so "//a" produces the
            // same result as "/a".
            var nodes = inputXpath.Split(new[] { '/' });
            foreach (string node in nodes)
            {
                if (!string.IsNullOrEmpty(node))
                {
                    string elementName = string.Empty;

                    var index = string.Empty;
                    var isIndexExist = node.Contains(@"[");
                    if (isIndexExist)
                    {
                        // The index is taken from the first '[' to the end of the step, so a
                        // predicate such as "[2][1]" is carried over unchanged.
                        index = node.Substring(node.IndexOf(@"[", StringComparison.Ordinal));
                    }

                    var nodeSections = node.Split(new[] { ':' });
                    if (nodeSections.Count() > 1)
                    {
                        elementName = nodeSections[1].Substring(0, isIndexExist ? nodeSections[1].IndexOf('[') : nodeSections[1].Length);
                    }
                    else
                    {
                        elementName = isIndexExist ? nodeSections[0].Substring(0, nodeSections[0].IndexOf('[')) : nodeSections[0];
                    }

                    string generic = localName + elementName + "']";
                    if (isIndexExist)
                    {
                        generic += index;
                    }

                    output += generic;
                }
            }

            return output;
        }

        /// <summary>
        /// Gets the Data Xml Document using the filter
        /// </summary>
        /// <param name="filter">Data filters</param>
        /// <returns>Data Xml Document</returns>
        public virtual XDocument GetDataXml(IDataFilter filter)
        {
            if (this.ConnectionInfo == null)
            {
                return null;
            }

            ConnectionInfo connection = this.ConnectionInfo;
            // A closed connection is reopened here, whereas the GenerateData overloads return null
            // on a closed connection.
            if (connection.State == ConnectionState.Closed)
            {
                connection.Open(this.ConnectionInfo.ConnectionString, false, null);
            }

            // Splits the condition on commas and keeps only distinct non-zero ids. Entries that do
            // not parse become 0 and are dropped with real zeros, so "12,x,12,0,7" gives [12, 7].
            // An empty condition gives an empty array.
            int[] ids = filter.Condition.Split(',').Select(val =>
            {
                int id;
                int.TryParse(val, out id);
                return id;
            }).Where(val => val != 0).Distinct().ToArray();
            List<WorkItemWrapper> list = this.GetWorkItemByQuery(ids);
            XmlDocument data = this.GenerateData(connection, list, filter.FieldsFilter);
            return XDocument.Parse(data.OuterXml);
        }

        /// <summary>
        /// Gets the Xml Work-Product Document using list of work item wrapper parameters
        /// </summary>
        /// <param name="list">list of work item wrapper parameters</param>
        /// <param name="checkedGetLinkedWorkItem">flag to check get linked work item</param>
        /// <param name="checkedGetHierarchy">Flag to check for the get hierarchy</param>
        /// <param name="serverfieldsfiltered">List of server field filter</param>
        /// <returns>Work-Product Xml document of the list of work item wrapper</returns>
        public virtual XDocument GenerateData(List<WorkItemWrapper> list, bool checkedGetLinkedWorkItem, bool checkedGetHierarchy, Dictionary<string, List<string>> serverfieldsfiltered = null)
        {
            XmlDocument document = this.GenerateData(this.ConnectionInfo, list, checkedGetLinkedWorkItem, checkedGetHierarchy, serverfieldsfiltered);
            if (document != null)
            {
                string xml = document.OuterXml;
                LoggingHelper.LogDebug(this.GetType(), xml);
                return XDocument.Parse(xml);
            }

            return null;
        }


        /// <summary>
        /// Gets the Xml Work-Product Document using list of work item wrapper parameters
        /// </summary>
        /// <param name="list">list of work item wrapper parameters</param>
        /// <param name="getWorkItemParametersContainer">get the work item wrapper parameters container</param>
        /// <param name="serverfieldsfiltered">List of server field filter</param>
        /// <returns>Work-Product Xml document of the list of work item wrapper</returns>
        public virtual XDocument GenerateExplicitHierarchicalData(List<WorkItemWrapper> list, GetWorkItemParametersContainer getWorkItemParametersContainer, Dictionary<string, List<string>> serverfieldsfiltered = null)
        {
            XmlDocument document = this.GenerateExplicitHierarchicalData(this.ConnectionInfo, list, getWorkItemParametersContainer, serverfieldsfiltered);
            if (document != null)
            {
                string xml = document.OuterXml;
                LoggingHelper.LogDebug(this.GetType(), xml);
                return XDocument.Parse(xml);
            }

            return null;
        }

        /// <summary>
        /// Gets the Xml document of the excplicit hierarchical elements 
        /// </summary>
        /// <param name="tfsConnection">Work Item Store information</param>
        /// <param name="list">List of work item wrapper</param>
        /// <param name="getWorkItemParametersContainer">container holds the list of work item wrapper parameters</param>
        /// <param name="serverfieldsfiltered">List of server field filter</param>
        /// <returns>Xml document of the Explicit Hierarchical Elements</returns>
        private XmlDocument GenerateExplicitHierarchicalData(ConnectionInfo tfsConnection, List<WorkItemWrapper> list, GetWorkItemParametersContainer getWorkItemParametersContainer, Dictionary<string, List<string>> serverfieldsfiltered = null)
        {
            XmlDocument data = this.GenerateData(tfsConnection, list, serverfieldsfiltered);
            List<WorkItemWrapper> commulitiveList = list.ToList<WorkItemWrapper>();
            // Explicit hierarchies always search eight levels and start from the document root,
            // since the target element is null.
            this.CreateHierarchyDataXml(tfsConnection, list, data, getWorkItemParametersContainer.ListForGetWorkItem, null, 8, serverfieldsfiltered);

            return data;
        }

        /// <summary>
        /// Gets the work item Ids and their revision Ids
        /// </summary>
        /// <param name="listForGetWorkItem">list to get the work item</param>
        /// <param name="list">List of work item Ids</param>
        /// <param name="wiIdsWithOutRevisions">list of work items without revision Ids</param>
        /// <param name="wiIdsWithRevisions">list if work items with revision Ids</param>
        /// <param name="revIds">list of revision Ids</param>
        protected void GetWorkItemIdsAndTheirRevisionIds(List<GetWorkItemParameters> listForGetWorkItem, List<int> list,
            out int[] wiIdsWithOutRevisions, out int[] wiIdsWithRevisions, out int[] revIds)
        {
            List<int> wiIdRevs = new List<int>();
            List<int> rev = new List<int>();
            List<int> wiIds = new List<int>();
            try
            {
                foreach (int wiId in list)
                {
                    // Convert.ToInt32 throws on a non-numeric id. The catch then returns whatever
                    // was gathered so far. Revision-bearing ids and revIds stay index-aligned.
                    GetWorkItemParameters getWorkItemParameters = listForGetWorkItem.FirstOrDefault(i => Convert.ToInt32(i.WorkItemId) == wiId);
                    if (getWorkItemParameters != null)
                    {
                        int revId;
                        // A missing or non-numeric revision puts the id in the latest-revision
                        // list.
                        if (int.TryParse(getWorkItemParameters.RevisionId, out revId))
                        {
                            wiIdRevs.Add(wiId);
                            rev.Add(revId);
                        }
                        else
                        {
                            wiIds.Add(wiId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
            }

            wiIdsWithRevisions = wiIdRevs.ToArray();
            wiIdsWithOutRevisions = wiIds.ToArray();
            revIds = rev.ToArray();
        }

        /// <summary>
        /// Gets the work item Ids and their revision Ids
        /// </summary>
        /// <param name="listForGetWorkItem">list to get the work item</param>
        /// <param name="wiIdsWithOutRevisions">list of work items without revision Ids</param>
        /// <param name="wiIdsWithRevisions">list if work items with revision Ids</param>
        /// <param name="revIds">list of revision Ids</param>
        protected void GetWorkItemIdsAndTheirRevisionIds(List<GetWorkItemParameters> listForGetWorkItem,
          out int[] wiIdsWithOutRevisions, out int[] wiIdsWithRevisions, out int[] revIds)
        {
            List<int> wiIdRevs = new List<int>();
            List<int> rev = new List<int>();
            List<int> wiIds = new List<int>();
            try
            {
                foreach (GetWorkItemParameters getWorkItemParameters in listForGetWorkItem)
                {
                    int revId, wiId;
                    // Entries whose work item id is not numeric are skipped silently.
                    if (int.TryParse(getWorkItemParameters.WorkItemId, out wiId))
                    {
                        if (int.TryParse(getWorkItemParameters.RevisionId, out revId))
                        {
                            wiIdRevs.Add(wiId);
                            rev.Add(revId);
                        }
                        else
                        {
                            wiIds.Add(wiId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
            }

            wiIdsWithRevisions = wiIdRevs.ToArray();
            wiIdsWithOutRevisions = wiIds.ToArray();
            revIds = rev.ToArray();
        }

        /// <summary>
        /// Gets the Xml document with linked hierachy elements
        /// </summary>
        /// <param name="tfsConnection">Work Item Store information</param>
        /// <param name="list">List of work item wrapper</param>
        /// <param name="checkedGetLinkedWorkItem">Flag to indicate Linked work item</param>
        /// <param name="checkedGetHierarchy">Flag to indicate Hierarchy</param>
        /// <param name="serverfieldsfiltered">List of server field filter</param>
        /// <returns>Xml document</returns>
        private XmlDocument GenerateData(ConnectionInfo tfsConnection, List<WorkItemWrapper> list, bool checkedGetLinkedWorkItem, bool checkedGetHierarchy, Dictionary<string, List<string>> serverfieldsfiltered = null)
        {
            XmlDocument data = this.GenerateData(tfsConnection, list, serverfieldsfiltered);
            List<WorkItemWrapper> commulitiveList = list.ToList<WorkItemWrapper>();
            if (!checkedGetLinkedWorkItem && !checkedGetHierarchy)
            {
                return data;
            }

            // Hierarchy mode is used only when both flags are set. Asking for the hierarchy
            // searches eight levels deep; otherwise the search goes one level.
            bool hierarchy = checkedGetLinkedWorkItem && checkedGetHierarchy;
            this.CreateHierarchyDataXml(tfsConnection, commulitiveList, list, data, hierarchy,
                checkedGetHierarchy ? 8 : 1, serverfieldsfiltered);
            return data;
        }

        /// <summary>
        /// Gets the Xml Document using work item wrapper list and the filter fields for the corresponding work item type.
        /// </summary>
        /// <param name="workItemWrappers">List of work item wrapper</param>
        /// <param name="filterFields">Filter fields using the work items</param>
        /// <returns>Xml document of work items</returns>
        public virtual XDocument GenerateData(List<WorkItemWrapper> workItemWrappers, Dictionary<string, List<string>> filterFields = null)
        {
            // This overload does not open a closed connection; it returns null instead.
            if (this.ConnectionInfo == null || this.ConnectionInfo.State == ConnectionState.Closed)
            {
                return null;
            }

            string nspace = this.ConnectionInfo.TargetNameSpace;
            string schemaLocation = nspace + GeneratedSchemaDotXsd;
            XElement ns;
            XDocument document = new XDocument();
            XAttribute xAttribute = new XAttribute(XNamespace.Get(XmlInstanceURI) + SchemaLocationAttribute, schemaLocation);
            // The root is built from text so that the "ns" and "xsi" prefixes are declared on it.
            // A namespace value that breaks parsing is logged and the method returns null.
            string xmlString = @"<ns:Root xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:ns='" + nspace + @"'></ns:Root>";

            try
            {
                ns = XElement.Parse(xmlString);
                ns.Add(xAttribute);
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(this.GetType(), exception);
                return null;
            }

            document.Add(ns);
            XElement documentElement = document.Root;
            if (documentElement == null)
            {
                return null;
            }

            if (workItemWrappers.Count > 0)
            {
                Hashtable ht = new Hashtable();
                bool isSibiling = false;
                for (int wiLoopIndex = 0; wiLoopIndex < workItemWrappers.Count; wiLoopIndex++)
                {
                    WorkItemWrapper itemWrapper = workItemWrappers[wiLoopIndex];
                    string witName = itemWrapper.TypeName;
                    if (wiLoopIndex > 0)
                    {
                        isSibiling = workItemWrappers[wiLoopIndex - 1].TypeName == witName;
                    }

                    List<string> filterField = null;
                    if (filterFields != null)
                    {
                        if (!filterFields.ContainsKey(witName))
                        {
                            continue;
                        }

                        filterField = filterFields[witName];
                    }

                    this.CreateDataNodeForWorkItem(document, documentElement, itemWrapper, ht, isSibiling, filterFields, filterField);
                }
            }

            return document;
        }

        /// <summary>
        /// Gets the Xml document using xml document
        /// </summary>
        /// <param name="connection">Work Item Store information</param>
        /// <param name="list">List of work item wrapper</param>
        /// <param name="serverfieldsfiltered">List of server field filter</param>
        /// <returns>Xml Document</returns>
        protected XmlDocument GenerateData(ConnectionInfo connection, List<WorkItemWrapper> list, Dictionary<string, List<string>> serverfieldsfiltered = null)
        {
            if (connection == null || connection.State == ConnectionState.Closed)
            {
                return null;
            }

            string nspace = connection.TargetNameSpace;

            XmlDocument document = new XmlDocument();
            string schemaLocation = nspace + GeneratedSchemaDotXsd;
            XmlAttribute xAttribute = document.CreateAttribute(XsiPrefix, SchemaLocationAttribute, XmlInstanceURI);
            xAttribute.Value = schemaLocation;
            document.Prefix = Prefix;
            XmlElement rootElement = document.CreateElement(Prefix, RootElementName, nspace);
            rootElement.Attributes.Append(xAttribute);
            document.AppendChild(rootElement);

            XmlElement documentElement = document.DocumentElement;
            if (documentElement == null)
            {
                return null;
            }

            if (list == null)
            {
                // Single quotes in the project name are doubled for the query literal, so A'B
                // becomes 'A''B'. Items with an empty type or state are excluded, and results are
                // ordered by id.
                string queryString = @"SELECT * FROM WorkItems WHERE [System.TeamProject] = '" + (this.Name ?? string.Empty).Replace("'", "''") + "' and [System.WorkItemType] <> ''" +
                                     " and [System.State] <> '' ORDER BY [System.Id] ";
                list = this.GetWorkItemByQuery(queryString, 8);
            }

            Hashtable ht = new Hashtable();
            bool isSibiling = false;
            for (int wiLoopIndex = 0; wiLoopIndex < list.Count; wiLoopIndex++)
            {
                WorkItemWrapper itemWrapper = list[wiLoopIndex];
                string witName = itemWrapper.TypeName;
                if (wiLoopIndex > 0)
                {
                    isSibiling = list[wiLoopIndex - 1].TypeName == witName;
                }

                List<string> filterField = null;
                if (serverfieldsfiltered != null)
                {
                    if (!serverfieldsfiltered.ContainsKey(witName))
                    {
                        continue;
                    }

                    filterField = serverfieldsfiltered[witName];
                }

                this.CreateDataNodeForWorkItem(document, documentElement, itemWrapper, ht, isSibiling, serverfieldsfiltered, filterField);
            }

            return document;
        }

        /// <summary>
        /// Updates the targetDataXml document for the Work Item Id in TargetDataXml.
        /// </summary>
        /// <param name="targetDataXml">Target Xml document</param>
        /// <param name="id">Work Item Id</param>
        /// <param name="sourceDataXml">Source Xml document</param>
        /// <returns>Updated target xml element</returns>
        protected static XmlElement UpdateTargetDataXml(XmlDocument targetDataXml, int id, XmlDocument sourceDataXml)
        {
            XmlElement targetElement = GetTargetNode(targetDataXml, id) as XmlElement;
            if (targetElement == null)
            {
                return null;
            }

            // Takes the third-level nodes of the source document. Each one is appended as
            // serialised text, and every "+=" reparses the whole inner XML of the target.
            XmlNodeList xmlNodeList = sourceDataXml.SelectNodes("/*/*/*"); // rootnamespace:rootelement/itemtype/fieldname
            if (xmlNodeList == null)
            {
                return null;
            }

            foreach (XmlNode fieldNode in xmlNodeList)
            {
                targetElement.InnerXml += fieldNode.OuterXml;
            }

            return targetElement;
        }

        /// <summary>
        /// Gets the target node element of the target document.
        /// </summary>
        /// <param name="targetDataXml">Target Xml document</param>
        /// <param name="id">Work Item id</param>
        /// <returns>Target XML element</returns>
        protected static XmlNode GetTargetNode(XmlDocument targetDataXml, int id)
        {
            XmlNode resultNode = null;
            List<string> witNames = LanguagePack.GetList(MyField.WorkItemTitle).Distinct().ToList();
            XmlNamespaceManager nsMgr = new XmlNamespaceManager(new NameTable());
            nsMgr.AddNamespace(targetDataXml.Prefix, targetDataXml.NamespaceURI);
            foreach (string titleName in witNames)
            {
                if (resultNode != null)
                {
                    break;
                }

                // Finds an element whose local name is a title alias and whose text equals the id,
                // then "/.." returns its parent, which is the work item element. Aliases are tried
                // in order and the first hit wins.
                string witTitleXpath = @"//./*[local-name()='" + titleName + "' and text()='" + id + "']/..";
                resultNode = targetDataXml.SelectSingleNode(witTitleXpath, nsMgr);
            }

            return resultNode;
        }

        /// <summary>
        /// Updates the target data Xml
        /// Convert Xmldocument component of the XDocument related code
        /// </summary>
        /// <param name="targetDataXml">Target xml data</param>
        /// <param name="id">Work item id</param>
        /// <param name="sourceDataXml">Source Xml document</param>
        /// <returns>Updated target xml element</returns>
        protected static XmlElement UpdateTargetDataXml(XmlElement targetDataXml, int id, XmlDocument sourceDataXml)
        {
            XmlElement targetElement = GetTargetNode(targetDataXml, id, true) as XmlElement;
            if (targetElement == null)
            {
                return null;
            }

            // Same third-level selection and text append as the XmlDocument overload.
            XmlNodeList xmlNodeList = sourceDataXml.SelectNodes("/*/*/*"); // rootnamespace:rootelement/itemtype/fieldname
            if (xmlNodeList == null)
            {
                return null;
            }

            foreach (XmlNode fieldNode in xmlNodeList)
            {
                targetElement.InnerXml += fieldNode.OuterXml;
            }

            return targetElement;
        }

        /// <summary>
        /// Gets the target node using the search option as deepSearch or normal search using the target Xml element
        /// Convert Xmldocument component of the XDocument related code
        /// </summary>
        /// <param name="targetDataElement">Target Xml Element</param>
        /// <param name="id">Work Item Id</param>
        /// <param name="deepSearch">Flag to indicate if deep search</param>
        /// <returns>Target Xml node</returns>
        protected static XmlNode GetTargetNode(XmlElement targetDataElement, int id, bool deepSearch = true)
        {
            XmlNode resultNode = null;
            List<string> witNames = LanguagePack.GetList(MyField.WorkItemTitle).Distinct().ToList();
            XmlNamespaceManager nsMgr = new XmlNamespaceManager(new NameTable());
            nsMgr.AddNamespace(targetDataElement.Prefix, targetDataElement.NamespaceURI);
            foreach (string titleName in witNames)
            {
                if (resultNode != null)
                {
                    break;
                }

                string xpath = targetDataElement.GetXPath(nsMgr);
                if (deepSearch)
                {
                    // The deep search matches a title at any depth below the element.
                    string witTitleXpath = xpath + "/.//*[local-name()='" + titleName + "' and text()='" + id + "']/..";
                    resultNode = targetDataElement.SelectSingleNode(witTitleXpath, nsMgr);
                }
                else
                {
                    // Without deep search the title must sit exactly three levels below the
                    // element.
                    string witTitleXpath = xpath + "/*/*/*[local-name()='" + titleName + "' and text()='" + id + "']/..";
                    resultNode = targetDataElement.SelectSingleNode(witTitleXpath, nsMgr);
                }
            }

            return resultNode;
        }
        #region BatchChanges

        /// <summary>
        /// Gets a value indicating whether IsBatchPublish.
        /// </summary>
        public virtual bool IsBatchPublish
        {
            get
            {
                try
                {
                    bool isBatch;
                    // A missing or unparsable "BatchPublish" setting means false.
                    bool.TryParse(ConfigurationManager.AppSettings.Get("BatchPublish"), out isBatch);
                    return isBatch;
                }
                catch
                {
                }

                return false;
            }
        }
        #endregion


        #region PRIVATE MEMBERS

        /// <summary>
        /// Field to hold documentData
        /// </summary>
        private DocumentData _documentData;

        /// <summary>
        /// Gets or sets the value of the Document Data.
        /// Used to hold documentData
        /// </summary>
        public DocumentData DocumentData
        {
            get { return this._documentData; }
            set { this._documentData = value; }
        }
        #endregion

        /// <summary>
        /// Gets a value indicating whether the server version supports tabular html (later than TFS 2010).
        /// </summary>
        public bool IsTabularHtml
        {
            get
            {
                // The enum rises from Tfs2005 = 1 in release order, so ">" means any version after
                // 2010.
                return this.TfsServerVersion > TfsServerVersions.Tfs2010;
            }
        }

        #region Data node creation

        /// <summary>
        /// Creates the data node of a work item and its children in the XDocument
        /// </summary>
        /// <param name="doc">Data document</param>
        /// <param name="documentElement">Parent element</param>
        /// <param name="workItemWrapper">Work item</param>
        /// <param name="ht">Hash table</param>
        /// <param name="isSibling">Flag to indicate the previous work item has the same type</param>
        /// <param name="filterFields">Filter fields per work item type</param>
        /// <param name="filterField">Filter fields of the work item type</param>
        private void CreateDataNodeForWorkItem(XDocument doc, XElement documentElement, WorkItemWrapper workItemWrapper, Hashtable ht, bool isSibling, Dictionary<string, List<string>> filterFields = null, List<string> filterField = null)
        {
            long operationId = LoggingHelper.LogOperationStart(typeof(TfsHepler), "CreateDataNodeForWorkItem");
            LoggingHelper.LogDebug(typeof(TfsHepler), "WorkItem.Id" + workItemWrapper.Id);
            XNamespace ns = documentElement.GetNamespaceOfPrefix(Prefix);
            try
            {
                FieldWrapper typeField = workItemWrapper.GetField(WorkitemType);
                if (typeField == null)
                {
                    return;
                }

                LoggingHelper.LogDebug(typeof(TfsHepler), "WorkItemType" + typeField);
                string wiValue = typeField.Value.ToString();
                string witName = XmlUtility.RemoveIllegalCharacters(wiValue);
                // An item whose type display name is not a complex type in the schema is skipped
                // with its whole subtree. The element name is the sanitised type name, not the
                // display name.
                if (!this.ConnectionInfo.EvlenoSchema.ComplexTypes.Exists(ct => ct.DisplayName == wiValue))
                {
                    return;
                }

                string groupName = witName + Group;
                XElement witElement = new XElement(ns + witName);
                // Only direct children of the root are wrapped in a "<type>Group" element.
                // Consecutive items of the same type share one group, so Bug, Bug, Task, Bug gives
                // BugGroup(2), TaskGroup(1), BugGroup(1). Child items are appended straight under
                // their parent item.
                if (documentElement.Name.LocalName == RootElementName)
                {
                    bool createGroup = true;
                    XElement groupElement = documentElement.Elements().LastOrDefault();
                    groupElement = groupElement != null && groupElement.Name.LocalName == groupName ? groupElement : null;
                    // A group is reused only when the previous list item had the same type and the
                    // root's last element is that type's group. Otherwise a new group is started,
                    // even if an earlier group of that type exists.
                    if (groupElement != null && isSibling)
                    {
                        createGroup = false;
                    }

                    if (createGroup)
                    {
                        groupElement = new XElement(ns + groupName);
                        documentElement.Add(groupElement);
                    }

                    groupElement.Add(witElement);
                }
                else
                {
                    documentElement.Add(witElement);
                }

                if (filterField != null)
                {
                    try
                    {
                        List<string> titleNames = LanguagePack.GetList(MyField.WorkItemTitle).ToList().Select(s => s.ToLower()).Distinct().ToList();
                        bool hasTitle = false;
                        foreach (string titleName in titleNames)
                        {
                            hasTitle = filterField.Contains(titleName.ToLower());
                            if (hasTitle)
                            {
                                break;
                            }
                        }

                        // Title aliases are added to the caller's list itself, so the filter
                        // dictionary passed in is changed. Later items of the same type then
                        // already contain a title alias. The title is forced in because
                        // GetTargetNode and GetDataReference locate an item through its
                        // title-alias child.
                        if (!hasTitle)
                        {
                            filterField.AddRange(titleNames);
                        }
                    }
                    catch
                    {
                    }
                }

                workItemWrapper.LoadAllFields(filterField);
                List<FieldWrapper> fields;
                if (filterField == null || filterField.Count <= 0)
                {
                    fields = workItemWrapper.Fields.ToList();
                }
                else
                {
                    fields = workItemWrapper.Fields.Where(fld => FindField(filterField, fld)).ToList();
                }

                // With no filter dictionary at all, the pseudo fields Attachments, Links and
                // Outcome are always added. With a dictionary, each is added only when its name is
                // listed for this type. Outcome is further limited to the test case type.
                bool noFilter = filterFields == null || filterFields.Count == 0;
                if ((filterField != null && filterField.Contains("Attachments")) || noFilter)
                {
                    FieldWrapper attachments = this.CreateDummyFieldWrapper("Attachments", WorkItemFieldType.Attachment, workItemWrapper);
                    fields.Add(attachments);
                }

                if ((filterField != null && filterField.Contains("Links")) || noFilter)
                {
                    FieldWrapper links = this.CreateDummyFieldWrapper("Links", WorkItemFieldType.Links, workItemWrapper);
                    fields.Add(links);
                }

                if ((filterField != null && filterField.Contains("Outcome")) || noFilter)
                {
                    FieldWrapper outcome = this.CreateDummyFieldWrapper("Outcome", WorkItemFieldType.Outcome, workItemWrapper);
                    // Reads the backing field, not the lazy ProcessTemplate property, so the
                    // property must have been read before this point. If the field is null the
                    // call throws, the outer catch logs it, and the remaining fields and children
                    // of this item are not written.
                    string testCaseType = this.processTemplate.GetTestCaseWorkitemType();
                    if (typeField.Value.ToString() == testCaseType)
                    {
                        fields.Add(outcome);
                    }
                }

                foreach (FieldWrapper field in fields)
                {
                    this.CreateDataNodeForField(doc, documentElement, witElement, field);
                }

                List<WorkItemWrapper> children = workItemWrapper.Childrens;
                if (children != null && children.Count > 0)
                {
                    // Sibling tracking restarts for each child list, so the first child never
                    // joins a previous group.
                    isSibling = false;
                    for (int childIndex = 0; childIndex < children.Count; childIndex++)
                    {
                        WorkItemWrapper child = children[childIndex];
                        string childTypeName = child.TypeName;
                        if (childIndex > 0)
                        {
                            isSibling = children[childIndex - 1].TypeName == childTypeName;
                        }

                        if (filterFields != null)
                        {
                            if (!filterFields.ContainsKey(childTypeName))
                            {
                                continue;
                            }

                            // A child uses its own type's filter list. When there is no
                            // dictionary, filterField is already null, so the child loads all its
                            // fields. Child types absent from the dictionary are skipped together
                            // with their subtree.
                            filterField = filterFields[childTypeName];
                        }

                        this.CreateDataNodeForWorkItem(doc, witElement, child, ht, isSibling, filterFields, filterField);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(TfsHepler), ex);
            }

            LoggingHelper.LogOperationEnd(typeof(TfsHepler), operationId, "CreateDataNodeForWorkItem");
        }

        /// <summary>
        /// Creates the data node of a work item and its children in the Xml document
        /// </summary>
        /// <param name="doc">Data document</param>
        /// <param name="documentElement">Parent element</param>
        /// <param name="workItemWrapper">Work item</param>
        /// <param name="ht">Hash table</param>
        /// <param name="isSibling">Flag to indicate the previous work item has the same type</param>
        /// <param name="filterFields">Filter fields per work item type</param>
        /// <param name="filterField">Filter fields of the work item type</param>
        private void CreateDataNodeForWorkItem(XmlDocument doc, XmlElement documentElement, WorkItemWrapper workItemWrapper, Hashtable ht, bool isSibling, Dictionary<string, List<string>> filterFields = null, List<string> filterField = null)
        {
            long operationId = LoggingHelper.LogOperationStart(typeof(TfsHepler), "CreateDataNodeForWorkItem");
            LoggingHelper.LogDebug(typeof(TfsHepler), "WorkItem.Id" + workItemWrapper.Id);
            try
            {
                XmlNode groupNode = null;
                FieldWrapper typeField = workItemWrapper.GetField(WorkitemType);
                if (typeField == null)
                {
                    return;
                }

                LoggingHelper.LogDebug(typeof(TfsHepler), "WorkItemType" + typeField);
                string wiValue = typeField.Value.ToString();
                string witName = XmlUtility.RemoveIllegalCharacters(wiValue);
                if (!this.ConnectionInfo.EvlenoSchema.ComplexTypes.Exists(ct => ct.DisplayName == wiValue))
                {
                    return;
                }

                string groupName = witName + Group;
                XmlElement witElement = doc.CreateElement(Prefix, witName, documentElement.NamespaceURI);
                // Same grouping rule as the XDocument overload, except that the group name is
                // compared case-insensitively here.
                if (documentElement.LocalName == RootElementName)
                {
                    bool createGroup = true;
                    groupNode = documentElement.ChildNodes.OfType<XmlElement>().LastOrDefault();
                    groupNode = groupNode != null && groupNode.LocalName.ToLower() == groupName.ToLower() ? groupNode : null;
                    if (groupNode != null && isSibling)
                    {
                        createGroup = false;
                    }

                    if (createGroup)
                    {
                        groupNode = doc.CreateElement(Prefix, groupName, documentElement.NamespaceURI);
                        documentElement.AppendChild(groupNode);
                    }

                    groupNode.AppendChild(witElement);
                }
                else
                {
                    documentElement.AppendChild(witElement);
                }

                if (filterField != null)
                {
                    try
                    {
                        List<string> titleNames = LanguagePack.GetList(MyField.WorkItemTitle).ToList().Select(s => s.ToLower()).Distinct().ToList();
                        bool hasTitle = false;
                        foreach (string titleName in titleNames)
                        {
                            hasTitle = filterField.Contains(titleName.ToLower());
                            if (hasTitle)
                            {
                                break;
                            }
                        }

                        // Same rule as the XDocument overload: the title aliases are appended to
                        // the shared filter list so the item can still be found by its id later.
                        if (!hasTitle)
                        {
                            filterField.AddRange(titleNames);
                        }
                    }
                    catch
                    {
                    }
                }

                workItemWrapper.LoadAllFields(filterField);
                List<FieldWrapper> fields;
                if (filterField == null || filterField.Count <= 0)
                {
                    fields = workItemWrapper.Fields.ToList();
                }
                else
                {
                    fields = workItemWrapper.Fields.Where(fld => FindField(filterField, fld)).ToList();
                }

                bool noFilter = filterFields == null || filterFields.Count == 0;
                if ((filterField != null && filterField.Contains("Attachments")) || noFilter)
                {
                    FieldWrapper attachments = this.CreateDummyFieldWrapper("Attachments", WorkItemFieldType.Attachment, workItemWrapper);
                    fields.Add(attachments);
                }

                if ((filterField != null && filterField.Contains("Links")) || noFilter)
                {
                    FieldWrapper links = this.CreateDummyFieldWrapper("Links", WorkItemFieldType.Links, workItemWrapper);
                    fields.Add(links);
                }

                if ((filterField != null && filterField.Contains("Outcome")) || noFilter)
                {
                    FieldWrapper outcome = this.CreateDummyFieldWrapper("Outcome", WorkItemFieldType.Outcome, workItemWrapper);
                    // Same precondition as the XDocument overload: the processTemplate field has
                    // to be populated already.
                    string testCaseType = this.processTemplate.GetTestCaseWorkitemType();
                    if (typeField.Value.ToString() == testCaseType)
                    {
                        fields.Add(outcome);
                    }
                }

                foreach (FieldWrapper field in fields)
                {
                    this.CreateDataNodeForField(doc, documentElement, witElement, field);
                }

                List<WorkItemWrapper> children = workItemWrapper.Childrens;
                if (children != null && children.Count > 0)
                {
                    isSibling = false;
                    for (int childIndex = 0; childIndex < children.Count; childIndex++)
                    {
                        WorkItemWrapper child = children[childIndex];
                        string childTypeName = child.TypeName;
                        if (childIndex > 0)
                        {
                            isSibling = children[childIndex - 1].TypeName == childTypeName;
                        }

                        if (filterFields != null)
                        {
                            if (!filterFields.ContainsKey(childTypeName))
                            {
                                continue;
                            }

                            filterField = filterFields[childTypeName];
                        }

                        this.CreateDataNodeForWorkItem(doc, witElement, child, ht, isSibling, filterFields, filterField);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(TfsHepler), ex);
            }

            LoggingHelper.LogOperationEnd(typeof(TfsHepler), operationId, "CreateDataNodeForWorkItem");
        }

        /// <summary>
        /// Creates a placeholder field wrapper for fields that are not part of the work item fields
        /// </summary>
        /// <param name="fieldName">Field name</param>
        /// <param name="fieldType">Field type</param>
        /// <param name="workItemWrapper">Work item</param>
        /// <returns>Field wrapper</returns>
        public virtual FieldWrapper CreateDummyFieldWrapper(string fieldName, WorkItemFieldType fieldType, WorkItemWrapper workItemWrapper)
        {
            return new DummyField(fieldName, fieldType, workItemWrapper);
        }

        /// <summary>
        /// Checks whether the field is part of the filter
        /// </summary>
        /// <param name="filterField">Filter fields</param>
        /// <param name="fld">Field</param>
        /// <returns>true if the field is in the filter</returns>
        private static bool FindField(List<string> filterField, FieldWrapper fld)
        {
            foreach (string filterName in filterField)
            {
                if (filterName.ToLower() == fld.Name.ToLower()
                    || XmlUtility.RemoveIllegalCharacters(filterName).ToLower() == XmlUtility.RemoveIllegalCharacters(fld.Name).ToLower())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates the data node of a field in the XDocument
        /// </summary>
        /// <param name="doc">Data document</param>
        /// <param name="documentElement">Parent element</param>
        /// <param name="witNode">Work item element</param>
        /// <param name="field">Field</param>
        private void CreateDataNodeForField(XDocument doc, XElement documentElement, XElement witNode, FieldWrapper field)
        {
            long operationId = LoggingHelper.LogOperationStart(typeof(TfsHepler), "CreateDataNodeForField");
            ComplexType complexType = this.ConnectionInfo.EvlenoSchema.ComplexTypes.Find(ct => ct.Name == witNode.Name.LocalName);
            Element schemaElement = null;
            if (complexType != null)
            {
                schemaElement = complexType.Elements.Find(e => e.FieldName == field.Name);
            }

            XNamespace ns = documentElement.GetNamespaceOfPrefix(Prefix);
            try
            {
                string fieldName = XmlUtility.RemoveIllegalCharacters(field.Name);
                LoggingHelper.LogDebug(typeof(TfsHepler), "WorkItem - Field Name" + fieldName);
                // Test steps and local data source fields are written by the special-case handler
                // as CDATA elements. When it reports true, the plain field element is not created
                // as well.
                if (this.CheckForSpecialCase(field, witNode, doc))
                {
                    return;
                }

                // The schema element name is preferred so the data matches the generated schema.
                // The sanitised field name is used only when the schema has no entry for the
                // field.
                fieldName = schemaElement != null ? schemaElement.Name : fieldName;
                XElement fieldElement = new XElement(ns + fieldName);
                string fieldValue;
                try
                {
                    object value;
                    if (field.FieldType == WorkItemFieldType.History || field.FieldType == WorkItemFieldType.Outcome)
                    {
                        value = field.FormattedValue ?? string.Empty;
                        value = this.SetWorkItemUri(value);
                    }
                    else
                    {
                        value = field.Value ?? string.Empty;
                    }

                    // The DateTime test uses the raw Value, while value may be the formatted text
                    // for History and Outcome. Dates are written in the culture-independent
                    // pattern yyyy-MM-ddTHH:mm:ss.fff.
                    if (field.Value is DateTime)
                    {
                        fieldValue = ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        fieldValue = value.ToString();
                    }
                }
                catch
                {
                    // Any failure while reading or formatting the value writes an empty element
                    // rather than omitting it.
                    fieldValue = string.Empty;
                }

                // XElement.Value stores plain text and escapes it on output, so no manual escaping
                // is done here, unlike the XmlDocument overload.
                fieldElement.Value = fieldValue;
                witNode.Add(fieldElement);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(TeamProject), ex);
            }

            LoggingHelper.LogOperationEnd(typeof(TeamProject), operationId, "CreateDataNodeForField");
        }

        /// <summary>
        /// Replaces the work item references in the value with work item uris
        /// </summary>
        /// <param name="val">Field value</param>
        /// <returns>Value with work item uris</returns>
        private object SetWorkItemUri(object val)
        {
            // Each work item reference found in the text is replaced with the uri from
            // CreateWorkitemUri. On any failure the original value is returned unchanged.
            string text = val.ToString();
            if (string.IsNullOrEmpty(text))
            {
                return val;
            }

            try
            {
                Dictionary<int, string> replacedUrlIds = HtmlUtility.GetReplacedUrlIds(text);
                if (replacedUrlIds == null || replacedUrlIds.Count == 0)
                {
                    return val;
                }

                foreach (KeyValuePair<int, string> replacedUrlId in replacedUrlIds)
                {
                    int workItemId = replacedUrlId.Key;
                    string workItemUri = this.CreateWorkitemUri(workItemId).ToString();
                    text = text.Replace(replacedUrlId.Value, workItemUri);
                }

                return text;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
            }

            return val;
        }

        /// <summary>
        /// Creates the data node of a field in the Xml document
        /// </summary>
        /// <param name="doc">Data document</param>
        /// <param name="documentElement">Parent element</param>
        /// <param name="witNode">Work item element</param>
        /// <param name="field">Field</param>
        private void CreateDataNodeForField(XmlDocument doc, XmlNode documentElement, XmlNode witNode, FieldWrapper field)
        {
            long operationId = LoggingHelper.LogOperationStart(typeof(TfsHepler), "CreateDataNodeForField");
            try
            {
                ComplexType complexType = this.ConnectionInfo.EvlenoSchema.ComplexTypes.Find(ct => ct.Name == witNode.LocalName);
                Element schemaElement = null;
                if (complexType != null)
                {
                    schemaElement = complexType.Elements.Find(e => e.FieldName == field.Name);
                }

                string fieldName = XmlUtility.RemoveIllegalCharacters(field.Name);
                LoggingHelper.LogDebug(typeof(TfsHepler), "WorkItem - Field Name" + fieldName);
                if (this.CheckForSpecialCase(field, witNode, doc))
                {
                    return;
                }

                fieldName = schemaElement != null ? schemaElement.Name : fieldName;
                XmlElement fieldElement = doc.CreateElement(Prefix, fieldName, documentElement.NamespaceURI);
                string fieldValue;
                try
                {
                    object value;
                    if (field.FieldType == WorkItemFieldType.History || field.FieldType == WorkItemFieldType.Outcome)
                    {
                        value = field.FormattedValue ?? string.Empty;
                        value = this.SetWorkItemUri(value);
                    }
                    else
                    {
                        value = field.Value ?? string.Empty;
                    }

                    if (field.Value is DateTime)
                    {
                        fieldValue = ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        fieldValue = value.ToString();
                    }
                }
                catch
                {
                    fieldValue = string.Empty;
                }

                // InnerXml parses its input as markup, so the value is escaped first. A raw '<' or
                // '&' would otherwise fail to parse, and the outer catch would drop the field.
                fieldElement.InnerXml = XmlUtility.EscapeSpecialCharacters(fieldValue);
                witNode.AppendChild(fieldElement);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(TeamProject), ex);
            }

            LoggingHelper.LogOperationEnd(typeof(TeamProject), operationId, "CreateDataNodeForField");
        }

        /// <summary>
        /// Handles the test steps and local data source fields in the XDocument
        /// </summary>
        /// <param name="field">Field</param>
        /// <param name="witNode">Work item node</param>
        /// <param name="doc">Data document</param>
        /// <returns>true if the field was handled</returns>
        private bool CheckForSpecialCase(FieldWrapper field, XNode witNode, XDocument doc)
        {
            long operationId = LoggingHelper.LogOperationStart(typeof(TfsHepler), "CheckForSpecialCase");
            if (field == null)
            {
                return false;
            }

            string fieldValue;
            try
            {
                object value;
                if (field.FieldType == WorkItemFieldType.History || field.FieldType == WorkItemFieldType.Outcome)
                {
                    value = field.FormattedValue;
                    value = this.SetWorkItemUri(value);
                }
                else
                {
                    value = field.Value;
                }

                if (value == null)
                {
                    return false;
                }

                fieldValue = value.ToString();
            }
            catch
            {
                return false;
            }

            bool isSpecialCase = false;
            XDocument fieldDocument = new XDocument();
            XElement wiElement = witNode as XElement;
            // Only the test step and local data source reference names are handled. Every other
            // field reports false and is written normally.
            switch (field.ReferenceName)
            {
                case TestStep:
                    try
                    {
                        fieldDocument = XDocument.Parse(fieldValue);
                    }
                    catch (Exception)
                    {
                        // Unparsable step XML leaves isSpecialCase false, so the raw value is
                        // written as an ordinary field.
                        break;
                    }

                    XElement stepsElement = fieldDocument.XPathSelectElement("/steps");
                    List<XElement> stepNodes = this.GetAllStepsNodes(stepsElement);
                    string stepsFieldName = XmlUtility.RemoveIllegalCharacters(field.Name);
                    this.CreateXmlNodeSet(stepNodes, doc, stepsFieldName, null).ForEach(node =>
                    {
                        if (wiElement != null)
                        {
                            wiElement.Add(node);
                        }
                    });
                    isSpecialCase = true;
                    break;
                case LocalDataSource:
                    try
                    {
                        fieldDocument = XDocument.Parse(fieldValue);
                    }
                    catch (Exception)
                    {
                        break;
                    }

                    // Only the Parameters elements under Table1 rows are taken. They become one
                    // CDATA element named "Parameters".
                    List<XElement> parameters = fieldDocument.XPathSelectElements("//Table1/Parameters").ToList();
                    this.CreateXmlNodeSet(parameters, doc, "Parameters", null).ForEach(node =>
                    {
                        if (wiElement != null)
                        {
                            wiElement.Add(node);
                        }
                    });
                    isSpecialCase = true;
                    break;
            }

            LoggingHelper.LogOperationEnd(typeof(TfsHepler), operationId, "CheckForSpecialCase");
            return isSpecialCase;
        }

        /// <summary>
        /// Handles the test steps and local data source fields in the Xml document
        /// </summary>
        /// <param name="field">Field</param>
        /// <param name="witNode">Work item node</param>
        /// <param name="doc">Data document</param>
        /// <returns>true if the field was handled</returns>
        private bool CheckForSpecialCase(FieldWrapper field, XmlNode witNode, XmlDocument doc)
        {
            long operationId = LoggingHelper.LogOperationStart(typeof(TfsHepler), "CheckForSpecialCase");
            if (field == null)
            {
                return false;
            }

            string fieldValue;
            try
            {
                object value;
                if (field.FieldType == WorkItemFieldType.History || field.FieldType == WorkItemFieldType.Outcome)
                {
                    value = field.FormattedValue;
                    value = this.SetWorkItemUri(value);
                }
                else
                {
                    value = field.Value;
                }

                if (value == null)
                {
                    return false;
                }

                fieldValue = value.ToString();
            }
            catch
            {
                return false;
            }

            bool isSpecialCase = false;
            XmlDocument fieldDocument = new XmlDocument();
            switch (field.ReferenceName)
            {
                case TestStep:
                    try
                    {
                        fieldDocument.LoadXml(fieldValue);
                    }
                    catch (Exception)
                    {
                        break;
                    }

                    XmlNode stepsNode = fieldDocument.SelectSingleNode("/steps");
                    List<XmlNode> stepNodes = this.GetAllStepsNodes(stepsNode);
                    string stepsFieldName = XmlUtility.RemoveIllegalCharacters(field.Name);
                    this.CreateXmlNodeSet(stepNodes, doc, stepsFieldName, null).ForEach(node =>
                    {
                        if (witNode != null)
                        {
                            witNode.AppendChild(node);
                        }
                    });
                    isSpecialCase = true;
                    break;
                case LocalDataSource:
                    try
                    {
                        fieldDocument.LoadXml(fieldValue);
                    }
                    catch (Exception)
                    {
                        break;
                    }

                    XmlNodeList parameters = fieldDocument.SelectNodes("//Table1/Parameters");
                    this.CreateXmlNodeSet(parameters, doc, "Parameters", null).ForEach(node =>
                    {
                        witNode.AppendChild(node);
                    });
                    isSpecialCase = true;
                    break;
            }

            LoggingHelper.LogOperationEnd(typeof(TfsHepler), operationId, "CheckForSpecialCase");
            return isSpecialCase;
        }

        /// <summary>
        /// Gets the step and shared step reference nodes of the node
        /// </summary>
        /// <param name="node">Steps node</param>
        /// <returns>List of step nodes</returns>
        private List<XmlNode> GetAllStepsNodes(XmlNode node)
        {
            try
            {
                // All plain steps come first and shared-step references after them, so the output
                // order can differ from the order in the source XML.
                XmlNodeList steps = node.SelectNodes("step");
                XmlNodeList sharedSteps = node.SelectNodes("compref");
                List<XmlNode> allSteps = new List<XmlNode>();
                if (steps != null)
                {
                    allSteps.AddRange(steps.Cast<XmlNode>());
                }

                if (sharedSteps != null)
                {
                    allSteps.AddRange(sharedSteps.Cast<XmlNode>());
                }

                return allSteps;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
                return new List<XmlNode>();
            }
        }

        /// <summary>
        /// Gets the secure location of the image
        /// </summary>
        /// <param name="uri">Image uri</param>
        /// <returns>Image location</returns>
        public virtual string GetSecureLocationImage(Uri uri)
        {
            return string.Empty;
        }

        /// <summary>
        /// Creates the xml node set of the steps as a CDATA section
        /// </summary>
        /// <param name="xmlNodeList">Step nodes</param>
        /// <param name="document">Xml document</param>
        /// <param name="tagName">Tag name</param>
        /// <param name="allStepsIds">Xml node list of all steps Id</param>
        /// <returns>List of Xml element</returns>
        protected virtual List<XmlElement> CreateXmlNodeSet(List<XmlNode> xmlNodeList, XmlDocument document, string tagName, XmlNodeList allStepsIds)
        {
            long operationId = LoggingHelper.LogOperationStart(typeof(TfsHepler), "CreateXmlNodeSet");
            List<XmlElement> elements = new List<XmlElement>();
            if (document.DocumentElement != null)
            {
                // The CDATA holder element takes the "ns" prefix and the namespace of the document
                // root.
                XmlElement element = document.CreateElement(Prefix, tagName, document.DocumentElement.NamespaceURI);
                string cDataValue = string.Empty;
                XmlDocument tempDocument = new XmlDocument();
                try
                {
                    cDataValue = this.GetCDataForNodes(xmlNodeList, document, tempDocument, cDataValue);
                    XmlCDataSection cDataSection = document.CreateCDataSection(cDataValue);
                    element.AppendChild(cDataSection);
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(this.GetType(), ex);
                }

                elements.Add(element);
            }

            LoggingHelper.LogOperationEnd(typeof(TfsHepler), operationId, "CreateXmlNodeSet");
            return elements;
        }

        /// <summary>
        /// Builds the action and expected result markup of the step nodes
        /// </summary>
        /// <param name="xmlNodeList">Step nodes</param>
        /// <param name="document">Xml document</param>
        /// <param name="tempDocument">Document used to create the elements</param>
        /// <param name="cDataValue">Markup built so far</param>
        /// <returns>Markup of the steps</returns>
        private string GetCDataForNodes(List<XmlNode> xmlNodeList, XmlDocument document, XmlDocument tempDocument, string cDataValue)
        {
            try
            {
                foreach (XmlNode stepNode in xmlNodeList)
                {
                    if (document.DocumentElement != null)
                    {
                        XmlElement action = tempDocument.CreateElement("Action");
                        XmlElement expectedResult = tempDocument.CreateElement("ExpectedResult");
                        action.SetAttribute("shared", "0");
                        expectedResult.SetAttribute("shared", "0");
                        string actionText = string.Empty;
                        string expectedText = string.Empty;
                        // The first parameterizedString is the action and the second is the
                        // expected result. A step without any is skipped entirely, including its
                        // nested steps.
                        if (stepNode.Name == "step")
                        {
                            XmlNodeList parameterizedStrings = stepNode.SelectNodes("parameterizedString");
                            if (parameterizedStrings == null || parameterizedStrings.Count == 0)
                            {
                                continue;
                            }

                            XmlNode actionNode = null;
                            XmlNode expectedNode = null;
                            if (parameterizedStrings.Count > 0)
                            {
                                XmlNode first = parameterizedStrings[0];
                                actionNode = first.HasChildNodes ? first.FirstChild : first;
                            }

                            if (parameterizedStrings.Count > 1)
                            {
                                XmlNode second = parameterizedStrings[1];
                                expectedNode = second.HasChildNodes ? second.FirstChild : second;
                            }

                            if (actionNode != null)
                            {
                                // When a "text" child exists, its markup is used instead of the
                                // whole parameter node.
                                XmlNode textNode = actionNode.ChildNodes.Cast<XmlNode>().FirstOrDefault(child => child.Name == "text");
                                if (textNode != null)
                                {
                                    actionNode = textNode;
                                }
                            }

                            if (expectedNode != null)
                            {
                                XmlNode textNode = expectedNode.Cast<XmlNode>().FirstOrDefault(child => child.Name == "text");
                                if (textNode != null)
                                {
                                    expectedNode = textNode;
                                }
                            }

                            if (actionNode != null)
                            {
                                actionText = actionNode.OuterXml;
                            }

                            if (expectedNode != null)
                            {
                                expectedText = expectedNode.OuterXml;
                            }
                        }
                        else if (stepNode.Name == "compref" && stepNode.Attributes != null)
                        {
                            // A compref carries the shared step work item id in its "ref"
                            // attribute. The shared step is fetched from the server for every
                            // reference.
                            string sharedStepId = stepNode.Attributes["ref"].Value;
                            // Convert.ToInt32 throws on a non-numeric ref. The catch below then
                            // discards the markup of the whole list and returns empty.
                            WorkItemWrapper sharedStep = this.GetWorkItemById(Convert.ToInt32(sharedStepId));
                            if (sharedStep != null)
                            {
                                string title = sharedStep.Title;
                                try
                                {
                                    title = HtmlUtility.HtmlEncoding(title);
                                }
                                catch
                                {
                                }

                                Uri workItemUri = sharedStep.WorkItemUri;
                                string link = "#";
                                if (workItemUri != null)
                                {
                                    link = HtmlUtility.HtmlEncoding(workItemUri);
                                }

                                // The shared step line is built already entity-escaped so it can
                                // be stored as text. The HtmlDecoding of the serialised elements
                                // below is what turns it into DIV and anchor markup in the CDATA.
                                // Its "shared" attributes become 1.
                                actionText = string.Format("&lt;DIV&gt;{0}&lt;a href=" + link + "&gt;{1}&lt;/a&gt; - {2}&lt;/DIV&gt;", "Shared Steps:", sharedStepId, title);
                                expectedText = "&lt;DIV&gt;&lt;/DIV&gt;";
                                action.Attributes["shared"].Value = "1";
                                expectedResult.Attributes["shared"].Value = "1";
                            }
                        }

                        action.InnerText = actionText;
                        expectedResult.InnerText = expectedText;
                        string actionMarkup = HtmlUtility.HtmlDecoding(action.OuterXml);
                        string expectedMarkup = HtmlUtility.HtmlDecoding(expectedResult.OuterXml);
                        cDataValue = cDataValue + actionMarkup + expectedMarkup;
                        // Nested steps are appended depth-first right after their parent's action
                        // and expected result pair.
                        List<XmlNode> childSteps = this.GetAllStepsNodes(stepNode);
                        if (childSteps.Count > 0)
                        {
                            cDataValue = this.GetCDataForNodes(childSteps, document, tempDocument, cDataValue);
                        }
                    }
                }

                return cDataValue;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Checks whether all fields of the work item node are empty
        /// </summary>
        /// <param name="workItemDocNode">Work item element</param>
        /// <returns>true if the work item is empty</returns>
        protected bool IsWorkItemEmpty(XElement workItemDocNode)
        {
            // An element with no children counts as empty, because TrueForAll is true on an empty
            // list.
            return workItemDocNode.Elements().ToList().TrueForAll(this.AreAllFieldsEmpty);
        }

        /// <summary>
        /// Checks whether the field element is empty
        /// </summary>
        /// <param name="e">Field element</param>
        /// <returns>true if the field is empty</returns>
        private bool AreAllFieldsEmpty(XElement e)
        {
            bool isEmptyValue = !e.HasElements && string.IsNullOrEmpty(e.Value);
            bool isEmptyChildren = isEmptyValue || (e.HasElements && e.FirstNode.NodeType != XmlNodeType.CDATA && this.IsWorkItemEmpty(e));
            // Short-circuiting keeps FirstNode from being read on a childless empty element. CDATA
            // content counts as empty when the steps validator accepts it.
            bool isEmptySteps = isEmptyChildren || (e.FirstNode.NodeType == XmlNodeType.CDATA && XmlUtility.ValidateSteps(e.Value));
            return isEmptyValue || isEmptyChildren || isEmptySteps;
        }

        /// <summary>
        /// Builds the action and expected result markup of the step elements
        /// </summary>
        /// <param name="xmlNodeList">Step elements</param>
        /// <param name="document">Data document</param>
        /// <param name="cDataValue">Markup built so far</param>
        /// <returns>Markup of the steps</returns>
        private string GetCDataForNodes(List<XElement> xmlNodeList, XDocument document, string cDataValue)
        {
            try
            {
                foreach (XElement stepElement in xmlNodeList)
                {
                    if (document.Root != null)
                    {
                        XElement action = new XElement("Action");
                        XElement expectedResult = new XElement("ExpectedResult");
                        action.SetAttributeValue("shared", "0");
                        expectedResult.SetAttributeValue("shared", "0");
                        string actionText = string.Empty;
                        string expectedText = string.Empty;
                        if (stepElement.Name == "step")
                        {
                            List<XElement> parameterizedStrings = stepElement.XPathSelectElements("parameterizedString").ToList();
                            if (parameterizedStrings.Count == 0)
                            {
                                continue;
                            }

                            XElement actionElement = null;
                            XElement expectedElement = null;
                            if (parameterizedStrings.Count > 0)
                            {
                                XElement first = parameterizedStrings[0];
                                actionElement = first.HasElements ? first.Elements().FirstOrDefault() : first;
                            }

                            if (parameterizedStrings.Count > 1)
                            {
                                XElement second = parameterizedStrings[1];
                                expectedElement = second.HasElements ? second.Elements().FirstOrDefault() : second;
                            }

                            if (actionElement != null)
                            {
                                actionText = actionElement.ToString();
                            }

                            if (expectedElement != null)
                            {
                                expectedText = expectedElement.ToString();
                            }
                        }
                        else if (stepElement.Name == "compref" && stepElement.HasAttributes)
                        {
                            string sharedStepId = stepElement.Attribute("ref").Value;
                            WorkItemWrapper sharedStep = this.GetWorkItemById(Convert.ToInt32(sharedStepId));
                            if (sharedStep != null)
                            {
                                string title = sharedStep.Title;
                                try
                                {
                                    title = HtmlUtility.HtmlEncoding(title);
                                }
                                catch
                                {
                                }

                                Uri workItemUri = sharedStep.WorkItemUri;
                                string link = "#";
                                if (workItemUri != null)
                                {
                                    link = HtmlUtility.HtmlEncoding(workItemUri);
                                }

                                actionText = string.Format("&lt;DIV&gt;{0}&lt;a href=" + link + "&gt;{1}&lt;/a&gt; - {2}&lt;/DIV&gt;", "Shared Steps:", sharedStepId, title);
                                expectedText = "&lt;DIV&gt;&lt;/DIV&gt;";
                                action.SetAttributeValue("shared", "1");
                                expectedResult.SetAttributeValue("shared", "1");
                            }
                        }

                        action.Value = actionText;
                        expectedResult.Value = expectedText;
                        string actionMarkup = HtmlUtility.HtmlDecoding(action.ToString());
                        string expectedMarkup = HtmlUtility.HtmlDecoding(expectedResult.ToString());
                        cDataValue = cDataValue + actionMarkup + expectedMarkup;
                        // Same depth-first handling of nested steps as the XmlNode overload.
                        List<XElement> childSteps = this.GetAllStepsNodes(stepElement);
                        if (childSteps.Count > 0)
                        {
                            cDataValue = this.GetCDataForNodes(childSteps, document, cDataValue);
                        }
                    }
                }

                return cDataValue;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the step and shared step reference elements of the element
        /// </summary>
        /// <param name="node">Steps element</param>
        /// <returns>List of step elements</returns>
        private List<XElement> GetAllStepsNodes(XElement node)
        {
            try
            {
                // Same ordering as the XmlNode overload: steps before compref elements.
                List<XElement> steps = node.XPathSelectElements("step").ToList();
                List<XElement> sharedSteps = node.XPathSelectElements("compref").ToList();
                List<XElement> allSteps = new List<XElement>();
                allSteps.AddRange(steps);
                allSteps.AddRange(sharedSteps);
                return allSteps;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
                return new List<XElement>();
            }
        }

        /// <summary>
        /// Creates the xml node set of the steps as a CDATA section
        /// </summary>
        /// <param name="xNodeList">Step elements</param>
        /// <param name="document">Data document</param>
        /// <param name="tagName">Tag name</param>
        /// <param name="allStepsIds">Nodes of all steps Id</param>
        /// <returns>List of elements</returns>
        protected virtual List<XElement> CreateXmlNodeSet(List<XElement> xNodeList, XDocument document, string tagName, IEnumerable<XNode> allStepsIds)
        {
            long operationId = LoggingHelper.LogOperationStart(typeof(TfsHepler), "CreateXmlNodeSet");
            List<XElement> elements = new List<XElement>();
            if (document.Root != null)
            {
                // This element has no namespace, unlike the XmlDocument overload, which creates it
                // with the "ns" prefix in the root namespace.
                XElement element = new XElement(tagName);
                string cDataValue = string.Empty;
                try
                {
                    cDataValue = this.GetCDataForNodes(xNodeList, document, cDataValue);
                    XCData cData = new XCData(cDataValue);
                    element.Add(cData);
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(this.GetType(), ex);
                }

                elements.Add(element);
            }

            LoggingHelper.LogOperationEnd(typeof(TfsHepler), operationId, "CreateXmlNodeSet");
            return elements;
        }

        /// <summary>
        /// Gets the html encoded inner text of the node
        /// </summary>
        /// <param name="xNode">Node</param>
        /// <returns>Encoded inner text</returns>
        protected string GetInnerXml(XNode xNode)
        {
            XmlDocument document = new XmlDocument();
            // InnerText drops all tags, so only the text content is HTML-encoded and returned.
            document.LoadXml(xNode.ToString());
            return HtmlUtility.HtmlEncoding(document.InnerText);
        }

        /// <summary>
        /// Gets all link types
        /// </summary>
        /// <returns>List of link types</returns>
        public virtual List<string> GetAllLinkTypes()
        {
            return null;
        }

        /// <summary>
        /// Removes the spaces and non breaking space entities from the value
        /// </summary>
        /// <param name="value">Value</param>
        /// <returns>Cleaned value</returns>
        protected string RemoveInvalidStringValues(string value)
        {
            try
            {
                // Removes every plain space and "&nbsp;" entity, so "1 2&nbsp;3" becomes "123".
                // Other whitespace is kept.
                return new[] { " ", "&nbsp;" }.Aggregate(value, (current, invalidString) => current.Replace(invalidString, string.Empty));
            }
            catch (Exception)
            {
                return value;
            }
        }

        /// <summary>
        /// Gets the html value of a test case field depending on the server version
        /// </summary>
        /// <param name="value">Value</param>
        /// <returns>Html value</returns>
        protected virtual string GetTestCaseHtmlValue(string value)
        {
            // Servers up to the 2010 version get the decoded text; later servers get the value
            // wrapped by CreateHtml.
            if (this.TfsServerVersion <= TfsServerVersions.Tfs2010)
            {
                try
                {
                    value = HtmlUtility.HtmlDecoding(value);
                }
                catch
                {
                }

                return value;
            }

            return HtmlUtility.CreateHtml(value);
        }

        /// <summary>
        /// Creates the uri of the work item
        /// </summary>
        /// <param name="workitemId">Work item id</param>
        /// <returns>Work item uri</returns>
        public virtual Uri CreateWorkitemUri(int workitemId)
        {
            return null;
        }

        /// <summary>
        /// Sets the shared step reference from the element value
        /// </summary>
        /// <param name="testCase">Testcase object</param>
        /// <param name="xElement">Element holding the shared step text</param>
        /// <returns>true if the shared step reference is set</returns>
        protected virtual bool SetSharedSteps(object testCase, XElement xElement)
        {
            try
            {
                string value = xElement.Value;
                if (!string.IsNullOrEmpty(value))
                {
                    // Takes the text after the first colon, so "Shared Steps: 42" yields 42. With
                    // "a:b:c" only "b" is tried.
                    string[] parts = value.Split(':');
                    if (parts.Count() > 1)
                    {
                        string idText = parts[1];
                        if (!string.IsNullOrEmpty(idText))
                        {
                            idText = idText.Trim();
                            int id;
                            if (int.TryParse(idText, out id) && this.SetSharedStepReference(testCase, id))
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
                return false;
            }
        }

        /// <summary>
        /// Sets the shared step reference from the element following the span element
        /// </summary>
        /// <param name="testCase">Testcase object</param>
        /// <param name="xElement">Element holding the shared step</param>
        /// <param name="spanElementXpath">Xpath of the span element</param>
        /// <param name="sharedStep">Shared step text</param>
        /// <returns>true if the shared step reference is set</returns>
        protected bool SetSharedSteps(object testCase, XElement xElement, string spanElementXpath, string sharedStep)
        {
            try
            {
                XElement spanElement = xElement.XPathSelectElement(spanElementXpath);
                // The span text must equal the expected shared step label once both sides are
                // trimmed. A missing span throws, which is caught and returns false.
                if (spanElement.Value.Trim() != sharedStep.Trim())
                {
                    return false;
                }

                XElement nextElement = spanElement.NextNode as XElement;
                if (nextElement == null)
                {
                    return false;
                }

                // When the id is a link, the number is read from the first span inside the anchor.
                // Otherwise the next element itself holds it.
                XElement idElement = nextElement.Name == "a" ? nextElement.Descendants("span").FirstOrDefault() : nextElement;
                if (idElement == null)
                {
                    return false;
                }

                string idText = idElement.Value;
                int id;
                // A bare number is used directly. Otherwise a "label: number" form is accepted.
                if (int.TryParse(idText, out id))
                {
                    return this.SetSharedStepReference(testCase, id);
                }

                if (string.IsNullOrEmpty(idText))
                {
                    return false;
                }

                string[] parts = idText.Split(':');
                if (parts.Count() <= 1)
                {
                    return false;
                }

                string idPart = parts[1];
                if (string.IsNullOrEmpty(idPart))
                {
                    return false;
                }

                idPart = idPart.Trim();
                return int.TryParse(idPart, out id) && this.SetSharedStepReference(testCase, id);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Check for the batch update with the flag of the supporting hierarchy
        /// </summary>
        /// <param name="connection">Work Item Store Connection Information</param>
        /// <param name="dataReferences">DataReference list</param>
        /// <param name="xDocument">Xml Document encapsulating the linked data with the link Id</param>
        /// <param name="supportHierarchySchema">Support Hierarchy schema</param>
        /// <param name="smartOfficeOperation">Smart office operation</param>
        /// <returns>true if all the _changedDataRef rows has been modified</returns>
        public abstract bool BatchCheckForUpdates(ConnectionInfo connection,
            IList<DataReference> dataReferences, XDocument xDocument, bool supportHierarchySchema = true, object smartOfficeOperation = null);
        
        /// <summary>
        /// Check for the update with the flag of the supporting hierarchy
        /// </summary>
        /// <param name="connection">Work Item Store Connection Information</param>
        /// <param name="dataReferences">DataReference list</param>
        /// <param name="xDocument">Xml Document encapsulating the linked data with the link Id</param>
        /// <param name="supportHierarchySchema">Support Hierarchy schema</param>
        /// <returns>true if all the _changedDataRef rows has been modified</returns>
        public abstract bool CheckForUpdates(ConnectionInfo connection,
           IList<DataReference> dataReferences, XDocument xDocument, bool supportHierarchySchema = true);

        /// <summary>
        /// Gets the normalized html 
        /// </summary>
        /// <param name="html">Parse to the html</param>
        /// <returns>Normalized html string</returns>
        public abstract string NormalizedHtml(string html);

        #region LinkHelper updates

        /// <summary>
        /// Gets all the linked work item wrapper collection.
        /// </summary>
        /// <param name="workItemWrapper">Work item wrapper encapsulating the all work item information</param>
        /// <param name="direction">Link direction for getting the work item wrapper collection</param>
        /// <param name="isUnique">Flag to indicate unique work item wrapper collection</param>
        /// <returns>Work item link wrapper collection</returns>
        public abstract WorkItemLinkWrapperCollection GetAllLinkedWorkItemLinksWithWorkItems(
               WorkItemWrapper workItemWrapper,
               LinkDirection direction, bool isUnique);

        /// <summary>
        /// Gets the Children work item link wrapper collection using the work item wrapper
        /// </summary>
        /// <param name="workItemWrapper">Work item wrapper encapsulating all the work item information</param>
        /// <returns>Work item link wrapper collection</returns>
        public abstract WorkItemLinkWrapperCollection GetChildrensWorkItemLinkWrapperCollection(WorkItemWrapper workItemWrapper);

        #endregion

        #region Utility components

        #region public Abstract Components

        /// <summary>
        /// Gets the flag to indicate whether the Team project rich text is enabled for description
        /// </summary>
        /// <returns>true if rich text description is enabled else false</returns>
        public abstract bool IsProjectRichTextDescription();

        /// <summary>
        /// Gets the Work Item Wrapper object using the Work item id parameter
        /// </summary>
        /// <param name="selectedWorkItemId">Work Item Id</param>
        /// <returns>Work Item Wrapper Object</returns>
        public abstract WorkItemWrapper GetWorkItemUsingWorkItemId(int selectedWorkItemId);

        /// <summary>
        /// Gets the Hash Table constructed using work item Id Hash Table values and the keys of with Linked Revision
        /// </summary>
        /// <param name="workItemIdHT">Workitem Id Hash Table</param>
        /// <returns>Hash Table constructed using work item Id Hash Table values and the keys of with Linked Revision</returns>
        public abstract Hashtable GetWorkItemHTFromWorkItemIdHT(Hashtable workItemIdHT);

        /// <summary>
        /// Gets the List of work items using work item Id list.
        /// </summary>
        /// <param name="idList">List of work item Id</param> 
        /// <returns>List of work items</returns>
        public abstract ArrayList GetWorkItemListById(int[] idList);

        /// <summary>
        /// Get the list of work items using the WIQL query.
        /// </summary>
        /// <param name="wiql">Work Item Query Language</param>
        /// <param name="stackLevel">Work item search stack Level</param>
        /// <returns>List of work items</returns>
        public abstract List<WorkItemWrapper> GetWorkItemByQuery(string wiql, int stackLevel = 8);

        /// <summary>
        /// Get the list of work items using the WIQL query and field filter.
        /// </summary>
        /// <param name="wiql">Work Item Query Language</param>
        /// <param name="fieldFilter">Field filter</param>
        /// <param name="stackLevel">Work item search stack Level</param>
        /// <returns>List of work items</returns>
        public virtual List<WorkItemWrapper> GetWorkItemByQuery(string wiql, Dictionary<string, string> fieldFilter, int stackLevel = 8)
        {
            var workItemWrappers = this.GetWorkItemByQuery(wiql, stackLevel);
            this.FilterWorkItems(workItemWrappers, fieldFilter);
            return workItemWrappers;
        }

        /// <summary>
        /// Filters the work items
        /// </summary>
        /// <param name="workItemWrappers">List of work item wrappers</param>
        /// <param name="fieldFilter">Field filer</param>
        private void FilterWorkItems(List<WorkItemWrapper> workItemWrappers, Dictionary<string, string> fieldFilter)
        {
            if (workItemWrappers == null
                || workItemWrappers.Count == 0
                || fieldFilter == null
                || fieldFilter.Count == 0)
            {
                return;
            }

            // An item is removed when any filter pair fails to match its field's value as a
            // string. An item lacking a filter field is removed too, since null never equals the
            // expected text. For example {State: Active} keeps only Active items.
            workItemWrappers.RemoveAll(wi => fieldFilter.Any(kv => wi.GetField(kv.Key)?.Value?.ToString() != kv.Value));

            // Filtering recurses into both child lists, each filtered independently of its parent.
            foreach (var wi in workItemWrappers)
            {
                this.FilterWorkItems(wi.Childrens, fieldFilter);
                this.FilterWorkItems(wi.OnlyChildrens, fieldFilter);
            }
        }

        /// <summary>
        /// Gets the count of the query
        /// </summary>
        /// <param name="wiql">Work Item Query Language</param>
        /// <returns>Count of the query</returns>
        public abstract int GetQueryCount(string wiql);

        /// <summary>
        /// Deletes the parent link of the work item
        /// </summary>
        /// <param name="wiId">Work Item Id</param>
        public abstract void DeleteWorkItemParentLink(int wiId);

        /// <summary>
        /// Gets the Xml grid display columns of the query
        /// </summary>
        /// <returns>List of display columns of the query</returns>
        public abstract IList<string> GetDisplayColumns(string wiql);

        #endregion

        #region protected Methods

        /// <summary>
        /// Gets the work item type using the tfs connection and work item document node
        /// </summary>
        /// <param name="tfsConnection">Tfs connection information</param>
        /// <param name="workItemDocNode">work item Xml element</param>
        /// <returns>work item type</returns>
        protected string GetWorkItemType(ConnectionInfo tfsConnection, XElement workItemDocNode)
        {
            try
            {
                if (tfsConnection.EvlenoSchema?.ComplexTypes != null)
                {
                    // Matches on the element's local name. A type not in the schema throws, and the
                    // exception is logged, so empty is returned.
                    return tfsConnection.EvlenoSchema.ComplexTypes.Find(
                            ct => ct.Name == workItemDocNode.Name.LocalName).AppInfo;
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the query string with the columns 
        /// </summary>
        /// <param name="columnsList">List of columns</param>
        /// <param name="selectFromWorkitems">query string of the from work items </param>
        /// <returns>Query string</returns>
        protected string GetQueryStringWithColumns(List<string> columnsList, string selectFromWorkitems)
        {
            // Pseudo columns are dropped by substring match, so any column whose name contains
            // "Links", "Outcome" or "Attachment" is left out. ["System.Id","Links","System.Title"]
            // gives "SELECT [System.Id],[System.Title] FROM WorkItems".
            columnsList = columnsList.FindAll(columnField =>

                 !columnField.Contains(WorkItemFieldType.Links.ToString())
                && !columnField.Contains(WorkItemFieldType.Outcome.ToString())
                && !columnField.Contains(WorkItemFieldType.Attachment.ToString()));

            IEnumerable<string> columns = from c in columnsList select "[" + c + "]";
            string columnList = string.Join(",", columns);
            selectFromWorkitems = "SELECT " + columnList + " FROM WorkItems";
            return selectFromWorkitems;
        }

        #endregion
        #endregion

        /// <summary>
        /// A private object encapsulates the connection information.
        /// </summary>
        private readonly ConnectionInfo _connectionInfo;

        /// <summary>
        /// The <see cref="TfsServerVersions"/> enumeration encapsulates the supported TFS server versions.
        /// </summary>
        public enum TfsServerVersions
        {
            /// <summary>
            /// Field to store the team foundation server version 2005
            /// </summary>
            Tfs2005 = 1,

            /// <summary>
            /// Field to store the team foundation server version 2008
            /// </summary>
            Tfs2008,

            /// <summary>
            /// Field to store the team foundation server version 2010
            /// </summary>
            Tfs2010,

            /// <summary>
            /// Field to store the team foundation server version 2012
            /// </summary>
            Tfs2012,

            /// <summary>
            /// Field to store the team foundation server version 2013
            /// </summary>
            Tfs2013,

            /// <summary>
            /// Field to store the team foundation server version 2015
            /// </summary>
            Tfs2015,

            /// <summary>
            /// Field to store the team foundation server version 2017
            /// </summary>
            Tfs2017,

            /// <summary>
            /// Field to store the team foundation server version 2019
            /// </summary>
            Tfs2019,

            // The same versions under the names the 2012 process template uses.
            TFS2005 = Tfs2005,
            TFS2008 = Tfs2008,
            VSTS2010 = Tfs2010,
            TFS2012 = Tfs2012
        }
    }
}
