using System;
using System.Linq;

namespace EVLENO.Domain.ContentControl.Word
{
    public partial class ContentControlRepository
    {
        /// <summary>
        /// Whether a bookmark control (a content control of the document with no tag, mapped to the
        /// data XML like the control it mirrors) is bound at the path or below it.
        /// </summary>
        public bool IsBookmarkExistsInPath(string path)
        {
            if (string.IsNullOrEmpty(path) || Document == null)
            {
                return false;
            }

            return Document.ContentControls.Cast<Microsoft.Office.Interop.Word.ContentControl>().Any(control =>
                string.IsNullOrEmpty(control.Tag) && control.XMLMapping.IsMapped && control.XMLMapping.XPath != null &&
                (control.XMLMapping.XPath == path || control.XMLMapping.XPath.StartsWith(path + "/", StringComparison.Ordinal)));
        }
    }
}
