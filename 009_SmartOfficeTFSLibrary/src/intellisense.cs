using System;

/// <summary>
/// enum defination to show is it a Query or a Folder
/// </summary>
public enum QueryDefination
{
    /// <summary>
    /// Query is a runnable query, Folder only groups queries.
    /// </summary>
    Query,
    Folder
}

/// <summary>
/// enum defination for result data type
/// </summary>
public enum EVLENODataType
{
    /// <summary>
    /// Kinds of data a result value can hold.
    /// </summary>
    Text,
    RichText,
    Picture,
    Boolean,
    Enumeration
}
