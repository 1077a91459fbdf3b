namespace SmartOffice.Word.OpenXml.BusinessLogic
{
    using System.ServiceModel;
    using SmartWordInterface;

    /// <summary>
    /// Service contract of the document generator host: imports generated data into a document
    /// and reports progress through the duplex callback.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IDocumentGeneratorCallBack))]
    public interface IDocumentGenerator
    {
        [OperationContract]
        ServiceDataImportContext ImportData(GenericControlRepository genericControlRepository, string cultureName);

        [OperationContract]
        bool Connect();
    }
}
