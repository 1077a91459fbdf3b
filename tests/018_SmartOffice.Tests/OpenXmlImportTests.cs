using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using EVLENO.BaseWordAddIn;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.XSD;
using SmartOffice.Word.OpenXml.BusinessLogic;
using SmartOffice.Word.TemplateLibrary;
using SmartWordInterface;
using Xunit;

/// <summary>
/// Work items in the shape the team-server library generates them (root, a group per work item
/// type, an element per work item) imported into a .docx through the hierarchical OpenXml import
/// the document generator host runs for a document that is not a list.
/// </summary>
public class OpenXmlImportTests
{
    private const string Xsd =
        "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' xmlns:ns='urn:project' targetNamespace='urn:project' elementFormDefault='qualified'>" +
        "<xs:element name='Root'><xs:complexType><xs:sequence><xs:element name='BugGroup'><xs:complexType><xs:sequence>" +
        "<xs:element name='Bug' type='ns:Bug' maxOccurs='unbounded'/></xs:sequence></xs:complexType></xs:element></xs:sequence></xs:complexType></xs:element>" +
        "<xs:complexType name='Bug'><xs:annotation><xs:appinfo>Bug</xs:appinfo></xs:annotation><xs:sequence>" +
        "<xs:element name='ID' type='xs:int'/><xs:element name='Title' type='xs:string'/><xs:element name='Severity' type='xs:string'/>" +
        "</xs:sequence></xs:complexType></xs:schema>";

    private const string Data =
        "<ns:Root xmlns:ns='urn:project'><ns:BugGroup>" +
        "<ns:Bug><ns:ID>3</ns:ID><ns:Title>Sign-in page stays blank</ns:Title><ns:Severity>2 - High</ns:Severity></ns:Bug>" +
        "<ns:Bug><ns:ID>4</ns:ID><ns:Title>Logo is blurred</ns:Title><ns:Severity>4 - Low</ns:Severity></ns:Bug>" +
        "</ns:BugGroup></ns:Root>";

    [Fact]
    public void WorkItemsAreImportedIntoTheDocxAsForms()
    {
        var xmlSchema = XmlSchema.Read(new StringReader(Xsd), null);
        var schemas = new XmlSchemaSet();
        schemas.Add(xmlSchema);
        schemas.Compile();
        var schema = new Schema(xmlSchema);
        var data = XDocument.Parse(Data);
        var repository = new GenericControlRepository(new DataImportContext { IsQuery = true, PageWidth = 450, GeneratedData = Data }) { EvlenoSchema = schema, EvlenoProperty = new EVLENOProperties() };
        var import = new HierarchicalQueryBasedDataImport(new List<DynamicTemplate>(), new TfsDataSource(data, schema), repository, new BusinessLogic(null));

        Assert.NotNull(import.ImportData(repository, "en-US"));

        using (var document = WordprocessingDocument.Open(repository.FileToImport, false))
        {
            var values = document.MainDocumentPart.Document.Body.Descendants<SdtElement>().Select(control => control.InnerText).ToList();
            Assert.Contains("Sign-in page stays blank", values);
            Assert.Contains("4 - Low", values);
            Assert.Empty(document.MainDocumentPart.Document.Body.Descendants<Table>().Where(table => table.InnerText.Contains("Logo is blurred") && table.InnerText.Contains("Sign-in page stays blank")));
        }
        File.Delete(repository.FileToImport);
    }
}
