/*
 * Enumeration builder that reuses SimpleTypeBuilder's construction unchanged.
 */
using EVLENO.XSD;

namespace EVLENO.DataGenerator.Builder
{
    class SimpleTypeEnumerationBuilder : SimpleTypeBuilder
    {
        public SimpleTypeEnumerationBuilder(Element element)
            : base(element)
        {
        }
    }
}
