/*
 * Guards and helpers shared by the Word templates. CheckBeforeApply decides whether a content
 * control may be placed at the context's range. It refuses when the context, its range or its
 * repository is missing, when the range lies inside an existing content control, or when it is in
 * the primary header or footer. Derived templates call it before editing the document and override
 * CheckDesignMode, which does nothing here. GetListofParagraph copies a Word paragraph collection
 * into a list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NTemplate;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using EVLENO.XSD;

namespace SmartOffice.Word.TemplateLibrary
{
	using Word = Microsoft.Office.Interop.Word;

	internal abstract partial class BaseTemplate : BaseTemplate<DataContextTag, String>
	{
		// Validate if Selection is in between ContentControl ranges.
		internal virtual Boolean CheckBeforeApply(DataContextTag datacontext)
		{
            var operationID = LoggingHelper.LogOperationStart(typeof(BaseTemplate), "CheckBeforeApply");
			if (datacontext == null)
			{
				return false;
			}
			Microsoft.Office.Interop.Word.Range range = datacontext.Range;
			if (range == null || (datacontext.Repository == null))
			{
				return false;
			}

			ContentControlRepository repository = datacontext.Repository as ContentControlRepository;
			if (repository == null)
			{
				return false;
			}

			// Takes the first repository control whose range encloses the selection: it starts at
			// or before the selection start and ends at or after the selection end. E.g. a control
			// spanning 10–50 matches a selection of 20–30 but not one of 5–30.
			BaseContentControl baseContentControl = repository.BaseContentControls.Find(
				cc => ((!cc.IsHiddenField || cc.Control != null) &&
					   (cc.Control.Range.Start <= range.Start && !(cc.Control.Range.End < range.End)))
				);

			if (baseContentControl != null && range.Start >= baseContentControl.Control.Range.Start &&
				range.End <= baseContentControl.Control.Range.End)
			{
                 
                // A selection inside an existing control stops the template: the user sees the
                // message and nothing is applied.
                LoggingHelper.LogError(typeof(BaseTemplate), CannotAddContentControl);
				MessageBox.Show(CannotAddContentControl, datacontext.WordSmartApplication.MessageTitle,
					MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                LoggingHelper.LogOperationEnd(typeof(BaseTemplate), operationID, "CheckBeforeApply");
                return false;
			}
            if (HeaderFooterValidation(range))
            {
                MessageBox.Show("Invalid Range", datacontext.WordSmartApplication.MessageTitle,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }
            LoggingHelper.LogOperationEnd(typeof(BaseTemplate), operationID, "CheckBeforeApply");
            return true;
		}

        /// <summary>
        /// Returns true only for the primary header and primary footer stories; other header or
        /// footer stories, such as first-page ones, pass this check.
        /// </summary>
        private bool HeaderFooterValidation(Microsoft.Office.Interop.Word.Range range)
        {
            //Do not allow to add control in header and footer
            if (range.StoryType == Microsoft.Office.Interop.Word.WdStoryType.wdPrimaryHeaderStory ||
                range.StoryType == Microsoft.Office.Interop.Word.WdStoryType.wdPrimaryFooterStory)
                return true;
            else return false;
        }

        internal virtual void CheckDesignMode(DataContextTag dataContextTag, Boolean reset = false)
		{
		}
        
        #region Helper Functions
        /// <summary>
        /// Enumerates the COM paragraph collection once and copies each paragraph into an ordinary
        /// list that callers can index.
        /// </summary>
        internal static List<Word.Paragraph> GetListofParagraph(Word.Paragraphs paragraphs)
        {
            List<Word.Paragraph> paragraphList = new List<Word.Paragraph>();
            foreach (Word.Paragraph paragraph in paragraphs)
            {
                paragraphList.Add(paragraph);
            }
            return paragraphList;
        }
        #endregion Helper Functions
    }
}
