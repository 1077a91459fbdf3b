namespace SmartOffice.Word.TemplateLibrary.FieldTemplates
{
    using System;
    using EVLENO.Domain.ContentControl.Word;
    using EVLENO.Utility;
    using EVLENO.XSD;
    using Microsoft.Office.Interop.Word;

    /// <summary>
    /// This classs defines TabularRichText tempalte.
    /// </summary>
    internal class TabularRichTextControlTemplate : BaseTemplate
    {
        /// <summary>
        /// Determine whether any library Item/FieldControl match this condition.
        /// </summary>
        /// <param name="datacontext">The datacontext.</param>
        /// <returns>Return true if any library Item/FieldControl match this condition , if not return false.</returns>
        public override bool IsApplicable(DataContextTag datacontext)
        {
            // Only writable HTML elements that repeat and have tabular columns are taken.
            return (datacontext.Element.IsHtml && datacontext.Element.MaxOccur > 1 && datacontext.Element.Type != null && !string.IsNullOrEmpty(datacontext.Element.Type.AppInfoTabularColumns) && !datacontext.Element.Readonly);
        }

        /// <summary>
        /// Determines whether [is match applicable] [the specified datacontext].
        /// </summary>
        /// <param name="datacontext">The datacontext.</param>
        /// <returns>Return true if any library Item/FieldControl match this condition , if not return false.</returns>
        public override bool IsMatchApplicable(DataContextTag datacontext)
        {
            // Fallback that also needs repeating and tabular columns; ToLower throws if BaseType
            // is null.
            return (!(datacontext.Element.Type is ComplexType)) && (!datacontext.Element.IsDateType) && (!datacontext.Element.BaseType.ToLower().Contains("binary")) && (datacontext.Element.MaxOccur > 1) && (datacontext.Element.Type != null) && (!string.IsNullOrEmpty(datacontext.Element.Type.AppInfoTabularColumns)) && (!datacontext.Element.Readonly);
        }
        
        /// <summary>
        /// Returns string for apply template.
        /// Preconditions: All input tags should have Non-Nullable value.
        /// Postconditions: Apply template in file.
        /// </summary>
        /// <param name="dataContext">The schema tag.</param>
        /// <returns>return string</returns>
        public override string ApplyTemplate(DataContextTag dataContext)
        {
            long index = LoggingHelper.LogOperationStart(typeof(TabularRichTextControlTemplate), "ApplyTemplate");
            // Null means the pre-check refused the context; an empty string means the call was
            // handled.
            if (!CheckBeforeApply(dataContext))
            {
                return null;
            }

            if (!this.IsApplicable(dataContext) && !this.IsMatchApplicable(dataContext))
            {
                return string.Empty;
            }

            this.ControlCreationProcess(dataContext);
            LoggingHelper.LogOperationEnd(typeof(TabularRichTextControlTemplate), index, "ApplyTemplate");
            return string.Empty;
        }

        /// <summary>
        /// Controls the creation process.
        /// Preconditions: All input tags should have Non-Nullable value.
        /// Postconditions: Control getting created.
        /// </summary>
        /// <param name="dataContext">The schema tag.</param>
        private void ControlCreationProcess(DataContextTag dataContext)
        {
            // -----------------------------------------------V11---------------------------------
            // We remove the previous control creation logic and update the new control creation logics as per control library .
            // Now control handles the creation of controls.
            // -----------------------------------------------V11---------------------------------
            long index = LoggingHelper.LogOperationStart(typeof(TabularRichTextControlTemplate), "ControlCreationProcess");
            if (dataContext.Element == null)
            {
                return;
            }

            BaseContentControl control = null;
            int endRange;

            try
            {
                var range = dataContext.Range;
                // dataContext.Range is switched to a fresh paragraph when needed, but the validity
                // check below still runs on the original range.
                dataContext.Range = this.GetNextPossibleRangeForControlCreation(range);
                bool isValidRange = TemplateUtility.IsValidRangeForControlCreation(range);
                float number;
                float.TryParse(dataContext.WordSmartApplication.OfficeVersion.ToString(DocumentUtility.CultureUs), out number);

                // On Office 14 or earlier an invalid range stops creation with no error, and the
                // cursor is not moved.
                if (!isValidRange && number <= 14)
                {
                    return;
                }

                // "Command failed" is logged and swallowed; other errors are rethrown with only
                // their message.
                control = new TabularRichTextContentControl(dataContext);

                if (control != null)
                {
                    control.IsCreating = true;
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(TabularRichTextControlTemplate), ex);
                if (ex.Message.Equals("Command failed"))
                {
                    return;
                }

                throw new Exception(ex.Message);
            }

            endRange = control.EndRange;
            // Puts the cursor one character past the end of the new control.
            dataContext.WordSmartApplication.Application.Selection.End = endRange + 1;
            dataContext.WordSmartApplication.Application.Selection.Start = endRange + 1;

            if (control != null)
            {
                control.IsCreating = false;
            }

            LoggingHelper.LogOperationEnd(typeof(TabularRichTextControlTemplate), index, "ControlCreationProcess");
        }

        /// <summary>
        /// Gets the next possible range for control creation.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <returns> Returns the Range.</returns>
        private Range GetNextPossibleRangeForControlCreation(Range range)
        {
            // A non-empty selection or paragraph is not reused: two paragraphs are added and the
            // second one is returned, so the table field gets its own line.
            int count = range.Paragraphs.Count;
            Range temp = null;
            if (count > 1)
            {
                temp = range;
            }
            else if (count == 1)
            {
                temp = range.Paragraphs[1].Range;
            }

            if (temp != null)
            {
                if (!string.IsNullOrEmpty(temp.Text))
                {
                    range.Paragraphs.Add();
                    return range.Paragraphs.Add().Range;
                }
            }

            // An empty range, or one with no paragraphs, is used as it is.
            return range;
        }
    }
}
