namespace SmartOffice.Word.TemplateLibrary.FieldTemplates
{
    using System;
    using EVLENO.Domain.ContentControl.Word;
    using EVLENO.Utility;
    using Microsoft.Office.Interop.Word;
    using EVLENO.XSD;

    /// <summary>
    /// Class to define plain text control tempalte.
    /// </summary>
    internal class PlainTextControlTemplate : BaseTemplate
    {
        /// <summary>
        /// Determine whether any library Item/FieldControl match this condition.
        /// </summary>
        /// <param name="datacontext">The datacontext.</param>
        /// <returns>Return true if any library Item/FieldControl match this condition , if not return false.</returns>
        public override bool IsApplicable(DataContextTag datacontext)
        {
            // Elements with no parent are never handled by this template, so a root element gets
            // no plain text field from IsApplicable.
            if (datacontext.Element.ParentElement == null)
            {
                return false;
            }

            var type = datacontext.Element.Type;
            var simpleType = type as EVLENO.XSD.SimpleType;

            // Either branch is enough: a writable element with a base type that is neither HTML
            // nor a date, or a non-enum, non-system simple type that is not a date, binary,
            // boolean or HTML.
            return ((!datacontext.Element.IsHtml) && (!string.IsNullOrEmpty(datacontext.Element.BaseType)) && (!datacontext.Element.IsDateType) && (!datacontext.Element.Readonly)) || ((type is EVLENO.XSD.SimpleType) && (!type.IsEnum) && (!simpleType.IsSystemField) && (!datacontext.Element.IsDateType) && (!datacontext.Element.BaseType.ToLower().Contains("binary")) && (!datacontext.Element.IsBoolean) && (!datacontext.Element.IsHtml));
        }

        /// <summary>
        /// Determines whether [is match applicable] [the specified datacontext].
        /// </summary>
        /// <param name="datacontext">The datacontext.</param>
        /// <returns>Return true if any library Item/FieldControl match this condition , if not return false.</returns>
        public override bool IsMatchApplicable(DataContextTag datacontext)
        {
            // Looser check used when IsApplicable fails; ToLower on BaseType throws if BaseType is
            // null.
            return (!(datacontext.Element.Type is ComplexType)) && (!datacontext.Element.IsDateType) && (!datacontext.Element.BaseType.ToLower().Contains("binary")) && (!datacontext.Element.Readonly);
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
            long index = LoggingHelper.LogOperationStart(typeof(PlainTextControlTemplate), "ApplyTemplate");
            // A null return means the base pre-check refused the context, while an empty string
            // means the call finished, with or without a field.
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
            // One field is created for each non-blank paragraph, and GroupId is incremented after
            // each one so fields from the same selection can be told apart.
            foreach (Paragraph item in GetListofParagraph(dataContext.Range.Paragraphs))
            {
                // Blank paragraphs in a multi-paragraph selection are skipped by moving the range
                // start past them; a single blank paragraph still gets a field.
                if (count > 1 && item.Range.Text.Trim().Equals(string.Empty))
                {
                    dataContext.Range.Start = item.Range.End;
                }
                else
                {
                    if (item.Range.Start == dataContext.Range.Start)
                    {
                        // If the range already holds a content control at this paragraph, no
                        // second field is put on top of it.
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
                    // Moving the start to the paragraph end makes the next pass work on the text
                    // after the field just made.
                    dataContext.Range.Start = item.Range.End;

                    // The counter stops the loop once as many fields have been made as the
                    // selection had paragraphs, even if inserting fields added paragraphs.
                    if (++i == count)
                    {
                        break;
                    }
                }
            }

            LoggingHelper.LogOperationEnd(typeof(PlainTextControlTemplate), index, "ApplyTemplate");
            return string.Empty;
        }

        /// <summary>
        /// Controls the creation process.
        /// Preconditions: All input tags should have Non-Nullable value.
        /// Postconditions: Control getting created.
        /// </summary>
        /// <param name="dataContext">The schema Element.</param>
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
                control = new SimpleTextContentControl(dataContext);

                if (control != null)
                {
                    // IsCreating stays true from construction until after the cursor has moved,
                    // and is cleared afterwards.
                    control.IsCreating = true;
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(PlainTextControlTemplate), ex);
                // A "Command failed" error is logged and swallowed, so no field is made and the
                // cursor is not moved.
                if (ex.Message.Equals("Command failed"))
                {
                    return;
                }

                // Any other error is rethrown as a plain Exception with only the message, which
                // drops the original type and stack trace.
                throw new Exception(ex.Message);
            }

            object endKey = System.Type.Missing;
            object unit = System.Type.Missing;
            // EndKey with both arguments missing moves the selection to the end of the current
            // line, past the new field.
            dataContext.WordSmartApplication.ActiveDocument.ActiveWindow.Selection.EndKey(ref endKey, ref unit);
            if (control != null)
            {
                control.IsCreating = false;
            }

            LoggingHelper.LogOperationEnd(typeof(PlainTextControlTemplate), index, "ControlCreationProcess");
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
