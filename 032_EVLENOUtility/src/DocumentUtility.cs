using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;

namespace EVLENO.Utility
{
    /// <summary>
    /// Helpers on Word documents (their custom XML parts, compatibility mode, templates), on ranges
    /// and on the images an HTML value carries.
    /// </summary>
    public static class DocumentUtility
    {
        public static readonly CultureInfo CultureUs = new CultureInfo("en-US");

        /// <summary>The namespace of the schema part a document carries.</summary>
        public const string XmlSchema = "http://www.w3.org/2001/XMLSchema";

        private const string XmlSchemaInstance = "http://www.w3.org/2001/XMLSchema-instance";

        /// <summary>Documents whose owner declined the conversion out of compatibility mode.</summary>
        private static readonly HashSet<string> DeclinedConversions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly Regex ImageTag = new Regex("<img[^>]*?src\\s*=\\s*[\"']([^\"']*)[\"'][^>]*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex ImageTagWithoutSource = new Regex("<img(?![^>]*?\\bsrc\\s*=\\s*[\"'][^\"']+[\"'])[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>Drops img tags that have no source.</summary>
        public static string RemoveInvalidImageTag(string html)
        {
            return ImageTagWithoutSource.Replace(html, string.Empty);
        }

        /// <summary>The img tags of the HTML; group 1 of each match is the source.</summary>
        public static MatchCollection ExtractImageTag(string html)
        {
            return ImageTag.Matches(html);
        }

        /// <summary>A file or share path, read from disk rather than fetched.</summary>
        public static bool IsSecureLocation(Uri uri)
        {
            return uri.IsFile || uri.IsUnc;
        }

        public static string GetSecureLocationImage(Uri uri)
        {
            return uri.LocalPath;
        }

        public static Image GetImageFromFilePath(string path)
        {
            return Image.FromStream(new MemoryStream(File.ReadAllBytes(path)));
        }

        public static Image GetUriStream(Uri uri)
        {
            var request = WebRequest.Create(uri);
            request.UseDefaultCredentials = true;
            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return Image.FromStream(new MemoryStream(memory.ToArray()));
            }
        }

        /// <summary>
        /// Fills originalImageSize with the tag's width and height attributes when it has both, or else
        /// with the image's own size; true when the tag gave the size.
        /// </summary>
        public static bool FindOriginalSize(string imageTag, List<int> originalImageSize, bool originalSizeFound, List<int> imageSize)
        {
            var width = Regex.Match(imageTag, "\\bwidth\\s*=\\s*[\"']?(\\d+)", RegexOptions.IgnoreCase);
            var height = Regex.Match(imageTag, "\\bheight\\s*=\\s*[\"']?(\\d+)", RegexOptions.IgnoreCase);
            originalImageSize.Clear();
            if (width.Success && height.Success)
            {
                originalImageSize.Add(int.Parse(width.Groups[1].Value));
                originalImageSize.Add(int.Parse(height.Groups[1].Value));
                return true;
            }
            originalImageSize.AddRange(imageSize);
            return originalSizeFound;
        }

        /// <summary>The image the base64 text holds, drawn at the given width and height when two are given.</summary>
        public static Image ConvertBase64StringToImage(string base64String, List<int> size)
        {
            var image = Image.FromStream(new MemoryStream(Convert.FromBase64String(base64String.Trim())));
            if (size == null || size.Count != 2 || size[0] <= 0 || size[1] <= 0 || (size[0] == image.Width && size[1] == image.Height))
            {
                return image;
            }
            var resized = new Bitmap(image, new Size(size[0], size[1]));
            image.Dispose();
            return resized;
        }

        /// <summary>The leading number of a CSS length such as "20px" ("20") or ".5in" (".5").</summary>
        public static string ExtractNumber(string value)
        {
            return Regex.Match(value ?? string.Empty, "-?\\d*\\.?\\d+").Value;
        }

        public static bool InsideTable(Range range)
        {
            return (bool)range.get_Information(WdInformation.wdWithInTable);
        }

        /// <summary>The date of a data XML value (FormatUtility.UniversalDateFormat).</summary>
        public static DateTime DateTimeParseExact(string value)
        {
            return DateTime.ParseExact(value, FormatUtility.UniversalDateFormat, CultureInfo.InvariantCulture);
        }

        public static Image ResizeImage(Image image, Size size)
        {
            return new Bitmap(image, size);
        }

        /// <summary>The major version of the running Word ("16.0" gives 16).</summary>
        public static int GetOfficeVersion(Microsoft.Office.Interop.Word.Application application)
        {
            return int.Parse(application.Version.Split('.')[0], CultureInfo.InvariantCulture);
        }

        #region Custom XML parts

        private static List<CustomXMLPart> GetXmlParts(Document document, string namespaceUri)
        {
            return document.CustomXMLParts.Cast<CustomXMLPart>().Where(part => part.NamespaceURI == namespaceUri).ToList();
        }

        /// <summary>The document's first custom XML part in the namespace; null when it has none.</summary>
        public static CustomXMLPart ExtractEmbededXmlPart(Document document, string namespaceUri)
        {
            return GetXmlParts(document, namespaceUri).FirstOrDefault();
        }

        /// <summary>The XML of the document's part in the namespace; null when it has none.</summary>
        public static string ExtractDataXmlFromInteropDocument(Document document, string namespaceUri)
        {
            var part = ExtractEmbededXmlPart(document, namespaceUri);
            return part == null ? null : part.XML;
        }

        /// <summary>
        /// Writes the XML of the document's part in the namespace to the stream (left at its end);
        /// false when the document has no such part.
        /// </summary>
        public static bool ExtractEmbededXml(Document document, string namespaceUri, Stream stream)
        {
            var xml = ExtractDataXmlFromInteropDocument(document, namespaceUri);
            if (string.IsNullOrEmpty(xml))
            {
                return false;
            }
            XDocument.Parse(xml).Save(stream);
            return true;
        }

        /// <summary>
        /// Writes the embedded schema whose target namespace is the given one to the stream; false
        /// when the document carries no such schema.
        /// </summary>
        public static bool ExtractEmbeddedSchema(Document document, string targetNamespace, Stream stream)
        {
            var schema = GetXmlParts(document, XmlSchema).Select(part => XDocument.Parse(part.XML))
                .FirstOrDefault(xml => (string)xml.Root.Attribute("targetNamespace") == targetNamespace);
            if (schema == null)
            {
                return false;
            }
            schema.Save(stream);
            return true;
        }

        /// <summary>The data XML part of the document, read from its start; null when it has none.</summary>
        public static MemoryStream ReadDataXml(Document document, string namespaceUri, string schemaUri)
        {
            var memoryStream = new MemoryStream();
            if (!ExtractEmbededXml(document, namespaceUri, memoryStream))
            {
                memoryStream.Dispose();
                return null;
            }
            memoryStream.Position = 0;
            return memoryStream;
        }

        /// <summary>Deletes the document's parts in the namespace, all but exceptPart.</summary>
        public static void DeleteXmlFromInteropDocument(Document document, string namespaceUri, CustomXMLPart exceptPart = null)
        {
            foreach (var part in GetXmlParts(document, namespaceUri).Where(part => exceptPart == null || part.Id != exceptPart.Id))
            {
                part.Delete();
            }
        }

        /// <summary>
        /// Embeds the XML as the document's only part in namespaceUri: the elements in the XML's root
        /// namespace are put into namespaceUri, the root declares xsiNamespace (as xsi) unless it has a
        /// prefix for it, and the part replaces the ones in that namespace before it.
        /// </summary>
        public static CustomXMLPart EmbedUniqueXml(this Document document, XDocument xml, string xsiNamespace, string namespaceUri)
        {
            var copy = new XDocument(xml);
            var rootNamespace = copy.Root.Name.Namespace;
            if (rootNamespace.NamespaceName != namespaceUri)
            {
                XNamespace target = namespaceUri;
                foreach (var element in copy.Root.DescendantsAndSelf().Where(e => e.Name.Namespace == rootNamespace))
                {
                    element.Name = target + element.Name.LocalName;
                }
                foreach (var declaration in copy.Root.Attributes().Where(a => a.IsNamespaceDeclaration && a.Value == rootNamespace.NamespaceName).ToList())
                {
                    declaration.Value = namespaceUri;
                }
            }
            if (!string.IsNullOrEmpty(xsiNamespace) && copy.Root.GetPrefixOfNamespace(xsiNamespace) == null)
            {
                copy.Root.SetAttributeValue(XNamespace.Xmlns + "xsi", xsiNamespace);
            }
            var part = document.CustomXMLParts.Add(copy.Root.ToString(SaveOptions.DisableFormatting));
            DeleteXmlFromInteropDocument(document, namespaceUri, part);
            return part;
        }

        /// <summary>Embeds the schema (the document's only schema part) and the data XML that follows it.</summary>
        public static void EmbedXmlIntoDocument(Document document, XDocument xml, XDocument schemaDocument, string namespaceUri)
        {
            if (schemaDocument != null)
            {
                EmbedUniqueXml(document, schemaDocument, XmlSchema, XmlSchema);
            }
            EmbedUniqueXml(document, xml, XmlSchemaInstance, namespaceUri);
        }

        /// <summary>True when the active document carries the add-in's properties part.</summary>
        public static bool IsSmartDocument(Microsoft.Office.Interop.Word.Application application, string propertyXmlNamespace)
        {
            return ExtractEmbededXmlPart(application.ActiveDocument, propertyXmlNamespace) != null;
        }

        #endregion

        #region Templates and files

        public static bool IsDocumentFileExists(Document document)
        {
            return !string.IsNullOrEmpty(document.Path) && File.Exists(document.FullName);
        }

        /// <summary>A temporary copy of the template, so that reading it leaves the original free.</summary>
        public static string GetCopiedTemplatePath(string templatePath)
        {
            var copyPath = TempManagerUtility.GetTempFileName(Path.GetExtension(templatePath));
            File.Copy(templatePath, copyPath, true);
            return copyPath;
        }

        /// <summary>
        /// The properties part (propertyXmlNamespace) of the Word file, read from the file's package;
        /// null when the file has none.
        /// </summary>
        public static Stream ReadStreamWordDocument(string path, Microsoft.Office.Interop.Word.Application application, string propertyXmlNamespace)
        {
            using (var document = WordprocessingDocument.Open(path, false))
            {
                foreach (var part in document.MainDocumentPart.CustomXmlParts)
                {
                    XDocument xml;
                    using (var stream = part.GetStream())
                    {
                        xml = XDocument.Load(stream);
                    }
                    if (xml.Root != null && xml.Root.Name.NamespaceName == propertyXmlNamespace)
                    {
                        var memoryStream = new MemoryStream();
                        xml.Save(memoryStream);
                        memoryStream.Position = 0;
                        return memoryStream;
                    }
                }
            }
            return null;
        }

        /// <summary>The properties part of the Word file, read from a copy of it.</summary>
        public static Stream ReadWordDocument(string path, Microsoft.Office.Interop.Word.Application application, string propertyXmlNamespace)
        {
            return ReadStreamWordDocument(GetCopiedTemplatePath(path), application, propertyXmlNamespace);
        }

        /// <summary>
        /// True when the active document is based on Normal, on a template file that can't be read,
        /// or on a template without the add-in's properties part.
        /// </summary>
        public static bool IsNonSmartTemplateBasedDocument(Microsoft.Office.Interop.Word.Application application, string propertyXmlNamespace)
        {
            var template = application.ActiveDocument.get_AttachedTemplate() as Template;
            if (template == null || string.Equals(template.FullName, application.NormalTemplate.FullName, StringComparison.OrdinalIgnoreCase) || !File.Exists(template.FullName))
            {
                return true;
            }
            using (var properties = ReadWordDocument(template.FullName, application, propertyXmlNamespace))
            {
                return properties == null;
            }
        }

        /// <summary>The flag of the user's settings file (see ResourceReaderUtility.ReadBooleanFromAppData).</summary>
        public static void UpdateAppData(string key, bool value)
        {
            try
            {
                var path = ResourceReaderUtility.AppDataFilePath;
                var settings = File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("AppData"));
                settings.Root.SetElementValue(key, value);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                settings.Save(path);
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(DocumentUtility), exception);
            }
        }

