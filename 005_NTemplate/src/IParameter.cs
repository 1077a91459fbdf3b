namespace NTemplate
{
    /// <summary>
    /// Contract for a named template parameter.
    /// </summary>
    public interface IParameter
    {
        /// <summary>
        /// Name of the parameter.
        /// </summary>
        string ParamName { get; }

        /// <summary>
        /// Value of the parameter.
        /// </summary>
        string ParamValue { get; }
    }
}
