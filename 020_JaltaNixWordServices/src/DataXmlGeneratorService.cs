/*
 * Opens a Word document through DataXmlGeneratorBusinessLogic and returns the WordML for a given
 * control id. OpenDocument must run on the same instance before GetWordMl, while Connect stores
 * the client callback channel in a static property shared by every instance.
 */
using System.ServiceModel;
using JaltaNix.Word.OpenXml.BusinessLogic;
using SmartOffice.Word.OpenXml.BusinessLogic;
using SmartWordInterface;

namespace JaltaNix.Word.Services
{
    public class DataXmlGeneratorService : IDataXmlGenerator
    {
        private DataXmlGeneratorBusinessLogic _dataXmlGeneratorBusinessLogic;
        private static IDataXmlGeneratorCallBack Callback { get; set; }

        public ServiceDataXmlGeneratorContext OpenDocument(GenericControlRepository genericControlRepository, string documentPath)
        {
            // Each call replaces the business-logic object, so GetWordMl reads from the most
            // recently opened document.
            _dataXmlGeneratorBusinessLogic = new DataXmlGeneratorBusinessLogic();
            _dataXmlGeneratorBusinessLogic.OpenDocument(genericControlRepository, documentPath);
            return null;
        }

        public bool Connect()
        {
            try
            {
                // Outside an operation with a duplex callback channel this throws; the exception
                // is dropped and true is still returned.
                Callback = OperationContext.Current.GetCallbackChannel<IDataXmlGeneratorCallBack>();
            }
            catch
            {
            }
            return true;
        }

        public string GetWordMl(string controlId)
        {
            try
            {
                // Throws if OpenDocument was not called first on this instance; that and any other
                // failure yield an empty string.
                return _dataXmlGeneratorBusinessLogic.GetWordMl(controlId);
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
