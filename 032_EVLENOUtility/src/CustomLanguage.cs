using Microsoft.Office.Interop.Word;

namespace EVLENO.Utility
{
    /// <summary>
    /// Provides a container to retrieve the character language settings.
    /// </summary>
    public class CustomLanguage
    {
        /// <summary>
        /// Only this field is ever assigned, in the constructor, and LanguageId reads it.
        /// </summary>
        private readonly WdLanguageID _wdLanguageId;
        private readonly WdLanguageID _languageId;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomLanguage"/> class.
        /// </summary>
        /// <param name="wdLanguageId">Language id of the model character language settings.</param>
        public CustomLanguage(WdLanguageID wdLanguageId)
        {
            // The constructor takes the language id as given, without checking it against the
            // enum's named values.
            this._wdLanguageId = wdLanguageId;
        }

        /// <summary>
        /// Gets the language id for the current character.
        /// </summary>
        /// <value>The language id for the current character.</value>
        /// <returns>returns the language id for the current character.</returns>
        public WdLanguageID LanguageId
        {
            get
            {
                // Returns the id passed to the constructor.
                return this._wdLanguageId;
            }
        }
    }
}
