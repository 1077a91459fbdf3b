namespace SmartOffice.Word.TemplateLibrary.FieldTemplates
{
    using System;
    using EVLENO.Domain.ContentControl.Word;
    using EVLENO.Utility;
    using Microsoft.Office.Interop.Word;
    using EVLENO.XSD;

    /// <summary>
    /// This class defines Rich Text Readonly control template.
    /// </summary>
    internal class RichTextControlReadOnlyTemplate : BaseTemplate
    {
        /// <summary>
        /// Determine whether any library Item/FieldControl match this condition.
        /// </summary>
        /// <param name="datacontext">The datacontext.</param>
        /// <returns>Return true if any library Item/FieldControl match this condition , if not return false.</returns>
        public override bool IsApplicable(DataContextTag datacontext)
        {
            // HTML elements that occur once must be read-only; repeating HTML elements with no
            // tabular columns are taken whether read-only or not.
            return (datacontext.Element.IsHtml && datacontext.Element.MaxOccur == 1 && datacontext.Element.Readonly) || (datacontext.Element.IsHtml && datacontext.Element.MaxOccur > 1 && datacontext.Element.Type != null && string.IsNullOrEmpty(datacontext.Element.Type.AppInfoTabularColumns));
        }

        /// <summary>
        /// Determines whether [is match applicable] [the specified datacontext].
        /// </summary>
        /// <param name="datacontext">The datacontext.</param>
        /// <returns>Return true if any library Item/FieldControl match this condition , if not return false.</returns>
        public override bool IsMatchApplicable(DataContextTag datacontext)
        {
            // The single-occurrence branch does not check Readonly; ToLower throws if BaseType is
            // null.
            return ((!(datacontext.Element.Type is ComplexType)) && (!datacontext.Element.IsDateType) && (!datacontext.Element.BaseType.ToLower().Contains("binary")) && (datacontext.Element.MaxOccur == 1)) || ((!(datacontext.Element.Type is ComplexType)) && (!datacontext.Element.IsDateType) && (!datacontext.Element.BaseType.ToLower().Contains("binary")) && (datacontext.Element.MaxOccur > 1) && (datacontext.Element.Type != null) && string.IsNullOrEmpty(datacontext.Element.Type.AppInfoTabularColumns) && (datacontext.Element.Readonly));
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
            // Logging is done under the RichTextControlTemplate type, so entries from both rich
            // text templates share one name.
            long index = LoggingHelper.LogOperationStart(typeof(RichTextControlTemplate), "ApplyTemplate");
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
            LoggingHelper.LogOperationEnd(typeof(RichTextControlTemplate), index, "ApplyTemplate");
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
            var index = LoggingHelper.LogOperationStart(typeof(RichTextControlTemplate), "ControlCreationProcess");
            if (dataContext.Element == null)
            {
                return;
            }

            BaseContentControl control = null;
            bool adjustLayout = false;
            int endRange;

            try
            {
                bool isValidRange = TemplateUtility.IsValidRangeForControlCreation(dataContext.Range);
                var version = dataContext.WordSmartApplication.OfficeVersion;
                float parsedVersion;
                float.TryParse(version.ToString(DocumentUtility.CultureUs), out parsedVersion);

                // The padding runs only for an invalid range with an inline shape on Office
                // version 14 or later.
                if (!isValidRange && dataContext.Range.InlineShapes.Count >= 1 && parsedVersion >= 14)
                {
                    if (dataContext.Range.Text == "/\r" || dataContext.Range.Text == "//\r" || dataContext.Range.Tables.Count > 0 || dataContext.Range.Text == "/")
                    {
                        // Three empty paragraphs are added after the range end, and the range is
                        // stretched over them so the control has room to be created.
                        int rangeStart = dataContext.Range.Start;
                        int rngEnd = dataContext.Range.End;
                        dataContext.Range.Application.Selection.SetRange(rngEnd, rngEnd);
                        int rngStart = dataContext.Range.Application.Selection.Paragraphs.Add().Range.End;
                        dataContext.Range.Application.Selection.SetRange(rngStart, rngStart);
                        int rngStart2 = dataContext.Range.Application.Selection.Paragraphs.Add().Range.End;
                        dataContext.Range.Application.Selection.SetRange(rngStart2, rngStart2);
                        var rngEnd2 = dataContext.Range.Application.Selection.Paragraphs.Add().Range.End;
                        dataContext.Range.Application.Selection.SetRange(rangeStart, rngEnd2);
                        adjustLayout = true;
                        dataContext.Range.Start = rangeStart;
                        dataContext.Range.End = rngEnd2;
                    }
                }

                control = new RichTextContentControlReadOnly(dataContext);

                // LockContents stops the field text from being edited, which is what makes the
                // field read-only.
                control.Control.LockContents = true;
                if (control != null)
                {
                    control.IsCreating = true;
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(RichTextControlTemplate), ex);
                if (ex.Message.Equals("Command failed"))
                {
                    return;
                }

                throw new Exception(ex.Message);
            }

            // Past the catch, control has been set; EndRange + 1 places the cursor after the
            // field.
            endRange = control.EndRange;
            dataContext.WordSmartApplication.Application.Selection.End = endRange + 1;
            dataContext.WordSmartApplication.Application.Selection.Start = endRange + 1;

            try
            {
                var paragraphs = control.Control.Range.Paragraphs;
                // Removes the last two paragraphs of the field, which came from the padding; any
                // error is ignored so the field stays.
                if (adjustLayout && paragraphs.Count > 2)
                {
                    paragraphs.Last.Range.Delete(Type.Missing, Type.Missing);
                    if (paragraphs.Last != null)
                    {
                        paragraphs.Last.Range.Delete(Type.Missing, Type.Missing);
                    }
                }
            }
            catch
            {
                // ignored
            }

            if (control != null)
            {
                // IsCreating is cleared only after the cursor has moved and the padding is
                // removed.
                control.IsCreating = false;
            }

            LoggingHelper.LogOperationEnd(typeof(RichTextControlTemplate), index, "ControlCreationProcess");
        }

        /// <summary>
        /// Checks the before apply.
        /// </summary>
        /// <param name="datacontext">The CONTEXT.</param>
        /// <returns>return boolean</returns>
        internal override bool CheckBeforeApply(DataContextTag datacontext)
        {
            return base.CheckBeforeApply(datacontext);
        }
    }
}
