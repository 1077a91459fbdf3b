using System.Collections.Generic;
using Microsoft.Office.Interop.Word;


namespace EVLENO.Utility
{
    /// <summary>
    /// Provides additional utility functions used for formatting MS-Word objects.
    /// </summary>
    public static class FormatUtility
    {
        #region Constants
        /// <summary>
        /// Universal date format
        /// </summary>
        public const string UniversalDateFormat = "yyyy-MM-ddTHH:mm:ss.fff";

        /// <summary>
        /// This cache is keyed by Document and has no lock or removal here, so entries stay alive
        /// until removed elsewhere.
        /// </summary>
        public static Dictionary<Document, Dictionary<string, StyleFormat>> StylesDictionary =
            new Dictionary<Document, Dictionary<string, StyleFormat>>();
        #endregion
    }
}
