/*
 * Immutable holder that pairs a control's text with an XPath, a Uri and a mapped flag. All four
 * values are set once in the constructor and exposed only through read-only properties.
 */
using System;

namespace SmartOffice.Word.TemplateLibrary
{
    /// <summary>
    /// Dto for des and subdes
    /// </summary>
    public class DtoForSmartPart
    {
        private string _controlText;
        private string _xpath;
        private Uri _uri;
        private bool _isMapped;

        /// <summary>
        /// Stores the arguments as given, with no null or format checks, so callers must do any
        /// validation themselves.
        /// </summary>
        public DtoForSmartPart(string controlText, string xpath, Uri uri, bool isMapped)
        {
            _controlText = controlText;
            _xpath = xpath;
            _uri = uri;
            _isMapped = isMapped;
        }

        public string Xpath
        {
            get { return _xpath; }
        }

        public bool IsMapped
        {
            get { return _isMapped; }
        }

        public string ControlText
        {
            get { return _controlText; }
        }

        public Uri Uri
        {
            get { return _uri; }
        }
    }
}
