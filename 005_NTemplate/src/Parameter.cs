namespace NTemplate
{
    /// <summary>
    /// Class that defines a single value parameter.
    /// </summary>
    public class SingleValueParameter : IParameter
    {
        #region Constructor

        /// <summary>
        /// Constructor that sets value properties.
        /// </summary>
        /// <param name="paramName">The name of the paramter.</param>
        /// <param name="paramValue">The default value of the parameter.</param>
        public SingleValueParameter(string paramName, string paramValue)
        {
            // Both values are stored as given, so null is allowed.
            ParamName = paramName;
            ParamValue = paramValue;
        }

        #endregion

        #region API

        /// <summary>
        /// Name of the parameter.
        /// </summary>
        public string ParamName { get; set; }

        /// <summary>
        /// The value of the parameter.
        /// </summary>
        public string ParamValue { get; set; }

        #endregion
    }

    /// <summary>
    /// Class that defines a multi-valued parameter.
    /// </summary>
    public class MultiValueParameter : IParameter
    {
        /// <summary>
        /// Constructor to set the property values.
        /// </summary>
        /// <param name="paramName">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        public MultiValueParameter(string paramName, string[] value)
        {
            // The array is kept by reference, so later changes to the caller's array show through
            // ParamValues and ParamValue.
            ParamName = paramName;
            ParamValues = value;
        }

        /// <summary>
        /// Name of the parameter.
        /// </summary>
        public string ParamName { get; private set; }

        /// <summary>
        /// Value of the parameter.
        /// </summary>
        public string ParamValue
        {
            // The single-value view is the first element, or an empty string when the array is
            // null or empty, so this never returns null for those cases, though it can return a
            // null first element.
            get
            {
                if (ParamValues == null || ParamValues.Length == 0)
                    return string.Empty;
                return ParamValues[0];
            }
        }

        /// <summary>
        /// The array of values for the parameter.
        /// </summary>
        public string[] ParamValues { get; private set; }
    }
}