        #endregion

        #region Compatibility mode

        /// <summary>True when the document is in the compatibility mode of Word 2007 or earlier.</summary>
        public static bool CheckCompatibilityMode(Document document)
        {
            return document.CompatibilityMode < (int)WdCompatibilityMode.wdWord2010;
        }

        /// <summary>
        /// Offers to convert a document in compatibility mode to the current mode. A declined offer is
        /// not repeated for that document unless askAgain.
        /// </summary>
        public static void PromptForCompatibilityMode(Document document, bool askAgain = false)
        {
            if (!CheckCompatibilityMode(document) || (!askAgain && DeclinedConversions.Contains(document.FullName)))
            {
                return;
            }
            var answer = System.Windows.Forms.MessageBox.Show("The document is in compatibility mode. Convert it to the current Word format?", document.Name,
                System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
            if (answer == System.Windows.Forms.DialogResult.Yes)
            {
                document.SetCompatibilityMode((int)WdCompatibilityMode.wdCurrent);
                DeclinedConversions.Remove(document.FullName);
            }
            else
            {
                DeclinedConversions.Add(document.FullName);
            }
        }

        #endregion

        #region Ranges and content

        /// <summary>
        /// Reads the ranges of every header and footer of the document, which makes Word load their
        /// content controls; false when that fails.
        /// </summary>
        public static bool AccessHeaderFooterSections(Document document)
        {
            try
            {
                foreach (dynamic section in ((dynamic)document).Sections)
                {
                    foreach (dynamic headerFooter in section.Headers)
                    {
                        var count = headerFooter.Range.ContentControls.Count;
                    }
                    foreach (dynamic headerFooter in section.Footers)
                    {
                        var count = headerFooter.Range.ContentControls.Count;
                    }
                }
                return true;
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(DocumentUtility), exception);
                return false;
            }
        }

