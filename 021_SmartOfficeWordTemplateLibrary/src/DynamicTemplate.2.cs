using System.Linq;
using Microsoft.Office.Interop.Word;
using EVLENO.Domain.ContentControl.Word;

namespace SmartOffice.Word.TemplateLibrary
{
    public partial class DynamicTemplate
    {
        protected BaseContentControl _firstControl; // First control which forms the Template
        protected BaseContentControl _lastControl; // Last control which forms the Template

        /// <summary>
        /// The document's content controls this template is read from and saved to.
        /// </summary>
        public ContentControlRepository Repository { get; protected set; }

        /// <summary>
        /// Looks for the heading paragraph right before the first control's paragraph, the one a
        /// heading template puts above its group, and keeps its range as the template's heading.
        /// </summary>
        private void FindTemplateHeading()
        {
            var firstParagraph = _firstControl.Control.Range.Paragraphs.Cast<Paragraph>().FirstOrDefault();
            var previousParagraph = firstParagraph == null ? null : firstParagraph.Previous();
            if (previousParagraph != null && ParagraphHeadingLevel(previousParagraph) > 0)
            {
                _headingRange = previousParagraph.Range;
            }
        }
    }
}
