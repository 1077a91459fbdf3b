/*
 * Checks that ValidateDataXml validates a project's Task data against a small inline schema. It
 * returns whether the data is valid and hands back the parsed document through its out parameter
 * either way.
 */
using System.IO;
using System.Text;
using System.Xml.Linq;
using System.Xml.Schema;
using EVLENO.BaseBusinessLogic;
using EVLENO.XSD;
using Xunit;

public class BaseBusinessLogicTests
{
    private const string Xsd =
        "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' targetNamespace='urn:tasks' elementFormDefault='qualified'>" +
        "<xs:element name='Project'><xs:complexType><xs:sequence><xs:element name='Task' maxOccurs='unbounded'><xs:complexType><xs:sequence>" +
        "<xs:element name='Title' type='xs:string'/><xs:element name='Effort' type='xs:int' minOccurs='0'/>" +
        "</xs:sequence></xs:complexType></xs:element></xs:sequence></xs:complexType></xs:element></xs:schema>";

    /// <summary>
    /// The document's data XML is read against its schema before refresh fills its controls; data
    /// that breaks the schema is reported invalid and still handed back.
    /// </summary>
    [Theory]
    [InlineData("<Title>A</Title><Effort>3</Effort>", true)]
    [InlineData("<Title>A</Title><Effort>three</Effort>", false)]
    public void DataXmlIsCheckedAgainstTheSchema(string task, bool valid)
    {
        // XmlSchema.Read with a null handler throws on a malformed schema instead of reporting it,
        // so a bad Xsd fails here and not in the assertion.
        var schema = new Schema(XmlSchema.Read(new StringReader(Xsd), null));
        var xml = "<Project xmlns='urn:tasks'><Task>" + task + "</Task></Project>";
        XDocument document;

        using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            Assert.Equal(valid, new BaseBusinessLogic(null).ValidateDataXml(stream, schema, out document));

        // This runs in both cases. Even the invalid data, whose Effort "three" is no xs:int, still
        // yields a document rooted at Project.
        Assert.Equal("Project", document.Root.Name.LocalName);
    }
}
