// Stands in for the HtmlToOpenXml converter library (namespace NotesFor.HtmlToOpenXml): the HtmlConverter
// members the callers use. HTML is read with HtmlAgilityPack and written as DocumentFormat.OpenXml elements;
// flat OPC (pkg:package) XML and .docx packages are converted with System.IO.Packaging.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using HtmlAgilityPack;

namespace NotesFor.HtmlToOpenXml
{
    public class HtmlConverter
    {
        private static readonly XNamespace Pkg = "http://schemas.microsoft.com/office/2006/xmlPackage";
        private const string RelationshipContentType = "application/vnd.openxmlformats-package.relationships+xml";

        private readonly MainDocumentPart mainPart;

        public HtmlConverter(MainDocumentPart mainPart)
        {
            this.mainPart = mainPart;
        }

        public HtmlConverter(string source)
        {
        }

        /// <summary>Writes every part of the package into one flat OPC document.</summary>
        public XDocument OpcToFlatOpc(Package package)
        {
            var root = new XElement(Pkg + "package", new XAttribute(XNamespace.Xmlns + "pkg", Pkg.NamespaceName));
            foreach (var part in package.GetParts())
            {
                var element = new XElement(Pkg + "part",
                    new XAttribute(Pkg + "name", part.Uri.OriginalString),
                    new XAttribute(Pkg + "contentType", part.ContentType));
                using (var stream = part.GetStream(FileMode.Open, FileAccess.Read))
                {
                    if (part.ContentType.EndsWith("xml", StringComparison.OrdinalIgnoreCase))
                    {
                        element.Add(new XElement(Pkg + "xmlData", XElement.Load(stream)));
                    }
                    else
                    {
                        var buffer = new MemoryStream();
                        stream.CopyTo(buffer);
                        element.Add(new XAttribute(Pkg + "compression", "store"),
                            new XElement(Pkg + "binaryData", Convert.ToBase64String(buffer.ToArray())));
                    }
                }

                root.Add(element);
            }

            return new XDocument(new XDeclaration("1.0", "UTF-8", "yes"),
                new XProcessingInstruction("mso-application", "progid=\"Word.Document\""), root);
        }

        /// <summary>The flat OPC document of an open package (its unsaved changes included).</summary>
        public XDocument OpcToFlatOpc(OpenXmlPackage package)
        {
            return package.ToFlatOpcDocument();
        }

        /// <summary>Builds the .docx package of a flat OPC string and returns it at position 0.</summary>
        public MemoryStream GetMainDocumentPartStream(string wordMl)
        {
            var stream = new MemoryStream();
            var bytes = GetPackageStream(wordMl);
            stream.Write(bytes, 0, bytes.Length);
            stream.Position = 0;
            return stream;
        }

