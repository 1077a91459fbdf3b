using System.Collections.Generic;
using EVLENO.XSD;

namespace EVLENO.DataGenerator.Builder
{
    /// <summary>
    ///     Matchs xsd Element
    /// </summary>
    public class ElementBuilder : AbstractTypeBuilder
    {
        #region Constructor

        /// <summary>
        /// Unused private constructor; instances always go through the one with an index.
        /// </summary>
        private ElementBuilder(Element element) : base(element)
        {
        }

        /// <summary>
        ///     Class constructor
        /// </summary>
        /// <param name="element">Xml schema element</param>
        /// <param name="index">index</param>
        public ElementBuilder(Element element, int index) : base(element)
        {
            _index = index;
        }

        #endregion Constructor

        #region Private Fields

        private Node _node;
        private AbstractTypeBuilder _builder;
        private readonly int _index;

        #endregion Private Fields

        #region Private Properties

        /// <summary>
        /// returns builder for element type
        /// </summary>
        public AbstractTypeBuilder InnerBuilder
        {
            // The type-specific builder is created on first use and kept; it can be null for an
            // unsupported type.
            get { return _builder ?? (_builder = BuilderFactory.CreateBuilder(XsdElement, _index)); }
        }

        #endregion Private Properties

        #region Implements AbstractTypeBuilder

        /// <summary>
        ///     Implement abstract method
        /// </summary>
        /// <returns>Returns new instance of the node type</returns>
        public override Node Construct()
        {
            if (InnerBuilder != null && _node == null)
            {
                _node = InnerBuilder.Construct();
            }
            return _node;
        }

        /// <summary>
        ///     Implement abstract method
        /// </summary>
        /// <returns>Returns new instance of the node type</returns>
        public override Node Construct(List<ContentControlEx> cclist)
        {
            // No caching here, unlike Construct(); every call builds fresh nodes from the given
            // controls.
            return InnerBuilder.Construct(cclist);
        }

        #endregion Implements AbstractTypeBuilder
    }
}
