/*
 * A filter can nest child filters in Filters, alongside a Condition string and an And/Or operator.
 */
using System.Collections.Generic;

namespace EVLENO.Adaptor
{
    public enum ConditionalOperator
    {
        And,Or
    }

    public interface IDataFilter
    {
        long RecordCount { get; set; }
        IList<IDataFilter> Filters { get; set; }
        string Condition { get; set; }
        ConditionalOperator Operator { get; set; }
    }
}
