using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Xml.XPath;

namespace EVLENO.XSD
{
    /// <summary>
    /// A complex type, named or declared inside an element. Its elements are those of its sequence,
    /// all or choice (a referenced group's elements included, and a base type's first when it
    /// extends one); its attributes include those of referenced attribute groups. A type with
    /// simple content over an enumeration is an enum whose elements are the allowed values.
    /// </summary>
    public class ComplexType : ElementType
    {
        /// <summary>
        /// SelectSingleNode takes only the first sequence, all or choice found.
        /// </summary>
        private const string ParticleXpath = "./*[local-name()= 'sequence' or local-name()= 'all' or local-name()= 'choice']";
        /// <summary>
        /// Matches the extension or restriction of either content kind. Its base attribute names
        /// the base type.
        /// </summary>
        private const string ContentXpath = "./*[local-name()= 'complexContent' or local-name()= 'simpleContent']/*[local-name()= 'extension' or local-name()= 'restriction']";
        private const string AppInfoXpath = "./*[local-name()= 'annotation']/*[local-name()= 'appinfo']";

        private List<Attribute> _attributes;
        private readonly List<GroupType> _groups = new List<GroupType>();
        private string _particle;

        public ComplexType(Schema schema)
            : base(schema)
        {
        }

        /// <summary>
        /// A type declared inside an element takes the element's name, as on the compiled path.
        /// </summary>
        public ComplexType(XPathNavigator xPathNavigator, Schema schema)
            : base(xPathNavigator, schema)
        {
            // An anonymous type takes the name of its parent element. If the parent has no name
            // attribute, Name becomes empty.
            if (string.IsNullOrEmpty(Name))
            {
                var owner = xPathNavigator.Clone();
                if (owner.MoveToParent())
                {
                    Name = owner.GetAttribute("name", string.Empty);
                }
            }
            // The first annotation/appinfo text becomes DisplayName. An empty one leaves
            // DisplayName as the base set it.
            var appInfo = xPathNavigator.SelectSingleNode(AppInfoXpath);
            if (appInfo != null && !string.IsNullOrEmpty(appInfo.Value))
            {
                DisplayName = appInfo.Value;
            }
        }

        public ComplexType(XmlSchemaComplexType xmlSchemaComplexType, Schema schema, string name)
            : base(xmlSchemaComplexType, schema, name)
        {
        }

        /// <summary>
        /// The elements when the type's content is a sequence, else null.
        /// </summary>
        public List<Element> Sequence
        {
            get { return ParticleElements("sequence"); }
        }

        /// <summary>
        /// Null unless the content is an all. The list includes elements taken from a base type and
        /// from groups.
        /// </summary>
        public List<Element> All
        {
            get { return ParticleElements("all"); }
        }

        public List<Element> Choice
        {
            get { return ParticleElements("choice"); }
        }

        /// <summary>
        /// The groups the type refers to, in the order of its content.
        /// </summary>
        public List<GroupType> Groups
        {
            get
            {
                // Elements is read first because populating it is what fills _groups. Without that
                // read the list may still be empty.
                var elements = Elements;
                return _groups;
            }
        }

        public List<Attribute> Attributes
        {
            get
            {
                // Built once. It holds only the attributes declared on this type or its extension
                // and those of referenced groups. Attributes of an extended base type are not
                // added.
                if (_attributes == null)
                {
                    _attributes = new List<Attribute>();
                    // The compiled schema type takes precedence over the navigator when both are
                    // present.
                    if (XmlSchemaType != null)
                    {
                        var type = (XmlSchemaComplexType)XmlSchemaType;
                        AttributeGroup.AddAttributes(type.Attributes, XmlSchema, this, _attributes);
                        var extension = type.ContentModel == null ? null : type.ContentModel.Content;
                        if (extension is XmlSchemaComplexContentExtension)
                        {
                            // An extension's attributes follow the type's own in the list.
                            AttributeGroup.AddAttributes(((XmlSchemaComplexContentExtension)extension).Attributes, XmlSchema, this, _attributes);
                        }
                        else if (extension is XmlSchemaSimpleContentExtension)
                        {
                            AttributeGroup.AddAttributes(((XmlSchemaSimpleContentExtension)extension).Attributes, XmlSchema, this, _attributes);
                        }
                    }
                    else if (XpathNavigator != null)
                    {
                        AttributeGroup.AddAttributes(XpathNavigator, XmlSchema, this, _attributes);
                        var content = XpathNavigator.SelectSingleNode(ContentXpath);
                        if (content != null)
                        {
                            AttributeGroup.AddAttributes(content, XmlSchema, this, _attributes);
                        }
                    }
                }
                return _attributes;
            }
        }

        public override bool IsEnum
        {
            get
            {
                // _isEnum is set only while elements are populated, so Elements is read first.
                var elements = Elements;
                return _isEnum;
            }
        }

