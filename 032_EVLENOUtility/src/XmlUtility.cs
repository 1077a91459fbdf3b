/*
 * Converts WordprocessingML and HTML through Telerik RadDocument models, pulls custom XML parts
 * out of Word interop documents, and builds XPath strings for LINQ to XML nodes.
 * OpenXmlCreateRadDocument and OpenXmlConvertIntoHtml share one import path: HtmlConverter yields
 * a main document part stream, DocxFormatProvider imports it, and RemoveInvalidSpan tidies the
 * sections. HtmlConvertIntoOpenXml goes the other way, through HtmlFormatProvider and a DOCX
 * export into an editable WordprocessingDocument. ReadDocumentPropertiesXml and
 * ReadDocumentDataXml both delegate to ExtractEmbededXmlFromInteropDocument, which picks a part by
 * text matching on the quoted namespace constants.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace EVLENO.Utility
{
    using System.Drawing;
    using System.Reflection;
    using System.Web;
    using System.Xml.XPath;

    using DocumentFormat.OpenXml.Office2010.Word;
    using DocumentFormat.OpenXml.Office2010.Word.DrawingShape;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Vml;
    using DocumentFormat.OpenXml.Wordprocessing;

    using HtmlAgilityPack;

    using ICSharpCode.SharpZipLib.Core;

    using Microsoft.Office.Interop.Word;

    using NotesFor.HtmlToOpenXml;

    using Telerik.WinControls.RichTextBox.FileFormats.Html;
    using Telerik.WinControls.RichTextBox.FileFormats.OpenXml.Docx;
    using Telerik.WinControls.RichTextBox.FormatProviders.Html;
    using Telerik.WinControls.RichTextBox.Model;

    using BreakType = Telerik.WinControls.RichTextBox.Model.BreakType;
    using Table = Telerik.WinControls.RichTextBox.Model.Table;
    using TableCell = Telerik.WinControls.RichTextBox.Model.TableCell;
    using TableRow = Telerik.WinControls.RichTextBox.Model.TableRow;

    public static partial class XmlUtility
    {
        #region Constants

        /// <summary>
        /// Includes the surrounding double quotes, so Contains checks match this namespace only
        /// where it appears as a quoted attribute value, such as an xmlns declaration, and not as
        /// bare text; it also serves as the xmlType selector in
        /// ExtractEmbededXmlFromInteropDocument.
        /// </summary>
        internal const string XmlschemaInstance = "\"http://www.w3.org/2001/XMLSchema-instance\"";

        /// <summary>
        /// Also quoted. Because of the closing quote, a part that only declares the schema-instance
        /// namespace does not match this constant, since its quoted URI continues with -instance
        /// before the quote.
        /// </summary>
        internal const string XmlSchema = "\"http://www.w3.org/2001/XMLSchema\"";
        
        /// <summary>
        /// Parts whose XML contains this namespace or the next one are treated as property parts
        /// and are excluded from the data-part searches below.
        /// </summary>
        internal const string PropertyXmlNamespace = "http://www.docvendor.example/iGSmartDoc";
        internal const string PropertyXmlNamespaceForSmartOffice = "http://www.docvendor.example/SmartOfficeWord4TFS";
        /// <summary>
        /// The WordprocessingML main namespace, used for w: attribute lookups on Open XML elements
        /// and for the attribute names removed in CleanUpRsid.
        /// </summary>
        internal const string XmlNamespaceUri = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        internal const double TableWidthLimit = 32865.0;

        #endregion

        /// <summary>
        /// Creates RadDocument using XML string provided
        /// </summary>
        /// <param name="wordMl">xml string</param>
        /// <returns>RadDocument </returns>
        public static RadDocument OpenXmlCreateRadDocument(string wordMl)
        {
            // Any exception is logged and the method falls through to return null, so callers get
            // null both for empty input and for a failed conversion.
            try
            {
                if (string.IsNullOrEmpty(wordMl))
                {
                    return null;
                }

                // The WordML string goes both to the HtmlConverter constructor and to
                // GetMainDocumentPartStream; the stream is disposed when the using block ends,
                // after Import has read it.
                using (var htmlStream = new HtmlConverter(wordMl).GetMainDocumentPartStream(wordMl))
                {
                    var crFileReader = new DocxFormatProvider();
                    RadDocument radDocument = crFileReader.Import(htmlStream);

                    // Sections are post-processed by RemoveInvalidSpan before the model is
                    // returned; OpenXmlConvertIntoHtml repeats the same step, so both paths start
                    // from the same cleaned model.
                    RemoveInvalidSpan(radDocument.Sections);

                    return radDocument;
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(XmlUtility), ex);
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Extract Xml From InteropDocument Document using xmlType
        /// </summary>
        /// <param name="document">
        /// The document.
        /// </param>
        /// <param name="namespaceUri">
        /// The namespace uri.
        /// </param>
        /// <param name="stream">
        /// The stream.
        /// </param>
        /// <param name="xmlType">
        /// Type of xml.
        /// </param>
        /// <returns>
        /// Returns true or false based on operation status
        /// </returns>
        /// <exception cref="DocumentClosedException">
        /// Exception with Message Document Is Closed.
        /// </exception>
        /// <exception cref="Exception">
        /// Returns exception which has occurred
        /// </exception>
        public static bool ExtractEmbededXmlFromInteropDocument(_Document document, string namespaceUri, MemoryStream stream, string xmlType)
        {
            var timeSpan = LoggingHelper.LogOperationStart(typeof(XmlUtility), "ExtractEmbededXml");
            // Result list. It stays null when xmlType matches neither schema constant, which leads
            // to the final return false.
            List<CustomXMLPart> customXMLParts = null;
            List<CustomXMLPart> customXmlParts;

            #region Get xml data from interop document and convert it in Open XML Document, If document is closed it gives null null reference exception
            // Reading CustomXMLParts on a closed interop document throws; every such failure is
            // rethrown as DocumentClosedException so callers can tell it apart from other errors.
            try
            {
                customXmlParts = document.CustomXMLParts.Cast<CustomXMLPart>().ToList();
            }
            catch (Exception ex)
            {
                throw new DocumentClosedException(ex);
            }
            #endregion

            #region prepare xml with required schema data
            // For the schema-instance type, parts are first searched for the caller's namespace.
            // An empty namespaceUri skips this step, leaving the list null and forcing the
            // fallback below.
            if (xmlType == XmlschemaInstance)
            {
                if (!string.IsNullOrEmpty(namespaceUri))
                {
                    customXMLParts = customXmlParts.Where(xmlPart => xmlPart.XML.Contains(xmlType) && xmlPart.XML.Contains(namespaceUri)).ToList();
                }

                // Fallback: find a schema part that declares the quoted XMLSchema namespace and is
                // not a property schema, read its targetNamespace, then pick the instance parts
                // that mention it. Example: a schema with targetNamespace urn:a selects parts
                // containing both the quoted instance URI and urn:a.
                if (customXMLParts == null || customXMLParts.Count == 0)
                {
                    customXMLParts = customXmlParts.Where(xmlPart => xmlPart.XML.Contains(XmlSchema) && !xmlPart.XML.Contains(PropertyXmlNamespace) && !xmlPart.XML.Contains(PropertyXmlNamespaceForSmartOffice)).ToList();
                    if (customXMLParts.Count > 0)
                    {
                        var firstXmlPart = customXMLParts.First().XML;
                        string targetNamespace = null;

                        var firstXml = new XmlDocument();
                        // LoadXml throws on malformed schema text; that exception is not caught
                        // here and reaches the caller.
                        firstXml.LoadXml(firstXmlPart);
                        if (firstXml.DocumentElement != null)
                        {
                            targetNamespace = firstXml.DocumentElement.GetAttribute("targetNamespace");
                        }

                        // Without a targetNamespace there is nothing to match data parts against,
                        // so the search ends with false.
                        if (string.IsNullOrEmpty(targetNamespace))
                        {
                            return false;
                        }

                        // Property namespaces are excluded again, so a property part that happens
                        // to contain the target namespace text is not picked.
                        customXMLParts = customXmlParts.Where(xmlPart => xmlPart.XML.Contains(xmlType) && xmlPart.XML.Contains(targetNamespace) && !xmlPart.XML.Contains(PropertyXmlNamespace) && !xmlPart.XML.Contains(PropertyXmlNamespaceForSmartOffice)).ToList();
                    }
                }
            }
            else if (xmlType == XmlSchema)
            {
                // For the schema type, parts declaring the quoted XMLSchema namespace are taken,
                // with no property-namespace filtering.
                customXMLParts = customXmlParts.Where(xmlPart => xmlPart.XML.Contains(xmlType)).ToList();
            }
            #endregion

            // Only the first match is written, even when several parts qualify.
            if (customXMLParts != null && customXMLParts.Count > 0)
            {
                try
                {
                    // The writer is not disposed, because disposing a StreamWriter also closes the
                    // underlying stream the caller still needs; Flush pushes the buffered text
                    // into the stream instead.
                    var sw = new StreamWriter(stream);
                    sw.WriteLine(customXMLParts.First().XML);
                    sw.Flush();
                    // Rewinding lets the caller read the XML from the start. WriteLine leaves a
                    // trailing newline after the part text.
                    var seekPosition = stream.Seek(0, SeekOrigin.Begin);
                    stream.Position = seekPosition;
                }
                catch (Exception exception)
                {
                    LoggingHelper.LogException(typeof(XmlUtility), exception);
                    return false;
                }

                return true;
            }
            
            LoggingHelper.LogOperationEnd(typeof(XmlUtility), timeSpan, "ExtractEmbededXml");

            return false;
        }

        /// <summary>
        /// This method will read embedded Xml of document properties and return as an memory-stream
        /// </summary>
        /// <param name="document">
        /// The document.
        /// </param>
        /// <returns>
        /// The <see cref="MemoryStream"/>.
        /// </returns>
        /// <exception cref="DocumentClosedException">
        /// Exception with Message Document Is Closed.
        /// </exception>
        /// <exception cref="Exception">
        /// Returns exception which has occurred
        /// </exception>
        public static MemoryStream ReadDocumentPropertiesXml(_Document document)
        {
            try
            {
                // The stream is returned only when extraction succeeded; on false the new
                // MemoryStream is dropped and null is returned.
                var propertyXmlStream = new MemoryStream();
                // Passing PropertyXmlNamespace lets the first pass match the property part
                // directly, so the schema-based fallback runs only when no instance part contains
                // that namespace.
                return ExtractEmbededXmlFromInteropDocument(document, PropertyXmlNamespace, propertyXmlStream, XmlschemaInstance) ? propertyXmlStream : null;
            }
            catch (DocumentClosedException)
            {
                // Closed-document errors are rethrown unchanged; every other error is logged and
                // turned into null.
                throw;
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(XmlUtility), exception);
                return null;
            }
        }

        /// <summary>
        /// This method will filter all Custom Xml Parts into smart document settings and other xml parts.
        ///  </summary>
        /// <param name="document">
        /// The document.
        /// </param>
        /// <param name="customXmlPart">
        /// The custom xml part.
        /// </param>
        /// <exception cref="DocumentClosedException">
        /// Exception with Message Document Is Closed.
        /// </exception>
        /// <exception cref="Exception">
        /// Returns exception which has occurred
        /// </exception>
        public static void FilterDataXmlPart(_Document document, CustomXMLPart customXmlPart)
        {
            // Keeps customXmlPart, deletes every other non-property data part, and, when
            // customXmlPart is itself a data part, also deletes schema parts that do not mention
            // its root namespace.
            List<CustomXMLPart> customXmlParts;
            try
            {
                customXmlParts = document.CustomXMLParts.Cast<CustomXMLPart>().ToList();
            }
            catch (Exception ex)
            {
                throw new DocumentClosedException(ex);
            }

            var xmlPartsToBeDeleted = new List<CustomXMLPart>();

            //Get all Custom XML Parts which reference the XML schema instance namespace and not containing PropertyXmlNamespace
            var filteredCustomXmlParts = customXmlParts.Where(xmlPart => xmlPart.XML.Contains(XmlschemaInstance) && !xmlPart.XML.Contains(PropertyXmlNamespace) && !xmlPart.XML.Contains(PropertyXmlNamespaceForSmartOffice)).ToList();
            // Schema parts are collected only when customXmlPart is one of the filtered data
            // parts; if it is a property part or is not in the document, no schema part is
            // deleted.
            foreach (CustomXMLPart xmlPart in filteredCustomXmlParts)
            {
                if (xmlPart.Id == customXmlPart.Id)
                {
                    // The kept part's root namespace is the text a schema part must contain to
                    // survive.
                    string uri = xmlPart.DocumentElement.NamespaceURI;
                    IEnumerable<CustomXMLPart> xsdParts = ReadAllXsdPartToDelete(customXmlParts, uri);
                    xmlPartsToBeDeleted.AddRange(xsdParts);
                }
            }

            // Every other filtered data part is deleted, whatever its namespace.
            var otherXMlParts = filteredCustomXmlParts.Where(xmlPart => xmlPart.Id != customXmlPart.Id).ToList();
            xmlPartsToBeDeleted.AddRange(otherXMlParts);

            // Deletion runs only after all lists are built, so the filtering above works over the
            // unchanged snapshot of parts.
            xmlPartsToBeDeleted.ForEach(custXml => custXml.Delete());
        }

        private static IEnumerable<CustomXMLPart> ReadAllXsdPartToDelete(IEnumerable<CustomXMLPart> customXmlParts, string schemaUri)
        {
            // A null list throws; an empty list yields an empty result.
            if (customXmlParts == null)
            {
                throw new ArgumentNullException("customXmlParts");
            }

            // Contains on the quoted XMLSchema URI selects schema parts; a plain instance part
            // does not match, because its quoted URI ends with -instance.
            customXmlParts = customXmlParts.Where(xmlPart => xmlPart.XML.Contains(XmlSchema));

            // Example: with schemaUri urn:a, a schema whose text includes urn:a is kept and a
            // schema for urn:b is returned for deletion. ToList snapshots the result before any
            // part is deleted.
            return customXmlParts.Where(customXmlPart => !customXmlPart.XML.Contains(schemaUri)).ToList();
        }

        /// <summary>
        /// This method will read embedded Xml of document data and return as an memory-stream
        /// </summary>
        /// <param name="document">
        /// The document.
        /// </param>
        /// <returns>
        /// The <see cref="MemoryStream"/>.
        /// </returns>
        /// <exception cref="DocumentClosedException">
        /// Exception with Message Document Is Closed.
        /// </exception>
        /// <exception cref="Exception">
        /// Returns exception which has occurred
        /// </exception>
        public static MemoryStream ReadDocumentDataXml(_Document document)
        {
            try
            {
                var dataStream = new MemoryStream();
                // An empty namespace skips the direct match in
                // ExtractEmbededXmlFromInteropDocument, so the data part is always found through
                // the first non-property schema's targetNamespace.
                return ExtractEmbededXmlFromInteropDocument(document, string.Empty, dataStream, XmlschemaInstance) ? dataStream : null;
            }
            catch (DocumentClosedException)
            {
                // Closed-document errors pass through; any other failure is logged and reported as
                // null.
                throw;
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(XmlUtility), exception);
                return null;
            }
        }

        /// <summary>
        /// Gets the absolute x path.
        /// </summary>
        /// <param name="attribute">
        /// The attribute.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string GetAbsoluteXPath(this XAttribute attribute)
        {
            // A detached attribute has no path, so an empty string is returned.
            if (attribute.Parent == null)
            {
                return string.Empty;
            }

            // The prefix comes from the parent's in-scope declarations, and no prefix is written
            // when none is found. Example: parent path /root/item[2] and attribute w:val give
            // /root/item[2]/@w:val.
            var prefix = attribute.Parent.GetPrefixOfNamespace(attribute.Name.NamespaceName);
            prefix = string.IsNullOrEmpty(prefix) ? string.Empty : prefix + ":";

            return attribute.Parent.GetAbsoluteXPath() + "/@" + prefix + attribute.Name.LocalName;
        }

        /// <summary>
        /// Gets the absolute x path.
        /// </summary>
        /// <param name="element">
        /// The element.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string GetAbsoluteXPath(this XElement element)
        {
            // A null element yields an empty string rather than throwing.
            if (element == null)
            {
                return string.Empty;
            }
            
            // An ExtendedXDocument supplies its own XPath for the element, which takes precedence
            // over the positional path built below.
            var extendedDocument = element.Document as ExtendedXDocument;
            if (extendedDocument != null)
            {
                return extendedDocument.GetXPath(element);
            }

            // Ancestors are listed nearest first, so they are reversed into root-first order; then
            // the element's own step is appended and all steps are concatenated. Example: the
            // second b under root a gives /a/b[2].
            return element.Ancestors().Select(e => RelativeXPath(e)).Reverse().ToArray().Concat(new[] { RelativeXPath(element) }).Aggregate((a, b) => a + b);
        }

        /// <summary>
        /// Gets the index.
        /// </summary>
        /// <param name="element">
        /// The element.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public static int GetIndex(this XElement element)
        {
            // Returns a zero-based position among sibling elements of any name, unlike
            // IndexPosition, which counts one-based among same-named siblings. An element not
            // found among its parent's children yields 0.
            XElement parent = element.Parent;
            var count = 0;
            if (parent != null)
            {
                var siblings = parent.Elements().ToList();
                // Example: for siblings a, b, a, the third element gives 2.
                for (var i = 0; i < siblings.Count; i++)
                {
                    if (siblings.ElementAt(i) == element)
                    {
                        count = i;
                        break;
                    }
                }
            }
            else
            {
                // Without a parent element, the count of preceding elements is used, reduced by
                // one when it is nonzero.
                var elementBefore = element.ElementsBeforeSelf().ToList();
                if (elementBefore.Count == 0)
                {
                    count = 0;
                }
                else
                {
                    count = elementBefore.Count - 1;
                }
            }

            return count;
        }

        /// <summary>
        /// The relative x path.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private static string RelativeXPath(XElement e)
        {
            // Nodes of an ExtendedXDocument take the document's own XPath for the element.
            var extendedDocument = e.Document as ExtendedXDocument;
            if (extendedDocument != null)
            {
                return extendedDocument.GetXPath(e);
            }
            
            // -1 means the element has no parent, so the step is written without a position
            // predicate.
            int index = IndexPosition(e);
            string name = e.Name.LocalName;

            // Example: an element bound to prefix w that is the third of its name under its parent
            // yields /w:p[3].
            var prefix = e.GetPrefixOfNamespace(e.Name.NamespaceName);
            prefix = string.IsNullOrEmpty(prefix) ? string.Empty : prefix + ":";

            // If the element is the root, no index is required
            if (index != -1)
            {
                return string.Format("/" + prefix + "{0}[{1}]", name, index);
            }
            else
            {
                return "/" + prefix + name;
            }
        }

        /// <summary>
        /// The index position.
        /// </summary>
        /// <param name="element">
        /// The element.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public static int IndexPosition(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // A parentless element, such as a root or a detached node, returns -1 instead of a
            // position.
            if (element.Parent == null)
            {
                return -1;
            }

            // Handling the 1-based indexing of XPath.

            int i = 1;
            // Only siblings with the same expanded name are counted, matching XPath name[n]
            // semantics. Example: for children a, b, a, the second a is at position 2.
            foreach (XElement sibling in element.Parent.Elements(element.Name))
            {
                if (sibling == element)
                {
                    return i;
                }

                i++;
            }


            // Reached only when the element is not among its parent's same-named children.
            throw new InvalidOperationException("element has been removed from its parent.");
        }

        /// <summary>
        /// This method will clean the rsid attributes from the xml
        /// </summary>
        /// <param name="doc">
        /// The xml doc in which rsid is to be cleaned
        /// </param>
        public static void CleanUpRsid(XDocument doc)
        {
            // Null input is ignored and nothing is changed.
            if (doc == null)
            {
                return;
            }
            //define used namespaces
            XNamespace w = XmlNamespaceUri;
            // w14 is bound to the same main namespace as w, so the anchorId and editId removals
            // that use it target attributes in that namespace.
            XNamespace w14 = XmlNamespaceUri;
            // The descendant list is snapshotted once. Each query strips one attribute name from
            // every element, and the Remove extension materializes the matches before detaching
            // them. Finally, elements named w:rsid are removed from their parents.
            XNamespace wp14 = "http://schemas.microsoft.com/office/word/2010/wordprocessingDrawing";

            //select all elements
            var xmlElement = doc.Descendants().ToList();

            (from elements in xmlElement
             from attributes in elements.Attributes(w + "rsidTr")
             select attributes).Remove();
            (from elements in xmlElement
             from attributes in elements.Attributes(w + "rsidSect")
             select attributes).Remove();
            (from elements in xmlElement
             from attributes in elements.Attributes(w + "rsidRDefault")
             select attributes).Remove();
            (from elements in xmlElement
             from attributes in elements.Attributes(w + "rsidR")
             select attributes).Remove();
            (from elements in xmlElement
             from attributes in elements.Attributes(w + "rsidDel")
             select attributes).Remove();
            (from elements in xmlElement
             from attributes in elements.Attributes(w + "rsidRPr")
             select attributes).Remove();
            (from elements in xmlElement
             from attributes in elements.Attributes(w + "rsidP")
             select attributes).Remove();

            (from elements in xmlElement
             from attributes in elements.Attributes(w14 + "anchorId")
             select attributes).Remove();
            (from elements in xmlElement
             from attributes in elements.Attributes(w14 + "editId")
             select attributes).Remove();
            (from elements in xmlElement
             from attributes in elements.Attributes(wp14 + "anchorId")
             select attributes).Remove();
            (from elements in xmlElement
             from attributes in elements.Attributes(wp14 + "editId")
             select attributes).Remove();

            //remove xml elements of name rsid
            xmlElement.FindAll(t => t.Name == w + "rsid")
                .ForEach(e => e.Remove());
        }

        /// <summary>
        /// This method escapes the special characters '&amp;', '&lt;', '&gt;', '&quot;' and '&apos;' for use in xml.
        /// </summary>
        /// <param name="xml">
        /// The xml.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string EscapeSpecialCharacters(string xml)
        {
            // Null and empty both give an empty string; otherwise SecurityElement.Escape replaces
            // the five XML special characters with entity references, for example a<b becomes
            // a&lt;b.
            if (string.IsNullOrEmpty(xml))
            {
                return string.Empty;
            }

            return SecurityElement.Escape(xml);
        }

        /// <summary>
        /// this method is for make memory stream of the xml which you want to build and return it as a memory stream
        /// connectionString:-connection string of the server
        /// queryPath:- path of the query
        /// It will create the memory stream of the given xml 
        /// </summary>
        /// <param name="connectionString">
        /// provide the connection string of the server
        /// </param>
        /// <param name="queryPath">
        /// Give the path of the query
        /// </param>
        /// <returns>
        /// It will return memory stream of the xml
        /// </returns>
        public static MemoryStream CreateXmlFile(string connectionString, string queryPath)
        {
            var memoryStream = new MemoryStream();
            // A null or empty connection string, or a null, empty or whitespace query path,
            // returns null.
            if (string.IsNullOrEmpty(connectionString) || string.IsNullOrWhiteSpace(queryPath))
            {
                return null;
            }
           
            //create namespaces for the xml
            XNamespace ns = XNamespace.Get("http://www.docvendor.example/smartword4tfs_2_1");
            XNamespace xsi = XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");
            // The schemaLocation text is the namespace and the schema file name joined by a space.
            // EscapeUriString turns that space into %20, and the XNamespace only carries the text
            // into the attribute value.
            XNamespace schemaLoc = XNamespace.Get(Uri.EscapeUriString("http://www.docvendor.example/smartword4tfs_2_1 SmartWord4TFS_Commands.xsd"));
         
            //add the attributes for the xml
            var xsiAttribute = new XAttribute(XNamespace.Xmlns + "xsi", xsi);
            var schemaLocationAttribute = new XAttribute(xsi + "schemaLocation", schemaLoc);
            // The root is in ns and declared with prefix ns, so it serializes as ns:Commands;
            // executeQuery has no namespace and carries both arguments as plain attributes.
            var nsAttribute = new XAttribute(XNamespace.Xmlns + "ns", ns);

            //create xml
            var xmlDocument = new XDocument(
                new XElement(
                    ns + "Commands",
                    xsiAttribute,
                    schemaLocationAttribute,
                    nsAttribute,
                    new XElement("executeQuery",
                        new XAttribute("connectionString", connectionString),
                        new XAttribute("queryPath", queryPath))));

            // Save leaves the stream open and positioned at its end, so callers must rewind before
            // reading.
            xmlDocument.Save(memoryStream);

            return memoryStream;
        }

        public static string OpenXmlConvertIntoHtml(string wordMl)
        {
            // Uses the same import path as OpenXmlCreateRadDocument. Empty input and any failure
            // both give an empty string.
            try
            {
                if (string.IsNullOrEmpty(wordMl))
                {
                    return string.Empty;
                }

                using (var htmlStream = new HtmlConverter(wordMl).GetMainDocumentPartStream(wordMl))
                {
                    var crFileReader = new DocxFormatProvider();
                    RadDocument radDocument = crFileReader.Import(htmlStream);

                    RemoveInvalidSpan(radDocument.Sections);

                    var htmlFormatProvider = new HtmlFormatProvider();
                    // Inline styles and Base64 images keep the HTML self-contained, with no
                    // separate stylesheet or image files.
                    var htmlExportSettings = new HtmlExportSettings
                    {
                        StylesExportMode = StylesExportMode.Inline,
                        ImageExportMode = ImageExportMode.Base64,
                    };
                    htmlFormatProvider.ExportSettings = htmlExportSettings;

                    return htmlFormatProvider.Export(radDocument);
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(XmlUtility), ex);
            }
            catch
            {
            }

            return string.Empty;
        }

        private static void SetColorTableRowColumn(SectionCollection sections)
        {
            // Switches every top-level table in each section to fixed layout; tables nested inside
            // cells are not visited by this loop.
            foreach (var section in sections)
            {
                foreach (var block in section.Blocks)
                {
                    if (block is Table)
                    {
                        (block as Table).LayoutMode = TableLayoutMode.Fixed;
                        foreach (var tableCell in (block as Table).Rows.SelectMany(row => row.Cells))
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The html convert into open xml.
        /// </summary>
        /// <param name="htmlString">
        /// The html string.
        /// </param>
        /// <param name="containerWidth">
        /// The container width.
        /// </param>
        /// <returns>
        /// The <see cref="WordprocessingDocument"/>.
        /// </returns>
        public static WordprocessingDocument HtmlConvertIntoOpenXml(string htmlString, float containerWidth = 0)
        {
            // Returns null for empty input, for a failed import or export, and for any logged
            // exception. Otherwise the caller receives a document opened on a MemoryStream and is
            // responsible for disposing it.
            try
            {
                if (string.IsNullOrEmpty(htmlString))
                {
                    return null;
                }
                var htmlProvider = new HtmlFormatProvider();
                htmlString = StyleAttributeOfParagraphTag(htmlString);

                RadDocument radDocument;
                try
                {
                    radDocument = htmlProvider.Import(htmlString);
                }
                catch (IOException ex)
                {
                    // On an IOException, the private _maybeFullPath field is read through
                    // reflection to find the file the import tried to reach. If the field is
                    // missing or the path is empty, conversion gives up with null.
                    FieldInfo fi = typeof(IOException).GetField("_maybeFullPath", BindingFlags.NonPublic | BindingFlags.IgnoreCase | BindingFlags.Instance);
                    if (fi != null)
                    {
                        string path = fi.GetValue(ex).ToString();

                        if (!string.IsNullOrEmpty(path))
                        {
                            // When TryOpenFile succeeds, the import is tried a second time; a
                            // second IOException is caught by the outer handler, logged, and null
                            // is returned.
                            if (!TryOpenFile(path, FileMode.Open, FileAccess.Read, FileShare.Read, 50, 10))
                            {
                                return null;
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }

                    radDocument = htmlProvider.Import(htmlString);
                }

                var sections = radDocument.Sections;
                // The containerWidth argument is replaced here by the page width minus the default
                // margin's width, and that value is passed to SetBulletAndTableInRadDocument.
                var contentWidth = radDocument.DefaultPageLayoutSettings.Width;
                var radDocumentSectionWidth = radDocument.SectionDefaultPageMargin.Size.Width;
                containerWidth = contentWidth - radDocumentSectionWidth;
                SetBulletAndTableInRadDocument(sections,containerWidth); 

                var stream = new MemoryStream();
                var docx = new DocxFormatProvider();
                try
                {
                    // An export failure returns null without logging.
                    docx.Export(radDocument, stream);
                }
                catch (Exception)
                {
                    return null;
                }
               
                // The document is opened as editable on the same stream, so later changes can be
                // saved back; the stream must stay open for as long as the document is used.
                WordprocessingDocument document = WordprocessingDocument.Open(stream, true);

                // The original HTML is passed along with the exported document.
                document = HandleTableIssuesFoQuery(htmlString, document);

                return document;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(XmlUtility), ex);
            }
            catch
            {
            }

            return null;
        }

        private static WordprocessingDocument HandleMergeCellInTable(WordprocessingDocument document)
        {
            // Errors are logged and the document is returned anyway, so some cell widths may
            // already have changed.
            try
            {
                // Descendants also includes nested tables, and each one is handled with its own
                // grid.
                IEnumerable<DocumentFormat.OpenXml.Wordprocessing.Table> tables = document.MainDocumentPart.Document.Body.Descendants<DocumentFormat.OpenXml.Wordprocessing.Table>();

                if (tables != null)
                {
                    foreach (DocumentFormat.OpenXml.Wordprocessing.Table table in tables)
                    {
                        
                        IEnumerable<DocumentFormat.OpenXml.Wordprocessing.TableRow> tableRows = table.ChildElements.OfType<DocumentFormat.OpenXml.Wordprocessing.TableRow>();
                        // Without a tblGrid the grid list stays empty, so ModifyWidthOfCell sums
                        // no columns for that table.
                        TableGrid tableGrid = table.ChildElements.OfType<TableGrid>().FirstOrDefault();
                        List<GridColumn> grids = new List<GridColumn>();

                        if (tableGrid != null)
                        {
                            grids = tableGrid.ChildElements.OfType<GridColumn>().ToList();
                        }

                        foreach (DocumentFormat.OpenXml.Wordprocessing.TableRow tableRow in tableRows)
                        {
                            List<DocumentFormat.OpenXml.Wordprocessing.TableCell> tableColumns = tableRow.ChildElements.OfType<DocumentFormat.OpenXml.Wordprocessing.TableCell>().ToList();

                            // Cells are indexed from their position in the row. The grid column a
                            // cell starts at is worked out from the spans of the cells before it.
                            for (int i = 0; i < tableColumns.Count; i++)
                            {
                                ModifyWidthOfCell(tableColumns, i, grids);
                            }
                        }
                    }
                }

                // Saves the main part back into the package once all tables have been processed.
                document.MainDocumentPart.Document.Save();
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(XmlUtility), ex);
            }

            return document;
        }

        private static void ModifyWidthOfCell(List<DocumentFormat.OpenXml.Wordprocessing.TableCell> tableColumns, int i, List<GridColumn> gridColumns)
        {
            try
            {
                // Only cells that have tcPr, a gridSpan and a tcW are changed; if any of these is
                // missing, the cell is left untouched.
                TableCellProperties cellProperties = tableColumns[i].ChildElements.OfType<TableCellProperties>().FirstOrDefault();

                if (cellProperties == null)
                {
                    return ;
                }

                GridSpan cellSpace = cellProperties.ChildElements.OfType<GridSpan>().FirstOrDefault();

                if (cellSpace == null)
                {
                       return; 
                }

                // gridSpan is read as a raw w:val attribute; text that Convert.ToInt32 cannot
                // parse throws, and the catch below logs it.
                int cellSpaceCount = Convert.ToInt32(cellSpace.GetAttribute("val", XmlNamespaceUri).Value);

                int totalWidtOfGridColumns = 0;
                int mergeCellsCoutn = 1;
                int gridStart = 0;
                // gridStart is the sum of the spans of earlier cells in the row, using
                // GetCellGridSpan so that cells without a span count as one column.
                for (int k = 0; k < i; k++)
                {
                    gridStart += GetCellGridSpan(tableColumns[k]);
                }

                // Example: with gridSpan 2 starting at grid column 1 and grid widths 100, 200, 300,
                // the new width is 200+300=500. The loop stops early if the grid runs out of
                // columns.
                for (int index = gridStart; index < gridColumns.Count; index++)
                {
                    // mergeCellsCoutn starts at 1, so the loop adds at most cellSpaceCount grid
                    // widths.
                    if (mergeCellsCoutn > cellSpaceCount)
                    {
                        break;
                    }

                    int gridWidth = Convert.ToInt32(gridColumns[index].GetAttribute("w", XmlNamespaceUri).Value);
                    totalWidtOfGridColumns += gridWidth;
                    mergeCellsCoutn++;
                }

                TableCellWidth tableCellWidth = cellProperties.ChildElements.OfType<TableCellWidth>().FirstOrDefault();

                if (tableCellWidth == null)
                {
                    return;
                }

                // The tcW w value is overwritten with the summed grid widths; the element's other
                // attributes are left as they are.
                var descendentWidth = tableCellWidth.GetAttribute("w", XmlNamespaceUri);
                descendentWidth.Value = totalWidtOfGridColumns.ToString();
                tableCellWidth.SetAttribute(descendentWidth);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(XmlUtility), ex);
            }
        }

        private static int GetCellGridSpan(DocumentFormat.OpenXml.Wordprocessing.TableCell cell)
        {
            // A missing tcPr, a missing or empty gridSpan, and values below 1 all count as one
            // column. Example: gridSpan 3 returns 3, and gridSpan 0 returns 1.
            TableCellProperties properties = cell.ChildElements.OfType<TableCellProperties>().FirstOrDefault();
            GridSpan span = properties == null ? null : properties.ChildElements.OfType<GridSpan>().FirstOrDefault();
            if (span == null || span.Val == null || !span.Val.HasValue || span.Val.Value < 1)
            {
                return 1;
            }

            return span.Val.Value;
        }
    }
}
