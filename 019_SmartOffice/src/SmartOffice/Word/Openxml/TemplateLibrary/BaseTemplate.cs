/*
 * Builds Open XML word-processing documents for templates and turns package bytes into Flat OPC
 * XML that Word can insert. The CreateDocument overloads either copy the active Word document's
 * bytes into a stream or make a new empty package, and most store the result in the shared static
 * WordDocument. The stream-only and file-path overloads return that cached document whenever it is
 * set, so it must be cleared before a fresh one can be made. The
 * AppendMemoryStreamIntoCurrentDocument overloads convert generated bytes with OpcToFlatOpc and
 * reset WordDocument to null, and one of them also inserts the XML into the active Word document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using SmartWordInterface;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using NTemplate;
using Body = DocumentFormat.OpenXml.Wordprocessing.Body;
using Document = DocumentFormat.OpenXml.Wordprocessing.Document;

namespace SmartOffice.Word.OpenXml.TemplateLibrary
{
    public abstract partial class BaseTemplate : BaseTemplate<DataContextTag, List<OpenXmlElement>>
    {
        /// <summary>
        /// Create a new document open xml format and return it.
        /// </summary>
        /// <param name="dataContextTag">The object what carries the wordSmartApplication object which is open in word</param>
        public static WordprocessingDocument CreateDocument(MemoryStream ms, DataContextTag dataContextTag)
        {
            // Without a Word application there is no active document to copy, so the method
            // returns null and leaves WordDocument unchanged.
            if (dataContextTag.WordSmartApplication != null)
            {
                // The active document's package bytes are kept in the shared DocumentStream and
                // written into ms; unlike the stream-only overload, this one overwrites any
                // existing WordDocument instead of returning it.
                DocumentStream = TemplateUtility.GetPackageStream(dataContextTag.WordSmartApplication.ActiveDocument);
                ms.Write(DocumentStream, 0, DocumentStream.Length);

                // Opened for editing; changes go to the in-memory copy, not to the document open
                // in Word.
                WordDocument = WordprocessingDocument.Open(ms, true);

                var mainPart = WordDocument.MainDocumentPart ?? WordDocument.AddMainDocumentPart();

                // Guarantees a Body so callers can append elements without a null check.
                if (mainPart.Document.Body == null)
                    mainPart.Document.Body = new Body();

                return WordDocument;
            }
            return null;
        }

        /// <summary>
        /// Produces a Flat OPC document in which the mso-application instruction marks it as a Word
        /// document and each package part becomes one pkg:part element, in the order GetParts
        /// yields them.
        /// </summary>
        public static XDocument OpcToFlatOpc(Package package)
        {
            XNamespace openXmlPkgNs = "http://schemas.microsoft.com/office/2006/xmlPackage";
            return new XDocument(
                new XDeclaration("1.0", "UTF-8", "yes"),
                        new XProcessingInstruction("mso-application", "progid=\"Word.Document\""),
                        new XElement(openXmlPkgNs + "package",
                                     new XAttribute(XNamespace.Xmlns + "pkg",
                                                    openXmlPkgNs.ToString()),
                                     package.GetParts().Select(GetContentsAsXml)));
        }

        /// <summary>
        /// Converts one part: XML parts are embedded as parsed XML, while all other parts are
        /// stored as Base64 text.
        /// </summary>
        private static XElement GetContentsAsXml(PackagePart part)
        {
            XNamespace pkg = "http://schemas.microsoft.com/office/2006/xmlPackage";
            // Matches content types such as application/xml or ones ending in +xml; text that does
            // not parse as XML makes XElement.Parse throw.
            if (part.ContentType.EndsWith("xml"))
            {
                using (var partstream = part.GetStream())
                {
                    using (StreamReader sreader = new StreamReader(partstream))
                    {
                        var text = sreader.ReadToEnd();
                        return
                            new XElement(pkg + "part",
                                         new XAttribute(pkg + "name", part.Uri),
                                         new XAttribute(pkg + "contentType", part.ContentType),
                                         new XElement(pkg + "xmlData", XElement.Parse(text))
                                        );
                    }
                }
            }

            using (var partstream = part.GetStream())
            {
                using (var bReader = new BinaryReader(partstream))
                {
                    // The int cast assumes the part is smaller than 2 GB.
                    int len = (int)bReader.BaseStream.Length;

                    // The Base64 text is split into 76-character lines, each ending in
                    // Environment.NewLine. For example, 100 bytes give 136 characters, which are
                    // grouped by index / 76 into lines of 76 and 60.
                    return
                        new XElement(pkg + "part",
                                     new XAttribute(pkg + "name", part.Uri),
                                     new XAttribute(pkg + "contentType", part.ContentType),
                                     new XAttribute(pkg + "compression", "store"),
                                     new XElement(pkg + "binaryData", Convert.ToBase64String(bReader.ReadBytes(len))
                                                                             .Select((c, i) => new { Character = c, Chunk = i / 76 })
                                                                             .GroupBy(c => c.Chunk)
                                                                             .Aggregate(new StringBuilder(), (s, i) => s.Append(i.Aggregate(new StringBuilder(), (seed, it) => seed.Append(it.Character), sb => sb.ToString())).Append(Environment.NewLine), s => s.ToString())
                                                 ));
                }
            }

        }

        /// <summary>
        /// Overridable hook whose default allows every template to be applied.
        /// </summary>
        internal virtual bool CheckBeforeApply(DataContextTag datacontext)
        {
            return true;
        }

        /// <summary>
        /// Overridable hook that does nothing by default.
        /// </summary>
        internal virtual void CheckDesignMode(DataContextTag dataContextTag, bool reset = false)
        {
        }

        /// <summary>
        /// Returns the bytes as a Flat OPC string without touching Word, then clears WordDocument
        /// so the next caching CreateDocument call builds a new document.
        /// </summary>
        public static string AppendMemoryStreamIntoCurrentDocument(byte[] output)
        {
            using (var stream = new MemoryStream())
            {
                stream.Write(output, 0, output.Length);
                // Opening the bytes as an editable WordprocessingDocument throws if they are not a
                // valid package; the conversion itself reads a separate read-only Package over a
                // fresh copy of the same bytes.
                using (var openXmlDoc = WordprocessingDocument.Open(stream, true))
                {
                    var str = OpcToFlatOpc(Package.Open(new MemoryStream(output), FileMode.Open, FileAccess.Read)).ToString();
                    WordDocument = null;
                    return str;
                }
            }
        }

        /// <summary>
        /// Performs the same conversion as the static string overload but keeps WordDocument, so
        /// any cached document stays in use.
        /// </summary>
        protected string GetDocumentXml(byte[] output, DataContextTag dataContextTag)
        {
            using (var stream = new MemoryStream())
            {
                stream.Write(output, 0, output.Length);
                using (var openXmlDoc = WordprocessingDocument.Open(stream, true))
                {
                    var str = OpcToFlatOpc(Package.Open(new MemoryStream(output), FileMode.Open, FileAccess.Read)).ToString();
                    return str;
                }
            }
        }

        /// <summary>
        /// Create a new document open xml format and return it.
        /// </summary>
        /// <param name="wordSmartApplication">The object what carries the wordSmartApplication object which is open in word</param>
        public static WordprocessingDocument CreateDocument(MemoryStream ms, IWordApplication wordSmartApplication)
        {
            // Follows the same steps as the DataContextTag overload but takes the Word application
            // directly; a null application yields null.
            if (wordSmartApplication != null)
            {
                DocumentStream = TemplateUtility.GetPackageStream(wordSmartApplication.ActiveDocument);
                ms.Write(DocumentStream, 0, DocumentStream.Length);

                WordDocument = WordprocessingDocument.Open(ms, true);

                var mainPart = WordDocument.MainDocumentPart ?? WordDocument.AddMainDocumentPart();

                if (mainPart.Document.Body == null)
                    mainPart.Document.Body = new Body();

                return WordDocument;
            }
            return null;
        }

        /// <summary>
        /// Create a new document at the location of the memory stream passed in.
        /// </summary>
        /// <param name="ms">The location where the document will be created</param>
        public static WordprocessingDocument CreateDocument(MemoryStream ms)
        {
            // A cached document is returned as is and ms is not written to, so every call after
            // the first shares one document until WordDocument is cleared.
            if (WordDocument != null)
                return WordDocument;

            WordDocument = WordprocessingDocument.Create(ms, WordprocessingDocumentType.Document);

            var mainPart = WordDocument.MainDocumentPart ?? WordDocument.AddMainDocumentPart();

            // A freshly created Document has no Body, so the check below always adds one.
            mainPart.Document = new Document();

            if (mainPart.Document.Body == null)
                mainPart.Document.Body = new Body();

            return WordDocument;
        }

        /// <summary>
        /// Create a new blank document in a temp location which later can be used to open with Open XML sdk
        /// </summary>
        public static WordprocessingDocument CreateDocument()
        {
            // GetTempFileName creates an empty temp file, which Create then fills with the
            // package.
            string tempLocation = Path.GetTempFileName();
            // The result is not stored in WordDocument, so each call gives a separate document
            // that the caller must dispose.
            WordprocessingDocument doc = WordprocessingDocument.Create(tempLocation, WordprocessingDocumentType.Document);

            var mainPart = doc.AddMainDocumentPart();

            mainPart.Document = new Document();

            if (mainPart.Document.Body == null)
                mainPart.Document.Body = new Body();

            return doc;
        }


        /// <summary>
        /// Converts the bytes to Flat OPC and writes them into the live Word document, then clears
        /// WordDocument.
        /// </summary>
        public static void AppendMemoryStreamIntoCurrentDocument(byte[] output, IWordApplication wordSmartApplication)
        {
            using (var stream = new MemoryStream())
            {
                stream.Write(output, 0, output.Length);
                using (var openXmlDoc = WordprocessingDocument.Open(stream, true))
                {
                    var str = OpcToFlatOpc(Package.Open(new MemoryStream(output), FileMode.Open, FileAccess.Read)).ToString();
                    Microsoft.Office.Interop.Word.Document activeDocument = wordSmartApplication.ActiveDocument;
                    // Missing start and end values give a range spanning the whole active
                    // document, so InsertXML applies to all of its content.
                    object start = Type.Missing;
                    object end = Type.Missing;
                    var range = ((Microsoft.Office.Interop.Word._Document)activeDocument).Range(ref start, ref end);
                    // A missing transform means the XML is inserted without an XSL transform.
                    object transform = Type.Missing;
                    range.InsertXML(str, ref transform);
                    WordDocument = null;
                }
            }
        }

        /// <summary>
        /// Create a new document in a specified file.
        /// </summary>
        /// <param name="ms">The memory stream in which the document will be created.</param>
        /// <param name="filePath">The file in which the document will be created.</param>
        public static WordprocessingDocument CreateDocument(MemoryStream ms, string filePath)
        {
            // As in the stream-only overload, a cached document is returned first; otherwise the
            // package is written to filePath.
            if (WordDocument != null)
                return WordDocument;

            WordDocument = WordprocessingDocument.Create(filePath, WordprocessingDocumentType.Document);

            var mainPart = WordDocument.MainDocumentPart ?? WordDocument.AddMainDocumentPart();

            mainPart.Document = new Document();

            if (mainPart.Document.Body == null)
                mainPart.Document.Body = new Body();

            return WordDocument;
        }
    }
}