        /// <summary>Writes the .docx package of a flat OPC string to a temporary file and returns its path.</summary>
        public string GetMainDocumentPartStreamForRich(string wordMl)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".docx");
            File.WriteAllBytes(path, GetPackageStream(wordMl));
            return path;
        }

        /// <summary>Opens the flat OPC string as an editable document held in memory.</summary>
        public WordprocessingDocument GetDocumentByPackageML(string wordMl)
        {
            return WordprocessingDocument.Open(GetMainDocumentPartStream(wordMl), true);
        }

        /// <summary>The bytes of the .docx package described by a flat OPC string.</summary>
        public static byte[] GetPackageStream(string wordMl)
        {
            var flat = XDocument.Parse(wordMl);
            var parts = flat.Root.Elements(Pkg + "part").ToList();
            using (var stream = new MemoryStream())
            {
                using (var package = Package.Open(stream, FileMode.Create, FileAccess.ReadWrite))
                {
                    foreach (var part in parts.Where(p => (string)p.Attribute(Pkg + "contentType") != RelationshipContentType))
                    {
                        var uri = new Uri((string)part.Attribute(Pkg + "name"), UriKind.Relative);
                        var compression = (string)part.Attribute(Pkg + "compression") == "store" ? CompressionOption.NotCompressed : CompressionOption.Normal;
                        var packagePart = package.CreatePart(uri, (string)part.Attribute(Pkg + "contentType"), compression);
                        using (var partStream = packagePart.GetStream(FileMode.Create, FileAccess.Write))
                        {
                            var xmlData = part.Element(Pkg + "xmlData");
                            if (xmlData != null)
                            {
                                using (var writer = XmlWriter.Create(partStream))
                                {
                                    xmlData.Elements().First().WriteTo(writer);
                                }
                            }
                            else
                            {
                                var data = Convert.FromBase64String(((string)part.Element(Pkg + "binaryData") ?? string.Empty).Trim());
                                partStream.Write(data, 0, data.Length);
                            }
                        }
                    }

                    foreach (var part in parts.Where(p => (string)p.Attribute(Pkg + "contentType") == RelationshipContentType))
                    {
                        var name = (string)part.Attribute(Pkg + "name");
                        // "/word/_rels/document.xml.rels" belongs to "/word/document.xml"; "/_rels/.rels" to the package.
                        var folder = name.Substring(0, name.IndexOf("_rels/", StringComparison.Ordinal));
                        var source = folder + name.Substring(name.LastIndexOf('/') + 1);
                        source = source.Substring(0, source.Length - ".rels".Length);
                        var sourcePart = source == "/" ? null : package.GetPart(new Uri(source, UriKind.Relative));
                        XNamespace rel = "http://schemas.openxmlformats.org/package/2006/relationships";
                        foreach (var relationship in part.Descendants(rel + "Relationship"))
                        {
                            var mode = (string)relationship.Attribute("TargetMode") == "External" ? TargetMode.External : TargetMode.Internal;
                            var target = new Uri((string)relationship.Attribute("Target"), mode == TargetMode.External ? UriKind.RelativeOrAbsolute : UriKind.Relative);
                            var type = (string)relationship.Attribute("Type");
                            var id = (string)relationship.Attribute("Id");
                            if (sourcePart == null)
                            {
                                package.CreateRelationship(target, mode, type, id);
                            }
                            else
                            {
                                sourcePart.CreateRelationship(target, mode, type, id);
                            }
                        }
                    }
                }

                return stream.ToArray();
            }
        }

        /// <summary>Converts HTML into body elements: paragraphs, runs, lists, tables and line breaks.</summary>
        public IList<OpenXmlCompositeElement> Parse(string html)
        {
            var document = new HtmlDocument();
            document.LoadHtml(html);
            var body = document.DocumentNode.SelectSingleNode("//body") ?? document.DocumentNode;
            var result = new List<OpenXmlCompositeElement>();
            ParseBlocks(body, result, new RunFormat(), null);
            FlushParagraph(result);
            return result;
        }

        private Paragraph current;

        private sealed class RunFormat
        {
            public bool Bold, Italic, Underline;

            public RunFormat With(string tag)
            {
                var copy = (RunFormat)MemberwiseClone();
                switch (tag)
                {
                    case "b": case "strong": copy.Bold = true; break;
                    case "i": case "em": copy.Italic = true; break;
                    case "u": case "ins": copy.Underline = true; break;
                }

                return copy;
            }

            public RunFormat WithStyle(string style)
            {
                var copy = (RunFormat)MemberwiseClone();
                if (string.IsNullOrEmpty(style))
                {
                    return copy;
                }

                // In this stub only bold, italic and underline are read from inline CSS. The
                // HtmlToOpenXml library also applies colours, fonts and sizes from style.
                var css = style.ToLowerInvariant().Replace(" ", string.Empty);
                if (css.Contains("font-weight:bold") || css.Contains("font-weight:700")) copy.Bold = true;
                if (css.Contains("font-style:italic")) copy.Italic = true;
                if (css.Contains("text-decoration:underline")) copy.Underline = true;
                return copy;
            }
        }

        private void ParseBlocks(HtmlNode parent, List<OpenXmlCompositeElement> result, RunFormat format, ListInfo list)
        {
            foreach (var node in parent.ChildNodes)
            {
                var tag = node.Name.ToLowerInvariant();
                switch (tag)
                {
                    case "#text":
                        var text = HtmlEntity.DeEntitize(node.InnerText);
                        if (text.Trim().Length > 0 || current != null)
                        {
                            AddRun(result, new Text(text) { Space = SpaceProcessingModeValues.Preserve }, format);
                        }

                        break;
                    case "#comment": case "script": case "style": case "head": case "title":
                        break;
                    case "br":
                        AddRun(result, new Break(), format);
                        break;
                    case "p": case "div": case "h1": case "h2": case "h3": case "h4": case "h5": case "h6": case "pre": case "blockquote":
                        FlushParagraph(result);
                        current = NewParagraph(tag.StartsWith("h") && tag.Length == 2 ? "Heading" + tag.Substring(1) : null, list);
                        ParseBlocks(node, result, format.WithStyle(node.GetAttributeValue("style", null)), list);
                        FlushParagraph(result);
                        break;
                    case "ul": case "ol":
                        FlushParagraph(result);
                        var level = list == null ? 0 : list.Level + 1;
                        ParseBlocks(node, result, format, new ListInfo { Ordered = tag == "ol", Level = level });
                        break;
                    case "li":
                        FlushParagraph(result);
                        current = NewParagraph("ListParagraph", list);
                        ParseBlocks(node, result, format, list);
                        FlushParagraph(result);
                        break;
                    case "table":
                        FlushParagraph(result);
                        result.Add(ParseTable(node, format));
                        break;
                    // In this stub, any other tag only passes its text on with its formatting; a
                    // link gives plain runs and an image gives nothing. The library turns links
                    // into hyperlinks and images into pictures.
                    default:
                        ParseBlocks(node, result, format.With(tag).WithStyle(node.GetAttributeValue("style", null)), list);
                        break;
                }
            }
        }

        private Table ParseTable(HtmlNode node, RunFormat format)
        {
            var table = new Table(new TableProperties(
                new TableWidth { Type = TableWidthUnitValues.Auto, Width = "0" },
                new TableBorders(new TopBorder { Val = BorderValues.Single, Size = 4 }, new LeftBorder { Val = BorderValues.Single, Size = 4 },
                    new BottomBorder { Val = BorderValues.Single, Size = 4 }, new RightBorder { Val = BorderValues.Single, Size = 4 },
                    new InsideHorizontalBorder { Val = BorderValues.Single, Size = 4 }, new InsideVerticalBorder { Val = BorderValues.Single, Size = 4 })));
            var rows = node.Descendants("tr").Where(tr => tr.Ancestors("table").First() == node).ToList();
            var columns = rows.Select(tr => tr.Elements("td").Concat(tr.Elements("th")).Sum(c => Math.Max(1, c.GetAttributeValue("colspan", 1)))).DefaultIfEmpty(0).Max();
            var grid = new TableGrid();
            for (var i = 0; i < columns; i++)
            {
                grid.Append(new GridColumn());
            }

            table.Append(grid);
            foreach (var tr in rows)
            {
                var row = new TableRow();
                foreach (var td in tr.ChildNodes.Where(c => c.Name == "td" || c.Name == "th"))
                {
                    var cellContent = new List<OpenXmlCompositeElement>();
                    var saved = current;
                    current = null;
                    ParseBlocks(td, cellContent, td.Name == "th" ? format.With("b") : format, null);
                    FlushParagraph(cellContent);
                    current = saved;
                    if (!cellContent.OfType<Paragraph>().Any() || cellContent.Last() is Table)
                    {
                        cellContent.Add(new Paragraph());
                    }

                    var cell = new TableCell(new TableCellProperties(new TableCellWidth { Type = TableWidthUnitValues.Auto }));
                    var span = td.GetAttributeValue("colspan", 1);
                    if (span > 1)
                    {
                        cell.TableCellProperties.Append(new GridSpan { Val = span });
                    }

                    cell.Append(cellContent);
                    row.Append(cell);
                }

                table.Append(row);
            }

            return table;
        }

        private sealed class ListInfo
        {
            public bool Ordered;
            public int Level;
        }

        private Paragraph NewParagraph(string styleId, ListInfo list)
        {
            var paragraph = new Paragraph();
            var properties = new ParagraphProperties();
            if (styleId != null)
            {
                properties.ParagraphStyleId = new ParagraphStyleId { Val = styleId };
            }

            if (list != null && styleId == "ListParagraph")
            {
                properties.NumberingProperties = new NumberingProperties(
                    new NumberingLevelReference { Val = list.Level },
                    new NumberingId { Val = EnsureNumbering(list.Ordered) });
            }

            if (properties.HasChildren)
            {
                paragraph.Append(properties);
            }

            return paragraph;
        }

        /// <summary>Numbering instance 1 is the bullet list, 2 the numbered list; their definitions go into the
        /// numbering part when the converter works on a document.</summary>
        private int EnsureNumbering(bool ordered)
        {
            var numberId = ordered ? 2 : 1;
            if (mainPart == null)
            {
                return numberId;
            }

            var numberingPart = mainPart.NumberingDefinitionsPart ?? mainPart.AddNewPart<NumberingDefinitionsPart>();
            if (numberingPart.Numbering == null)
            {
                numberingPart.Numbering = new Numbering();
            }

            var numbering = numberingPart.Numbering;
            var abstractId = 9000 + numberId;
            if (numbering.Elements<AbstractNum>().All(a => a.AbstractNumberId.Value != abstractId))
            {
                var abstractNum = new AbstractNum { AbstractNumberId = abstractId };
                for (var level = 0; level < 9; level++)
                {
                    abstractNum.Append(new Level(
                        new StartNumberingValue { Val = 1 },
                        new NumberingFormat { Val = ordered ? NumberFormatValues.Decimal : NumberFormatValues.Bullet },
                        new LevelText { Val = ordered ? "%" + (level + 1) + "." : "\u2022" },
                        new PreviousParagraphProperties(new Indentation { Left = (720 * (level + 1)).ToString(), Hanging = "360" }))
                    { LevelIndex = level });
                }

                numbering.InsertAt(abstractNum, numbering.Elements<AbstractNum>().Count());
                numbering.Append(new NumberingInstance(new AbstractNumId { Val = abstractId }) { NumberID = 9000 + numberId });
            }

            return 9000 + numberId;
        }

        private void AddRun(List<OpenXmlCompositeElement> result, OpenXmlElement content, RunFormat format)
        {
            if (current == null)
            {
                current = new Paragraph();
            }

            var run = new Run();
            var properties = new RunProperties();
            if (format.Bold) properties.Append(new Bold());
            if (format.Italic) properties.Append(new Italic());
            if (format.Underline) properties.Append(new Underline { Val = UnderlineValues.Single });
            if (properties.HasChildren)
            {
                run.Append(properties);
            }

            run.Append(content);
            current.Append(run);
        }

        private void FlushParagraph(List<OpenXmlCompositeElement> result)
        {
            if (current != null)
            {
                result.Add(current);
                current = null;
            }
        }
    }
}
