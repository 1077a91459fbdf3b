using Microsoft.Office.Interop.Word;

namespace EVLENO.Utility
{
    /// <summary>
    /// Provides a container to retrieve the actual numbering information.
    /// </summary>
    public class CustomNumbering
    {
        /// <summary>
        /// Holds the live ListTemplate reference, so later changes to that template show through
        /// this object.
        /// </summary>
        private readonly ListTemplate _listTemplate;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomNumbering"/> class.
        /// </summary>
        /// <param name="listTemplate"> ListTemplate instance with the model numbering informations.</param>
        public CustomNumbering(ListTemplate listTemplate)
        {
            // Null is accepted without a check.
            this._listTemplate = listTemplate;
        }

        /// <summary>
        /// Gets the list templates.
        /// </summary>
        /// <value>The list template.</value>
        /// <returns>returns the current numbering list template.</returns>
        public ListTemplate ListTemplate
        {
            get
            {
                return this._listTemplate;
            }
        }
    }
}
