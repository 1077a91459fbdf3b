namespace SmartOffice.Word.TemplateLibrary.FieldTemplates
{
    using System;
    using EVLENO.Domain.ContentControl.Word;
    using EVLENO.XSD;
    using EVLENO.Utility;
    using Microsoft.Office.Interop.Word;

    /// <summary>
    /// This class used to define PlainText control template.
    /// </summary>
    internal class PlainTextControlReadOnlyTemplate : BaseTemplate
    {
        #region Public Methods

        /// <summary>
        /// Determine whether any library Item/FieldControl match this condition.
        /// </summary>
        /// <param name="datacontext">The datacontext.</param>
        /// <returns>Return true if any library Item/FieldControl match this condition , if not return false.</returns>
        public override bool IsApplicable(DataContextTag datacontext)
        {
            // Root elements are never matched by IsApplicable.
            if (datacontext.Element.ParentElement == null)
            {
                return false;
            }

            var type = datacontext.Element.Type;
            var simpleType = type as EVLENO.XSD.SimpleType;

            // The first branch needs Readonly to be true, but the second branch does not look at
            // Readonly, so a writable simple type can still match here.
            return ((!datacontext.Element.IsHtml) && (!string.IsNullOrEmpty(datacontext.Element.BaseType)) && (!datacontext.Element.IsDateType) && (datacontext.Element.Readonly)) || ((type is EVLENO.XSD.SimpleType) && (!type.IsEnum) && (!simpleType.IsSystemField) && (!datacontext.Element.IsDateType) && (!datacontext.Element.BaseType.ToLower().Contains("binary")) && (!datacontext.Element.IsBoolean) && (!datacontext.Element.IsHtml));
        }

        /// <summary>
        /// Determines whether [is match applicable] [the specified datacontext].
        /// </summary>
        /// <param name="datacontext">The datacontext.</param>
        /// <returns>Return true if any library Item/FieldControl match this condition , if not return false.</returns>
        public override bool IsMatchApplicable(DataContextTag datacontext)
        {
            // Fallback match that needs Readonly; it throws if BaseType is null.
            return (!(datacontext.Element.Type is ComplexType)) && (!datacontext.Element.IsDateType) && (!datacontext.Element.BaseType.ToLower().Contains("binary")) && (datacontext.Element.Readonly);
        }

        /// <summary>
        /// Returns string for apply template.
        /// Preconditions: All input tags should have Non-Nullable value.
        /// Postconditions: Apply template in file.
        /// </summary>
        /// <param name="dataContext">The schema Element.</param>
        /// <returns>return string</returns>
        public override string ApplyTemplate(DataContextTag dataContext)
        {
            // Logging is done under the PlainTextControlTemplate type, so entries from both plain
            // text templates share one name.
            long index = LoggingHelper.LogOperationStart(typeof(PlainTextControlTemplate), "ApplyTemplate");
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

            int count = dataContext.Range.Paragraphs.Count;
            int i = 0;
            // One locked field is made for each non-blank paragraph, and GroupId goes up by one
            // after each.
            foreach (Paragraph item in GetListofParagraph(dataContext.Range.Paragraphs))
            {
                // In a multi-paragraph selection, blank paragraphs are skipped by moving the range
                // start past them.
                if (count > 1 && item.Range.Text.Trim().Equals(string.Empty))
                {
                    dataContext.Range.Start = item.Range.End;
                }
                else
                {
                    if (item.Range.Start == dataContext.Range.Start)
                    {
                        // A paragraph whose range already holds a content control is skipped
                        // rather than wrapped again.
                        if (dataContext.Range.ContentControls.Count > 0)
                        {
                            continue;
                        }

                        dataContext.Range.Start = item.Range.Start;
                    }
                    else
                    {
                        dataContext.Range.End = dataContext.Range.End;
                    }

                    this.ControlCreationProcess(dataContext);
                    dataContext.GroupId = dataContext.GroupId + 1;
                    // Moving the start past the paragraph just handled makes the next pass work on
                    // the following text.
                    dataContext.Range.Start = item.Range.End;

                    // The loop stops after the original number of paragraphs, even if inserting
                    // fields added paragraphs.
                    if (++i == count)
                    {
                        break;
                    }
                }
            }

            LoggingHelper.LogOperationEnd(typeof(PlainTextControlTemplate), index, "ApplyTemplate");
            return string.Empty;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Checks the before apply.
        /// </summary>
        /// <param name="datacontext">The Data Context.</param>
        /// <returns>Checks the before apply.</returns>
        internal override bool CheckBeforeApply(DataContextTag datacontext)
        {
            return base.CheckBeforeApply(datacontext);
        }
        #endregion Internal Methods
        #region Private Methods
        /// <summary>
        /// Controls the creation process.
        /// Preconditions: All input tags should have Non-Nullable value.
        /// Postconditions: Control getting created.
        /// </summary>
        /// <param name="dataContext">The schema tag.</param>
        private void ControlCreationProcess(DataContextTag dataContext)
        {
            long index = LoggingHelper.LogOperationStart(typeof(PlainTextControlTemplate), "ControlCreationProcess");
            if (dataContext.Element == null)
            {
                return;
            }

            BaseContentControl control = null;
            try
            {
                // -----------------------------------------------V11---------------------------------
                // We remove the previous control creation logic and update the new control creation logics as per control library .
                // Now control handles the creation of controls.
                // -----------------------------------------------V11---------------------------------
                control = new SimpleTextContentControlReadOnly(dataContext);

                // LockContents stops users from editing the field text, which is what makes this
                // field read-only.
                control.Control.LockContents = true;
                if (control != null)
                {
                    control.IsCreating = true;
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(PlainTextControlTemplate), ex);
                // "Command failed" is logged and swallowed, and the cursor is not moved.
                if (ex.Message.Equals("Command failed"))
                {
                    return;
                }

                throw new Exception(ex.Message);
            }

            object endKey = System.Type.Missing;
            object unit = System.Type.Missing;
            // Puts the cursor at the end of the line, past the locked field.
            dataContext.WordSmartApplication.ActiveDocument.ActiveWindow.Selection.EndKey(ref endKey, ref unit);
            if (control != null)
            {
                control.IsCreating = false;
            }

            LoggingHelper.LogOperationEnd(typeof(PlainTextControlTemplate), index, "ControlCreationProcess");
        }
        #endregion
    }
}
