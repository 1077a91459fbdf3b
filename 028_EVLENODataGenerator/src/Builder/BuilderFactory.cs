using System;
using EVLENO.XSD;
using Attribute = EVLENO.XSD.Attribute;

namespace EVLENO.DataGenerator.Builder
{
    /// <summary>
    ///     The factory class for all builders
    /// </summary>
    internal static class BuilderFactory
    {
        /// <summary>
        ///     Gets or sets
        ///     TreatTabularAsCData.
        ///     Only if it is true the Tabular builder can be created.
        /// </summary>
        internal static bool TreatTabularAsCData { get; set; }

        /// <summary>
        ///     Static factory method for creating new instance of the <see cref="AbstractTypeBuilder" /> type
        /// </summary>
        /// <param name="element">schema element</param>
        /// <param name="index">index</param>
        /// <returns>The instance of the child types of <see cref="AbstractTypeBuilder" /> type</returns>
        internal static AbstractTypeBuilder CreateBuilder(Element element, int index)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // An enum complex type whose children are all non-complex gets the enumeration builder
            // and keeps the current index.
            if (((element.Type != null) && (element.Type is ComplexType)) && (element.Type.IsEnum && element.Type.Elements.Count > 0))
            {
                bool check = element.Type.Elements.Exists(elem => elem.Type is ComplexType);
                if (!check)
                {
                    return new EnumerationComplexTypeBuilder(element, index); 
                }
            }
            if (element.Type is ComplexType)
            {
                bool check = element.Type.Elements.Exists(elem => elem.Type is ComplexType);
                if (!element.Type.IsEnum || check)
                {
                    // Only complex types that really nest move one tag segment deeper; a flat enum
                    // type keeps reading the same segment. Example: index 1 becomes 2, so children
                    // are filtered on the third dash-separated tag value.
                    index++; 
                }
                return new ComplexTypeBuilder(element, index);
            }
            if (element.Type is SimpleType)
            {
                // Tabular columns are treated as CData only when some control in the build uses
                // HTML rich text, since Director sets this flag before building.
                if(!string.IsNullOrEmpty(((SimpleType)element.Type).AppInfoTabularColumns) && TreatTabularAsCData)
                    return new SimpleTypeTabularBuilder(element);

                // Pattern and enumeration simple types differ only for elements; attributes always
                // use the attribute builder.
                if (((SimpleType)element.Type).IsPattern)
                {
                    return element is Attribute ? new AttributeBuilder(element) : (AbstractTypeBuilder)new SimpleTypeBuilder(element);
                }

                return element is Attribute ? 
                    new AttributeBuilder(element) : 
                    (AbstractTypeBuilder)new SimpleTypeEnumerationBuilder(element);
            }
            if (element.Type == null)
            {
                return element is Attribute ? new AttributeBuilder(element) : (AbstractTypeBuilder) new BasicTypeBuilder(element);
            }
            // Reached only when the type is neither complex, simple nor null.
            return null;
        }
    }
}
