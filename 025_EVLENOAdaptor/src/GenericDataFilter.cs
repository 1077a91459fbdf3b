/*
 * Plain property-bag implementation of IDataFilter with no logic; AbstractFactory.CreateFilter
 * returns it by default.
 */
using System.Collections.Generic;

namespace EVLENO.Adaptor
{
    public class GenericDataFilter : IDataFilter
    {
        public long RecordCount { get; set; }

        public IList<IDataFilter> Filters { get; set; }
        public string Condition { get; set; }
        public ConditionalOperator Operator { get; set; }
    }
}
