namespace SmartOffice.Word.OpenXml.BusinessLogic
{
    using System;

    using DocumentFormat.OpenXml.Packaging;
    using SmartWordInterface;
    using EVLENO.Domain.ContentControl.Word;

    /// <summary>
    /// Keeps a copy of the active document, taken when data xml generation starts, and hands out
    /// the WordML of its content controls until it is disposed.
    /// </summary>
    public class DataXmlHandlerBusinessLogic : IDisposable
    {
        private readonly ContentControlRepository _repository;

        private readonly IWordApplication _wordApplication;

        private DataXmlGeneratorBusinessLogic _dataXmlGeneratorBusinessLogic;

        public DataXmlHandlerBusinessLogic(ContentControlRepository repository, IWordApplication wordApplication)
        {
            _repository = repository;
            _wordApplication = wordApplication;
        }

        /// <summary>
        /// Without an active document nothing is opened and false is returned.
        /// </summary>
        public bool InitializeDocument()
        {
            var activeDocument = _wordApplication.ActiveDocument;
            if (activeDocument == null)
                return false;

            using (var document = WordprocessingDocument.FromFlatOpcString(activeDocument.WordOpenXML))
            {
                _dataXmlGeneratorBusinessLogic = new DataXmlGeneratorBusinessLogic();
                _dataXmlGeneratorBusinessLogic.OpenDocument(_repository, document);
            }
            return true;
        }

        public string GetWordMl(string controlId)
        {
            return _dataXmlGeneratorBusinessLogic == null ? string.Empty : _dataXmlGeneratorBusinessLogic.GetWordMl(controlId);
        }

        public void Dispose()
        {
            _dataXmlGeneratorBusinessLogic = null;
        }
    }
}
