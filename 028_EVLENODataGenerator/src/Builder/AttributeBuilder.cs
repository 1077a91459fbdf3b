using System.Collections.Generic;
using EVLENO.Utility;
using EVLENO.XSD;

namespace EVLENO.DataGenerator.Builder
{
    /// <summary>
    /// Custom xml attributes builder
    /// </summary>
    internal class AttributeBuilder : AbstractTypeBuilder
    {
        /// <summary>
        ///     Initializes new instance of the <see cref="AttributeBuilder" /> type
        /// </summary>
        /// <param name="element">The xsd element</param>
        public AttributeBuilder(Element element) : base(element)
        {
        }

        private Node _node;

        /// <summary>
        ///     Create the empty attribute node of the schema attribute
        /// </summary>
        /// <returns>The <see cref="AttributeNode" /> instance</returns>
        public override Node Construct()
        {
            // Built once and cached; later calls return the same instance.
            if (_node == null)
            {
                _node = new AttributeNode(XsdElement.Name, string.Empty);
            }

            return _node;
        }

        /// <summary>
        ///     Create new node of the node data structure tree
        /// </summary>
        /// <returns>The <see cref="Node" /> instance</returns>
        public override Node Construct(List<ContentControlEx> cclist)
        {
            var stamp = LoggingHelper.LogOperationStart(typeof(AttributeBuilder), "Construct");
            Node node = null;
            // A null list yields a null node, not an empty dummy.
            if (cclist != null)
            {
                // The empty-named dummy node only carries the per-control attribute nodes; the
                // caller lifts its children out, so its own name is never used.
                node = new Node(string.Empty, string.Empty) { IsDummy = true };

                foreach (ContentControlEx cc in cclist)
                {
                    // One attribute node per content control, all named after the schema
                    // attribute, keyed by sequence number and group id so they can be regrouped
                    // later.
                    node.AddChild(
                        new AttributeNode(
                            XsdElement.Name,
                            cc.ControlText,
                            cc.SequenceNo.ToString(),
                            cc.GroupId)
                        {
                            ParentId = cc.ParentId,
                            IsCustomXML = cc.IsRichText,
                            ContentControlId = cc.BaseObject.ID,
                        },
                        null);
                }
            }
            LoggingHelper.LogOperationEnd(typeof(AttributeBuilder), stamp, "Construct");
            return node;
        }
    }
}