        public static List<Microsoft.Office.Interop.Word.ContentControl> GetActiveDocumentContentControlCollection(Document document)
        {
            return document.ContentControls.Cast<Microsoft.Office.Interop.Word.ContentControl>().ToList();
        }

        /// <summary>The range as flat-OPC WordprocessingML.</summary>
        public static string GetRangeOpenXml(Range range)
        {
            return range.WordOpenXML;
        }

        /// <summary>The package a flat-OPC WordprocessingML text holds.</summary>
        public static WordprocessingDocument GetDocument(string wordMl)
        {
            return WordprocessingDocument.FromFlatOpcString(wordMl);
        }

        /// <summary>True when the range lies in a content control.</summary>
        public static bool IsInputInsideControl(Range range)
        {
            return range.ParentContentControl != null;
        }

        /// <summary>
        /// Adds a paragraph at the position of the active document and returns it; unless
        /// keepListFormat, the new paragraph is taken out of the list it would continue.
        /// </summary>
        public static Paragraph AddParagraph(Microsoft.Office.Interop.Word.Application application, int position, bool keepListFormat)
        {
            object start = position;
            object end = position;
            object anchor = application.ActiveDocument.Range(ref start, ref end);
            var paragraph = application.ActiveDocument.Paragraphs.Add(ref anchor);
            if (!keepListFormat && paragraph.Range.ListFormat.ListType != WdListType.wdListNoNumbering)
            {
                object numberType = Type.Missing;
                paragraph.Range.ListFormat.RemoveNumbers(ref numberType);
            }
            return paragraph;
        }

