// Stands in for the DOCX format provider of the Telerik WinForms RichTextBox
// (Telerik.WinControls.RichTextBox.FileFormats.OpenXml.Docx.DocxFormatProvider): reads and writes .docx
// packages with DocumentFormat.OpenXml.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Telerik.WinControls.RichTextBox.FormatProviders;
using Telerik.WinControls.RichTextBox.Lists;
using Telerik.WinControls.RichTextBox.Model;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Telerik.WinControls.RichTextBox.FileFormats.OpenXml.Docx
{
    public class DocxFormatProvider : DocumentFormatProviderBase
    {
        private const double EmuPerDip = 9525;

        #region Import

        public override RadDocument Import(Stream input)
        {
            var buffer = new MemoryStream();
            input.CopyTo(buffer);
            buffer.Position = 0;
            using (var package = WordprocessingDocument.Open(buffer, false))
            {
                var mainPart = package.MainDocumentPart;
                var document = new RadDocument();
                // Every block of the package goes into this one section, and only the body's final
                // section properties set the page size. Telerik's provider imports each section
                // separately, with that section's own page setup.
                var section = new Section();
                document.Sections.Add(section);
                var body = mainPart.Document.Body;
                var pageSize = body.Elements<W.SectionProperties>().FirstOrDefault()?.GetFirstChild<W.PageSize>();
                if (pageSize?.Width != null && pageSize.Height != null)
                {
                    document.DefaultPageLayoutSettings = new PageLayoutSettings((float)Unit.TwipToDip(pageSize.Width.Value), (float)Unit.TwipToDip(pageSize.Height.Value));
                }

                // Only body paragraphs, tables, runs, hyperlinks and inline images are read.
                // Headers, footers and the style definitions are not imported, unlike Telerik's
                // provider.
                var reader = new DocxReader(mainPart);
                reader.ReadBlocks(body, section.Blocks.Add);
                if (section.Blocks.Count == 0)
                {
                    section.Blocks.Add(new Paragraph());
                }

                return document;
            }
        }

        private sealed class DocxReader
        {
            private readonly MainDocumentPart mainPart;
            private readonly Dictionary<int, DocumentList> lists = new Dictionary<int, DocumentList>();
            private readonly double defaultFontSize = 16;

            public DocxReader(MainDocumentPart mainPart)
            {
                this.mainPart = mainPart;
                var size = mainPart.StyleDefinitionsPart?.Styles?.DocDefaults?.RunPropertiesDefault?.RunPropertiesBaseStyle?.FontSize?.Val?.Value;
                if (size != null)
                {
                    defaultFontSize = Unit.PointToDip(double.Parse(size, CultureInfo.InvariantCulture) / 2);
                }
            }

            public void ReadBlocks(OpenXmlElement container, Action<Block> add)
            {
                foreach (var element in container.ChildElements)
                {
                    switch (element)
                    {
                        case W.Paragraph paragraph:
                            add(ReadParagraph(paragraph));
                            break;
                        case W.Table table:
                            add(ReadTable(table));
                            break;
                        case W.SdtBlock sdt:
                            if (sdt.SdtContentBlock != null) ReadBlocks(sdt.SdtContentBlock, add);
                            break;
                        case W.CustomXmlBlock custom:
                            ReadBlocks(custom, add);
                            break;
                    }
                }
            }

            private Table ReadTable(W.Table source)
            {
                var table = new Table();
                if (source.GetFirstChild<W.TableProperties>()?.TableLayout?.Type?.Value == W.TableLayoutValues.Fixed)
                {
                    table.LayoutMode = TableLayoutMode.Fixed;
                }

                foreach (var sourceRow in source.Elements<W.TableRow>())
                {
                    var row = new TableRow();
                    table.Rows.Add(row);
                    foreach (var sourceCell in sourceRow.Elements<W.TableCell>())
                    {
                        var cell = new TableCell();
                        row.Cells.Add(cell);
                        var properties = sourceCell.TableCellProperties;
                        var width = properties?.TableCellWidth;
                        if (width?.Width != null && width.Type != null && double.TryParse(width.Width.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var amount))
                        {
                            if (width.Type.Value == W.TableWidthUnitValues.Dxa)
                            {
                                cell.PreferredWidth = new TableWidthUnit((float)Unit.TwipToDip(amount));
                            }
                            else if (width.Type.Value == W.TableWidthUnitValues.Pct)
                            {
                                cell.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, (float)(amount / 50));
                            }
                        }

                        cell.ColumnSpan = properties?.GridSpan?.Val?.Value ?? 1;
                        cell.Background = ReadColor(properties?.Shading?.Fill?.Value, Color.Transparent);
                        ReadBlocks(sourceCell, cell.Blocks.Add);
                    }
                }

                return table;
            }

            private Paragraph ReadParagraph(W.Paragraph source)
            {
                var paragraph = new Paragraph();
                var properties = source.ParagraphProperties;
                if (properties != null)
                {
                    var justification = properties.Justification?.Val?.Value;
                    if (justification == W.JustificationValues.Center) paragraph.TextAlignment = RadTextAlignment.Center;
                    else if (justification == W.JustificationValues.Right) paragraph.TextAlignment = RadTextAlignment.Right;
                    else if (justification == W.JustificationValues.Both) paragraph.TextAlignment = RadTextAlignment.Justify;
                    if (properties.Indentation?.Left?.Value != null && double.TryParse(properties.Indentation.Left.Value, out var left)) paragraph.LeftIndent = Unit.TwipToDip(left);
                    if (properties.Indentation?.Right?.Value != null && double.TryParse(properties.Indentation.Right.Value, out var right)) paragraph.RightIndent = Unit.TwipToDip(right);
                    var spacing = properties.SpacingBetweenLines;
                    if (spacing?.Line?.Value != null && (spacing.LineRule == null || spacing.LineRule.Value == W.LineSpacingRuleValues.Auto) && double.TryParse(spacing.Line.Value, out var line))
                    {
                        paragraph.LineSpacing = line / 240;
                    }

                    paragraph.Background = ReadColor(properties.Shading?.Fill?.Value, Color.Transparent);
                    var styleId = properties.ParagraphStyleId?.Val?.Value;
                    if (styleId != null && styleId.StartsWith("Heading", StringComparison.OrdinalIgnoreCase) && int.TryParse(styleId.Substring(7), out var heading))
                    {
                        paragraph.HeadingLevel = heading;
                    }

                    var numbering = properties.NumberingProperties;
                    if (numbering?.NumberingId?.Val != null && numbering.NumberingId.Val.Value != 0)
                    {
                        var level = numbering.NumberingLevelReference?.Val?.Value ?? 0;
                        paragraph.ListItemInfo = new ListItemInfo(GetList(numbering.NumberingId.Val.Value, level), level);
                    }
                }

                ReadInlines(source, paragraph, null);
                return paragraph;
            }

            private DocumentList GetList(int numberingId, int level)
            {
                if (!lists.TryGetValue(numberingId, out var list))
                {
                    var numbering = mainPart.NumberingDefinitionsPart?.Numbering;
                    var instance = numbering?.Elements<W.NumberingInstance>().FirstOrDefault(n => n.NumberID?.Value == numberingId);
                    var abstractNum = numbering?.Elements<W.AbstractNum>().FirstOrDefault(a => a.AbstractNumberId?.Value == instance?.AbstractNumId?.Val?.Value);
                    var format = abstractNum?.Elements<W.Level>().FirstOrDefault(l => l.LevelIndex?.Value == level)?.NumberingFormat?.Val?.Value;
                    list = new DocumentList(format == null || format == W.NumberFormatValues.Bullet ? DefaultListStyles.Bulleted : DefaultListStyles.Numbered);
                    lists.Add(numberingId, list);
                }

                return list;
            }

            private void ReadInlines(OpenXmlElement container, Paragraph paragraph, string hyperlink)
            {
                foreach (var element in container.ChildElements)
                {
                    switch (element)
                    {
                        case W.Run run:
                            ReadRun(run, paragraph, hyperlink);
                            break;
                        case W.Hyperlink link:
                            var target = link.Id?.Value != null
                                ? mainPart.HyperlinkRelationships.FirstOrDefault(r => r.Id == link.Id.Value)?.Uri.ToString()
                                : "#" + link.Anchor?.Value;
                            ReadInlines(link, paragraph, target);
                            break;
                        case W.SdtRun sdt:
                            if (sdt.SdtContentRun != null) ReadInlines(sdt.SdtContentRun, paragraph, hyperlink);
                            break;
                        case W.InsertedRun _:
                        case W.SimpleField _:
                        case W.CustomXmlRun _:
                            ReadInlines(element, paragraph, hyperlink);
                            break;
                    }
                }
            }

            private void ReadRun(W.Run run, Paragraph paragraph, string hyperlink)
            {
                var format = new Span { FontSize = defaultFontSize, HyperlinkUri = hyperlink };
                var properties = run.RunProperties;
                if (properties != null)
                {
                    if (IsOn(properties.Bold)) format.FontStyle |= TextStyle.Bold;
                    if (IsOn(properties.Italic)) format.FontStyle |= TextStyle.Italic;
                    if (properties.Underline?.Val != null && properties.Underline.Val.Value != W.UnderlineValues.None) format.UnderlineType = UnderlineType.Single;
                    if (properties.FontSize?.Val?.Value != null) format.FontSize = Unit.PointToDip(double.Parse(properties.FontSize.Val.Value, CultureInfo.InvariantCulture) / 2);
                    if (properties.RunFonts?.Ascii?.Value != null) format.FontFamily = properties.RunFonts.Ascii.Value;
                    format.ForeColor = ReadColor(properties.Color?.Val?.Value, Color.Black);
                    if (properties.Shading?.Fill?.Value != null) format.HighlightColor = ReadColor(properties.Shading.Fill.Value, Color.Transparent);
                    if (properties.Highlight?.Val != null) format.HighlightColor = Color.FromName(properties.Highlight.Val.Value.ToString());
                    var vertical = properties.VerticalTextAlignment?.Val?.Value;
                    if (vertical == W.VerticalPositionValues.Subscript) format.BaselineAlignment = BaselineAlignment.Subscript;
                    if (vertical == W.VerticalPositionValues.Superscript) format.BaselineAlignment = BaselineAlignment.Superscript;
                }

                foreach (var element in run.ChildElements)
                {
                    switch (element)
                    {
                        case W.Text text:
                            paragraph.Inlines.Add(format.CopyFormatting(text.Text));
                            break;
                        case W.TabChar _:
                            paragraph.Inlines.Add(format.CopyFormatting("\t"));
                            break;
                        case W.Break brk:
                            paragraph.Inlines.Add(new Break(brk.Type?.Value == W.BreakValues.Page ? BreakType.PageBreak
                                : brk.Type?.Value == W.BreakValues.Column ? BreakType.ColumnBreak : BreakType.LineBreak));
                            break;
                        case W.Drawing drawing:
                            var image = ReadImage(drawing);
                            if (image != null) paragraph.Inlines.Add(image);
                            break;
                    }
                }
            }

            private ImageInline ReadImage(W.Drawing drawing)
            {
                var blip = drawing.Descendants<A.Blip>().FirstOrDefault();
                if (blip?.Embed?.Value == null || !(mainPart.GetPartById(blip.Embed.Value) is ImagePart part))
                {
                    return null;
                }

                byte[] data;
                using (var stream = part.GetStream())
                {
                    var buffer = new MemoryStream();
                    stream.CopyTo(buffer);
                    data = buffer.ToArray();
                }

                var extent = drawing.Descendants<DW.Extent>().FirstOrDefault();
                var extension = part.ContentType.Substring(part.ContentType.IndexOf('/') + 1);
                return new ImageInline(data, extension, (extent?.Cx?.Value ?? 0) / EmuPerDip, (extent?.Cy?.Value ?? 0) / EmuPerDip);
            }

            private static bool IsOn(W.OnOffType value) => value != null && (value.Val == null || value.Val.Value);

            private static Color ReadColor(string hex, Color fallback)
            {
                if (string.IsNullOrEmpty(hex) || hex == "auto" || hex.Length != 6)
                {
                    return fallback;
                }

                return int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var rgb) ? Color.FromArgb(255, Color.FromArgb(rgb)) : fallback;
            }
        }

        #endregion

        #region Export

        public byte[] Export(RadDocument document)
        {
            return ExportToArray(document);
        }

        public override void Export(RadDocument document, Stream output)
        {
            using (var buffer = new MemoryStream())
            {
                using (var package = WordprocessingDocument.Create(buffer, WordprocessingDocumentType.Document))
                {
                    var mainPart = package.AddMainDocumentPart();
                    var writer = new DocxWriter(mainPart);
                    var body = new W.Body();
                    foreach (var section in document.Sections)
                    {
                        // The blocks of all sections are written into one body, so section breaks
                        // do not survive export. Telerik's provider writes each section with its
                        // own properties.
                        writer.WriteBlocks(section.Blocks, body);
                    }

                    // Page size and margins come from the document defaults only, so a section's
                    // own page setup is ignored. Telerik's provider writes each section's own page
                    // setup.
                    var margin = document.SectionDefaultPageMargin;
                    body.Append(new W.SectionProperties(
                        new W.PageSize { Width = (UInt32Value)(uint)Unit.DipToTwip(document.DefaultPageLayoutSettings.Width), Height = (UInt32Value)(uint)Unit.DipToTwip(document.DefaultPageLayoutSettings.Height) },
                        new W.PageMargin
                        {
                            Top = (int)Unit.DipToTwip(margin.Top), Bottom = (int)Unit.DipToTwip(margin.Bottom),
                            Left = (UInt32Value)(uint)Unit.DipToTwip(margin.Left), Right = (UInt32Value)(uint)Unit.DipToTwip(margin.Right)
                        }));
                    mainPart.Document = new W.Document(body);
                    // A fixed set of Normal, List Paragraph and Heading1 to Heading6 styles is
                    // written, and the document's own styles are dropped. Telerik's provider
                    // exports the document's style repository.
                    writer.WriteStyles();
                    mainPart.Document.Save();
                }

                buffer.WriteTo(output);
            }
        }

        private sealed class DocxWriter
        {
            private readonly MainDocumentPart mainPart;
            private readonly Dictionary<DocumentList, int> lists = new Dictionary<DocumentList, int>();
            private uint drawingId;

            public DocxWriter(MainDocumentPart mainPart)
            {
                this.mainPart = mainPart;
            }

            public void WriteBlocks(IEnumerable<Block> blocks, OpenXmlElement container)
            {
                foreach (var block in blocks)
                {
                    container.Append(block is Paragraph paragraph ? (OpenXmlElement)WriteParagraph(paragraph) : WriteTable((Table)block));
                }
            }

            private W.Table WriteTable(Table table)
            {
                var columns = table.Rows.Select(r => r.Cells.Sum(c => c.ColumnSpan)).DefaultIfEmpty(0).Max();
                var result = new W.Table(new W.TableProperties(
                    new W.TableWidth { Type = W.TableWidthUnitValues.Auto, Width = "0" },
                    new W.TableBorders(
                        new W.TopBorder { Val = W.BorderValues.Single, Size = 4 }, new W.LeftBorder { Val = W.BorderValues.Single, Size = 4 },
                        new W.BottomBorder { Val = W.BorderValues.Single, Size = 4 }, new W.RightBorder { Val = W.BorderValues.Single, Size = 4 },
                        new W.InsideHorizontalBorder { Val = W.BorderValues.Single, Size = 4 }, new W.InsideVerticalBorder { Val = W.BorderValues.Single, Size = 4 }),
                    new W.TableLayout { Type = table.LayoutMode == TableLayoutMode.Fixed ? W.TableLayoutValues.Fixed : W.TableLayoutValues.Autofit }));
                var grid = new W.TableGrid();
                var firstRow = table.Rows.FirstOrDefault();
                for (var i = 0; i < columns; i++)
                {
                    var cell = firstRow != null && firstRow.Cells.Count == columns ? firstRow.Cells[i] : null;
                    var width = cell?.PreferredWidth != null && cell.PreferredWidth.Type == TableWidthUnitType.Fixed ? Unit.DipToTwip(cell.PreferredWidth.Value) : 2000;
                    grid.Append(new W.GridColumn { Width = ((int)width).ToString(CultureInfo.InvariantCulture) });
                }

                result.Append(grid);
                foreach (var row in table.Rows)
                {
                    var resultRow = new W.TableRow();
                    foreach (var cell in row.Cells)
                    {
                        var properties = new W.TableCellProperties();
                        var width = cell.PreferredWidth;
                        properties.Append(width == null || width.Type == TableWidthUnitType.Auto
                            ? new W.TableCellWidth { Type = W.TableWidthUnitValues.Auto, Width = "0" }
                            : width.Type == TableWidthUnitType.Percent
                                ? new W.TableCellWidth { Type = W.TableWidthUnitValues.Pct, Width = ((int)(width.Value * 50)).ToString(CultureInfo.InvariantCulture) }
                                : new W.TableCellWidth { Type = W.TableWidthUnitValues.Dxa, Width = ((int)Unit.DipToTwip(width.Value)).ToString(CultureInfo.InvariantCulture) });
                        if (cell.ColumnSpan > 1) properties.Append(new W.GridSpan { Val = cell.ColumnSpan });
                        if (cell.Background.A != 0) properties.Append(new W.Shading { Val = W.ShadingPatternValues.Clear, Fill = Hex(cell.Background) });
                        var resultCell = new W.TableCell(properties);
                        WriteBlocks(cell.Blocks, resultCell);
                        if (!resultCell.Elements<W.Paragraph>().Any() || resultCell.LastChild is W.Table)
                        {
                            resultCell.Append(new W.Paragraph());
                        }

                        resultRow.Append(resultCell);
                    }

                    result.Append(resultRow);
                }

                return result;
            }

            private W.Paragraph WriteParagraph(Paragraph paragraph)
            {
                var properties = new W.ParagraphProperties();
                if (paragraph.HeadingLevel > 0) properties.Append(new W.ParagraphStyleId { Val = "Heading" + paragraph.HeadingLevel });
                else if (paragraph.IsInList) properties.Append(new W.ParagraphStyleId { Val = "ListParagraph" });
                if (paragraph.IsInList && !paragraph.ListItemInfo.List.Style.IsNone)
                {
                    properties.Append(new W.NumberingProperties(new W.NumberingLevelReference { Val = paragraph.ListItemInfo.ListLevel }, new W.NumberingId { Val = GetNumberingId(paragraph.ListItemInfo.List) }));
                }

                if (paragraph.Background.A != 0) properties.Append(new W.Shading { Val = W.ShadingPatternValues.Clear, Fill = Hex(paragraph.Background) });
                properties.Append(new W.SpacingBetweenLines { Line = ((int)Math.Round(paragraph.LineSpacing * 240)).ToString(CultureInfo.InvariantCulture), LineRule = W.LineSpacingRuleValues.Auto });
                if (paragraph.LeftIndent != 0 || paragraph.RightIndent != 0)
                {
                    properties.Append(new W.Indentation { Left = ((int)Unit.DipToTwip(paragraph.LeftIndent)).ToString(CultureInfo.InvariantCulture), Right = ((int)Unit.DipToTwip(paragraph.RightIndent)).ToString(CultureInfo.InvariantCulture) });
                }

                if (paragraph.TextAlignment != RadTextAlignment.Left)
                {
                    properties.Append(new W.Justification { Val = paragraph.TextAlignment == RadTextAlignment.Center ? W.JustificationValues.Center : paragraph.TextAlignment == RadTextAlignment.Right ? W.JustificationValues.Right : W.JustificationValues.Both });
                }

                var result = new W.Paragraph(properties);
                foreach (var inline in paragraph.Inlines)
                {
                    switch (inline)
                    {
                        case Span span:
                            var run = new W.Run(WriteRunProperties(span), new W.Text(span.Text) { Space = SpaceProcessingModeValues.Preserve });
                            if (span.HyperlinkUri != null && Uri.TryCreate(span.HyperlinkUri, UriKind.Absolute, out var uri))
                            {
                                var relationship = mainPart.AddHyperlinkRelationship(uri, true);
                                result.Append(new W.Hyperlink(run) { Id = relationship.Id });
                            }
                            else
                            {
                                result.Append(run);
                            }

                            break;
                        case Break brk:
                            result.Append(new W.Run(new W.Break { Type = brk.BreakType == BreakType.PageBreak ? W.BreakValues.Page : brk.BreakType == BreakType.ColumnBreak ? W.BreakValues.Column : W.BreakValues.TextWrapping }));
                            break;
                        case ImageInline image:
                            result.Append(new W.Run(WriteImage(image)));
                            break;
                    }
                }

                return result;
            }

            private static W.RunProperties WriteRunProperties(Span span)
            {
                var properties = new W.RunProperties();
                if (!string.IsNullOrEmpty(span.FontFamily)) properties.Append(new W.RunFonts { Ascii = span.FontFamily, HighAnsi = span.FontFamily, ComplexScript = span.FontFamily });
                if (span.FontStyle.HasFlag(TextStyle.Bold)) properties.Append(new W.Bold());
                if (span.FontStyle.HasFlag(TextStyle.Italic)) properties.Append(new W.Italic());
                if (span.ForeColor.ToArgb() != Color.Black.ToArgb()) properties.Append(new W.Color { Val = Hex(span.ForeColor) });
                properties.Append(new W.FontSize { Val = ((int)Math.Round(Unit.DipToPoint(span.FontSize) * 2)).ToString(CultureInfo.InvariantCulture) });
                if (span.UnderlineType != UnderlineType.None) properties.Append(new W.Underline { Val = W.UnderlineValues.Single });
                if (span.HighlightColor.A != 0) properties.Append(new W.Shading { Val = W.ShadingPatternValues.Clear, Fill = Hex(span.HighlightColor) });
                if (span.BaselineAlignment != BaselineAlignment.Baseline) properties.Append(new W.VerticalTextAlignment { Val = span.BaselineAlignment == BaselineAlignment.Subscript ? W.VerticalPositionValues.Subscript : W.VerticalPositionValues.Superscript });
                return properties;
            }

            private W.Drawing WriteImage(ImageInline image)
            {
                var type = image.Extension == "jpg" || image.Extension == "jpeg" ? ImagePartType.Jpeg : image.Extension == "gif" ? ImagePartType.Gif : image.Extension == "bmp" ? ImagePartType.Bmp : ImagePartType.Png;
                var part = mainPart.AddImagePart(type);
                using (var stream = new MemoryStream(image.Data))
                {
                    part.FeedData(stream);
                }

                var id = ++drawingId;
                var cx = (long)(image.Width * EmuPerDip);
                var cy = (long)(image.Height * EmuPerDip);
                var name = "Picture " + id;
                return new W.Drawing(new DW.Inline(
                    new DW.Extent { Cx = cx, Cy = cy },
                    new DW.DocProperties { Id = id, Name = name },
                    new A.Graphic(new A.GraphicData(
                        new PIC.Picture(
                            new PIC.NonVisualPictureProperties(new PIC.NonVisualDrawingProperties { Id = id, Name = name }, new PIC.NonVisualPictureDrawingProperties()),
                            new PIC.BlipFill(new A.Blip { Embed = mainPart.GetIdOfPart(part) }, new A.Stretch(new A.FillRectangle())),
                            new PIC.ShapeProperties(new A.Transform2D(new A.Offset { X = 0, Y = 0 }, new A.Extents { Cx = cx, Cy = cy }), new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle })))
                    { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }))
                { DistanceFromTop = 0, DistanceFromBottom = 0, DistanceFromLeft = 0, DistanceFromRight = 0 });
            }

            private int GetNumberingId(DocumentList list)
            {
                if (!lists.TryGetValue(list, out var id))
                {
                    id = lists.Count + 1;
                    lists.Add(list, id);
                }

                return id;
            }

            public void WriteStyles()
            {
                var styles = new W.Styles(
                    new W.DocDefaults(new W.RunPropertiesDefault(new W.RunPropertiesBaseStyle(new W.FontSize { Val = "24" }))),
                    new W.Style(new W.StyleName { Val = "Normal" }, new W.PrimaryStyle()) { Type = W.StyleValues.Paragraph, StyleId = "Normal", Default = true },
                    new W.Style(new W.StyleName { Val = "List Paragraph" }, new W.BasedOn { Val = "Normal" }) { Type = W.StyleValues.Paragraph, StyleId = "ListParagraph" });
                for (var level = 1; level <= 6; level++)
                {
                    styles.Append(new W.Style(new W.StyleName { Val = "heading " + level }, new W.BasedOn { Val = "Normal" },
                        new W.StyleRunProperties(new W.Bold())) { Type = W.StyleValues.Paragraph, StyleId = "Heading" + level });
                }

                mainPart.AddNewPart<StyleDefinitionsPart>().Styles = styles;
                if (lists.Count == 0)
                {
                    return;
                }

                var numbering = new W.Numbering();
                foreach (var pair in lists)
                {
                    var abstractNum = new W.AbstractNum { AbstractNumberId = pair.Value };
                    for (var level = 0; level < pair.Key.Style.Levels.Count; level++)
                    {
                        var bullet = pair.Key.Style.Levels[level].NumberingFormat != ListNumberingFormat.Decimal;
                        abstractNum.Append(new W.Level(
                            new W.StartNumberingValue { Val = 1 },
                            new W.NumberingFormat { Val = bullet ? W.NumberFormatValues.Bullet : W.NumberFormatValues.Decimal },
                            new W.LevelText { Val = bullet ? "\u2022" : "%" + (level + 1) + "." },
                            new W.PreviousParagraphProperties(new W.Indentation { Left = (720 * (level + 1)).ToString(CultureInfo.InvariantCulture), Hanging = "360" }))
                        { LevelIndex = level });
                    }

                    numbering.Append(abstractNum);
                }

                foreach (var pair in lists)
                {
                    numbering.Append(new W.NumberingInstance(new W.AbstractNumId { Val = pair.Value }) { NumberID = pair.Value });
                }

                mainPart.AddNewPart<NumberingDefinitionsPart>().Numbering = numbering;
            }

            private static string Hex(Color color) => color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
        }

        #endregion
    }
}
