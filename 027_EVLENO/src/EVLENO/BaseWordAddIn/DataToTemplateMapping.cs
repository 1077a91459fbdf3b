/*
 * Holds one data element's mapping: the XML element, its schema element, its absolute XPath, and
 * flags and links that DataSource and callers set. The XPath is computed once in the constructor,
 * while the neighbouring elements and the schema tag are computed on first read and then cached in
 * fields. Child mappings, Top, Bottom and OpenXmlMapping are slots filled from outside.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using SmartWordInterface;
using EVLENO.Utility;
using EVLENO.XSD;

namespace EVLENO.BaseWordAddIn
{
    #region Data To Template Mapping
    /// <summary>
    /// Stores the mapping between the data and template
    /// </summary>
    public class DataToTemplateMapping
    {
        #region Fields
        /// <summary>
        /// Fixed at construction, so it does not follow later moves of the element within its tree.
        /// </summary>
        private readonly string _xPath;

        private XElement _lastElement;
        private readonly Element _xsdElement;
        private readonly XElement _xElement;
        private string _parentId;
        private string _elemenXsdTag;
        private readonly bool _isGroup;
        private XElement _nextElement;

        private readonly List<DataToTemplateMapping> _children = new List<DataToTemplateMapping>();
        #endregion

        #region Properties
        public DataToTemplateMapping(Element xsdElement, XElement xElement, bool isGroup = false)
        {
            IsMapped = false;
            // xElement must not be null, since its XPath is read immediately.
            _xPath = xElement.GetAbsoluteXPath();
            _xsdElement = xsdElement;
            _xElement = xElement;
            _isGroup = isGroup;
        }

        public string Xpath
        {
            get
            {
                return _xPath;
            }
        }

        public XElement LastElement
        {
            get
            {
                // Cached after the first non-null result; a cached element is not refreshed if the
                // tree later changes.
                if (_lastElement == null)
                {
                    _lastElement = GetLastElement();
                }
                return _lastElement;
            }
        }

        public XElement NextElement
        {
            get
            {
                // Same caching as LastElement, except that null is common here: it is returned,
                // and recomputed on each read, whenever the element has no following sibling.
                if (_nextElement == null)
                {
                    _nextElement = GetNextEement();
                }
                return _nextElement;
            }
        }

        public string LastElementXpath
        {
            get
            {
                return LastElement == null ? string.Empty : LastElement.GetAbsoluteXPath();
            }
        }

        /// <summary>
        /// DataSource sets this to the parent element's absolute XPath, the same key under which a
        /// leaf's container is stored.
        /// </summary>
        public string GroupId
        {
            get
            {
                return _parentId;
            }
            set
            {
                _parentId = value;
            }
        }

        public string NextElementXpath
        {
            get
            {
                return NextElement == null ? string.Empty : NextElement.GetAbsoluteXPath();
            }
        }

        public string XsdTag
        {
            get
            {
                // Resolved lazily through the schema element's Schema, so a mapping built with a
                // null schema element fails here on first read rather than in the constructor.
                if (string.IsNullOrEmpty(_elemenXsdTag))
                {
                    _elemenXsdTag = _xsdElement.Schema.GetXsdTagByXpath(Xpath);
                }
                return _elemenXsdTag;
            }
        }

        public string ParentXpath
        {
            get
            {
                // Throws when the element has no parent.
                return Xelement.Parent.GetAbsoluteXPath();
            }
        }

        public bool IsMapped
        { get; set; }
        public bool IsGroup
        {
            get
            {
                return _isGroup;
            }
        }

        public Element Element
        {
            get
            {
                return _xsdElement;
            }
        }

        public XElement Xelement
        {
            get
            {
                return _xElement;
            }
        }

        public string Value
        {
            get
            {
                return _xElement.Value.Replace("\\", "\\");
            }
        }

        private XElement GetLastElement()
        {
            // Previous sibling if there is one, else the parent. For example, in <a><b/><c/></a>,
            // c gives b and b gives a.
            var preElements = _xElement.ElementsBeforeSelf();
            if ((preElements.Count() > 0))
                return preElements.LastOrDefault();
            return _xElement.Parent;
        }

        private XElement GetNextEement()
        {
            // The nearest following sibling; null when the element is last among its siblings.
            var nextElements = _xElement.ElementsAfterSelf();
            if ((nextElements.Count() > 0))
                return nextElements.FirstOrDefault();
            return null;

        }
        #endregion

        public ReadOnlyCollection<DataToTemplateMapping> Childrens
        {
            get
            {
                // Each read returns a new read-only wrapper over the live list, so later AddChild
                // calls show through existing wrappers. AddChild is the only way children are
                // added.
                return new ReadOnlyCollection<DataToTemplateMapping>(_children);
            }
        }

        public DataToTemplateMapping Top
        {
            get;
            set;
        }

        public DataToTemplateMapping Bottom
        {
            get;
            set;
        }

        public OpenxmlMapping OpenXmlMapping
        {
            get;
            set;
        }

        public void AddChild(DataToTemplateMapping dataToTemplateMapping)
        {
            _children.Add(dataToTemplateMapping);
        }
    }
    #endregion
}
