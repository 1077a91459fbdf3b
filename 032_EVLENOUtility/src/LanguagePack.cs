using System.Collections.Generic;
using System.Linq;

namespace EVLENO.Utility
{
    /// <summary>
    /// The style-name kinds whose local names the language pack lists.
    /// </summary>
    public enum MyField
    {
        Heading,
        Headline,
        List,
        Normal
    }

    /// <summary>
    /// Local names of Word's built-in styles and the right-to-left test for text.
    /// </summary>
    public static class LanguagePack
    {
        /// <summary>
        /// The names a field goes by: its own and the current culture's.
        /// </summary>
        public static List<string> GetList(MyField field)
        {
            var name = field.ToString();
            return new[] { name, ResourceReaderUtility.GetCurrentCultureValue(name) }.Distinct().ToList();
        }

        /// <summary>
        /// True when the text holds a letter of a right-to-left script (Hebrew, Arabic, Syriac,
        /// Thaana or their presentation forms).
        /// </summary>
        public static bool IsRtlLanguage(string text)
        {
            return !string.IsNullOrEmpty(text) && text.Any(c =>
                (c >= '\u0590' && c <= '\u08FF') || (c >= '\uFB1D' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFF'));
        }
    }
}
