using System.IO;
using System.Linq;
using System.Xml.Linq;
using EVLENO.Utility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Model;
using Xunit;

namespace EVLENOUtility.Tests
{
    public class DocumentXmlPartTests
    {
        /// <summary>
        /// The part is stored and found under this namespace, not under the namespace the
        /// serialized XML was written in.
        /// </summary>
        private const string AddInNamespace = "http://addin.example/properties";

        /// <summary>
        /// xUnit makes a new instance per test, so each test starts with a fresh document holding
        /// no custom XML parts.
        /// </summary>
        private readonly Document _document = new WordApplication().Documents.Add();

        [Fact]
        public void EmbedUniqueXmlStoresThePropertiesUnderTheAddInNamespaceOnce()
        {
            XNamespace serializerNamespace = "http://serializer.example/properties";
            // Properties written in the serializer's namespace are read back below under
            // AddInNamespace.
            DocumentUtility.EmbedUniqueXml(_document, new XDocument(new XElement(serializerNamespace + "Properties", new XElement(serializerNamespace + "DocumentGuid", "a"))),
                "http://www.w3.org/2001/XMLSchema-instance", AddInNamespace);
            // Embedding again replaces the first part. One part, holding "b", must remain.
            DocumentUtility.EmbedUniqueXml(_document, new XDocument(new XElement(serializerNamespace + "Properties", new XElement(serializerNamespace + "DocumentGuid", "b"))),
                "http://www.w3.org/2001/XMLSchema-instance", AddInNamespace);

            var stream = new MemoryStream();
            Assert.True(DocumentUtility.ExtractEmbededXml(_document, AddInNamespace, stream));
            // The stream is rewound, because extraction leaves it positioned at its end.
            stream.Position = 0;
            Assert.Equal("b", XDocument.Load(stream).Root.Element(XName.Get("DocumentGuid", AddInNamespace)).Value);
            Assert.Single(_document.CustomXMLParts.Cast<CustomXMLPart>(), part => part.NamespaceURI == AddInNamespace);
        }

        [Fact]
        public void ExtractEmbeddedSchemaPicksTheSchemaOfTheTargetNamespace()
        {
            XNamespace xs = DocumentUtility.XmlSchema;
            // An XSD is embedded under the XML Schema namespace. It is picked by its
            // targetNamespace attribute.
            DocumentUtility.EmbedUniqueXml(_document, new XDocument(new XElement(xs + "schema", new XAttribute("targetNamespace", "urn:data"))), DocumentUtility.XmlSchema, DocumentUtility.XmlSchema);

            Assert.True(DocumentUtility.ExtractEmbeddedSchema(_document, "urn:data", new MemoryStream()));
            Assert.False(DocumentUtility.ExtractEmbeddedSchema(_document, "urn:other", new MemoryStream()));
            // Only a schema was embedded, so asking for data XML gives null.
            Assert.Null(DocumentUtility.ReadDataXml(_document, "urn:data", "urn:data"));
        }

        [Fact]
        public void MoveRichToNextLineStartsAParagraphAfterTheLabel()
        {
            _document.Content.Text = "Label: ";
            // 7 is the length of "Label: ", so the control starts right after the label.
            object start = 7, end = 7;
            object range = _document.Range(ref start, ref end);
            var control = _document.ContentControls.Add(WdContentControlType.wdContentControlRichText, ref range);
            control.Range.Text = "value";

            DocumentUtility.MoveRichToNextLineIfLabelBeforeRich(control);

            Assert.Equal("value", control.Range.Paragraphs.First.Range.Text.Trim('\r', '\u0007').Trim());
            Assert.StartsWith("Label:", _document.Paragraphs.First.Range.Text);
        }
    }
}