        /// <summary>
        /// Starts a new paragraph just before the rich text control when text (a label) stands before
        /// it in its paragraph, so that the control has its own line.
        /// </summary>
        public static void MoveRichToNextLineIfLabelBeforeRich(Microsoft.Office.Interop.Word.ContentControl control)
        {
            var range = control.Range;
            var controlStart = range.Start - 1;
            object paragraphStart = range.Paragraphs.First.Range.Start;
            object labelEnd = controlStart;
            if (controlStart <= (int)paragraphStart || string.IsNullOrWhiteSpace(range.Document.Range(ref paragraphStart, ref labelEnd).Text))
            {
                return;
            }
            object start = controlStart;
            object end = controlStart;
            range.Document.Range(ref start, ref end).InsertParagraphAfter();
        }

        /// <summary>True when the range ends in the last cell of its table.</summary>
        public static bool IsTableLastCell(Range range)
        {
            return (bool)range.get_Information(WdInformation.wdWithInTable)
                && (int)range.get_Information(WdInformation.wdEndOfRangeRowNumber) == (int)range.get_Information(WdInformation.wdMaximumNumberOfRows)
                && (int)range.get_Information(WdInformation.wdEndOfRangeColumnNumber) == (int)range.get_Information(WdInformation.wdMaximumNumberOfColumns);
        }

        /// <summary>Moves the selection to the position (extending it there when extend).</summary>
        public static void SelectionMoveDown(Selection selection, int position, bool extend)
        {
            selection.SetRange(extend ? selection.Start : position, position);
        }

        /// <summary>Selects the row from start to end and copies it, for pasting as a new row.</summary>
        public static void NormalProcessForRowCreation(Range rowRange, Selection selection, int start, int end)
        {
            selection.SetRange(start, end);
            ((dynamic)selection).Copy();
        }

        /// <summary>
        /// Gives every paragraph of the HTML that names no font the font of the control it comes
        /// from; the HTML as it is when there is no font.
        /// </summary>
        public static string CheckParagraphStyles(string html, string fontName)
        {
            if (string.IsNullOrEmpty(html) || string.IsNullOrEmpty(fontName))
            {
                return html;
            }
            return Regex.Replace(html, "<p\\b([^>]*)>", match =>
            {
                var attributes = match.Groups[1].Value;
                var style = Regex.Match(attributes, "style\\s*=\\s*([\"'])(.*?)\\1", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (!style.Success)
                {
                    return "<p" + attributes + " style=\"font-family:'" + fontName + "'\">";
                }
                if (style.Groups[2].Value.IndexOf("font-family", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return match.Value;
                }
                var quote = style.Groups[1].Value == "'" ? "\"" : "'";
                return "<p" + attributes.Substring(0, style.Groups[2].Index) + "font-family:" + quote + fontName + quote + ";"
                    + attributes.Substring(style.Groups[2].Index) + ">";
            }, RegexOptions.IgnoreCase);
        }

        #endregion
    }
}
