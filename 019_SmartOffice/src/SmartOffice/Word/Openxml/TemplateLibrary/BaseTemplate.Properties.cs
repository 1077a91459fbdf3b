using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;

namespace SmartOffice.Word.OpenXml.TemplateLibrary
{
    public abstract partial class BaseTemplate
    {
        // Schema base type that makes an element a picture field.
        protected const string XsBase64Binary = "base64Binary";

        // Name of the heading style parameter in the template file.
        protected const string Style = "Style";

        /// <summary>
        /// The package the templates write into; when null, a template builds its part in a
        /// package of its own and hands it on as Flat OPC.
        /// </summary>
        public static WordprocessingDocument WordDocument { get; set; }

        /// <summary>
        /// The bytes of the Word document last copied into <see cref="WordDocument"/>.
        /// </summary>
        public static byte[] DocumentStream { get; set; }

        /// <summary>
        /// Where tables and headings are appended instead of the end of the body, when set.
        /// </summary>
        public static OpenXmlElement TemplateAppender { get; set; }

        /// <summary>
        /// Set when this template switched form-design mode off, so it is switched on again.
        /// </summary>
        protected bool IsResetAgain { get; set; }
    }
}
