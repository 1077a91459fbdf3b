using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Xml.XPath;

namespace EVLENO.XSD
{
    /// <summary>
    /// A named model group (xs:group): the elements of its sequence, choice or all. A complex type
    /// that refers to the group takes these elements in as its own.
    /// </summary>
    public class GroupType : ElementType
    {
        private const string ParticleXpath = "./*[local-name()= 'sequence' or local-name()= 'choice' or local-name()= 'all']";

        public GroupType(XPathNavigator xPathNavigator, Schema schema)
            : base(xPathNavigator, schema)
        {
        }

        public GroupType(XmlSchemaGroup schemaGroup, Schema schema)
            : base(schemaGroup, schema)
        {
            // The name comes from the group declaration.
            Name = schemaGroup.Name;
        }

        protected override void PopulateElements()
        {
            _elements = new List<Element>();
            if (XpathNavigator == null)
            {
                return;
            }
            var particle = XpathNavigator.SelectSingleNode(ParticleXpath);
            if (particle != null)
            {
                // Group elements are made with no owner, and a type that takes them in clones them
                // and sets itself as owner. Passing null for groups means nested group references
                // are not recorded.
                AddParticle(particle, XmlSchema, null, _elements, null);
            }
        }

        protected override void PopulateXmlSchemaElements()
        {
            _elements = new List<Element>();
            AddParticle(XmlSchemaGroup.Particle, XmlSchema, null, _elements, null);
        }

        /// <summary>
        /// Walks a sequence, choice or all node: elements are added in order, nested particles are
        /// walked in place and a group reference adds the group's elements, owned by the given type.
        /// </summary>
        internal static void AddParticle(XPathNavigator particle, Schema schema, ComplexType owner, List<Element> elements, List<GroupType> groups)
        {
            // Only direct children are read, in document order. A choice's alternatives are all
            // added, so the list reads like a sequence.
            foreach (XPathNavigator node in particle.SelectChildren(XPathNodeType.Element))
            {
                switch (node.LocalName)
                {
                    case "element":
                        // Cloned because the iterator's navigator moves on.
                        elements.Add(new Element(node.Clone(), schema, owner));
                        break;
                    case "sequence":
                    case "choice":
                    case "all":
                        // A nested particle shares the same lists, so its elements land in place.
                        AddParticle(node, schema, owner, elements, groups);
                        break;
                    case "group":
                        AddGroup(schema.GetGroupType(node.GetAttribute("ref", string.Empty)), owner, elements, groups);
                        break;
                }
            }
        }

        internal static void AddParticle(XmlSchemaParticle particle, Schema schema, ComplexType owner, List<Element> elements, List<GroupType> groups)
        {
            var groupBase = particle as XmlSchemaGroupBase;
            // A null particle, or one that is not a sequence, choice or all, adds nothing.
            if (groupBase == null)
            {
                return;
            }
            foreach (XmlSchemaObject item in groupBase.Items)
            {
                if (item is XmlSchemaElement)
                {
                    elements.Add(new Element((XmlSchemaElement)item, schema, owner));
                }
                else if (item is XmlSchemaGroupBase)
                {
                    AddParticle((XmlSchemaGroupBase)item, schema, owner, elements, groups);
                }
                else if (item is XmlSchemaGroupRef)
                {
                    var groupRef = (XmlSchemaGroupRef)item;
                    // The group is looked up by local name only, among this schema's top-level
                    // items.
                    var group = schema.XmlSchema == null ? null
                        : schema.XmlSchema.Items.OfType<XmlSchemaGroup>().FirstOrDefault(g => g.Name == groupRef.RefName.Name);
                    if (group != null)
                    {
                        AddGroup(new GroupType(group, schema), owner, elements, groups);
                    }
                    else
                    {
                        // A compiled reference carries its resolved particle, which is used when
                        // the group is not declared in this schema. Such a group is not recorded
                        // in groups.
                        AddParticle(groupRef.Particle, schema, owner, elements, groups);
                    }
                }
            }
        }

        private static void AddGroup(GroupType group, ComplexType owner, List<Element> elements, List<GroupType> groups)
        {
            if (group == null)
            {
                return;
            }
            if (groups != null)
            {
                // Each group is recorded in the order met, even when it has no elements.
                groups.Add(group);
            }
            foreach (var element in group.Elements)
            {
                // Cloned so the group's own list keeps its items while this copy takes the
                // referring type as owner.
                var item = (Element)element.Clone();
                item.ComplexType = owner;
                elements.Add(item);
            }
        }
    }
}
