/*
 * Turns a table-cell fragment into plain text with a built-in XSLT stylesheet. Both public
 * overloads serialize their element to a string and feed it through one transform, which is
 * compiled on first use and writes one line per paragraph.
 */
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace EVLENO.Utility
{
    public static class HtmlToTextHelper
    {
        #region Private Members

        private static XslCompiledTransform _transformer;

        #endregion Private Members

        #region Properties

        private static XslCompiledTransform Transformer
        {
            get
            {
                if (_transformer == null)
                {
                    _transformer = new XslCompiledTransform();
                    // The stylesheet matches only an unqualified root element td. For each child p
                    // it emits the text of the first span child plus CRLF. E.g.
                    // <td><p><span>A</span></p><p><span>B</span></p></td> gives "A\r\nB\r\n", a p
                    // without a span gives a bare CRLF, and any other root gives an empty string.
                    var xslDoc = XDocument.Parse(@"<?xml version=""1.0"" encoding=""UTF-8""?><xsl:stylesheet version=""1.0"" xmlns:xsl=""http://www.w3.org/1999/XSL/Transform"" exclude-result-prefixes=""xsl""><xsl:output method=""html"" indent=""yes"" version=""4.0"" omit-xml-declaration=""yes"" encoding=""UTF-8""/><xsl:template match=""/""><xsl:for-each select=""td/p""><xsl:value-of select=""concat(span, '&#13;&#10;')""/></xsl:for-each></xsl:template></xsl:stylesheet>");
                    _transformer.Load(xslDoc.CreateNavigator());
                }
                return _transformer;
            }
        }

        #endregion Properties

        public static string Html2Text(XmlElement xmlElement)
        {
            var writer = new StringWriter();
            Html2Text(xmlElement.OuterXml, writer);
            return writer.ToString();
        }

        public static string Html2Text(XElement xmlElement)
        {
            var writer = new StringWriter();
            Html2Text(xmlElement.ToString(), writer);
            return writer.ToString();
        }

        private static void Html2Text(string xml, TextWriter output)
        {
            var xmlReader = XmlReader.Create(new StringReader(xml));
            // No XSLT arguments are passed, and the output goes straight to the caller's writer.
            Transformer.Transform(xmlReader, null, output);
        }
    }
}
