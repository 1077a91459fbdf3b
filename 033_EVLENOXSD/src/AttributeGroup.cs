using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Xml.XPath;

namespace EVLENO.XSD
{
    /// <summary>
    /// A named attribute group (xs:attributeGroup). A complex type that refers to it takes its
    /// attributes in as its own.
    /// </summary>
    public class AttributeGroup : IName
    {
        private readonly XPathNavigator _navigator;
        private readonly XmlSchemaAttributeGroup _xmlSchemaAttributeGroup;
        private readonly Schema _schema;
        /// <summary>
        /// Filled on the first read of Attributes and cached afterwards, so later reads do not walk
        /// the schema again.
        /// </summary>
        private List<Attribute> _attributes;

        public AttributeGroup(XPathNavigator xPathNavigator, Schema schema)
        {
            _navigator = xPathNavigator;
            _schema = schema;
            // Empty rather than null when the node has no name attribute.
            Name = xPathNavigator.GetAttribute("name", string.Empty);
        }

        public AttributeGroup(XmlSchemaAttributeGroup xmlSchemaAttributeGroup, Schema schema)
        {
            _xmlSchemaAttributeGroup = xmlSchemaAttributeGroup;
            _schema = schema;
            Name = xmlSchemaAttributeGroup.Name;
        }

        public string Name { get; private set; }

        public List<Attribute> Attributes
        {
            get
            {
                if (_attributes == null)
                {
                    _attributes = new List<Attribute>();
                    // Exactly one of the two sources is set, depending on which constructor was
                    // used.
                    if (_navigator != null)
                    {
                        AddAttributes(_navigator, _schema, null, _attributes);
                    }
                    else
                    {
                        AddAttributes(_xmlSchemaAttributeGroup.Attributes, _schema, null, _attributes);
                    }
                }
                return _attributes;
            }
        }

        /// <summary>
        /// Adds the attributes declared under a node, and those of the attribute groups it refers
        /// to, owned by the given type.
        /// </summary>
        internal static void AddAttributes(XPathNavigator parent, Schema schema, ComplexType owner, List<Attribute> attributes)
        {
            // Only direct children are read, in document order.
            foreach (XPathNavigator node in parent.SelectChildren(XPathNodeType.Element))
            {
                if (node.LocalName == "attribute")
                {
                    // Cloned because the iterator's navigator moves on to the next child.
                    attributes.Add(new Attribute(node.Clone(), schema, owner));
                }
                else if (node.LocalName == "attributeGroup")
                {
                    AddGroup(schema.GetAttributeGroupType(node.GetAttribute("ref", string.Empty)), owner, attributes);
                }
            }
        }

        internal static void AddAttributes(XmlSchemaObjectCollection items, Schema schema, ComplexType owner, List<Attribute> attributes)
        {
            foreach (XmlSchemaObject item in items)
            {
                if (item is XmlSchemaAttribute)
                {
                    attributes.Add(new Attribute(item, schema, owner));
                }
                else if (item is XmlSchemaAttributeGroupRef && schema.XmlSchema != null)
                {
                    var refName = ((XmlSchemaAttributeGroupRef)item).RefName.Name;
                    var group = schema.XmlSchema.Items.OfType<XmlSchemaAttributeGroup>().FirstOrDefault(g => g.Name == refName);
                    if (group != null)
                    {
                        AddGroup(new AttributeGroup(group, schema), owner, attributes);
                    }
                }
            }
        }

        private static void AddGroup(AttributeGroup group, ComplexType owner, List<Attribute> attributes)
        {
            // A reference that was not resolved adds nothing.
            if (group == null)
            {
                return;
            }
            foreach (var attribute in group.Attributes)
            {
                // Each referring type gets its own copy with itself as owner, so the group's
                // cached list keeps its own items unchanged.
                var item = (Attribute)attribute.Clone();
                item.ComplexType = owner;
                attributes.Add(item);
            }
        }
    }
}
