/*
 * Abstract base for builders: it keeps the schema element it was created with and requires
 * subclasses to produce a Node, either on its own or from a list of content controls.
 */
using System.Collections.Generic;
using EVLENO.XSD;

namespace EVLENO.DataGenerator.Builder
{
    public abstract class AbstractTypeBuilder
    {
        private readonly Element _xsdElement;

        public abstract Node Construct();

        public abstract Node Construct(List<ContentControlEx> cclist);
        protected AbstractTypeBuilder(Element element)
        {
            _xsdElement = element;
        }

        public Element XsdElement
        {
            get { return _xsdElement; }
        }
    }
}
