using System.Collections.Generic;

/// <summary>
/// Filters nests further IDataFilter instances, so filters can form a tree. FieldsFilter maps each
/// field name to its list of comparison values.
/// </summary>
public class GenericDataFilter : IDataFilter
{
    /// <summary>
    /// Number of records to retrieve.
    /// </summary>
    public long RecordCount { get; set; }
    /// <summary>
    /// Filters list of IDataFilter interfaces.
    /// </summary>
    public IList<IDataFilter> Filters { get; set; }
    /// <summary>
    /// Condition between Filters
    /// </summary>
    public string Condition { get; set; }
    /// <summary>
    /// Operator with which conditional result should be compared. Values of type ConditionalOperator enum
    /// </summary>
    public ConditionalOperator Operator { get; set; }
    /// <summary>
    /// Values with which operator should be compared. 
    /// </summary>
    public Dictionary<string, List<string>> FieldsFilter { get; set; }
}
