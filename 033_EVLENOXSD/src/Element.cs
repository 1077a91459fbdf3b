/*
 * Models one schema element or attribute, built from an XPath navigator over the schema markup,
 * from a compiled XmlSchemaElement, or from an XmlSchemaObject attribute. Its Type is resolved on
 * first read: a named type through Schema.GetElementType, a ref through Schema.GetElement, or an
 * inline anonymous type. When nothing resolves, the raw type name stays in BaseType and drives the
 * IsDateType, IsNumeric and similar substring checks. SubElements clones the type's attributes and
 * elements under this element, and those positions feed the dash-separated XsdTag paths that
 * GetXsdTag and GetXTag build from an XPath and GetElementByXsdTag walks back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Xml.XPath;

namespace EVLENO.XSD
{
    public class Element : IName, ICloneable, IComparable<Element>
    {
        private const string XsString = "xs:string";
        protected string _name;
        protected Schema _ownerSchema;
        protected ComplexType _complexType;
        protected XPathNavigator _xpathNavigator;
        protected ElementType _elementType ;
        /// <summary>
        /// Filled only by the XmlSchemaElement constructor, from the element's ref name without its
        /// namespace.
        /// </summary>
        public string RefName { get
            {
                return _refName;
            } }
        /// <summary>
        /// When set, Type and FieldName read the compiled schema element instead of the navigator.
        /// </summary>
        private XmlSchemaElement XmlSchemaElement { get; set; }
        /// <summary>
        /// Empty means the attribute was absent; MinOccur and MaxOccur then report 1.
        /// </summary>
        protected string _maxOccur = string.Empty;
        protected string _minOccur = string.Empty;
        protected string _defaultValue = string.Empty;
        protected string _type;
        /// <summary>
        /// These flags cache the last substring test on BaseType and keep their old value while
        /// BaseType is empty; Clone copies them.
        /// </summary>
        protected bool _isDate;
        protected bool _isNumeric;
        protected bool _isFloat;
        protected bool _isPositiveInteger;
        protected bool _isShort;
        protected string _baseUri;
        private bool _isRichtext;

        public XmlSchemaObject XmlSchemaObject { get; set; }
        public Element(Schema schema, ComplexType complexType)
        {
            _ownerSchema = schema;
            this._complexType = complexType;
        }
        /// <summary>
        /// CustomElement uses this constructor to copy another element's schema, complex type and
        /// read-only flag. An element built this way has no navigator or schema object, so its own
        /// Type resolution yields null.
        /// </summary>
        public Element(Schema schema, ComplexType complexType, bool Readonly)
        {
            _ownerSchema = schema;
            this._complexType = complexType;
            _readonly = Readonly;
        }
        /// <summary>
        /// GetAttribute returns an empty string for a missing attribute, so absent occurrence
        /// bounds fall back to 1 and a ref-only element gets its name later through Name.
        /// </summary>
        public Element(XPathNavigator xPathNavigator, Schema schema, ComplexType complexType)
        {
            this._xpathNavigator = xPathNavigator;
            _ownerSchema = schema;
            this._complexType = complexType;
            _name = _xpathNavigator.GetAttribute("name", string.Empty );
            _maxOccur = _xpathNavigator.GetAttribute("maxOccurs", string.Empty );
            _minOccur = _xpathNavigator.GetAttribute("minOccurs", string.Empty);
            _defaultValue = _xpathNavigator.GetAttribute("default", string.Empty);
           
        }
        protected string _xpath;
        private string _caption;
        private bool _readonly;
        protected string _refName;
        private List<Element> _subElements;
        private Element _parentElement;
        private XsdTag _elementXsdTag;
        private bool _nillable;

        /// <summary>
        /// Reads name, occurrence strings, default, namespace, type name and ref name from the
        /// compiled element; the later IsNullOrEmpty checks treat unset occurrence strings as the
        /// default of 1.
        /// </summary>
        public Element(XmlSchemaElement xmlSchemaElement, Schema schema, ComplexType complexType)
        {
            _name = xmlSchemaElement.Name;
            _minOccur = xmlSchemaElement.MinOccursString;
            _maxOccur = xmlSchemaElement.MaxOccursString;
            _defaultValue = xmlSchemaElement.DefaultValue;
            _baseUri = xmlSchemaElement.QualifiedName.Namespace;
            _type = xmlSchemaElement.SchemaTypeName.Name;
            _ownerSchema = schema;
            XmlSchemaElement = xmlSchemaElement;
            _refName = xmlSchemaElement.RefName.Name;
            this._complexType = complexType;
            this._nillable = xmlSchemaElement.IsNillable; 
           
            // Without an annotation, Readonly stays false and ControlLabel and RefNameAppInfo stay
            // null.
            var xmlSchemaAnnotation = xmlSchemaElement.Annotation;
            if (xmlSchemaAnnotation != null)
            {
                // Only appinfo items are considered; "Readonly" text must parse as a bool or
                // construction fails.
                var readonlyInfo = xmlSchemaAnnotation.Items.OfType<XmlSchemaAppInfo>().FirstOrDefault(appInfo => appInfo.Source == "Readonly");
                Readonly = readonlyInfo != null && bool.Parse(readonlyInfo.Markup.First().InnerText);
                // The first appinfo whose source is "refname" supplies RefNameAppInfo from the
                // text of its first markup node.
                var item = xmlSchemaAnnotation.Items.OfType<XmlSchemaAppInfo>().FirstOrDefault(appInfo => appInfo.Source == "refname");
                if (item != null)
                {
                    RefNameAppInfo = item.Markup.First().InnerText;
                }
                // ControlLabel becomes empty, not null, when the annotation has no "Label"
                // appinfo.
                var labelInfo= xmlSchemaAnnotation.Items.OfType<XmlSchemaAppInfo>().FirstOrDefault(appInfo => appInfo.Source == "Label");
                ControlLabel = labelInfo != null ? labelInfo.Markup.First().InnerText : string.Empty;
                DefaultValue = xmlSchemaElement.DefaultValue;
            }
        }
        public string RefNameAppInfo { get; private set; }

        /// <summary>
        /// Only an XmlSchemaAttribute supplies a name and default here; any other object leaves the
        /// name null and the default empty. The occurrence strings stay empty either way, so
        /// MinOccur and MaxOccur report 1.
        /// </summary>
        public Element(XmlSchemaObject xmlSchemaObject, Schema schema, ComplexType complexType)
        {
            XmlSchemaObject = xmlSchemaObject;
            _ownerSchema = schema;
            this._complexType = complexType;
            var attribute = xmlSchemaObject as XmlSchemaAttribute;
            
            if (attribute != null)
            {
                _name = attribute.Name;
                _defaultValue = attribute.DefaultValue;
            }

        }


        /// <summary>
        /// Set only by the constructors that read it, and copied by Clone.
        /// </summary>
        public bool Readonly
        {
            get { return _readonly; }
            private set { _readonly = value; }
        }

        public string ControlLabel { get; private set; }

        protected Element()
        {
        }

        public override string ToString()
        {
            return Name;
        }
        public ComplexType ComplexType
        {
            get { return _complexType; }
            set { _complexType = value; }
        }
        /// <summary>
        /// A compiled element or schema object takes precedence over the navigator. A resolved type
        /// is cached in _elementType, but a null result is not cached, so an unresolvable element
        /// repeats the lookup on every read.
        /// </summary>
        public virtual ElementType Type
        {
            get
            {
                
                if (_elementType == null)
                {
                    if (XmlSchemaElement != null || XmlSchemaObject != null)
                    {
                        PopulateXmlSchemaElementType();
                        return _elementType;
                    }

                    PopulateElementType();
                }
                return _elementType;
            }
        }

        /// <summary>
        /// For a navigator element declared with ref instead of name, the raw ref attribute value
        /// is used and cached. Resolving Type by ref later overwrites it with the referenced
        /// element's name.
        /// </summary>
        public virtual string Name {
            get
            {
                if (string.IsNullOrEmpty(_name))
                {
                    if (this._xpathNavigator != null)
                    {
                        _name = this._xpathNavigator.GetAttribute("ref", string.Empty);
                    }
                }
                return _name;
            }
            set { _name = value; }
        }

        /// <summary>
        /// Takes the text of the first appinfo of any source, so an element whose first appinfo is
        /// Readonly or Label returns that text. An annotated element with no appinfo falls through
        /// to Name without checking the complex type's AppInfo.
        /// </summary>
        public virtual string FieldName
        {
            get
            {
                if ((XmlSchemaElement != null) && XmlSchemaElement.Annotation != null)
                {
                    var h = XmlSchemaElement.Annotation.Items.OfType<XmlSchemaAppInfo>().FirstOrDefault();
                    if (h != null)
                    {
                        var fn = h.Markup.FirstOrDefault();
                        if (fn == null)
                        {
                            return this.Name;
                        }

                        return fn.InnerText;
                    }
                }
                else if (Type is ComplexType)
                {
                    var ct = (Type as ComplexType);
                    if (ct.AppInfo != null)
                    {
                        return ct.AppInfo;
                    }
                }
               
                return this.Name;
            }
            // Only rewrites the text of an existing first appinfo markup node; with no annotation,
            // appinfo or markup, the value is discarded.
            set
            {
                if ((XmlSchemaElement != null))
                {
                    if (XmlSchemaElement.Annotation != null)
                    {

                        var h = XmlSchemaElement.Annotation.Items.OfType<XmlSchemaAppInfo>().FirstOrDefault();
                        if (h != null)
                        {
                            var fn = h.Markup.FirstOrDefault();
                            if (fn != null)
                            {
                                fn.InnerText = value;

                            }
                        }
                    }
                }
            }
        }

        
        /// <summary>
        /// Reads a comma-separated list from the "WorkflowFields" appinfo and returns the siblings
        /// under ParentElement, attributes included, whose Name matches exactly; a parent must be
        /// set when that appinfo exists. Names are not trimmed, so "A,B" matches A and B, but "A,
        /// B" looks for " B".
        /// </summary>
        public virtual List< Element> WorkflowFields
        {
            get
            {
                if ((XmlSchemaElement != null) && XmlSchemaElement.Annotation != null)
                {
                    var wFoundNode = XmlSchemaElement.Annotation.Items.OfType<XmlSchemaAppInfo>().FirstOrDefault(a=>a.Source=="WorkflowFields");
                    if (wFoundNode != null)
                    {
                        
                        var wNode = wFoundNode.Markup.FirstOrDefault();
                        if (wNode!=null)
                        {
                            List <string > wFieldsInString = wNode.InnerText.Split(Convert.ToChar(",")).ToList();
                            var wElements= this.ParentElement.SubElements.FindAll(l=>wFieldsInString.Contains(l.Name));
                            return wElements;
                        }
                    }
                }
                return new List<Element>();

            }
        }

        /// <summary>
        /// Reading this triggers Type resolution, and the result is empty whenever Type resolves.
        /// The stored type name is returned only when Type is null, for example for a name that
        /// GetElementType did not resolve.
        /// </summary>
        public virtual string BaseType
        {
            get
            {
                if (Type != null)
                {
                    return string.Empty;
                }

                return _type;
            }
            internal set { _type = value; }
        }

        /// <summary>
        /// A substring test on BaseType, so a stored name such as "date" or "dateTime" gives true.
        /// </summary>
        public bool IsDateType
        {
            get
            {
                if (!string.IsNullOrEmpty(BaseType))
                {
                    _isDate = BaseType.Contains("date");
                }

                return _isDate;
            }
        }

        public bool IsBoolean
        {
            get
            {
                return !string.IsNullOrEmpty(BaseType) && BaseType.Contains("boolean");
            }
        }

        /// <summary>
        /// A missing value means 1; a non-numeric string makes long.Parse throw.
        /// </summary>
        public virtual long MinOccur
        {
            get
            {
                if (!string.IsNullOrEmpty(_minOccur))
                {
                    return long.Parse(_minOccur);
                }

                return 1;
            }
        }

        /// <summary>
        /// "unbounded" maps to long.MaxValue so callers can compare it numerically; any other
        /// non-numeric text makes long.Parse throw.
        /// </summary>
        public virtual long MaxOccur
        {
            get
            {
                if (!string.IsNullOrEmpty(_maxOccur))
                {
                    if (_maxOccur == "unbounded")
                    {
                        return long.MaxValue;
                    }

                    return long.Parse(_maxOccur);
                }

                return 1;
            }
        }

        /// <summary>
        /// Contains is case-sensitive, so "int" and "integer" match while "positiveInteger" and
        /// "unsignedInt" do not.
        /// </summary>
        public bool IsNumeric
        {
            get
            {
                if (!string.IsNullOrEmpty(BaseType))
                {
                    _isNumeric = BaseType.Contains("int");
                }

                return _isNumeric;
            }
        }
        public bool IsFloat
        {
            get
            {
                if (!string.IsNullOrEmpty(BaseType))
                {
                    _isFloat = BaseType.Contains("float");
                }

                return _isFloat;
            }
        }
        public bool IsShort
        {
            get
            {
                if (!string.IsNullOrEmpty(BaseType))
                {
                    _isShort = BaseType.Contains("short");
                }

                return _isShort;
            }
        }

        public bool IsPositiveInteger
        {
            get
            {
                if (!string.IsNullOrEmpty(BaseType))
                {
                    _isPositiveInteger = BaseType.Contains("positiveInteger");
                }

                return _isPositiveInteger;
            }
        }

        public string DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }

        public virtual Schema Schema
        {
            get { return _ownerSchema; }
            set { _ownerSchema = value; }
        }
        /// <summary>
        /// For an element built from XmlSchemaElement, the stored value is its qualified name's
        /// namespace, and that is what Uri returns.
        /// </summary>
        public string Uri
        {
            get
            {
                // A stored value wins; otherwise the navigator's base URI is used when present.
                if (_baseUri != null)
                {
                    return _baseUri;
                }
                return _xpathNavigator != null ? _xpathNavigator.BaseURI : null;
            }
            set
            {
                _baseUri = value;
            }
        }
        public string Xpath
        {
            get
            {
                return _xpath;
            }
            set
            {
                _xpath = value;
            }

        }
        /// <summary>
        /// Only a SimpleType carries the HTML and system-field flags; any other or unresolved type
        /// gives false.
        /// </summary>
        public bool IsHtml
        {
            get
            {
                return (this.Type is SimpleType) ? (this.Type as SimpleType).IsHtml : false;
            }
        }
        public bool IsSystemField
        {
            get
            {
                return (this.Type is SimpleType) ? (this.Type as SimpleType).IsSystemField : false;
            }
        }
        public bool IsRichtext
        {
            get { return _isRichtext; }
        }
        public string Caption
        {
            get
            {
                return _caption;
            }
            set
            {
                _caption = value;
            }
        }
        /// <summary>
        /// The tag object is created once; its string is computed only when TagString is first
        /// read.
        /// </summary>
        private void CreateXsdTag()
        {
            this.XsdTag = new XsdTag(this);
        }
        /// <summary>
        /// Reads the navigator, so it applies only to elements built from one.
        /// </summary>
        public bool HasAttribute(string attrib)
        {
            return !string.IsNullOrEmpty(this._xpathNavigator.GetAttribute(attrib, ""));
        }
        /// <summary>
        /// Handles navigator-built elements in three cases. With no type or ref, the type is
        /// inline: only a complexType child is recognised, matched by local name, and _type becomes
        /// xs:string. A ref copies the referenced element's type, base type and name. A named type
        /// is looked up, and if it is not found its raw name is kept in _type for the substring
        /// checks.
        /// </summary>
        private void PopulateElementType()
        {
            if (this._xpathNavigator != null)
            {
                var typeAttribValue = this._xpathNavigator.GetAttribute("type", "");
                var refAttribValue = this._xpathNavigator.GetAttribute("ref", "");
                if (string.IsNullOrEmpty(typeAttribValue) && string.IsNullOrEmpty(refAttribValue))
                {
                    this._type = XsString;
                    var typeNode = this._xpathNavigator.SelectSingleNode("./*[local-name()= 'complexType']");
                    if (typeNode != null)
                    {

                        this._elementType = new ComplexType(typeNode, Schema);
                    }

                }
                else if (!string.IsNullOrEmpty(refAttribValue))
                {
                    // The full ref value, including any prefix, is the lookup key; if no element
                    // is found, the type stays null.
                    var Elem = Schema.GetElement(refAttribValue);
                    if (Elem != null)
                    {
                        this._elementType = Elem.Type;
                        this._type = Elem.BaseType;
                        this._name = Elem.Name;
                    }
                }
                else
                {
                    this._elementType= Schema.GetElementType(typeAttribValue);
                    if (this._elementType == null)
                    {
                        this._type = typeAttribValue;
                    }
                }

            }
        }
        /// <summary>
        /// A compiled element wins over a schema object when both are set.
        /// </summary>
        private void PopulateXmlSchemaElementType()
        {
            if (XmlSchemaElement != null || XmlSchemaObject != null)
            {
                if (this.XmlSchemaElement != null)
                {
                    PopulateXmlSchemaElementTypeForElements();
                    return;
                }
                PopulateXmlSchemaElementTypeForAttributes();
               

            }
        }


        /// <summary>
        /// Follows the same three cases as the navigator path, but an inline simple type also
        /// yields a SimpleType, and both inline cases pass the element's name to the new type.
        /// </summary>
        private void PopulateXmlSchemaElementTypeForElements()
        {
            var typeAttribValue = this.XmlSchemaElement.SchemaTypeName.Name;
            var refAttribValue = this.XmlSchemaElement.RefName.Name;
            if (string.IsNullOrEmpty(typeAttribValue) && string.IsNullOrEmpty(refAttribValue))
            {
                this._type = XsString;
                if ((this.XmlSchemaElement.SchemaType) is XmlSchemaComplexType)
                {
                    this._elementType = new ComplexType((this.XmlSchemaElement.SchemaType) as XmlSchemaComplexType, Schema,
                        this.XmlSchemaElement.Name);
                }
                else if ((this.XmlSchemaElement.SchemaType) is XmlSchemaSimpleType)
                {
                    this._elementType = new SimpleType((this.XmlSchemaElement.SchemaType) as XmlSchemaSimpleType, Schema,
                        this.XmlSchemaElement.Name);
                }

            }
            else if (!string.IsNullOrEmpty(refAttribValue))
            {
                var Elem = Schema.GetElement(refAttribValue);
                if (Elem != null)
                {
                    this._elementType = Elem.Type;
                    _type = Elem.BaseType;
                    _name = Elem.Name;
                }
            }
            else
            {
                this._elementType = Schema.GetElementType(typeAttribValue);
                if (this._elementType == null)
                {
                    this._type = typeAttribValue;
                }
            }
        }
        /// <summary>
        /// Objects other than XmlSchemaAttribute keep a null type. An inline attribute always gets
        /// a SimpleType built from its SchemaType and named after the attribute.
        /// </summary>
        private void PopulateXmlSchemaElementTypeForAttributes()
        {
            if (this.XmlSchemaObject != null)
            {
                var xmlSchemaAttribute = this.XmlSchemaObject as XmlSchemaAttribute;
                if (xmlSchemaAttribute == null)
                {
                    return;
                }

                var typeAttribValue = xmlSchemaAttribute.SchemaTypeName.Name;
                var refAttribValue = xmlSchemaAttribute.RefName.Name;
                if (string.IsNullOrEmpty(typeAttribValue) && string.IsNullOrEmpty(refAttribValue))
                {
                    this._type = XsString;
                    this._elementType = new SimpleType(xmlSchemaAttribute.SchemaType, Schema,
                        xmlSchemaAttribute.Name);
                    
                }
                else if (!string.IsNullOrEmpty(refAttribValue))
                {
                    var Elem = Schema.GetElement(refAttribValue);
                    if (Elem != null)
                    {
                        this._elementType = Elem.Type;
                        _type = Elem.BaseType;
                        _name = Elem.Name;
                    }
                }
                else
                {
                    this._elementType = Schema.GetElementType(typeAttribValue);
                    if (this._elementType == null)
                    {
                        this._type = typeAttribValue;
                    }
                }
            }
        }

        /// <summary>
        /// Appends "-n" to previosTag for each bracketed segment from xPathIndex on, where n is the
        /// child's position in SubElements, then recurses into that child while segments remain
        /// below xPathLength. A segment without '[' or an index past the parts stops the walk and
        /// leaves the tag unchanged. Example: previosTag "0", a type with 2 attributes and elements
        /// Name then Item, segment "ns:Item[2]": Name moves the count from 2 to 3, Item matches,
        /// and previosTag becomes "0-3".
        /// </summary>
        public void GetXsdTag(string xPath, int xPathIndex, ref string previosTag, int xPathLength)
        {
            if (this.Type != null)
            {
                // SubElements list a complex type's attributes first, so element positions start
                // after them.
                int count = this.Type is ComplexType ? ((ComplexType)this.Type).Attributes.Count : 0;
                var xPathParts = xPath.Split('/');
                if (xPathIndex >= xPathParts.Length)
                {
                    return;
                }

                // Only the part after the last ':' is compared, so prefixes are ignored.
                var items = xPathParts[xPathIndex].Split(':');
                string elementName = items[items.Length - 1];

                if (elementName.Contains("["))
                {
                    // The bracket index is discarded; the tag records the child's position among
                    // the SubElements, matched case-insensitively.
                    string elementName2 = elementName.Remove(elementName.IndexOf('['));
                    foreach (Element element in this.Type.Elements)
                    {
                        if (element.Name.ToLower() == elementName2.ToLower())
                        {
                            previosTag = previosTag + "-" + count;
                            if (xPathLength > (xPathIndex + 1))
                            {
                                element.GetXsdTag(xPath, xPathIndex + 1, ref previosTag, xPathLength);
                            }
                            break;
                        }
                        count++;
                    }
                }
            }
        }

        /// <summary>
        /// Works like GetXsdTag but compares each segment whole and case-sensitively, so "Item"
        /// matches while "Item[1]" matches nothing. It does not check xPathIndex against the
        /// segment count before indexing.
        /// </summary>
        public void GetXTag(string xPath, int xPathIndex, ref string previosTag, int xPathLength)
        {
            if (this.Type != null)
            {
                var items = xPath.Split('/')[xPathIndex].Split(':');
                string elementName = items[items.Length - 1];
                int count = this.Type is ComplexType ? ((ComplexType)this.Type).Attributes.Count : 0;
                foreach (Element element in this.Type.Elements)
                {
                    if (element.Name == elementName)
                    {
                        previosTag = previosTag + "-" + count;
                        if (xPathLength > (xPathIndex + 1))
                        {
                            element.GetXTag(xPath, xPathIndex + 1, ref previosTag, xPathLength);
                        }
                        break;
                    }
                    count++;
                }
            }
        }

        /// <summary>
        /// Reverses the tag: each part from index on is parsed as an int and used as a position in
        /// SubElements, recursing into the chosen child. Example: parts {"0","3","1"} with index 1
        /// return SubElements[3] of this element, then that child's SubElements[1]. Returns null
        /// when Type is null, the parts run out, or a position is past the list; a non-numeric part
        /// makes int.Parse throw.
        /// </summary>
        public Element GetElementByXsdTag(string[] xsdTag, int index)
        {

            if (this.Type == null)
            {
                return null;
            }
            var compElements = this.SubElements;
            if (index >= xsdTag.Length)
            {
                return null;
            }
            int ind = int.Parse(xsdTag[index]);
            Element retVal = null;
            if (compElements.Count > ind)
            {
                if (compElements.Count > ind)
                {
                    retVal = compElements[ind];
                    index++;
                    if (xsdTag.Length > index)
                    {
                        retVal = retVal.GetElementByXsdTag(xsdTag, index);
                    }
                }
                else
                {
                    return null;
                }
            }
            return retVal;
        }


        public void GenerateXmlNode()
        {

        }


        /// <summary>
        /// Copies the parsed fields and shares the navigator, schema element and resolved type. The
        /// copy has no parent, sub-elements, tag or caption, so FillNestedElements can attach it to
        /// a new parent, and its tag is computed from that new position.
        /// </summary>
        public virtual object Clone()
        {
            Element element = new Element(this._ownerSchema, this._complexType);
            {
                
                element._xpathNavigator = _xpathNavigator;
                element.XmlSchemaElement = XmlSchemaElement;
                element._type = _type;
                element._defaultValue = _defaultValue;
                element._isDate = _isDate;
                element._isNumeric = _isNumeric;
                element._isFloat = _isFloat;
                element._isPositiveInteger = _isPositiveInteger;
                element._elementType = _elementType;
                element._isShort = _isShort;
                element._maxOccur = _maxOccur;
                element._minOccur = _minOccur;
                element._name = _name;
                element._ownerSchema = _ownerSchema;
                element._readonly = Readonly;
                element.RefNameAppInfo = RefNameAppInfo;
            };
            return element;

        }
        /// <summary>
        /// Returns only 0 (equivalent) or -1, so it tests equivalence rather than ordering. It
        /// requires equal complex type names when both sides have one, case-insensitively equal
        /// names and equal MinOccur. With both types resolved, it also needs equal type names and
        /// type classes; an unregistered type is then compared element by element through
        /// ElementType.CompareTo, while a registered one counts as equal. A null other returns 0.
        /// </summary>
        public int CompareTo(Element other)
        {
            bool retVal = true;
            if (other != null)
            {
                if (this.ComplexType != null && other.ComplexType != null)
                {
                    retVal = this.ComplexType.Name == other.ComplexType.Name;
                }
                retVal = retVal && this.Name.ToLower() == other.Name.ToLower();
                retVal = retVal && this.MinOccur == other.MinOccur;
                if (this.Type != null && other.Type != null)
                {
                    retVal = retVal && this.Type.Name.ToLower() == other.Type.Name.ToLower();
                    retVal = retVal && this.Type.GetType().Name == other.Type.GetType().Name;
                    if (retVal)
                    {
                        if (!this._ownerSchema.ElementTypes.Contains(this.Type))
                        {
                            return this.Type.CompareTo(other.Type);
                            
                        }
                        if (this.Type is SimpleType)
                        {
                            retVal = this.Type.Name == other.Type.Name;
                            return 0;
                        }
                        return 0;
                    }
                }
                // When either type is unresolved, the stored base type names must also match.
                retVal = retVal && this.BaseType == other.BaseType;
            }
            if (retVal)
            {
                return 0;
            }
            return -1;


        }
        /// <summary>
        /// Built on first read; stays null while Type is null.
        /// </summary>
        public List<Element> SubElements {
            get
            {
                if (_subElements == null && Type != null)
                {
                    FillNestedElements();
                }
                return _subElements;
            }
            
        }

        /// <summary>
        /// Clones every element of the type and every complex-type attribute, gives each this
        /// element as parent, then puts the attributes first. Example: 2 attributes and 3 elements
        /// give attributes at positions 0 and 1 and elements at 2 to 4, the positions GetXsdTag
        /// counts. Returns at once if already filled, so later changes to the type's elements are
        /// not picked up.
        /// </summary>
        public void FillNestedElements()
        {
            if (Type == null)
                return;
            if (_subElements != null)
            {
                return;
            }
            _subElements = new List<Element>();
            foreach (Element element in Type.Elements)
            {
                Element item = element.Clone() as Element;
                if (item != null)
                {
                    item.SetParentElement(this);

                    this._subElements.Add(item);
                }
            }
            var ct = this.Type as ComplexType;
            if (ct != null && ct.Attributes != null)
            {
                var wAttribList = new List<Attribute>();
                foreach (var item in ct.Attributes)
                {
                    Attribute item2 = item.Clone() as Attribute;
                    if (item2 != null)
                    {
                        item2.SetParentElement(this);
                        wAttribList.Add(item2);
                    }
                }
                if (wAttribList.Count > 0)
                {
                    this._subElements.InsertRange(0, wAttribList);
                }
            }
        }

        /// <summary>
        /// Only the first parent is kept; later calls are ignored.
        /// </summary>
        internal void SetParentElement(Element element)
        {
            if (ParentElement == null)
            {
                ParentElement = element;
            }
        }

        public Element ParentElement
        {
            get { return _parentElement; }
            private set { _parentElement = value; }
        }
        /// <summary>
        /// The tag string is cached on first read, so the element's parent must be set before then.
        /// A parentless element takes its index in the schema's root list instead.
        /// </summary>
        public virtual XsdTag XsdTag
        {
            get
            {

                if (_elementXsdTag == null)
                {
                    CreateXsdTag();
                    

                }
                return _elementXsdTag;

            }
            private set { _elementXsdTag = value; }

        }
        /// <summary>
        /// True only when MinOccur is 0 and the element is a date, int, float or short type by the
        /// BaseType checks, or is marked nillable. Example: minOccurs="0" with an unresolved "date"
        /// type gives true; minOccurs 1 with nillable="true" gives false.
        /// </summary>
        public bool Nillable
        {
            get
            {
                return (MinOccur == 0 && (IsDateType || IsNumeric || IsFloat || IsShort || _nillable));
            }
        }
    }
}
