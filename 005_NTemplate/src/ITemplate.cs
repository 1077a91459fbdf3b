using System;
using System.Collections.Generic;

namespace NTemplate
{
    /// <summary>
    /// This interface provides the contract details for the Template usage.
    /// </summary>
    public interface ITemplate<T, TT> : ICloneable
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        string Name { get; set; }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <value>The parameters.</value>
        IParameter[] Parameters { get; }

        /// <summary>
        /// Determines whether the specified datacontext is applicable for this instance.
        /// </summary>
        /// <param name="datacontext">The datacontext.</param>
        /// <returns>
        /// 	<c>true</c> if the specified datacontext is applicable; otherwise, <c>false</c>.
        /// </returns>
        bool IsApplicable(T datacontext);

        /// <summary>
        /// Determines whether the specified datacontext is applicable for this instance.
        /// </summary>
        /// <param name="datacontext">The datacontext.</param>
        /// <returns>
        /// 	<c>true</c> if the specified datacontext is applicable; otherwise, <c>false</c>.
        /// </returns>
        bool IsMatchApplicable(T datacontext);

        /// <summary>
        /// Applies the template for the given data context.
        /// </summary>
        /// <param name="dataContext">The data context.</param>
        /// <returns></returns>
        TT ApplyTemplate(T dataContext);

        /// <summary>
        /// Gets or sets the child templates.
        /// </summary>
        /// <value>The child templates.</value>
        IEnumerable<ITemplate<T, TT>> Children { get; set; }

        /// <summary>
        /// If this <see cref="IsGroupTemplate"/> is set to true, then the implementation can be expected to deal with the child templates.
        /// </summary>
        bool IsGroupTemplate { get; }

        /// <summary>
        /// Sets the param value.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="value">The value.</param>
        void SetParamValue(IParameter parameter, string value);

        /// <summary>
        /// Gets the param value.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns></returns>
        string GetParamValue(IParameter parameter);
    }
}
