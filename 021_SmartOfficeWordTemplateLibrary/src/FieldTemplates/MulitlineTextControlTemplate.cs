namespace SmartOffice.Word.TemplateLibrary.FieldTemplates
{
    using System;
    using EVLENO.Domain.ContentControl.Word;
    using EVLENO.Utility;
    using EVLENO.XSD;
    using Microsoft.Office.Interop.Word;

    /// <summary>
    /// Class to define mutiline text tmeplate.
    /// </summary>
    internal class MulitlineTextControlTemplate : BaseTemplate
    {
        /// <summary>
        /// Determine whether any library Item/FieldControl match this condition.
        /// </summary>
        /// <param name="datacontext">The datacontext.</param>
        /// <returns>Return true if any library Item/FieldControl match this condition , if not return false.</returns>
        public override bool IsApplicable(DataContextTag datacontext)
        {
            // Root elements, which have no parent, are never taken by this template through
            // IsApplicable.
            if (datacontext.Element.ParentElement == null)
            {
                return false;
            }

            var type = datacontext.Element.Type;
            var simpleType = type as EVLENO.XSD.SimpleType;

            // Same rule as the plain text template, with the same two branches: a writable
            // non-HTML, non-date element with a base type, or a suitable simple type.
            return ((!string.IsNullOrEmpty(datacontext.Element.BaseType)) && (!datacontext.Element.IsDateType) && (!datacontext.Element.IsHtml) && (!datacontext.Element.Readonly)) || ((type is EVLENO.XSD.SimpleType) && (!type.IsEnum) && (!simpleType.IsSystemField) && (!datacontext.Element.IsDateType) && (!datacontext.Element.BaseType.ToLower().Contains("binary")) && (!datacontext.Element.IsBoolean) && (!datacontext.Element.IsHtml));
        }

        /// <summary>
        /// Determines whether [is match applicable] [the specified datacontext].
        /// </summary>
        /// <param name="datacontext">The datacontext.</param>
        /// <returns>Return true if any library Item/FieldControl match this condition , if not return false.</returns>
        public override bool IsMatchApplicable(DataContextTag datacontext)
        {
            // Fallback check; this throws if BaseType is null.
            return (!(datacontext.Element.Type is ComplexType)) && (!datacontext.Element.IsDateType) && (!datacontext.Element.BaseType.ToLower().Contains("binary")) && (!datacontext.Element.Readonly);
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
            long index = LoggingHelper.LogOperationStart(typeof(MulitlineTextControlTemplate), "ApplyTemplate");
            // Null means the base pre-check refused the context; an empty string means the call
            // was handled.
            if (!CheckBeforeApply(dataContext))
            {
                return null;
            }

            if (!this.IsApplicable(dataContext) && !this.IsMatchApplicable(dataContext))
            {
                return string.Empty;
            }

            // One existing control in the selection is allowed, but two or more stop creation with
            // an exception.
            if (dataContext.Range.ContentControls.Count > 1)
            {
                throw new Exception("TextContentControl Cannot be added because another content control exist in selection");
            }

            this.ControlCreationProcess(dataContext);
            LoggingHelper.LogOperationEnd(typeof(MulitlineTextControlTemplate), index, "ApplyTemplate");
            return string.Empty;
        }

        /// <summary>
        /// Controls the creation process.
        /// Preconditions: All input tags should have Non-Nullable value.
        /// Postconditions: Control getting created.
        /// </summary>
        /// <param name="dataContext">The schema tag.</param>
        /// <param name="isMultiLine">if set to <c>true</c> [is multi line].</param>
        private void ControlCreationProcess(DataContextTag dataContext, bool isMultiLine = true)
        {
            long index = LoggingHelper.LogOperationStart(typeof(MulitlineTextControlTemplate), "ControlCreationProcess");
            if (dataContext.Element == null)
            {
                return;
            }

            string text = string.Empty;
            // The text is kept before the control is created so it can be put back inside the new
            // field afterwards.
            if (isMultiLine && dataContext.Range.Text != null)
            {
                text = dataContext.Range.Text;
                // A selection spanning several paragraphs is cleared first so the control is made
                // on an empty range, and the saved text is then written into it.
                if (dataContext.Range.Paragraphs.Count > 1)
                {
                    dataContext.Range.Text = string.Empty;
                }
            }

            ContentControl control;
            try
            {
                // -----------------------------------------------V11---------------------------------
                // We remove the previous control creation logic and update the new control creation logics as per control library .
                // Now control handles the creation of controls.
                // -----------------------------------------------V11---------------------------------
                BaseContentControl writer = new MultilineTextContentControl(dataContext);
                control = writer.Control;
                // The optional argument defaults to true, and ApplyTemplate never passes it, so
                // the field is always created multi-line.
                control.MultiLine = isMultiLine;
                if (!string.IsNullOrEmpty(text))
                {
                    control.Range.Text = text;
                }
            }
            catch (Exception ex)
            {
                // "Command failed" errors are dropped without logging and the cursor stays where
                // it was; other errors are rethrown with only their message.
                if (ex.Message.Equals("Command failed"))
                {
                    return;
                }

                throw new Exception(ex.Message);
            }

            object endKey = System.Type.Missing;
            object unit = System.Type.Missing;
            // Moves the selection to the end of the line so typing continues after the field.
            dataContext.WordSmartApplication.ActiveDocument.ActiveWindow.Selection.EndKey(ref endKey, ref unit);

            LoggingHelper.LogOperationEnd(typeof(MulitlineTextControlTemplate), index, "ControlCreationProcess");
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
