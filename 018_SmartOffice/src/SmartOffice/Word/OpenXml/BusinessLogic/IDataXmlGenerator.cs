namespace SmartOffice.Word.OpenXml.BusinessLogic
{
    using System.ServiceModel;
    using SmartWordInterface;

    /// <summary>
    /// Service contract of the data xml generator host: opens a document and hands out the
    /// WordML of its content controls.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IDataXmlGeneratorCallBack))]
    public interface IDataXmlGenerator
    {
        [OperationContract]
        ServiceDataXmlGeneratorContext OpenDocument(GenericControlRepository genericControlRepository, string documentPath);

        [OperationContract]
        bool Connect();

        [OperationContract]
        string GetWordMl(string controlId);
    }

    /// <summary>
    /// Callback contract of the data xml generator host.
    /// </summary>
    [ServiceContract]
    public interface IDataXmlGeneratorCallBack
    {
    }
}
