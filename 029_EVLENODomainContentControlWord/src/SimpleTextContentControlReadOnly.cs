/*
 * Wraps a Word plain-text content control that is reported as read-only and, for one kind of data,
 * can turn its contents into a hyperlink. Reading values and handling placeholders work as in the
 * editable plain-text control. RestoreValue unlocks the control just long enough to write the new
 * text and then restores its earlier lock state. When the hyperlink configuration flag is on, it
 * then calls MakeHyperlinkControl with the given URI. That method selects the control's text plus
 * the position before it, adds a Word hyperlink over the selection, and always sets the contents
 * locked at the end.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Linq;
using Microsoft.Office.Interop.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;

#endregion

namespace EVLENO.Domain.ContentControl.Word
{
    public class SimpleTextContentControlReadOnly : BaseContentControl
    {
        #region Overridden Properties

        /// <summary>
        /// Browsable(false) keeps this property out of property grids, so the fixed true value is
        /// not shown or edited there.
        /// </summary>
        [Browsable(false)]
        public override bool IsReadOnly => true;

        #endregion

        #region Constructors

        public SimpleTextContentControlReadOnly(Range range) : base(range, WdContentControlType.wdContentControlText)
        {
        }

        /// <summary>
        /// As in the editable control, a wrong control type throws inside the try and the empty
        /// catch absorbs it, so construction completes regardless of type.
        /// </summary>
        public SimpleTextContentControlReadOnly(Microsoft.Office.Interop.Word.ContentControl control, DataContextTag dataContextTag) : base(control, dataContextTag)
        {
            try
            {
                if (control.Type != WdContentControlType.wdContentControlText)
                {
                    throw new Exception("Invalid control type");
                }
            }
            catch
            {
            }
        }

        public SimpleTextContentControlReadOnly(DataContextTag datacontexttag) : base(datacontexttag, WdContentControlType.wdContentControlText)
        {
        }

        public SimpleTextContentControlReadOnly(Microsoft.Office.Interop.Word.ContentControl contentControl, EVLENO.Domain.ContentControl.Xml.ContentControl xmlContentControl, ContentControlRepository contentControlRepository) : base(contentControl, xmlContentControl, contentControlRepository)
        {
            if (contentControl.Type != WdContentControlType.wdContentControlText)
                throw new Exception("Invalid control type");
        }

        #endregion

        #region Overridden Methods

        public override string GetValue()
        {
            if (Control.ShowingPlaceholderText) return string.Empty;

            return base.GetValue();
        }

        protected override void SetPlaceholder(string text, DataContextTag datacontexttaq)
        {
            try
            {
                string placeHolderText = ResourceReaderUtility.GetCurrentCultureValue(ClickHereToEnterText);

                if (Control.PlaceholderText == null || Control.PlaceholderText.Value != placeHolderText) return;

                string currentValue = Control.Range.Text;

                Control.Range.Text = text;

                if (datacontexttaq.WordSmartApplication.ActiveDocument.FormsDesign)
                {
                    datacontexttaq.WordSmartApplication.ActiveDocument.ToggleFormsDesign();
                    Control.SetPlaceholderText(null, null, text);
                    datacontexttaq.WordSmartApplication.ActiveDocument.ToggleFormsDesign();
                }
                else
                    Control.SetPlaceholderText(null, null, text);

                // Clears the range when it held only the prompt, so the new placeholder shows;
                // otherwise the saved text is written back.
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

        public override string ClassName => "SimpleTextContentControlReadOnly";

        #endregion

        #region Overridden Methods

        public override string ToString()
        {
            return "Plain Text ReadOnly";
        }

        /// <summary>
        /// This method will restore previous value.
        /// It may used to reset the placeholder or revert back to the previous state.
        /// </summary>
        /// <param name="value"></param>
        public override void RestoreValue(string value, Uri uri = null)
        {
            try
            {
                if (Control.ShowingPlaceholderText && Control.PlaceholderText.Value == value) return;

                try
                {
                    // UnLockControl's result is passed back to LockControl so the control returns
                    // to the lock state it had; a failure in this block is ignored and the
                    // hyperlink step still runs.
                    bool lockStatus = UnLockControl();

                    Control.Range.Text = value;

                    LockControl(lockStatus);
                }
                catch
                {
                }

                if (ResourceReaderUtility.ReadBooleanFromConfiguration(ConfigurationValues.IsHyperLinkEnabledForKILLSData))
                    MakeHyperlinkControl(uri);
            }
            catch
            {
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// This method will first unlock the conteol and delete existing hyperlink inside the control and add new hyperlink.
        /// </summary>
        /// <param name="uri"></param>
        private void MakeHyperlinkControl(Uri uri)
        {
            try
            {
                // Nothing happens without an element, a URI or a non-empty absolute URI; the
                // finally block still runs on this return, so LockContents ends up true even then.
                if (Element == null || uri == null || string.IsNullOrEmpty(uri.AbsoluteUri)) return;

                //Checking refnameappinfo value for special data
                var refnameappinfo = Element.RefNameAppInfo;

                // Only elements whose RefNameAppInfo is "system.id", compared case-insensitively
                // through ToLower, get a hyperlink.
                if (!string.IsNullOrEmpty(refnameappinfo) && refnameappinfo.ToLower() == "system.id")
                {
                    int startRange = 0;

                    int endRange = 0;

                    // Only the first hyperlink already inside the control is removed before the
                    // new one is added.
                    var existingHyperlink = Control.Range.Hyperlinks.Cast<Hyperlink>().ToList().FirstOrDefault();

                    if (existingHyperlink != null)
                    {
                        existingHyperlink.Delete();
                    }

                    // The selection start depends on where the control sits. In a table cell, if
                    // the position just before the control is the cell's start, an empty selection
                    // is made there; if it lies further into the cell, the one-character span from
                    // Start - 2 to Start - 1 is used. Outside a table that same one-character span
                    // is used; for example, a control starting at 40 selects 38 to 39.
                    if (DocumentUtility.InsideTable(Control.Range))
                    {
                        var cellPosition = Control.Range.Cells[1].Range.Start;

                        startRange = Control.Range.Start - 1;

                        if (cellPosition == startRange)
                        {
                            endRange = startRange;
                        }
                        else if (startRange > cellPosition)
                        {
                            startRange = Control.Range.Start - 2;

                            endRange = startRange + 1;
                        }
                    }
                    else
                    {
                        startRange = Control.Range.Start - 2;

                        endRange = startRange + 1;
                    }

                    // The hyperlink selection made later ends two positions past the control's
                    // range end.
                    int endPosition = Control.Range.End + 2;

                    Document document = Control.Application.ActiveDocument;

                    document.Application.Selection.SetRange(startRange, endRange);

                    Selection selection = document.Application.Selection;

                    var rangeText = selection.Range.Text;

                    // Unless the selected span is exactly one space, a space is appended to its
                    // text, or a lone space is written when the span is empty.
                    if (rangeText != " ")
                    {
                        if (!string.IsNullOrEmpty(rangeText))
                        {
                            selection.Range.Text = $"{rangeText} ";
                        }
                        else
                            selection.Range.Text = " ";
                    }

                    // The hyperlink covers the range from the computed start to endPosition, which
                    // was measured before the space was inserted.
                    document.Application.Selection.SetRange(startRange, endPosition);

                    object address = uri.AbsoluteUri;

                    object extraInfo = document.Application.Selection.Range;

                    // Type.Missing fills the optional sub-address, screen tip, display text and
                    // target parameters so Word uses its defaults.
                    object defaultValue = Type.Missing;

                    // Contents are unlocked so Word can insert the hyperlink into the control; the
                    // finally block locks them again.
                    Control.LockContents = false;

                    document.Hyperlinks.Add(extraInfo, ref address, ref defaultValue, ref defaultValue, ref defaultValue, ref defaultValue);
                }
            }
            catch (Exception exception)
            {
                // Errors are logged under this type rather than rethrown, so RestoreValue carries
                // on normally.
                LoggingHelper.LogException(GetType(), exception);
            }
            finally
            {
                Control.LockContents = true;
            }
        }

        #endregion
    }
}
