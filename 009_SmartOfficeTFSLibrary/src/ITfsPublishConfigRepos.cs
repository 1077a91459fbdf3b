using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Enum defining operator to be used inside the Condition along with if it is 'And' or 'Or' operation
/// </summary>
public enum ConditionalOperator
{
    /// <summary>
    /// And or Or decides how this filter's Condition combines with the others.
    /// </summary>
    And,
    Or
}

/// <summary>
/// A filter can hold child filters in Filters, so conditions nest into a tree.
/// </summary>
public interface IDataFilter
{
    /// <summary>
    /// Gets or sets the values of the record count.
    /// </summary>
    /// <value>
    /// The values of the record count.
    /// </value>
    long RecordCount { get; set; }

    /// <summary>
    /// Holds the list of DataFilter which holds the information on fields needed to be returned
    /// </summary>
    IList<IDataFilter> Filters { get; set; }

    /// <summary>
    /// Used to define the condtion for query
    /// </summary>
    string Condition { get; set; }

    /// <summary>
    /// Gets or sets the Conditional Operator used.
    /// </summary>
    /// <value>
    /// The conditional operator.
    /// </value>
    ConditionalOperator Operator { get; set; }

    /// <summary>
    /// Maps a field name to the list of values accepted for that field.
    /// </summary>
    Dictionary<string, List<string>> FieldsFilter { get; set; }
}