        /// <summary>
        /// True when an element of the child type may stand under an element of this type: this
        /// type holds such an element, or an element of this type stands in a content model beside
        /// a group that holds one (as a work item wrapper whose group lists the work item types).
        /// </summary>
        public bool AllowedChild(ComplexType child)
        {
            // A null child is never allowed.
            if (child == null)
            {
                return false;
            }
            if (Elements.Exists(element => IsOfType(element, child)))
            {
                return true;
            }
            // Breadth-first walk over the types reachable from the root elements. The visited list
            // stops the walk from looping through recursive types.
            var visited = new List<ElementType>();
            // Without a schema, only the direct check above applies.
            var types = XmlSchema == null ? new List<ElementType>()
                : XmlSchema.RootElements.Where(root => root.Type != null).Select(root => root.Type).ToList();
            while (types.Count > 0)
            {
                var next = new List<ElementType>();
                // Only complex types are walked, each at most once.
                foreach (var type in types.OfType<ComplexType>().Where(type => !visited.Contains(type)))
                {
                    visited.Add(type);
                    // The type qualifies when it holds an element of this type and one of its
                    // groups holds an element of the child type. Both must hold in the same type.
                    if (type.Elements.Exists(element => IsOfType(element, this))
                        && type.Groups.Exists(group => group.Elements.Exists(element => IsOfType(element, child))))
                    {
                        return true;
                    }
                    // Child elements whose type is not resolved are dropped from the walk.
                    next.AddRange(type.Elements.Where(element => element.Type != null).Select(element => element.Type));
                }
                types = next;
            }
            return false;
        }

        public override string ToString()
        {
            return Name;
        }

        private static bool IsOfType(Element element, ComplexType type)
        {
            // Types are compared by name, not by reference, so clones and types built on either
            // path still match.
            return element.Type is ComplexType && element.Type.Name == type.Name;
        }

        private List<Element> ParticleElements(string particle)
        {
            var elements = Elements;
            // Null when the content is another particle kind, or when there is no particle.
            return _particle == particle ? elements : null;
        }

        protected override void PopulateElements()
        {
            _elements = new List<Element>();
            // A type built only from a compiled schema has no navigator and gets an empty list
            // here.
            if (XpathNavigator == null)
            {
                return;
            }
            var owner = XpathNavigator;
            var content = XpathNavigator.SelectSingleNode(ContentXpath);
            if (content != null)
            {
                owner = content;
                // The base name is kept as written, with any prefix.
                _baseType = content.GetAttribute("base", string.Empty);
                // Base elements are added before the particle, so an extension lists inherited
                // elements ahead of its own. A restriction passes false and inherits only enum
                // values.
                AddBaseType(XmlSchema.GetElementType(_baseType), content.LocalName == "extension");
                foreach (XPathNavigator facet in content.Select("./*[local-name()= 'enumeration']"))
                {
                    // Any enumeration facet makes the type an enum, with one element per allowed
                    // value.
                    _isEnum = true;
                    _elements.Add(new EnumValue(facet.Clone(), XmlSchema, this));
                }
            }
            // The particle is read under the extension or restriction when there is one, else
            // directly under the type.
            var particle = owner.SelectSingleNode(ParticleXpath);
            if (particle != null)
            {
                _particle = particle.LocalName;
                GroupType.AddParticle(particle, XmlSchema, this, _elements, _groups);
            }
        }

        protected override void PopulateXmlSchemaElements()
        {
            _elements = new List<Element>();
            var type = (XmlSchemaComplexType)XmlSchemaType;
            var particle = type.Particle;
            var content = type.ContentModel == null ? null : type.ContentModel.Content;
            if (content is XmlSchemaComplexContentExtension)
            {
                var extension = (XmlSchemaComplexContentExtension)content;
                // Only the local name is kept; the namespace of the base type name is dropped.
                _baseType = extension.BaseTypeName.Name;
                AddBaseType(XmlSchema.GetElementType(_baseType), true);
                particle = extension.Particle;
            }
            else if (content is XmlSchemaComplexContentRestriction)
            {
                // A complex restriction's particle replaces the type's own, and no base elements
                // are added.
                particle = ((XmlSchemaComplexContentRestriction)content).Particle;
            }
            else if (content is XmlSchemaSimpleContentExtension)
            {
                _baseType = ((XmlSchemaSimpleContentExtension)content).BaseTypeName.Name;
                AddBaseType(XmlSchema.GetElementType(_baseType), true);
            }
            else if (content is XmlSchemaSimpleContentRestriction)
            {
                var restriction = (XmlSchemaSimpleContentRestriction)content;
                _baseType = restriction.BaseTypeName.Name;
                foreach (var facet in restriction.Facets.OfType<XmlSchemaEnumerationFacet>())
                {
                    _isEnum = true;
                    _elements.Add(new EnumValue(facet, XmlSchema, this));
                }
            }
            // A group reference is not a sequence, all or choice. In that case _particle stays
            // null and AddParticle adds nothing.
            if (particle is XmlSchemaSequence)
            {
                _particle = "sequence";
            }
            else if (particle is XmlSchemaAll)
            {
                _particle = "all";
            }
            else if (particle is XmlSchemaChoice)
            {
                _particle = "choice";
            }
            GroupType.AddParticle(particle, XmlSchema, this, _elements, _groups);
        }

        /// <summary>
        /// An extended complex type lends its elements first; an enumerated simple type makes
        /// this type an enum of the same values.
        /// </summary>
        private void AddBaseType(ElementType baseType, bool extension)
        {
            if (baseType is ComplexType && extension)
            {
                // Base elements are added as they stand, not cloned, so they keep the base type as
                // their owner.
                _elements.AddRange(baseType.Elements);
            }
            else if (baseType is SimpleType && baseType.IsEnum)
            {
                _isEnum = true;
                _elements.AddRange(baseType.Elements);
            }
        }
    }
}
