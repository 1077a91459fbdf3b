namespace SmartOffice.Word.OpenXml.BusinessLogic
{
    using System.IO;

    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Wordprocessing;
    using SmartOffice.Word.OpenXml.TemplateLibrary;

    /// <summary>
    /// Opens the file that templates are written into and makes it the templates' shared
    /// document until it is disposed.
    /// </summary>
    public static class OpenXmlHelper
    {
        private static WordprocessingDocument _document;

        /// <summary>
        /// The file gets a new blank document (a repository imports every time into the same file, which
        /// still holds the last import). The starting package is copied into the stream; what the
        /// templates write is saved into the file when the document closes.
        /// </summary>
        public static WordprocessingDocument GetDocument(Stream stream, string fileName)
        {
            using (var blank = WordprocessingDocument.Create(fileName, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                blank.AddMainDocumentPart().Document = new Document(new Body());
            }

            var bytes = File.ReadAllBytes(fileName);
            stream.Write(bytes, 0, bytes.Length);

            _document = WordprocessingDocument.Open(fileName, true);
            BaseTemplate.WordDocument = _document;
            return _document;
        }

        /// <summary>
        /// Releases the shared document, so the next template run starts a package of its own.
        /// </summary>
        public static void DisposeDocument()
        {
            if (_document != null)
            {
                _document.Dispose();
                _document = null;
            }

            BaseTemplate.WordDocument = null;
        }
    }
}
