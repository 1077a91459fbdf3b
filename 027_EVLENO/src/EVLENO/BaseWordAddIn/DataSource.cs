/*
 * Builds and caches mappings between the elements of an XML data document and schema elements,
 * grouped by container. CreateDataToTemplateMapping walks an element recursively. An element with
 * child elements becomes a container keyed by its absolute XPath, and a leaf is stored in its
 * parent's container under its own absolute XPath, creating that container if needed.
 * LoadDataInMemory rebuilds the whole cache from the root's children. The XElement lookup overload
 * reads the cache and fills in missing entries on demand, which GetMappedElement relies on when it
 * searches containers sharing a schema tag for a leaf that a content control maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SmartWordInterface;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using EVLENO.XSD;

namespace EVLENO.BaseWordAddIn
{
    /// <summary>
    /// Datasource for the master document
    /// </summary>
    public partial class DataSource
    {
        #region Data members
        private readonly XDocument _xDocument;
        private readonly Schema _schema;

        /// <summary>
        /// Container mappings keyed by absolute XPath; a leaf whose parent is null is filed under
        /// string.Empty. Subclasses fill this same dictionary from their own
        /// CreateDataToTemplateMapping.
        /// </summary>
        protected readonly Dictionary<string, ContainerDataToTempalateMapping>
            DataToTempalateMappings;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs an instance of the DataSource used for mapping the data with the template.
        /// </summary>
        public DataSource
            (XDocument document,
            Schema schema,
            ContentControlRepository contentControlRepository,
            string uri = null)
        {
            DataToTempalateMappings = new Dictionary<string, ContainerDataToTempalateMapping>();
            _xDocument = document;
            _schema = schema;
            _repository = contentControlRepository;
            Uri = uri;
            DataToTempalateMappings.Clear();
        }

        #endregion

        #region MappingMethods
        /// <summary>
        /// Gets all the DataToTemplate mapping for the element
        /// </summary>
        public DataToTemplateMapping GetDataToTemplateMapping(XElement xElement)
        {
            long startTime = LoggingHelper.LogOperationStart(GetType(), "GetDataToTemplateMapping");
            if (xElement == null || XDocument == null)
            {
                LoggingHelper.LogOperationEnd(GetType(), startTime, "GetDataToTemplateMapping");
                return null;
            }
            // Containers are looked up under their own path and leaves under their parent's path,
            // so both paths are computed first.
            string absoluteXpath = xElement.GetAbsoluteXPath();
            XElement parentXelement = xElement.Parent;
            string parentXpath = parentXelement == null ?
                string.Empty : parentXelement.GetAbsoluteXPath();

            DataToTemplateMapping dataToTemplateMappingDetails = null;
            try
            {
                ContainerDataToTempalateMapping containerDataToTempalateMapping;
                // The dictionary indexers throw KeyNotFoundException on a miss, and the catch
                // blocks use that to build the missing mappings and retry once. If a retry fails
                // too, the outer catch swallows it and null is returned.
                if (xElement.HasElements)
                {
                    try
                    {
                        containerDataToTempalateMapping = DataToTempalateMappings
                            [absoluteXpath];
                        dataToTemplateMappingDetails = containerDataToTempalateMapping
                            .ContianerDataToTemplateMapping;
                    }
                    catch
                    {
                        CreateDataToTemplateMapping(xElement);
                        containerDataToTempalateMapping = DataToTempalateMappings
                            [absoluteXpath];
                        dataToTemplateMappingDetails = containerDataToTempalateMapping
                            .ContianerDataToTemplateMapping;
                    }
                }
                else
                {
                    try
                    {
                        containerDataToTempalateMapping = DataToTempalateMappings[parentXpath];
                        dataToTemplateMappingDetails = containerDataToTempalateMapping
                           .ContianerDataToTemplateMapping;
                    }
                    catch
                    {
                        // Building from the parent goes through the container branch: it registers
                        // the parent under parentXpath and recursively adds every leaf sibling, so
                        // the retry below normally finds both.
                        CreateDataToTemplateMapping(parentXelement);
                        containerDataToTempalateMapping = DataToTempalateMappings[parentXpath];
                    }
                    if (containerDataToTempalateMapping == null)
                    {
                        dataToTemplateMappingDetails = null;
                    }
                    else
                    {
                        try
                        {
                            dataToTemplateMappingDetails =
                                containerDataToTempalateMapping.ChildrenDataToTemplateMappings[
                                    absoluteXpath];
                        }
                        catch
                        {
                            // The container exists but lacks this leaf. Creating the leaf adds it
                            // to that same container object, because the parent key is already
                            // present, so the retry reads it.
                            CreateDataToTemplateMapping(xElement);
                            dataToTemplateMappingDetails =
                                containerDataToTempalateMapping.ChildrenDataToTemplateMappings[
                                    absoluteXpath];
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
            LoggingHelper.LogOperationEnd(GetType(), startTime, "GetDataToTemplateMapping");
            return dataToTemplateMappingDetails;
        }

        /// <summary>
        /// Gets a data to template mapping details given the Xpath.
        /// </summary>
        public DataToTemplateMapping GetDataToTemplateMapping(string xPath)
        {
            // The parent key is the path up to the final slash; a path with no slash makes the
            // length negative and Substring throws.
            string parentXpath = xPath.Substring(0, (xPath.LastIndexOf('/')));
            ContainerDataToTempalateMapping containerDataToTempalateMapping;
            DataToTemplateMapping dataToTemplateMappingDetails;
            // Only reads the cache; unlike the XElement overload it builds nothing, so it returns
            // null until an entry exists. A container path matches directly; otherwise, for
            // example, /root/item/name is searched for among the children of /root/item.
            if (DataToTempalateMappings.TryGetValue(xPath,
                out containerDataToTempalateMapping))
            {
                return containerDataToTempalateMapping.ContianerDataToTemplateMapping;
            }
            else
            {
                DataToTempalateMappings.TryGetValue(parentXpath,
                    out containerDataToTempalateMapping);
                if (containerDataToTempalateMapping == null)
                    return null;
                containerDataToTempalateMapping.ChildrenDataToTemplateMappings.
                    TryGetValue(xPath, out dataToTemplateMappingDetails);
                return dataToTemplateMappingDetails;
            }
        }

        /// <summary>
        /// Create Data to template mapping for the given element.
        /// </summary>
        protected virtual bool CreateDataToTemplateMapping(XElement xElement)
        {
            // Starts false; only the leaf branch can set it true, and in the container branch a
            // child's false result can only keep it false.
            bool isMappedSuccessfully = false;
            XElement parentXelement = xElement.Parent;
            string parentXpath = parentXelement == null ? string.Empty : parentXelement.GetAbsoluteXPath();
            string absoluteXpath = xElement.GetAbsoluteXPath();
            // Schema elements are resolved for both the element and its parent, since a leaf may
            // have to create its parent's container entry.
            string xsdTag = Schema.GetXsdTagByXpath(absoluteXpath);
            Element element = Schema.GetElementByXsdTag(xsdTag);

            string parentXsdTag = Schema.GetXsdTagByXpath(parentXpath);
            Element parentElement = Schema.GetElementByXsdTag(parentXsdTag);

            DataToTemplateMapping dataToTemplateMappingDetails;
            if (!xElement.HasElements)
            {
                dataToTemplateMappingDetails = new DataToTemplateMapping(element, xElement);

                // A leaf reached before its parent creates the parent's container here. Existing
                // containers and leaves are never replaced, so repeated calls keep the first
                // mapping object for each path.
                if (!DataToTempalateMappings.ContainsKey(parentXpath))
                {
                    var containerDataToTemplateMapping =
                        new DataToTemplateMapping(parentElement, parentXelement);
                    DataToTempalateMappings.Add(parentXpath,
                        new ContainerDataToTempalateMapping(containerDataToTemplateMapping));
                }
                Dictionary<string, DataToTemplateMapping> childDataToTemplateMappings = DataToTempalateMappings[parentXpath].ChildrenDataToTemplateMappings;
                // ReSharper disable once AssignNullToNotNullAttribute
                if (!childDataToTemplateMappings.ContainsKey(absoluteXpath))
                {
                    childDataToTemplateMappings.Add(absoluteXpath, dataToTemplateMappingDetails);
                }
                if (xElement.Parent != null)
                {
                    // Collects the field names LanguagePack lists for MyField.ID, lowercased, then
                    // takes the first sibling whose local name matches one case-insensitively.
                    List<string> listid = LanguagePack.GetList(MyField.ID).Distinct().Select(x => x.ToLower()).ToList();

                    XElement Id = xElement.Parent.Elements().ToList()
                        .Find(elem => listid.Contains(elem.Name.LocalName.ToLower()));

                    // Returning here skips the GroupId and IsMapped assignments below for this
                    // leaf.
                    var controls = _repository.BaseContentControls;
                    if (controls == null)
                        return false;
                    // Without a Uri, the leaf counts as mapped when a content control's XPath, or
                    // one of its SysRef XPaths, equals the leaf path. With a Uri, matching is by
                    // ID instead: a SysRef Id must equal the sibling ID element's value, so with
                    // no such sibling nothing matches.
                    isMappedSuccessfully = string.IsNullOrEmpty(Uri) ? controls.Exists(cc => cc.XPath == absoluteXpath
                               || cc.MetaInfo.SysRef.Exists(sysRef => sysRef.XPath == absoluteXpath))
                               : controls.Exists(cc => cc.MetaInfo.SysRef.Exists(sysRef => Id != null && sysRef.Id == Id.Value));
                }
            }
            else
            {
                // Registered under its own path unless already present, then every child element
                // is processed recursively, caching nested containers and leaves alike.
                dataToTemplateMappingDetails = new DataToTemplateMapping(element, xElement, true);
                if (!DataToTempalateMappings.ContainsKey(absoluteXpath))
                {
                    // ReSharper disable once AssignNullToNotNullAttribute
                    DataToTempalateMappings.Add(absoluteXpath, new ContainerDataToTempalateMapping(dataToTemplateMappingDetails));
                }
                foreach (XElement innerXelement in xElement.Elements())
                {
                    if (!CreateDataToTemplateMapping(innerXelement))
                        isMappedSuccessfully = false;
                }
            }
            // Ties each mapping to its parent's path, which for a leaf is also the key of the
            // container holding it.
            dataToTemplateMappingDetails.GroupId = parentXpath;
            if (isMappedSuccessfully)
            {
                // IsMapped is only set to true in this method, never reset.
                dataToTemplateMappingDetails.IsMapped = true;
            }
            return isMappedSuccessfully;
        }

        /// <summary>
        /// Load in memory data from the XDocument.
        /// </summary>
        public void LoadDataInMemory()
        {
            // With no document or no root this returns before clearing, leaving the previous cache
            // in place. The root itself gets a container entry only when it has a leaf child,
            // through the leaf branch.
            if (XDocument == null)
                return;
            XElement root = XDocument.Root;
            if (root == null)
                return;
            IEnumerable<XElement> descendants = root.Elements();
            DataToTempalateMappings.Clear();
            descendants.ToList().ForEach(
                xelem => CreateDataToTemplateMapping(xelem));
        }

        /// <summary>
        /// Gets all mappings
        /// </summary>
        public IEnumerable<DataToTemplateMapping> DataToTemplateMappings
        {
            get
            {
                // Builds a new flat list on every read, with all container mappings first and then
                // every leaf of every container. Changing the list does not touch the cache.
                var mappings = new List<DataToTemplateMapping>();
                mappings.AddRange(
                    DataToTempalateMappings.Values.Select(map =>
                        map.ContianerDataToTemplateMapping));
                mappings.AddRange(
                DataToTempalateMappings.Values.SelectMany(
                    map => map.ChildrenDataToTemplateMappings.Values.ToList()));
                return mappings;
            }
        }


        /// <summary>
        /// Set only by the constructor. Whether it is empty decides between XPath matching and ID
        /// matching in CreateDataToTemplateMapping.
        /// </summary>
        public string Uri
        {
            get;
            private set;
        }
        #endregion

        public DataToTemplateMapping BottomofHeirarchy { get; set; }
        public XDocument XDocument
        {
            get
            {
                return _xDocument;
            }
        }
        public Schema Schema
        {
            get
            {
                return _schema;
            }
        }
        public DataToTemplateMapping TopOfHeirarchy { get; set; }

        public DataToTemplateMapping GetMappedElement(DataToTemplateMapping currentDataToTemplateMapping)
        {
            var loggingHelper = LoggingHelper.LogOperationStart(GetType(), "GetMappedElement");
            try
            {
                if (currentDataToTemplateMapping == null)
                {
                    return null;
                }
                // Reversing the dictionary's enumeration order means containers are tried from the
                // last enumerated to the first, and the first hit wins.
                List<ContainerDataToTempalateMapping> maps =
                    DataToTempalateMappings.Values.ToList();
                maps.Reverse();
                foreach (ContainerDataToTempalateMapping containerDataToTempalateMapping in maps
                    .Where(containerDataToTempalateMapping => containerDataToTempalateMapping.ContianerDataToTemplateMapping.XsdTag == currentDataToTemplateMapping.XsdTag))
                {
                    // Only the container's direct children without child elements are tried. Each
                    // goes through GetDataToTemplateMapping, which can build missing entries, and
                    // the first one flagged IsMapped is returned.
                    foreach (
                        XElement curr in containerDataToTempalateMapping.ContianerDataToTemplateMapping
                            .Xelement.Elements().ToList()
                            .FindAll(elem => !elem.HasElements))
                    {
                        DataToTemplateMapping template = GetDataToTemplateMapping(curr);
                        if (template != null && template.IsMapped)
                        {
                            return template;
                        }
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                // Any exception ends the search with null after logging. The finally block logs
                // the end on every path, including the early null return.
                LoggingHelper.LogException(GetType(), e);
                return null;
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), loggingHelper, "GetMappedElement");
            }

        }
    }
}
