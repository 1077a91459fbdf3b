using System;
using Microsoft.Office.Interop.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;

namespace EVLENO.Domain.ContentControl.Word
{
    /// <summary>
    /// Rich-text field: its value is the control's WordprocessingML (CachedValue), with the HTML it
    /// came from kept in CacheHtml for the work item.
    /// </summary>
    public class RichTextContentControl : BaseContentControl
    {
        public RichTextContentControl(Range range) : base(range, WdContentControlType.wdContentControlRichText)
        {
        }

        public RichTextContentControl(Microsoft.Office.Interop.Word.ContentControl control, DataContextTag dataContextTag) : base(control, dataContextTag)
        {
        }

        public RichTextContentControl(DataContextTag datacontexttag) : base(datacontexttag, WdContentControlType.wdContentControlRichText)
        {
        }

        public RichTextContentControl(Microsoft.Office.Interop.Word.ContentControl contentControl, EVLENO.Domain.ContentControl.Xml.ContentControl xmlContentControl, ContentControlRepository contentControlRepository) : base(contentControl, xmlContentControl, contentControlRepository)
        {
            if (contentControl.Type != WdContentControlType.wdContentControlRichText)
                throw new Exception("Invalid control type");
        }

        public RichTextContentControl(Microsoft.Office.Interop.Word.ContentControl contentControl, EVLENO.Domain.ContentControl.Xml.ContentControl xmlContentControl, ContentControlRepository contentControlRepository, DataContextTag dataContextTag) : base(contentControl, xmlContentControl, contentControlRepository, dataContextTag)
        {
            if (contentControl.Type != WdContentControlType.wdContentControlRichText)
                throw new Exception("Invalid control type");
        }

        public override string ClassName => "RichTextContentControl";

        /// <summary>The HTML the current value was made from.</summary>
        public string CacheHtml { get; set; }

        /// <summary>Set when the value holds lists or tables: it is fetched again once even when unchanged.</summary>
        public bool ForcelyFetch { get; set; }

        /// <summary>
        /// The width in points the value can fill: the page's width, shared by the columns of the table
        /// the control stands in.
        /// </summary>
        public float ContainerWidth
        {
            get
            {
                var width = Repository != null ? Repository.PageWidth : Control.Range.Document.PageSetup.PageWidth;
                if (!Control.Range.Information[WdInformation.wdWithInTable]) return width;
                return width / Control.Range.Tables[1].Columns.Count;
            }
        }

        /// <summary>The control's content as a flat WordprocessingML package; empty while the placeholder shows.</summary>
        public string WordMl
        {
            get { return Control == null || Control.ShowingPlaceholderText ? string.Empty : Control.Range.WordOpenXML; }
        }

        /// <summary>The content's WordprocessingML without revision ids, as it is kept to be put back later.</summary>
        public string ModifiedWordMl
        {
            get
            {
                var wordMl = WordMl;
                if (string.IsNullOrEmpty(wordMl)) return wordMl;
                var xDocument = System.Xml.Linq.XDocument.Parse(wordMl);
                XmlUtility.CleanUpRsid(xDocument);
                return xDocument.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
            }
        }

        public override string ToString()
        {
            return "Rich Text";
        }

        /// <summary>
        /// Writes a value that is WordprocessingML into the control; an empty value shows the
        /// placeholder again.
        /// </summary>
        public virtual void SetControlValue(string value, bool isDefaultValue = false)
        {
            LoggingHelper.LogDebug(GetType(), "SetControlValue");
            if (string.IsNullOrEmpty(value))
            {
                SetPlaceHolder();
                CachedValue = value;
                CacheHtml = value;
                return;
            }

            InsertValue(value);
        }

        public override void SetControlValueUnbinded(string value)
        {
            SetPlaceholderUnbinded(value);
            if (!string.IsNullOrEmpty(value))
                InsertValue(value);
        }

        /// <summary>Clears the control to its placeholder before an unbound value is written.</summary>
        protected virtual void SetPlaceholderUnbinded(string value)
        {
            if (!Control.ShowingPlaceholderText)
                SetPlaceHolder();
        }

        public override void RestoreValue(string value, Uri uri = null)
        {
            if (string.IsNullOrEmpty(value) || (Control.ShowingPlaceholderText && Control.PlaceholderText.Value == value))
                return;
            InsertValue(value);
        }

        protected override string GetControlValue()
        {
            return WordMl;
        }

        /// <summary>Puts WordprocessingML in place of the control's content, unlocking it for the write.</summary>
        protected void InsertValue(string wordMl)
        {
            try
            {
                var lockStatus = UnLockControl();
                Control.Range.InsertXML(wordMl);
                LockControl(lockStatus);
                CachedValue = wordMl;
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
        }
    }
}
