/*
 * Wraps a Word plain-text content control so that it accepts multiple lines. The two constructors
 * that receive an existing Word control throw if it is not a plain-text control, and otherwise
 * turn MultiLine on after the base class has taken the control. The Range and DataContextTag
 * constructors leave everything to the base class. While Word is showing placeholder text,
 * GetValue returns an empty string instead of the control's text.
 */
using Microsoft.Office.Interop.Word;
using System;
using EVLENO.Domain.ContentControl.Xml;
using XmlContentControl = EVLENO.Domain.ContentControl.Xml.ContentControl;


namespace EVLENO.Domain.ContentControl.Word
{
    public class MultilineTextContentControl : SimpleTextContentControl
    {
        public MultilineTextContentControl(Range range) : base(range)
        {
        }

        public MultilineTextContentControl(Microsoft.Office.Interop.Word.ContentControl control, DataContextTag dataContextTag)
            : base(control, dataContextTag)
        {
            // The type check runs after the base constructor, so a wrong control type has already
            // been handed to the base class when the exception is thrown.
            if (control.Type != WdContentControlType.wdContentControlText)
                throw new Exception("Invalid control type");

            control.MultiLine = true;
        }

        public MultilineTextContentControl(DataContextTag datacontexttag) : base(datacontexttag)
        {
        }

        public MultilineTextContentControl(Microsoft.Office.Interop.Word.ContentControl contentControl,
            XmlContentControl xmlContentControl, ContentControlRepository contentControlRepository)
            : base(contentControl, xmlContentControl, contentControlRepository)
        {
            if (contentControl.Type != WdContentControlType.wdContentControlText)
                throw new Exception("Invalid control type");

            contentControl.MultiLine = true;
        }

        public override string GetValue()
        {
            return Control.ShowingPlaceholderText ? string.Empty : base.GetValue();
        }

        public override string ClassName => "MultiLineTextContentControl";

        public override string ToString()
        {
            return "Multiline";
        }
    }
}
