#region

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using EVLENO.XSD;
using SmartOffice.Word.TemplateLibrary;

#endregion

namespace SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls
{
    /// <summary>
    /// Simple Text Control Implementation for OpenXml
    /// </summary>
    public class SimpleTextContentControl : BaseContentControl
    {
        public SimpleTextContentControl(Element element)
            : base(element)
        {
            // The tag is taken from the element's XSD tag string so the control can be matched
            // back to its field.
            Tag = element.XsdTag.TagString;
        }

        /// <summary>
        /// Constructor passing word document
        /// </summary>
        /// <param name="element">Element</param>
        /// <param name="document">Word Document</param>
        public SimpleTextContentControl(Element element, WordprocessingDocument document)
            : base(element, document)
        {
            // The same tag rule applies when an existing word document is supplied.
            Tag = element.XsdTag.TagString;
        }
    }
}
