/*
 * Models one XSD schema and resolves its top-level definitions by name, by path and by numeric
 * tag. A schema is built in one of two ways: from an XPath navigator over the schema document, in
 * which case imports are first loaded into the shared SchemaRepository, or from an XmlSchema
 * object. The type, element and group lists are built lazily on first property access.
 * SimpleTypes, ComplexTypes and RootElements use the XmlSchema when one is set and the navigator
 * otherwise. Prefixed names such as "p:Name" are resolved through the schema's own prefix map, and
 * the matching schema is then taken from the repository. CompareTo and FindEquivalentElement
 * relate two versions of a schema through their root elements and types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Collections;

namespace EVLENO.XSD
{
    public class Schema : IComparable<Schema>
    {
        /// <summary>
        /// Null for the string and XmlSchema constructors, so every navigator-based builder then
        /// produces an empty list.
        /// </summary>
        private readonly XPathNavigator _navigator;
        private List<ComplexType> _complexTypes;
        /// <summary>
        /// Maps namespace prefixes to URIs for resolving qualified names. It stays empty unless a
        /// constructor replaces it.
        /// </summary>
        private readonly IDictionary<string, string> _nameSpaces = new Dictionary<string, string>();

        /// <summary>
        /// Filled only by LoadImportedSchemas, with one entry per import element in document order;
        /// duplicates are kept.
        /// </summary>
        private readonly List<string> _importedSchemas = new List<string>();
        /// <summary>
        /// These lazy caches are null until the matching property builds them on first access;
        /// afterwards the same list instance is returned.
        /// </summary>
        private List<ElementType> _elementTypes;
        private List<Element> _rootElement;
        private List<SimpleType> _simpleTypes;

        /// <summary>
        /// Both qualifiers default to "unqualified". The navigator constructor overrides them only
        /// with a non-empty argument, and the XmlSchema constructor only when the form default is
        /// Qualified.
        /// </summary>
        private readonly string _elementQualifier = "unqualified";
        private readonly string _attributeQualifier = "unqualified";

        /// <summary>
        /// Groups and attribute groups are filled only through the navigator, so an XmlSchema-built
        /// schema always reports them empty.
        /// </summary>
        private List<GroupType> _groupTypes;
        private List<AttributeGroup> _attributeGroups;
        private readonly SchemaRepository _schemaRepository;
        private readonly string _schemaUri;

        public const string ReadOnly = "Readonly";

        internal const string RefName = "refname";
        public const string Label = "Label";
        public const string FieldName = "FieldName";
        public const string DefaultVal = "DEFAULT";

        /// <summary>
        /// When set, SimpleTypes, ComplexTypes and RootElements are built from it instead of from
        /// the navigator.
        /// </summary>
        private XmlSchema _xmlSchema = null;

        /// <summary>
        /// Order matters here. The repository must be assigned before LoadImportedSchemas, which
        /// calls Load on it for each import, so a null repository fails as soon as any import
        /// element exists. The prefix map is read last, from the schema element below the
        /// navigator's position.
        /// </summary>
        public Schema(XPathNavigator xPathNavigator, string elementQualifier, string attributeQualifier, SchemaRepository schemaRepository, string schemaUri, string location)
        {
            if (xPathNavigator == null)
            {
                throw new ArgumentNullException("xPathNavigator");
            }
            this._navigator = xPathNavigator;
            this._schemaUri = schemaUri;
            this.Location = location;
            if (!string.IsNullOrEmpty(elementQualifier))
            {
                this._elementQualifier = elementQualifier;
            }
            if (!string.IsNullOrEmpty(attributeQualifier))
            {
                this._attributeQualifier = attributeQualifier;
            }
            //Loads the repository
            _schemaRepository = schemaRepository;
            LoadImportedSchemas();
            
            //Get the namespaces of the xsd schemna file itself
            XPathNavigator xnav = _navigator.SelectSingleNode("./*[local-name()= 'schema']");
            if (xnav != null)
            {
                _nameSpaces = xnav.GetNamespacesInScope(XmlNamespaceScope.All);
            }
        }

        /// <summary>
        /// Builds an empty schema. Every list is set to empty up front, so the lazy properties
        /// never load anything and every lookup finds nothing.
        /// </summary>
        public Schema(string schemaUri)
        {
            _schemaUri = schemaUri;

            _simpleTypes = new List<SimpleType>();
            _complexTypes = new List<ComplexType>();
            _elementTypes = new List<ElementType>();
            _rootElement = new List<Element>();
            _groupTypes = new List<GroupType>();
            _attributeGroups = new List<AttributeGroup>();
        }

        /// <summary>
        /// If xmlSchema is null, nothing is set, and every lazy list is later built empty through
        /// the navigator path, because _navigator is also null. Prefixed names resolve through
        /// schemaRepository, as in the navigator constructor.
        /// </summary>
        public Schema(XmlSchema xmlSchema, SchemaRepository schemaRepository = null)
        {
            if (xmlSchema == null)
                return;

            _xmlSchema = xmlSchema;
            _schemaRepository = schemaRepository;

            // The target namespace becomes SchemaUri, and it is null for a schema that declares
            // none.
            _schemaUri = xmlSchema.TargetNamespace;

            if (xmlSchema.ElementFormDefault == XmlSchemaForm.Qualified)
                _elementQualifier = "qualified";
            if (xmlSchema.AttributeFormDefault == XmlSchemaForm.Qualified)
                _attributeQualifier = "qualified";

            // Each declared prefix maps to its namespace URI. Dictionary.Add throws if the same
            // prefix appears twice, and the empty default map stays when nothing is declared.
            XmlSerializerNamespaces x = xmlSchema.Namespaces;
            IDictionary<string, string> keyValuePairs = new Dictionary<string, string>();
            if (x.Count > 0)
            {

                foreach (var item in x.ToArray())
                {
                    keyValuePairs.Add(item.Name, item.Namespace);
                }
                _nameSpaces = keyValuePairs;
            }

        }

        public XmlSchema XmlSchema
        {
            get { return _xmlSchema; }
        }


        /// <summary>
        /// Import elements anywhere below the navigator's position are found through the descendant
        /// axis. Each is handed to the repository with its schemaLocation and namespace attributes,
        /// which are empty strings when absent. This runs before any list of this schema is read,
        /// so prefixed lookups can later find the imported schema by URI.
        /// </summary>
        private void LoadImportedSchemas()
        {
            XPathNodeIterator importIterator
                = _navigator.Select(".//*[local-name()= 'import']");

            if (importIterator.Count == 0)
            {
                return;
            }

            foreach (XPathNavigator node in importIterator)
            {
                string namespaceUri = node.GetAttribute("namespace", "");
                string schemaLocation = node.GetAttribute("schemaLocation", "");
                _schemaRepository.Load(schemaLocation, namespaceUri);
                _importedSchemas.Add(namespaceUri);
            }
        }

        /// <summary>
        /// Splits "p:Name" at the colon. Without a prefix it searches this schema's ElementTypes.
        /// With a prefix, the URI comes from the prefix map through its indexer, so the prefix must
        /// be declared, and the type is then searched in the repository's schema for that URI.
        /// Example: "tns:Address", with tns bound to a loaded schema, returns that schema's Address
        /// type. A URI with no loaded schema gives null.
        /// </summary>
        public ElementType GetElementType(string typeAttrib)
        {
            if (string.IsNullOrEmpty(typeAttrib))
            {
                return null;
            }
            // Only the first two parts are used, so "a:b:c" resolves prefix a and name b.
            string[] splitElement = typeAttrib.Split(':');
            string prefix = splitElement.Length > 1 ? splitElement[0] : string.Empty;
            string type = splitElement.Length > 1 ? splitElement[1] : typeAttrib;
            ElementType foundType = null;
            if (string.IsNullOrEmpty(prefix))
            {
                foundType = ElementTypes.Find(elem => elem.Name == type);
            }
            else
            {
                string nameSpace = _nameSpaces[prefix];

                // A prefix bound to the XML Schema namespace names a built-in type, which has no
                // ElementType here, so foundType stays null.
                if (nameSpace != null && nameSpace != "http://www.w3.org/2001/XMLSchema")
                {
                    Schema schema = _schemaRepository[nameSpace];

                    if (schema == null)
                        return null;
                    foundType = schema.ElementTypes.Find(elem => elem.Name == type);
                }
            }

            return foundType; ;
        }
        /// <summary>
        /// Same resolution as GetElementType, but over root elements. A namespace that is not
        /// loaded in the repository gives null.
        /// </summary>
        public Element GetElement(string refAttrib)
        {
            if (string.IsNullOrEmpty(refAttrib))
            {
                return null;
            }
            string[] splitElement = refAttrib.Split(':');
            string prefix = splitElement.Length > 1 ? splitElement[0] : string.Empty;
            string elementName = splitElement.Length > 1 ? splitElement[1] : refAttrib;
            Element foundElement = null;
            if (string.IsNullOrEmpty(prefix))
            {
                foundElement = RootElements.Find(elem => elem.Name == elementName);
            }
            else
            {
                string nameSpace = _nameSpaces[prefix];
                if (nameSpace != null && nameSpace != "http://www.w3.org/2001/XMLSchema")
                {
                    // The null-conditional call gives the same result as an early return when the
                    // repository has no schema for the URI.
                    foundElement = _schemaRepository[nameSpace]?.RootElements.Find(elem => elem.Name == elementName);
                }
            }
            return foundElement;
        }

        /// <summary>
        /// Resolves prefixes the same way as GetElementType, over the GroupTypes of this schema or
        /// of the imported one.
        /// </summary>
        public GroupType GetGroupType(string groupTypeAttrib)
        {
            if (string.IsNullOrEmpty(groupTypeAttrib))
            {
                return null;
            }
            string[] splitElement = groupTypeAttrib.Split(':');
            string prefix = splitElement.Length > 1 ? splitElement[0] : string.Empty;
            string type = splitElement.Length > 1 ? splitElement[1] : groupTypeAttrib;
            GroupType foundType = null;
            if (string.IsNullOrEmpty(prefix))
            {
                foundType = GroupTypes.Find(elem => elem.Name == type);
            }
            else
            {
                string nameSpace = _nameSpaces[prefix];

                if (nameSpace != null && nameSpace != "http://www.w3.org/2001/XMLSchema")
                {
                    Schema schema = _schemaRepository[nameSpace];

                    if (schema == null)
                        return null;
                    foundType = schema.GroupTypes.Find(elem => elem.Name == type);
                }
            }

            return foundType; ;
        }

        /// <summary>
        /// Resolves prefixes the same way as GetElementType, over AttributeGroups.
        /// </summary>
        public AttributeGroup GetAttributeGroupType(string groupAttib)
        {
            if (string.IsNullOrEmpty(groupAttib))
            {
                return null;
            }
            string[] splitElement = groupAttib.Split(':');
            string prefix = splitElement.Length > 1 ? splitElement[0] : string.Empty;
            string type = splitElement.Length > 1 ? splitElement[1] : groupAttib;
            AttributeGroup foundType = null;
            if (string.IsNullOrEmpty(prefix))
            {
                foundType = AttributeGroups.Find(elem => elem.Name == type);
            }
            else
            {
                string nameSpace = _nameSpaces[prefix];

                if (nameSpace != null && nameSpace != "http://www.w3.org/2001/XMLSchema")
                {
                    Schema schema = _schemaRepository[nameSpace];

                    if (schema == null)
                        return null;
                    foundType = schema.AttributeGroups.Find(elem => elem.Name == type);
                }
            }

            return foundType; ;
        }

        /// <summary>
        /// Takes only top-level complexType elements, because the absolute path starts at the
        /// document's schema element and nested anonymous types are not picked up. The null check
        /// turns repeated calls into no-ops.
        /// </summary>
        private void CreateComplexElementTypes()
        {
            if (_complexTypes == null)
            {
                _complexTypes = new List<ComplexType>();

                if (_navigator == null)
                {
                    return;
                }

                XPathNodeIterator complexTypeIterator =
                    _navigator.Select("/*[local-name()= 'schema']/*[local-name()= 'complexType']");

                foreach (XPathNavigator navigator in complexTypeIterator)
                {
                    var complexType = new ComplexType(navigator, this);
                    _complexTypes.Add(complexType);
                }
            }
        }

        /// <summary>
        /// Unlike the other builders, this one rebuilds unconditionally. SimpleTypes calls it only
        /// while the list is still null.
        /// </summary>
        private void CreateSimpleTypes()
        {
            _simpleTypes = new List<SimpleType>();
            if (_navigator == null)
            {
                return;
            }

            XPathNodeIterator simpleTypeIterator =
                _navigator.Select("/*[local-name()= 'schema']/*[local-name()= 'simpleType']");

            foreach (XPathNavigator navigator in simpleTypeIterator)
            {
                var simpleType = new SimpleType(navigator, this);
                _simpleTypes.Add(simpleType);
            }
        }

        /// <summary>
        /// The list is ComplexTypes followed by SimpleTypes, so an unprefixed lookup returns the
        /// complex type when both kinds share a name. Reading both properties triggers building
        /// both lists.
        /// </summary>
        private void CreateElementTypes()
        {
            _elementTypes = new List<ElementType>();
            _elementTypes.AddRange(ComplexTypes);
            _elementTypes.AddRange(SimpleTypes);
        }

        /// <summary>
        /// Only top-level element declarations become roots. Their order fixes the index used as
        /// the first part of XSD tags.
        /// </summary>
        private void CreateRootElement()
        {
            _rootElement = new List<Element>();

            if (_navigator == null)
            {
                return;
            }

            XPathNodeIterator rootElementIterator =
                    _navigator.Select("/*[local-name()= 'schema']/*[local-name()= 'element']");

            foreach (XPathNavigator navigator in rootElementIterator)
            {
                var element = new Element(navigator, this, null);
                _rootElement.Add(element);
            }
        }

        /// <summary>
        /// Like the attribute group builder below, this returns an empty list when _navigator is
        /// null.
        /// </summary>
        private void CreateGroupElementTypes()
        {
            if (_groupTypes == null)
            {
                _groupTypes = new List<GroupType>();

                if (_navigator == null)
                {
                    return;
                }

                XPathNodeIterator groupTypeIterator =
                    _navigator.Select("/*[local-name()= 'schema']/*[local-name()= 'group']");

                foreach (XPathNavigator navigator in groupTypeIterator)
                {
                    var complexType = new GroupType(navigator, this);
                    _groupTypes.Add(complexType);
                }
            }
        }

        private void CreateAttributeGroupTypes()
        {
            if (_attributeGroups == null)
            {
                _attributeGroups = new List<AttributeGroup>();

                if (_navigator == null)
                {
                    return;
                }

                XPathNodeIterator attributeGroupIterator =
                    _navigator.Select("/*[local-name()= 'schema']/*[local-name()= 'attributeGroup']");

                foreach (XPathNavigator navigator in attributeGroupIterator)
                {
                    var complexType = new AttributeGroup(navigator, this);
                    _attributeGroups.Add(complexType);
                }
            }
        }       

        /// <summary>
        /// Example: "/ns:Root/ns:A[1]/ns:B[2]" splits into "", "ns:Root", "ns:A[1]" and "ns:B[2]".
        /// It finds the root Root, then its sub-element A, then B under A. An empty path or "None"
        /// gives null.
        /// </summary>
        public Element GetElemetByXpath(string xpath,bool ignoreCase=false)
        {
            if (string.IsNullOrEmpty(xpath) || xpath.Equals("None"))
                return null;
            string[] xpaths = xpath.Split('/');

            if (xpaths.Length >= 2)
            {
                var names = new string[xpaths.Length];
                // Index 0 holds the empty text before the leading slash and index 1 holds the
                // root, so child names start at index 2. A step is recorded only when it carries a
                // predicate such as "[1]". A step without one leaves a null slot, which the walk
                // below skips, and the prefix before the colon is dropped.
                for (var i = 2; i < xpaths.Length; i++)
                {
                    string temp = xpaths[i];
                    var t1 = temp.Split(':');
                    string t2 = t1[t1.Length - 1];
                    if (t2.Contains('['))
                    {
                        string t3 = t2.Remove(t2.IndexOf('['));
                        names[i - 2] = t3;
                    }
                }
                var t4 = xpaths[1].Split(':');
                string elementName = t4[t4.Length - 1];

                Element element =
                    GetElementByNameInRootElements(elementName,ignoreCase);

                // The walk goes child by child. Once a name is not found, element becomes null and
                // every later step also returns null.
                for (int i = 0; i < names.Length - 1; i++)
                {
                    string name = names[i];
                    if (!string.IsNullOrEmpty(name))
                    {
                        element = GetElementByName(element, name,ignoreCase);
                    }
                }
                return element;
            }
            return null;
        }

        /// <summary>
        /// Parses the path the same way as GetElemetByXpath, but each step searches the element's
        /// Type.Elements instead of its SubElements.
        /// </summary>
        public Element GetElementByXpathNew(string xpath, bool ignoreCase = false)
        {
            if (string.IsNullOrEmpty(xpath) || xpath.Equals("None"))
                return null;
            string[] xpaths = xpath.Split('/');

            if (xpaths.Length >= 2)
            {
                var names = new string[xpaths.Length];
                for (var i = 2; i < xpaths.Length; i++)
                {
                    string temp = xpaths[i];
                    var t1 = temp.Split(':');
                    string t2 = t1[t1.Length - 1];
                    if (t2.Contains('['))
                    {
                        string t3 = t2.Remove(t2.IndexOf('['));
                        names[i - 2] = t3;
                    }
                }
                var t4 = xpaths[1].Split(':');
                string elementName = t4[t4.Length - 1];

                Element element =
                    GetElementByNameInRootElements(elementName, ignoreCase);

                for (int i = 0; i < names.Length - 1; i++)
                {
                    string name = names[i];
                    if (!string.IsNullOrEmpty(name))
                    {
                        element = GetElementByNameNew(element, name, ignoreCase);
                    }
                }
                return element;
            }
            return null;
        }

        /// <summary>
        /// The tag starts as the root's position in RootElements. The element's GetXsdTag then
        /// receives the path, starting at step index 2, with the tag passed by reference. Example:
        /// if Order is the second root, "/ns:Order[1]/ns:Line[1]" starts from "1". An unknown root
        /// leaves the tag equal to the root count and skips the element call.
        /// </summary>
        public string GetXsdTagByXpath(string xpath)
        {
            if (string.IsNullOrEmpty(xpath))
            {
                return null;
            }
            string[] xpaths = xpath.Split('/');

            var t1 = xpaths[1].Split(':');
            string elementName = t1[t1.Length -1];
            string xsdTag = string.Empty;
            if (elementName.Contains('['))
            {
                elementName = elementName.Remove(elementName.IndexOf('['));
            }
            var element = GetElemetByNameInRootElements(elementName, out xsdTag);

            element?.GetXsdTag(xpath, 2, ref xsdTag, xpaths.Length);

            return xsdTag;
        }

        /// <summary>
        /// Uses the same root lookup as GetXsdTagByXpath, but hands the tag to GetXTag.
        /// </summary>
        public string GetXTagByXpath(string xpath)
        {
            if (string.IsNullOrEmpty(xpath))
            {
                return null;
            }
            string[] xpaths = xpath.Split('/');

            var t1 = xpaths[1].Split(':');
            string elementName = t1[t1.Length - 1];
            string xsdTag = string.Empty;
            if (elementName.Contains('['))
            {
                elementName = elementName.Remove(elementName.IndexOf('['));
            }
            var element = GetElemetByNameInRootElements(elementName, out xsdTag);

            element?.GetXTag(xpath, 2, ref xsdTag, xpaths.Length);

            return xsdTag;
        }

        /// <summary>
        /// In case-insensitive mode both names are lowercased with the current culture before
        /// comparing.
        /// </summary>
        private Element GetElementByNameInRootElements(string name, bool ignoreCase)
        {
            if (ignoreCase)
            {
                return RootElements.FirstOrDefault(rootElement => rootElement.Name.ToLower()==name.ToLower());

            }
            return RootElements.FirstOrDefault(rootElement => rootElement.Name == name);
        }

        /// <summary>
        /// xsdTag is the index of the match; with no match it equals RootElements.Count. Example:
        /// with roots A, B and C, name "B" gives "1" and name "D" gives "3" with a null element.
        /// </summary>
        private Element GetElemetByNameInRootElements(string name, out string xsdTag)
        {
            Element element = null;
            var i = 0;
            foreach (var rootElement in RootElements)
            {
                if (rootElement.Name == name)
                {
                    element = rootElement;
                    break;
                }
                i++;
            }
            xsdTag = i.ToString();
            return element;
        }

        /// <summary>
        /// Root elements are checked first, in order, while the types of the roots scanned before a
        /// match are collected. If no root matches, every root type has been collected, and the
        /// breadth-first type search takes over so that a nested declaration of that name can still
        /// be found.
        /// </summary>
        private Element GetElemetByName(string name)
        {
            Element element = null;
            var elementTypes = new List<ElementType>();
            foreach (var rootElement in RootElements)
            {
                if (rootElement.Name == name)
                {
                    element = rootElement;
                    break;
                }
                if (rootElement.Type != null)
                    elementTypes.Add(rootElement.Type);
            }
            
            return element?? GetElementRecursive(elementTypes, name);
        }

        public Element GetElementUsingString(string name)
        {
            return GetElemetByName(name);
        }

        /// <summary>
        /// Compares the name against SubElements. In case-insensitive mode, a failed lowercase test
        /// falls through to the exact test, which then fails as well.
        /// </summary>
        private Element GetElementByName(Element element,
                                         string elementName, bool ignoreCase)
        {
            if (element == null || string.IsNullOrEmpty(elementName))
            {
                return null;
            }
            foreach (var subElement in element.SubElements)
            {
                if (ignoreCase)
                { if (subElement.Name.ToLower() ==
                    elementName.ToLower())
                    return subElement; }
                if (subElement.Name ==
                    elementName)
                    return subElement;
            }
            return null;
        }

        /// <summary>
        /// The search matches on FieldName, or, in case-insensitive mode for two leaf elements, on
        /// RefNameAppInfo. Level limits how deep the recursion goes. Every sibling is searched with
        /// the same remaining level.
        /// </summary>
        public Element GetElementByNameRecursive(Element element, Element elementToSearch, bool ignoreCase, int level = 1)
        {
            // With no starting element, the first root is used. elementToSearch must be non-null,
            // because its FieldName is read before any check.
            if (element == null && RootElements.Count > 0)
                element = RootElements[0];

            string fieldnameAppNode = elementToSearch.FieldName;

            if (element == null || string.IsNullOrEmpty(fieldnameAppNode))
            {
                return null;
            }
            foreach (var subElement in element.SubElements)
            {
                if (ignoreCase)
                {
                    if (subElement.FieldName.ToLower() ==
                        fieldnameAppNode.ToLower())
                        return subElement;

                    //try to match by refName
                    if ((subElement.SubElements == null || subElement.SubElements.Count == 0) &&
                        (elementToSearch.SubElements == null || elementToSearch.SubElements.Count == 0)
                        && (elementToSearch.RefNameAppInfo != null))
                        if (subElement.RefNameAppInfo?.ToLower() == elementToSearch.RefNameAppInfo.ToLower())
                            return subElement;
                }
                else
                {
                    if (subElement.FieldName ==
                        fieldnameAppNode)
                        return subElement;
                }
            }

            // Direct children are checked before any deeper level. Example: level 1 checks the
            // children, then calls itself with level 0 on each child, which checks the
            // grandchildren and recurses no further.
            if (level > 0)
            {
                foreach (var subElement in element.SubElements)
                {
                    var subElementMatch = GetElementByNameRecursive(subElement, elementToSearch, ignoreCase, level - 1);

                    if (subElementMatch != null)
                        return subElementMatch;
                }
            }
            return null;
        }

        /// <summary>
        /// Children come from element.Type.Elements rather than SubElements, so element must have a
        /// non-null Type.
        /// </summary>
        private Element GetElementByNameNew(Element element, string elementName, bool ignoreCase)
        {
            if (element == null || string.IsNullOrEmpty(elementName))
            {
                return null;
            }
            foreach (Element subElement in element.Type.Elements)
            {
                if (ignoreCase)
                {
                    if (subElement.Name.ToLower() ==
                        elementName.ToLower())
                        return subElement;
                }
                else
                {
                    if (subElement.Name ==
                        elementName)
                        return subElement;
                }
            }
            return null;
        }

        private Element GetElementByNameInElementType(List<ElementType> elementTypes, string elementName)
        {
            if (elementTypes == null || string.IsNullOrEmpty(elementName))
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// Breadth first, one type level per call. The search ends when a level contributes no
        /// types. Each type is visited at most once.
        /// </summary>
        private Element GetElementRecursive(List<ElementType> elementTypes, string name)
        {
            return GetElementRecursive(elementTypes, name, new HashSet<ElementType>(elementTypes));
        }

        /// <summary>
        /// visited is seeded with the starting types, so a type that has already been searched,
        /// including one that refers to itself, is never queued again and recursive types cannot
        /// loop. Example: type T with child a of type U and child b of type T checks a and b,
        /// queues only U, and then checks U's children.
        /// </summary>
        private Element GetElementRecursive(List<ElementType> elementTypes, string name, HashSet<ElementType> visited)
        {
            if (elementTypes.Count == 0)
            {
                return null;
            }
            var newElementTypes = new List<ElementType>();
            foreach (var elementType in elementTypes)
            {
                foreach (var element in elementType.Elements)
                {
                    if (element.Name == name)
                    {
                        return element;
                    }
                    if (element.Type != null && visited.Add(element.Type))
                        newElementTypes.Add(element.Type);
                }
            }
            return GetElementRecursive(newElementTypes, name, visited);
        }

        /// <summary>
        /// Callers receive the cached list itself, so any change they make alters this schema's
        /// contents.
        /// </summary>
        public List<SimpleType> SimpleTypes
        {
            get
            {
                if (_simpleTypes == null)
                {
                    if (_xmlSchema != null)
                        CreateXmlSchemaSimpleTypes();
                    else
                        CreateSimpleTypes();
                }
                return _simpleTypes;
            }
        }

        public List<ComplexType> ComplexTypes
        {
            get
            {

                if (_complexTypes == null)
                {
                    if (this._xmlSchema != null)
                        CreateXmlSchemaComplexTypes();
                    else
                        CreateComplexElementTypes();
                }
                return _complexTypes;

            }
        }

        /// <summary>
        /// Built on first access from ComplexTypes and SimpleTypes.
        /// </summary>
        public List<ElementType> ElementTypes
        {
            get
            {
                if (_elementTypes == null)
                {
                    CreateElementTypes();
                }
                return _elementTypes;
            }
        }

        public List<Element> RootElements
        {
            get
            {
                if (_rootElement == null)
                {
                    if (_xmlSchema != null)
                        CreateXmlSchemaRootElement();
                    else
                        CreateRootElement();
                }
                return _rootElement;
            }

        }

        public string ElementQualifier
        {
            get { return _elementQualifier; }
        }

        public string AttributeQualifier
        {
            get { return _attributeQualifier; }
        }


        public List<GroupType> GroupTypes
        {
            get
            {
                if (_groupTypes == null)
                {
                    CreateGroupElementTypes();
                }
                return _groupTypes;
            }
        }

        public List<AttributeGroup> AttributeGroups
        {
            get
            {
                if (_attributeGroups == null)
                {
                    CreateAttributeGroupTypes();
                }
                return _attributeGroups;
            }
        }

        public string SchemaUri
        {
            get { return _schemaUri; }
        }

        public string Location { get; private set; }

        public ElementType GetComplexType(string xPath)
        {
            if (string.IsNullOrEmpty(xPath) || xPath == "None")
                return null;
            // The element is taken from the second-to-last path step. It has to carry a predicate
            // such as "a[1]", or null is returned. GetElemetByName may return null, and then null
            // is returned as well.
            var t = xPath.Split('/');
            var t1 = t[t.Length - 2].Split(':');
            var element = t1[t1.Length - 1];
            if (element.Contains('['))
            {
                var t2 = element.Remove(element.IndexOf('['));
               // Uses the root-then-nested-types search. Example: "/r/b[1]/c" takes "b[1]", strips
               // it to "b", and returns that element's Type.
               return GetElemetByName(t2)?.Type;
            }
            return null;
        }

        #region XmlScehmaBase

        /// <summary>
        /// SchemaTypes is filled by schema compilation and holds only named global types, so an
        /// XmlSchema that was never compiled yields no complex types.
        /// </summary>
        private void CreateXmlSchemaComplexTypes()
        {
            if (_complexTypes == null)
            {
                _complexTypes = new List<ComplexType>();

                // Types are picked by their own kind.
                // ForEachXmlSchemaComplexTypeElement then keeps only the ones that are themselves
                // XmlSchemaComplexType.
                List<XmlSchemaType> complexElements = 
                    _xmlSchema.SchemaTypes.Values.Cast<XmlSchemaType>().ToList().FindAll(item => item is XmlSchemaComplexType);

                if (complexElements.Count > 0)
                    complexElements.ForEach(ForEachXmlSchemaComplexTypeElement);
            }
        }

        private void ForEachXmlSchemaComplexTypeElement(XmlSchemaType item)
        {
            XmlSchemaComplexType type = item as XmlSchemaComplexType;
            if (type != null)
            {
                ComplexType complexType = new ComplexType(type, this, item.Name);
                _complexTypes.Add(complexType);
            }
        }

        /// <summary>
        /// The filter keeps types whose base type is simple. ForEachXmlSchemaSimpleTypeElement then
        /// keeps only entries that are simple types themselves, so a complex type with simple
        /// content passes the filter but is dropped.
        /// </summary>
        private void CreateXmlSchemaSimpleTypes()
        {
            if (_simpleTypes == null)
            {
                _simpleTypes = new List<SimpleType>();

                _xmlSchema.SchemaTypes.Values.Cast<XmlSchemaType>().ToList().FindAll(item => item.BaseXmlSchemaType is XmlSchemaSimpleType).
                    ForEach(ForEachXmlSchemaSimpleTypeElement);
            }

        }

        private void ForEachXmlSchemaSimpleTypeElement(XmlSchemaType item)
        {
            XmlSchemaSimpleType type = item as XmlSchemaSimpleType;
            if (type != null)
            {
                SimpleType simpleType = new SimpleType(type, this, item.Name);
                _simpleTypes.Add(simpleType);
            }
        }

        /// <summary>
        /// Elements is the compiled table of global elements. Its enumeration order becomes the
        /// root order and therefore the root indexes used in XSD tags.
        /// </summary>
        private void CreateXmlSchemaRootElement()
        {
            if (_rootElement == null)
            {
                _rootElement = new List<Element>();

                _xmlSchema.Elements.Values.Cast<XmlSchemaElement>().ToList().ForEach(item=> {
                
                    XmlSchemaElement element = item as XmlSchemaElement;
                    if (element != null)
                    {
                        var e = new Element(element, this, null);
                        _rootElement.Add(e);
                    }                

                });
            }
        }
        #endregion

        /// <summary>
        /// Caches tag lookups for the life of the schema. Entries are never removed, so they
        /// reflect RootElements as first built.
        /// </summary>
        private Dictionary<string, Element> tagDictionary = new Dictionary<string, Element>();
        /// <summary>
        /// A tag is made of dash-separated indexes, the first of which indexes RootElements.
        /// Example: "2" returns the third root, while "2-0-1" passes every part to that root's
        /// GetElementByXsdTag starting at position 1. A non-numeric first part returns null without
        /// caching. An index past the last root makes the list indexer throw. Every other result,
        /// null included, is cached.
        /// </summary>
        public Element GetElementByXsdTag(string xsdTag)
        {
            if (tagDictionary.ContainsKey(xsdTag))
            {
                return tagDictionary[xsdTag];
            }
            else
            {
                if (xsdTag == null)
                {
                    throw new ArgumentNullException("tag");
                }

                string[] chars = xsdTag.Split('-');
                int length = chars.Length;
                int value;
                Element element;
                bool success = int.TryParse(chars[0], out value);
                if (!success)
                {
                    return null;
                }
                Element rootElement = this.RootElements[value];
                if (length == 1)
                {
                    element = rootElement;
                }
                else
                {
                    int rootLevel = 1;
                    element = rootElement.GetElementByXsdTag(chars, rootLevel);
                }
                tagDictionary.Add(xsdTag, element);
                return element;
            }
        }

        /// <summary>
        /// Reads the file at Location when it is set. Otherwise it serializes XmlSchema into memory
        /// and rewinds the stream before loading. Any exception, or having neither source, gives
        /// null.
        /// </summary>
        public XDocument GetSchemaXml()
         {
            try
            {
                if (!string.IsNullOrEmpty(Location))
                {
                    using (var fileStream = new FileStream(Location, FileMode.Open, FileAccess.Read))
                    {
                        using (var textReader = XmlReader.Create(fileStream))
                        {
                            return XDocument.Load(textReader);
                        }
                    }
                }
                else if (_xmlSchema != null)
                {
                    using (var fileStream = new MemoryStream())
                    {
                        _xmlSchema.Write(fileStream);
                        fileStream.Seek(0, SeekOrigin.Begin);
                        return XDocument.Load(fileStream);
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
            return null;
        }

        /// <summary>
        /// Returns 0 at once when both schemas serialize to the same non-empty text. Otherwise it
        /// returns 1 when every root and every type here has a match in the other schema, and the
        /// other schema has a root or type with no match here. It returns -1 when some root here
        /// has no match, or when this schema has no roots. It returns 0 in every other case. A
        /// match is any entry whose CompareTo gives a non-negative result.
        /// </summary>
        public int CompareTo(Schema otherSchema)
        {
            if (XmlSchema != null && otherSchema.XmlSchema != null)
            {
                string xThis = GetXmlSchemaString(XmlSchema);
                string xOther = GetXmlSchemaString(otherSchema.XmlSchema);

                if (!string.IsNullOrEmpty(xThis) && !string.IsNullOrEmpty(xOther))
                {
                    var t = xOther.CompareTo(xThis);
                    if (t == 0)
                        return t;
                }
            }

            // The flag holds the result for the last root checked, so it ends true only if there
            // is at least one root and all of them match.
            var equalElementNode = false;
            
            foreach (var ele in this.RootElements)
            {
                equalElementNode = Exists(otherSchema, ele);
                if (!equalElementNode)
                    break;
            }

            var missingElementNode = false;
            
            foreach (var ele in otherSchema.RootElements)
            {
                if (!Exists(this, ele))
                {
                    missingElementNode = true;
                    break;
                }
            }

            //Type
            var equalType = false;

            foreach (var type in this.ElementTypes)
            {
                equalType = TypeExists(otherSchema, type);
                if (!equalType)
                    break;
            }

            var missingType = false;

            //type that are "new"

            foreach (var type in otherSchema.ElementTypes)
            {
                if (!TypeExists(this, type))
                {
                    missingType = true;
                    break;
                }
            }

            int value;
            if (equalElementNode && equalType && (missingElementNode ||missingType))
                value = 1;
            else if (!equalElementNode)
                value = -1;
            else
                value = 0;
            return value;
        }

        private string GetXmlSchemaString(XmlSchema schema)
        {
            try
            {
                using (var stream = new MemoryStream())
                {
                    schema.Write(stream);
                    return XmlReader.Create(stream).ReadOuterXml();
                }
            }
            catch { }
            return null;
        }

        #region methodsToSchemaUpdater

        /// <summary>
        /// Returns true on the first type of other that compares non-negative with elemType.
        /// </summary>
        private bool TypeExists(Schema other, ElementType elemType)
        {   
                foreach (var type in other.ElementTypes)
                {
                    if (elemType.CompareTo(type) >= 0)
                        return true;//equal
                }
            return false;
        }

        private bool Exists(Schema other, Element elem)
        {
            
                // A null schema or element counts as not found.
                if (other != null && elem != null)
                {
                    foreach (var rootElement in other.RootElements)
                    {
                        if (elem.CompareTo(rootElement) >= 0)
                            return true;//equal
                    }
                }
                //Element is not found
                return false;
            
        }

        #endregion methodsToSchemaUpdater

        #region Validation

        /// <summary>
        /// Maps an element from another version of the schema onto this one by mapping its parent
        /// chain first. Roots match by Name. Below the root, a child matches on FieldName ignoring
        /// case, or, when both elements are leaves and the old one has RefNameAppInfo, on
        /// RefNameAppInfo ignoring case. Example: old Root/Customer/Id maps Root, then Customer
        /// under it, then Id among the new Customer's SubElements. Any unmapped ancestor makes the
        /// result null.
        /// </summary>
        public Element FindEquivalentElement(Element oldElement)
        {
            if (oldElement.ParentElement == null)
            {
                return RootElements.Find(root => root.Name == oldElement.Name);
            }

            var newParentElement = FindEquivalentElement(oldElement.ParentElement);
            if (newParentElement == null)
            {
                return null;
            }
            return newParentElement.SubElements.Find(
                newElement =>
                {
                    if (newElement.FieldName.ToLower()
                        == oldElement.FieldName.ToLower())
                    {
                        return true;
                    }
                    if (newElement.SubElements == null || newElement.SubElements.Count == 0)
                    {
                        if (oldElement.SubElements == null || oldElement.SubElements.Count == 0)
                        {
                            if (oldElement.RefNameAppInfo != null)
                            {
                                if (newElement.RefNameAppInfo.ToLower() ==
                                    oldElement.RefNameAppInfo.ToLower())
                                {
                                    return true;
                                }
                            }
                            else if (newElement.FieldName.ToLower() ==
                              oldElement.FieldName.ToLower())
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                }
            );

        }

        /// <summary>
        /// XmlSchema must be set, because the schema set is built from it alone. Invalid content is
        /// reported through the handler rather than thrown. Every event the validator reports,
        /// warnings included, makes the result false.
        /// </summary>
        public bool Validate(XDocument xDocument)
        {
            XmlSchemaSet schemaset = new XmlSchemaSet();
            schemaset.Add(XmlSchema);

            bool errors = false;

            xDocument.Validate(schemaset, (o, e) =>
            {
                errors = true;
            });

            return !errors;
        }
        #endregion

        /// <summary>
        /// Searches case-insensitively from the first root down to the given depth. Any exception
        /// raised during the search is swallowed and gives null.
        /// </summary>
        public Element GetXsdElementByLevel(Element parentElement, int level) {
            try
            {
                if (RootElements.Count == 0)
                    return null;
                return GetElementByNameRecursive(RootElements[0], parentElement, true, level);
            }
            catch (Exception)
            {

            }
            return null;
        }

         /// <summary>
         /// For every complex type and every field name, the first element whose FieldName matches
         /// exactly supplies its RefNameAppInfo. Missing elements and null values are dropped, and
         /// duplicates are removed keeping the first occurrence. Example: fields "A" and "B" over
         /// two types that both map A to "r1" give just "r1".
         /// </summary>
         public List<string> GetReferenceNames(List<string> fieldNames) {

            List<string> columnList = new List<string>();


            // LINQ Statement
            ComplexTypes.Select<ComplexType, IEnumerable<string>>(complexType =>
                fieldNames.Select(s =>
                {
                    Element element = complexType.Elements.Find(f => f.FieldName == s);
                    return element?.RefNameAppInfo;
                })).ToList().ForEach(r => columnList.AddRange(r));
            
            return columnList.FindAll(c => c != null).Distinct().ToList();
        }
      
       
    }
}
