/*
 * Wraps a Word plain-text content control so the domain layer can read, restore and relabel its
 * value. GetValue and RestoreValue treat a showing placeholder as "no value": GetValue returns an
 * empty string while it shows, and RestoreValue skips a write that would only repeat it.
 * SetPlaceholder swaps in a custom placeholder only while the control still carries the localized
 * default prompt, and then puts any typed text back.
 */
#region Using Directives

using System;
using Microsoft.Office.Interop.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;

#endregion

namespace EVLENO.Domain.ContentControl.Word
{
    public class SimpleTextContentControl : BaseContentControl
    {
        #region Constructors

        public SimpleTextContentControl(Range range) : base(range, WdContentControlType.wdContentControlText)
        {
        }

        /// <summary>
        /// A control whose type is not plain text raises an exception that the empty catch absorbs,
        /// so this constructor completes for any control type; the repository-based constructor
        /// below lets the same check propagate.
        /// </summary>
        public SimpleTextContentControl(Microsoft.Office.Interop.Word.ContentControl control, DataContextTag dataContextTag) : base(control, dataContextTag)
        {
            try
            {
                if (control.Type != WdContentControlType.wdContentControlText)
                    throw new Exception("Invalid control type");
            }
            catch
            {
            }
        }

        public SimpleTextContentControl(DataContextTag datacontexttag) : base(datacontexttag, WdContentControlType.wdContentControlText)
        {
        }

        public SimpleTextContentControl(Microsoft.Office.Interop.Word.ContentControl contentControl, EVLENO.Domain.ContentControl.Xml.ContentControl xmlContentControl, ContentControlRepository contentControlRepository) : base(contentControl, xmlContentControl, contentControlRepository)
        {
            if (contentControl.Type != WdContentControlType.wdContentControlText)
                throw new Exception("Invalid control type");
        }

        #endregion

        #region Overridden Methods

        //To Return the value like Textbox in Word Toolkit

        public override string GetValue()
        {
            // While Word shows the placeholder, the range holds the prompt rather than user input,
            // so an empty string is reported instead.
            if (Control.ShowingPlaceholderText) return string.Empty;

            return base.GetValue();
        }

        protected override void SetPlaceholder(string text, DataContextTag datacontexttaq)
        {
            try
            {
                string placeHolderText = ResourceReaderUtility.GetCurrentCultureValue(ClickHereToEnterText);

                // Only a control still carrying the localized default prompt is relabelled; a null
                // or custom placeholder leaves the control untouched.
                if (Control.PlaceholderText == null || Control.PlaceholderText.Value != placeHolderText) return;

                string currentValue = Control.Range.Text;

                Control.Range.Text = text;

                // In forms design mode the document is switched out, the placeholder is set, and
                // the mode is switched back, so the document ends in the mode it started in.
                if (datacontexttaq.WordSmartApplication.ActiveDocument.FormsDesign)
                {
                    datacontexttaq.WordSmartApplication.ActiveDocument.ToggleFormsDesign();
                    Control.SetPlaceholderText(null, null, text);
                    datacontexttaq.WordSmartApplication.ActiveDocument.ToggleFormsDesign();
                }
                else
                    Control.SetPlaceholderText(null, null, text);

                // If the saved text was the default prompt itself, the control held no real input,
                // so the range is cleared and the new placeholder shows; otherwise the user's text
                // is written back.
                Control.Range.Text = currentValue == placeHolderText ? null : currentValue;
            }
            catch
            {
            }
        }

        /// <summary>
        /// To reset the value inside the control to have the default toolkit text and closed status. This would restore the control to its initial state.
        /// </summary>
        /// <param name="considerCurrentValue"></param>
        public override void ResetValue(bool considerCurrentValue = false)
        {
            base.ResetValue(considerCurrentValue);
        }

        #endregion

        #region Overridden Properties

        public override string ClassName => "SimpleTextContentControl";

        #endregion

        #region Overridden Methods

        public override string ToString()
        {
            return "Plain Text";
        }

        /// <summary>
        /// This method will restore previous value.
        /// It may used to reset the placeholder or revert back to the previos state.
        /// </summary>
        /// <param name="value"></param>
        public override void RestoreValue(string value, Uri uri = null)
        {
            try
            {
                // Writing the placeholder text into a control already showing it would turn the
                // prompt into real content, so that case is skipped.
                if (Control.ShowingPlaceholderText && Control.PlaceholderText.Value == value) return;

                Control.Range.Text = value;
            }
            catch
            {
            }
        }

        #endregion
    }
}
