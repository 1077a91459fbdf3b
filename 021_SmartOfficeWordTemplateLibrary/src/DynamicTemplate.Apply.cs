using System;
using System.Linq;
using Microsoft.Office.Interop.Word;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;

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
        /// Applies this smart part at the selection. With repeat on, a repeated template adds its
        /// repeatable quick part (the next row or list item) after the selection, taking the list
        /// format of previousParagraph when one is given. Otherwise the template's quick part is
        /// inserted at the selection: its WordML with fresh group numbering, or else its building block.
        /// </summary>
        public void Apply(bool repeat = true, Paragraph previousParagraph = null)
        {
            Selection selection = _document.Application.Selection;
            if (repeat && Repeated)
            {
                ApplyRepeatable(selection, previousParagraph);
                return;
            }
            Range range = selection.Range;
            if (QuickPart != null && !string.IsNullOrEmpty(QuickPart.WordMl))
            {
                bool containsTable;
                var updatedWordMl = XmlUtility.DoNumberingProcessingForSmartPart(QuickPart.WordMl, Repository.OfficeVersion, GetUniqueCodeForSmartPartNumbering(), out containsTable);
                range.InsertXML(XmlUtility.RemoveHyperlinkControls(updatedWordMl));
            }
            else
            {
                VerifyBuildingBlockIdInPropertyXml();
                _buildingBlock = _buildingBlock ?? FindBuildingBlock(GoupXsdTag);
                if (_buildingBlock == null)
                    throw new Exception("Smart Part has been deleted or never existed");
                SaveQuickPartWordMl(_buildingBlock.Insert(range), QuickPart);
            }
            AddHiddenFieldsWithSmartPart();
            SetControlAsDirty();
        }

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
