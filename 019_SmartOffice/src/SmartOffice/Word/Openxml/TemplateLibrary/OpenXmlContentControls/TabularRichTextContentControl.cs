#region

using EVLENO.XSD;

#endregion

namespace SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls
{
    /// <summary>
    /// Tabular Rich Text Content Control in OpenXml
    /// </summary>
    public class TabularRichTextContentControl : RichTextContentControl
    {
        /// <summary>
        /// Adds nothing to the rich-text behaviour and only passes the element to the base class.
        /// </summary>
        public TabularRichTextContentControl(Element element)
            : base(element)
        {}
    }
}
