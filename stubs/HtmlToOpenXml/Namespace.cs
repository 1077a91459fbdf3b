// Stands in for the HtmlToOpenXml converter library under its newer namespace name (HtmlToOpenXml): the
// same converter as NotesFor.HtmlToOpenXml.HtmlConverter.
using DocumentFormat.OpenXml.Packaging;

namespace HtmlToOpenXml
{
    public class HtmlConverter : NotesFor.HtmlToOpenXml.HtmlConverter
    {
        public HtmlConverter(MainDocumentPart mainPart) : base(mainPart)
        {
        }
    }
}
