namespace SmartOffice.Word.OpenXml.BusinessLogic
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Result of opening a document in the data xml generator host.
    /// </summary>
    [DataContract]
    public class ServiceDataXmlGeneratorContext
    {
    }
}
