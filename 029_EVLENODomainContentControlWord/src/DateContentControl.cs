/*
 * Wraps a Word date-picker content control whose date is stored as a date value, and rejects a
 * wrapped control of any other type. Values read back as empty while the placeholder shows. Text
 * written through EditValue or RestoreValue reaches the control only when DateTime.TryParse
 * accepts it under the current culture. A default value from the XSD element is filled in only
 * over placeholder text on an unlocked control.
 */
using System;
using System.Globalization;
using System.Resources;
using Microsoft.Office.Interop.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using Element = EVLENO.XSD.Element;

namespace EVLENO.Domain.ContentControl.Word
{
    public class DateContentControl : BaseContentControl
    {
        public DateContentControl(Range range)
            : base(range, WdContentControlType.wdContentControlDate)
        {
            this.Control.DateStorageFormat = WdContentControlDateStorageFormat.wdContentControlDateStorageDate;
        }

        public DateContentControl(Microsoft.Office.Interop.Word.ContentControl control, DataContextTag dataContextTag)
            : base(control, dataContextTag)
        {
            // Wrapping an existing control requires it to be a date picker already; any other type
            // throws before the storage format is set.
            if (control.Type != WdContentControlType.wdContentControlDate)
            {
                throw new Exception("Invalid control type");
            }
            Control.DateStorageFormat = WdContentControlDateStorageFormat.wdContentControlDateStorageDate;
        }

        public DateContentControl(DataContextTag datacontexttag)
            : base(datacontexttag, WdContentControlType.wdContentControlDate)
        {
            Control.DateStorageFormat = WdContentControlDateStorageFormat.wdContentControlDateStorageDate;
        }

        public DateContentControl(Microsoft.Office.Interop.Word.ContentControl contentControl, Xml.ContentControl xmlContentControl, ContentControlRepository contentControlRepository)
            : base(contentControl, xmlContentControl, contentControlRepository)
        {
            if (contentControl.Type != WdContentControlType.wdContentControlDate)
            {
                throw new Exception("Invalid control type");
            }
        }

        /// <summary>
        /// Reports an empty string rather than the placeholder text while no date has been entered.
        /// </summary>
        public override string GetValue()
        {
            if (Control.ShowingPlaceholderText)
                return string.Empty;
            return base.GetValue();
        }

        /// <summary>
        /// Acts only when placeholder text shows, an element is set and its DefaultValue parses;
        /// the date is then written in the current culture's short date form, and a locked control
        /// is left untouched.
        /// </summary>
        protected override void SetControlDefaultValue(bool isUndo)
        {
            if (!Control.ShowingPlaceholderText) return;
            if (Element == null) return;
            DateTime dt;
            if (!DateTime.TryParse(Element.DefaultValue, out dt))
                return;
            if (!Control.LockContents)
            {
                Control.Range.Text = dt.ToShortDateString();
            }

        }

        /// <summary>
        /// The original text is written, not the parsed date reformatted; unparsable text leaves
        /// the control as it was and returns false.
        /// </summary>
        public override bool EditValue(string text)
        {
            DateTime testedValue;

            var isProperValue = DateTime.TryParse(text, out testedValue);

            if (isProperValue)
            {
                Control.Range.Text = text;
            }

            return isProperValue;
        }

        public override void ResetValue(bool considerCurrentValue = false)
        {
            base.ResetValue(considerCurrentValue);
        }

        public override string ClassName
        {
            get
            {
                return "DateContentControl";
            }
        }

        private static readonly String DateDisplayFormat = CultureInfo.CurrentUICulture.DateTimeFormat.ShortDatePattern;

        public override string ToString()
        {
            return "Date-Picker";
        }

        public override  void RestoreValue(string value, Uri uri = null)
        {
            DateTime dateValue;
            if (DateTime.TryParse(value, out dateValue))
            {
                Control.Range.Text = value;
            }
        }

        /// <summary>
        /// Replaces the placeholder only if the current one equals the current-culture resource
        /// value for ClickHereToEnterDate, so a placeholder already holding other text is kept; any
        /// exception from the lookup or the base call is caught and dropped.
        /// </summary>
        protected override void SetPlaceholder(string text,DataContextTag datacontexttaq)
        {
            try
            {
                var countryName = ResourceReaderUtility.GetCurrentCultureValue(ClickHereToEnterDate);
                if (Control.PlaceholderText == null || Control.PlaceholderText.Value != countryName)
                {
                    return;
                }
                base.SetPlaceholder(text,datacontexttaq);
            }
            catch (Exception e)
            {
            }
        }
    }
}
