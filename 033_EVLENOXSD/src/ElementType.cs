/*
 * Abstract base for a schema type whose child elements a subclass fills lazily:
 * PopulateXmlSchemaElements when a compiled type or group is held, PopulateElements otherwise for
 * navigator-built types. The compiled-type constructor also takes a display text from the type's
 * annotation into AppInfo, which DisplayName reads and writes. CompareTo checks that each of this
 * type's elements has an equivalent among the other type's elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Xml.XPath;

namespace EVLENO.XSD
{
    public abstract class ElementType : IName, IComparable<ElementType>
    {
        protected readonly Schema XmlSchema;
        protected XPathNavigator XpathNavigator;
        protected List<Element> _elements;
        protected string _baseType;
        protected bool _isEnum;
        protected XmlSchemaType XmlSchemaType;
        protected XmlSchemaGroup XmlSchemaGroup;
        private bool _isHtml;
        protected ElementType(XPathNavigator xPathNavigator, Schema xmlSchema)
        {
            XpathNavigator = xPathNavigator;
            XmlSchema = xmlSchema;
            string name = XpathNavigator.GetAttribute("name", string.Empty);
            Name = name;
        }
        protected ElementType(Schema schema)
        {
            XmlSchema = schema;
        }
        /// <summary>
        /// AppInfo comes from the first annotation item only, which must be an appinfo with markup.
        /// A missing annotation, an empty list or a documentation item in first place throws inside
        /// and is swallowed, leaving AppInfo null; an empty text is also ignored.
        /// </summary>
        protected ElementType(XmlSchemaType xmlSchemaType, Schema schema, string name)
        {
            XmlSchemaType = xmlSchemaType;
            XmlSchema = schema;
            try
            {
                var wAttribValue = xmlSchemaType.Annotation.Items.Cast<XmlSchemaAppInfo>().First().Markup.First().InnerText;
                if (!string.IsNullOrEmpty(wAttribValue))
                    AppInfo = wAttribValue;
            }
            catch (Exception)
            {

            }
            Name = name;
        }
        protected ElementType(XmlSchemaGroup schemaGroup, Schema schema)
        {
            XmlSchemaGroup = schemaGroup;
            XmlSchema = schema;
        }

        protected abstract void PopulateElements();
        protected abstract void PopulateXmlSchemaElements();

        public string Name { get; set; }
        public virtual string DisplayName
        {
            get { return this.AppInfo; }
            set { AppInfo = value; }
        }
        /// <summary>
        /// Populated on first read; assigning null forces repopulation on the next read.
        /// </summary>
        public List<Element> Elements
        {
            get
            {
                if (this._elements == null)
                {
                    if (XmlSchemaType != null || XmlSchemaGroup != null)
                    {
                        PopulateXmlSchemaElements();
                    }
                    else
                        PopulateElements();
                }
                return this._elements;
            }
            set
            {
                this._elements = value;
            }
        }
        public virtual bool IsEnum
        {
            get
            {
                return _isEnum;

            }
        }
        public string BaseType
        {
            get
            {
                return _baseType;
            }
        }
        /// <summary>
        /// Uri and Prefix both read the navigator, so they apply only to types built from one.
        /// </summary>
        public string Uri
        {
            get
            {
                return XpathNavigator.BaseURI;
            }
        }
        public string Prefix
        {
            get
            {
                return XpathNavigator.Prefix;
            }
        }
        public string AppInfo { get; private set; }
        public virtual bool IsCData { get; set; }
        public virtual string AppInfoTabularColumns
        {
            get
            {
                return string.Empty;
            }
        }
        
        public virtual Dictionary<string, string> TabularFieldColumns
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Returns 0 when every element here has an equivalent in other by Element.CompareTo, and
        /// -1 at the first miss. The test is one-way: this {A,B} against other {A,B,C} gives 0,
        /// while the reverse gives -1. A type with no elements gives -1.
        /// </summary>
        public virtual int CompareTo(ElementType other)
        {

            ElementType wOtherType = other;
            bool wCompRetVal = false;
            foreach (var element in this.Elements)
            {
                wCompRetVal = Exists(wOtherType, element);
                if (!wCompRetVal)
                    break;
            }
            return wCompRetVal ? 0 : !wCompRetVal ? -1 : 0;
        }

        /// <summary>
        /// A comparison that throws counts as no match, and the scan goes on.
        /// </summary>
        private static bool Exists(ElementType other, Element elem)
        {
            foreach (Element element in other.Elements)
            {
                try
                {
                    if (elem.CompareTo(element) >= 0)
                    {
                        return true;
                    }
                }
                catch
                {
                }
            }
            return false;
        }

    }
}
