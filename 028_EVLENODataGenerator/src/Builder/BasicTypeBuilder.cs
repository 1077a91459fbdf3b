using System.Collections.Generic;
using EVLENO.Utility;
using EVLENO.XSD;

namespace EVLENO.DataGenerator.Builder
{
    /// <summary>
    ///     Builder for a simple types
    /// </summary>
    public class BasicTypeBuilder : AbstractTypeBuilder
    {
        #region Constructor

        /// <summary>
        ///     Class contructor
        /// </summary>
        /// <param name="element">the <see cref="Element" /> instance</param>
        public BasicTypeBuilder(Element element) : base(element)
        {
            _element = element;
        }

        #endregion  Constructor

        #region Private Fields

        private Node _node;
        private readonly Element _element;

        #endregion  Private Fields

        #region Implements AbstractTypeBuilder

        /// <summary>
        ///     The override method that create new <see cref="Node" /> instance
        /// </summary>
        /// <returns>Returns new <see cref="Node" /> instance</returns>
        public override Node Construct()
        {
            // Built once and cached; later calls return the same instance.
            if ((_element != null) && (_node == null))
            {
                _node = new Node(_element.Name, string.Empty);
            }

            return _node;
        }

        /// <summary>
        ///     The override method that create new <see cref="Node" /> instance
        /// </summary>
        /// <param name="cclist">The list of content controls</param>
        /// <returns>Returns new <see cref="Node" /> instance</returns>
        public override Node Construct(List<ContentControlEx> cclist)
        {
            var stamp = LoggingHelper.LogOperationStart(typeof(BasicTypeBuilder), "Construct");
            Node dummyNode = null;
            if (cclist != null)
            {
                // Each content control becomes its own child, so one schema element can produce
                // several values; the dummy parent is flattened by the caller.
                dummyNode = new Node(string.Empty, string.Empty);
                dummyNode.IsDummy = true;
                foreach (ContentControlEx cc in cclist)
                {
                    string text = string.Empty;
                    // Read-only controls rendered as HTML contribute no text; the node is still
                    // added so its position and ids survive.
                    if (!cc.IsReadOnly || !cc.UseHtmlForRichText)
                    {
                        // Rich text carries WordML markup and is flagged as custom XML so it is
                        // not written as plain text.
                        text = cc.IsRichText ? cc.WordMl : cc.ControlText;
                    }

                    var node = new Node(XsdElement.Name, text, cc.SequenceNo.ToString(), cc.GroupId)
                    {
                        ParentId = cc.ParentId,
                        IsCustomXML = cc.IsRichText,
                        ContentControlId = cc.BaseObject.ID,
                        Nillable = XsdElement.Nillable,
                    };

                    dummyNode.AddChild(node, null);
                }
            }
            LoggingHelper.LogOperationEnd(typeof(BasicTypeBuilder), stamp, "Construct");
            return dummyNode;
        }

        #endregion Implements AbstractTypeBuilder
    }
}
