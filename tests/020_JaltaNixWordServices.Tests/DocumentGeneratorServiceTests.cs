using System.IO;
using System.Linq;
using System.Reflection;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using EVLENO.Domain.ContentControl.Xml;
using JaltaNix.Word.Services;
using SmartOffice.Word.OpenXml.BusinessLogic;
using SmartWordInterface;
using Xunit;

public class DocumentGeneratorServiceTests
{
    /// <summary>
    /// Project holds a List of repeating Task elements; the Task type carries an appinfo annotation
    /// and the fields ID, Title and State.
    /// </summary>
    private const string Xsd =
        "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' xmlns:tns='urn:tasks' targetNamespace='urn:tasks' elementFormDefault='qualified'>" +
        "<xs:element name='Project'><xs:complexType><xs:sequence><xs:element name='List'><xs:complexType><xs:sequence><xs:element name='Task' type='tns:Task' maxOccurs='unbounded'/></xs:sequence></xs:complexType></xs:element></xs:sequence></xs:complexType></xs:element>" +
        "<xs:complexType name='Task'><xs:annotation><xs:appinfo>Task</xs:appinfo></xs:annotation><xs:sequence>" +
        "<xs:element name='ID' type='xs:int'/><xs:element name='Title' type='xs:string'/><xs:element name='State' type='xs:string'/>" +
        "</xs:sequence></xs:complexType></xs:schema>";

    /// <summary>
    /// Two tasks, ids 7 and 8; the asserts look for both titles and the second one's State, "Done",
    /// among the content controls' text.
    /// </summary>
    private const string Data =
        "<tns:Project xmlns:tns='urn:tasks'><tns:List><tns:Task><tns:ID>7</tns:ID><tns:Title>Write the report</tns:Title><tns:State>New</tns:State></tns:Task>" +
        "<tns:Task><tns:ID>8</tns:ID><tns:Title>Send the report</tns:Title><tns:State>Done</tns:State></tns:Task></tns:List></tns:Project>";

    [Fact]
    public void ImportDataWritesTheWorkItemsIntoTheFileToImport()
    {
        // The host's Connect sets the callback the import reports to.
        typeof(DocumentGeneratorService).GetProperty("Callback", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new BusinessLogic(null));
        // IsQuery, IsList and GeneratedData make up the import context; without it, as in the next
        // test, ImportData returns null.
        var repository = new GenericControlRepository(new DataImportContext { IsQuery = true, IsList = true, PageWidth = 450, GeneratedData = Data }) { XmlSchema = Xsd, EvlenoProperty = new EVLENOProperties() };

        var result = new DocumentGeneratorService().ImportData(repository, "en-US");

        Assert.NotNull(result);
        using (var document = WordprocessingDocument.Open(repository.FileToImport, false))
        {
            var values = document.MainDocumentPart.Document.Body.Descendants<SdtElement>().Select(control => control.InnerText).ToList();
            Assert.Contains("Write the report", values);
            Assert.Contains("Send the report", values);
            Assert.Contains("Done", values);
        }
        // The file is deleted only after the using block has closed the package that held it open.
        File.Delete(repository.FileToImport);
    }

    [Fact]
    public void ImportDataWithoutAnImportContextGivesNull()
    {
        Assert.Null(new DocumentGeneratorService().ImportData(new GenericControlRepository { XmlSchema = Xsd }, "en-US"));
    }
}
