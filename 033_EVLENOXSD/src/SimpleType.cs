/*
 * Models an XSD simple type whose values are either an enumeration or a set of regex patterns,
 * plus flags read from its annotation appinfo. It is built either from an XPath navigator over the
 * schema text or from a compiled XmlSchemaType, and each route has its own populate override:
 * PopulateElements walks the iterator chosen in the constructor, while PopulateXmlSchemaElements
 * walks the compiled restriction facets. Both fill the shared _elements list with EnumValue
 * entries and set _baseType, guarded so they run once. The appinfo flags are read from the
 * compiled annotation only and are mostly cached in nullable fields after a successful read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Xml.XPath;

namespace EVLENO.XSD
{
    public class SimpleType : ElementType
    {
        private const string EnumerationXpath = "./*[local-name()= 'restriction']/*[local-name()= 'enumeration']";
        private const string PatternXpath = "./*[local-name()= 'restriction']/*[local-name()= 'pattern']";
        /// <summary>
        /// Holds the enumeration nodes on the XPath path, or the pattern nodes when no enumeration
        /// exists; it stays null on the compiled path.
        /// </summary>
        private readonly XPathNodeIterator _nodeIterator;
        private bool _isPattern;
        /// <summary>
        /// Pattern values, filled by PopulateElements on the XPath path; null until a populate
        /// method runs.
        /// </summary>
        private string[] _pattern;
        private bool? _isHtml;
        private bool? _isSystemField;
        private string _appInfo;
        /// <summary>
        /// Text of the second appinfo element, cached once found.
        /// </summary>
        private string _appInfoTabularColumns;
        private Dictionary<string, string> _tabularFieldColumns;
        private bool? _iscdata;
        private bool? _isReadOnly;

        public SimpleType(Schema schema)
            : base(schema)
        {
        }

        public SimpleType(XPathNavigator xPathNavigator, Schema schema)
            : base(xPathNavigator, schema)
        {
            // Enumeration facets take precedence: patterns are searched only when none exist, so a
            // restriction carrying both is treated as an enum.
            _nodeIterator = XpathNavigator.Select(EnumerationXpath);

            if (_nodeIterator.Count == 0)
            {
                _nodeIterator = xPathNavigator.Select(PatternXpath);
                if (_nodeIterator.Count > 0)
                {
                    _isPattern = true;
                }
            }
        }

        public SimpleType(XmlSchemaType xmlSchemaType, Schema schema, string name)
            : base(xmlSchemaType, schema, name)
        {
        }

        /// <summary>
        /// Recomputed on every read. On the compiled path only enumeration facets are counted.
        /// </summary>
        public override bool IsEnum
        {
            get
            {
                if (XmlSchemaType != null)
                {
                    var simpleType = XmlSchemaType as XmlSchemaSimpleType;
                    var restriction = simpleType != null ? simpleType.Content as XmlSchemaSimpleTypeRestriction : null;
                    int count = restriction != null ? restriction.Facets.OfType<XmlSchemaEnumerationFacet>().Count() : 0;
                    // Example: a restriction with three enumeration facets and one pattern facet
                    // counts 3, but once ExtractEnumerationFacet has set _isPattern the result is
                    // false.
                    _isEnum = count > 0 && !_isPattern;
                }
                else
                {
                    // On the XPath path this is true exactly when the constructor found
                    // enumeration nodes, since _isPattern is set only when the iterator holds
                    // patterns instead.
                    _isEnum = _nodeIterator.Count > 0 && !_isPattern;
                }

                return _isEnum;
            }
        }

        public bool IsPattern
        {
            get
            {
                return _isPattern;
            }
        }

        public string[] Patterns
        {
            get
            {
                return _pattern;
            }
        }

        public bool IsHtml
        {
            get
            {
                return ExtractAppInfoHtml();
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return ExtractAppInfoReadOnly();
            }
        }

        public bool IsSystemField
        {
            get
            {
                return ExtractAppInfoSystemField();
            }
        }

        public string AppInfo
        {
            get
            {
                // IsSystemField is read first, and that read is what fills _appInfo, so the
                // ternary's order matters; text from a non-system field comes back as an empty
                // string.
                return IsSystemField ? _appInfo : string.Empty;
            }
        }

        public override string AppInfoTabularColumns
        {
            get
            {
                // Only a found second appinfo is cached; when there is none, string.Empty comes
                // back and the annotation is searched again on the next read.
                return _appInfoTabularColumns ?? ExtractAppInfoTabularField();
            }
        }

        public override Dictionary<string, string> TabularFieldColumns
        {
            get
            {
                // _tabularFieldColumns is not assigned in this class, so each read parses the
                // columns anew.
                return _tabularFieldColumns ?? ExtractTabularFieldColumns();
            }
        }

        /// <summary>
        /// Parses a comma list of Name[index] items into a map from index to name. Example:
        /// "Title[0],State[1]," gives {"0": "Title", "1": "State"}, and the empty item after the
        /// trailing comma is skipped.
        /// </summary>
        private Dictionary<string, string> ExtractTabularFieldColumns()
        {
            var tabularColumns = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(AppInfoTabularColumns))
            {
                foreach (string item in AppInfoTabularColumns.Split(',').ToList())
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        // An item without '[' leaves split with one entry, so split[1] throws; a
                        // repeated index makes Add throw.
                        var split = item.Split('[');
                        string columnName = split[0];
                        string index = split[1].Replace("]", string.Empty);
                        tabularColumns.Add(index, columnName);
                    }
                }
            }

            return tabularColumns;
        }

        public override bool IsCData
        {
            get
            {
                if (!_iscdata.HasValue)
                {
                    // AppInfoTabularColumns yields string.Empty rather than null when nothing is
                    // found, so the lazy default comes out true; only the setter makes this false.
                    _iscdata = AppInfoTabularColumns != null;
                }

                return _iscdata.GetValueOrDefault();
            }

            set
            {
                _iscdata = value;
            }
        }

        /// <summary>
        /// Reads the first appinfo's first markup node and flags a system field when its text
        /// starts with "System." or "Microsoft.VSTS.TCM.". The text is kept in _appInfo for the
        /// AppInfo property.
        /// </summary>
        private bool ExtractAppInfoSystemField()
        {
            if (!_isSystemField.HasValue)
            {
                var simpleType = XmlSchemaType as XmlSchemaSimpleType;
                if (simpleType != null)
                {
                    var annotation = simpleType.Annotation;
                    if (annotation == null)
                    {
                        // Negative results from a missing annotation or appinfo are not cached, so
                        // the annotation is checked again on each read.
                        return false;
                    }

                    var appInfo = annotation.Items.OfType<XmlSchemaAppInfo>().FirstOrDefault();
                    if (appInfo == null)
                    {
                        return false;
                    }

                    var info = appInfo.Markup.FirstOrDefault();
                    if (info != null)
                    {
                        _appInfo = info.InnerText;
                        _isSystemField = _appInfo.StartsWith("System.") || _appInfo.StartsWith("Microsoft.VSTS.TCM.");
                        return _isSystemField.GetValueOrDefault();
                    }
                }

                // Reached when there is no compiled simple type, as on the XPath path, or when the
                // appinfo has no markup.
                return false;
            }

            return _isSystemField.GetValueOrDefault();
        }

        /// <summary>
        /// The tabular column list is taken from the second appinfo element, at index 1, while the
        /// first one is what the other extractors read. Example: an appinfo "System.Title" followed
        /// by an appinfo "Title[0]" yields "Title[0]".
        /// </summary>
        private string ExtractAppInfoTabularField()
        {
            var simpleType = XmlSchemaType as XmlSchemaSimpleType;
            if (simpleType != null)
            {
                var annotation = simpleType.Annotation;
                if (annotation == null)
                {
                    return string.Empty;
                }

                var appInfoSet = annotation.Items.OfType<XmlSchemaAppInfo>();
                // The list is materialised so that Count and ElementAt don't run the OfType filter
                // again.
                var appInfo = appInfoSet as IList<XmlSchemaAppInfo> ?? appInfoSet.ToList();
                if (appInfo.Count() < 2)
                {
                    return string.Empty;
                }

                var info = appInfo.ElementAt(1).Markup.FirstOrDefault();
                if (info != null)
                {
                    _appInfoTabularColumns = info.InnerText;
                    return _appInfoTabularColumns;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// XPath path. The iterator is walked once here, for either enum values or patterns.
        /// _baseType is the base attribute of the restriction child, or of the first child when
        /// there is no restriction.
        /// </summary>
        protected override void PopulateElements()
        {
            // The null check makes population run once; later calls keep the lists built the first
            // time.
            if (_elements == null)
            {
                _elements = new List<Element>();
                // Each enumeration node becomes one EnumValue; pattern nodes add no elements, only
                // strings in _pattern.
                if (!_isPattern)
                {
                    foreach (XPathNavigator node in _nodeIterator)
                    {
                        var element = new EnumValue(node, XmlSchema, null);
                        _elements.Add(element);
                    }
                }
                else
                {
                    _pattern = new string[_nodeIterator.Count];
                    // MoveNext is called once per slot, and the value attribute of each pattern
                    // node lands at the same index.
                    for (int i = 0; i < _nodeIterator.Count; i++)
                    {
                        _nodeIterator.MoveNext();
                        var patternNode = _nodeIterator.Current;
                        if (patternNode != null)
                        {
                            _pattern.SetValue(patternNode.GetAttribute("value", ""), i);
                        }
                    }
                }

                // Moving a clone keeps the shared XpathNavigator on the type node, which the
                // restriction lookup below still relies on.
                var xPathNavigator = XpathNavigator.Clone();
                if (xPathNavigator.MoveToFirstChild())
                {
                    var restrictionNode = XpathNavigator.SelectSingleNode("./*[local-name()= 'restriction']");
                    // Yields the prefixed name as written, for example "xs:string", or an empty
                    // string when the attribute is absent.
                    _baseType = (restrictionNode ?? xPathNavigator).GetAttribute("base", "");
                }
            }
        }

        protected override void PopulateXmlSchemaElements()
        {
            if (_elements == null)
            {
                _elements = new List<Element>();

                if (!_isPattern)
                {
                    ExtractEnumerationFacet();
                }
                else
                {
                    _pattern = new string[EnumerationFacetCount()];
                    for (int i = 0; i < EnumerationFacetCount(); i++)
                    {
                    }
                    
                }

                var xmlSchemaType = XmlSchemaType;
                if (XmlSchemaType != null)
                {
                    // Gives the CLR name of the base's value type, for example "String" for an
                    // xs:string base, unlike the prefixed XSD name the XPath path stores.
                    _baseType = xmlSchemaType.BaseXmlSchemaType.Datatype.ValueType.Name;
                }
            }
        }

        /// <summary>
        /// Adds one EnumValue per enumeration facet, in facet order. Meeting any pattern facet sets
        /// _isPattern, which turns IsEnum false even though the enum values stay in _elements.
        /// </summary>
        private void ExtractEnumerationFacet()
        {
            var simpleType = XmlSchemaType as XmlSchemaSimpleType;
            if (simpleType != null)
            {
                var restriction = simpleType.Content as XmlSchemaSimpleTypeRestriction;
                if (restriction != null)
                {
                    foreach (XmlSchemaObject item in restriction.Facets)
                    {
                        if (item is XmlSchemaEnumerationFacet)
                        {
                            var element = new EnumValue(item, XmlSchema, null);
                            _elements.Add(element);
                        }
                        else if (item is XmlSchemaPatternFacet)
                        {
                            _isPattern = true;
                        }
                    }
                }
            }
        }

        

        /// <summary>
        /// True only when the first appinfo's first markup node has the exact, case-sensitive text
        /// "HTML". The answer is cached once an appinfo is found, but a missing annotation is
        /// checked again each time.
        /// </summary>
        private bool ExtractAppInfoHtml()
        {
            if (!_isHtml.HasValue)
            {
                var simpleType = XmlSchemaType as XmlSchemaSimpleType;
                if (simpleType != null)
                {
                    var annotation = simpleType.Annotation;
                    if (annotation == null)
                    {
                        return false;
                    }

                    var appInfo = annotation.Items.OfType<XmlSchemaAppInfo>().FirstOrDefault();
                    if (appInfo == null)
                    {
                        return false;
                    }

                    var src = appInfo.Markup.FirstOrDefault();
                    _isHtml = src != null && src.InnerText == "HTML";
                }

                return _isHtml.GetValueOrDefault();
            }

            return _isHtml.GetValueOrDefault();
        }

        private bool ExtractAppInfoReadOnly()
        {
            if (!_isReadOnly.HasValue)
            {
                var simpleType = XmlSchemaType as XmlSchemaSimpleType;
                if (simpleType != null)
                {
                    var annotation = simpleType.Annotation;
                    if (annotation == null)
                    {
                        return false;
                    }
                    // Unlike the other flags, this finds the appinfo by its source attribute,
                    // compared in lower case with "readonly", wherever it sits in the list.
                    var appInfo = annotation.Items.OfType<XmlSchemaAppInfo>().ToList().Find(src => { return (src.Source != null && src.Source.ToLower() == "readonly"); });
                    if (appInfo == null)
                    {
                        return false;
                    }
                    if (appInfo.Markup == null)
                    {
                        return false;
                    }
                    var source = appInfo.Markup.FirstOrDefault();
                    if (source == null || string.IsNullOrEmpty(source.InnerText))
                    {
                        return false;
                    }
                    bool isReadOnly;
                    // bool.TryParse accepts "true" or "false" in any letter case; any other text
                    // leaves isReadOnly false, and that false is cached.
                    bool.TryParse(source.InnerText, out isReadOnly);
                    _isReadOnly = isReadOnly;
                    return isReadOnly;
                }

                // There is no compiled simple type here, so nothing is cached and false is
                // returned.
                return _isReadOnly.GetValueOrDefault();
            }

            return _isReadOnly.GetValueOrDefault();
        }

        /// <summary>
        /// Counts every facet of the restriction, whatever its kind. Example: two pattern facets
        /// and a maxLength give 3, and a type without a restriction gives 0.
        /// </summary>
        private int EnumerationFacetCount()
        {
            var simpleType = XmlSchemaType as XmlSchemaSimpleType;
            if (simpleType != null)
            {
                var restriction = simpleType.Content as XmlSchemaSimpleTypeRestriction;
                if (restriction != null)
                {
                    return restriction.Facets.Count;
                }
            }

            return 0;
        }
    }
}
