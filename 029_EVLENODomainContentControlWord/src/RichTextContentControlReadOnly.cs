using System.ComponentModel;
using Microsoft.Office.Interop.Word;
using EVLENO.Domain.ContentControl.Xml;

namespace EVLENO.Domain.ContentControl.Word
{
    /// <summary>
    /// Read-only rich-text field: its content is locked; values are written by briefly unlocking
    /// the control (see RichTextContentControl.InsertValue).
    /// </summary>
    public class RichTextContentControlReadOnly : RichTextContentControl
    {
        /// <summary>
        /// Fixed by the type rather than set per instance, so it is hidden from property grids.
        /// </summary>
        [Browsable(false)]
        public override bool IsReadOnly => true;

        public RichTextContentControlReadOnly(Range range) : base(range)
        {
        }

        public RichTextContentControlReadOnly(Microsoft.Office.Interop.Word.ContentControl control, DataContextTag dataContextTag) : base(control, dataContextTag)
        {
        }

        public RichTextContentControlReadOnly(DataContextTag datacontexttag) : base(datacontexttag)
        {
        }

        public RichTextContentControlReadOnly(Microsoft.Office.Interop.Word.ContentControl contentControl, EVLENO.Domain.ContentControl.Xml.ContentControl xmlContentControl, ContentControlRepository contentControlRepository) : base(contentControl, xmlContentControl, contentControlRepository)
        {
        }

        /// <summary>
        /// A literal rather than the runtime type's name, so a subclass reports this name unless it
        /// overrides it.
        /// </summary>
        public override string ClassName => "RichTextContentControlReadOnly";

        public override string ToString()
        {
            return "Rich Text ReadOnly";
        }
    }
}
