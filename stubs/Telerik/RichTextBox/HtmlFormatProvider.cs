// Stands in for the HTML format provider of the Telerik WinForms RichTextBox
// (Telerik.WinControls.RichTextBox.FileFormats.Html.HtmlFormatProvider and the settings in
// Telerik.WinControls.RichTextBox.FormatProviders.Html). HTML is parsed with HtmlAgilityPack into the
// document model and written back as XHTML.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using HtmlAgilityPack;
using Telerik.WinControls.RichTextBox.FormatProviders;
using Telerik.WinControls.RichTextBox.FormatProviders.Html;
using Telerik.WinControls.RichTextBox.Lists;
using Telerik.WinControls.RichTextBox.Model;

namespace Telerik.WinControls.RichTextBox.FormatProviders.Html
{
    public enum StylesExportMode
    {
        Classes,
        Inline
    }

    public enum ImageExportMode
    {
        None,
        Base64,
        Embedded
    }

    public class HtmlExportSettings
    {
        public StylesExportMode StylesExportMode { get; set; } = StylesExportMode.Classes;

        public ImageExportMode ImageExportMode { get; set; } = ImageExportMode.Base64;
    }

    public class HtmlImportSettings
    {
        /// <summary>Font size in DIP given to text without a size of its own.</summary>
        public double DefaultFontSize { get; set; } = 16;

        public string DefaultFontFamily { get; set; } = "Verdana";
    }
}

namespace Telerik.WinControls.RichTextBox.FileFormats.Html
{
    public class HtmlFormatProvider : TextBasedFormatProviderBase
    {
        private static readonly HashSet<string> BlockTags = new HashSet<string> { "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "pre", "blockquote", "address", "center" };

        public HtmlImportSettings ImportSettings { get; set; } = new HtmlImportSettings();

        public HtmlExportSettings ExportSettings { get; set; } = new HtmlExportSettings();

        #region Import

        public override RadDocument Import(string input)
        {
            var html = new HtmlDocument();
            html.LoadHtml(input ?? string.Empty);
            var document = new RadDocument();
            var section = new Section();
            document.Sections.Add(section);
            var context = new ImportContext(section.Blocks.Add);
            var format = new Span { FontSize = ImportSettings.DefaultFontSize, FontFamily = ImportSettings.DefaultFontFamily };
            // The whole input is read (head, script and style skipped): text before or after a <body>, or a
            // second document put after the first, is shown too.
            ReadChildren(html.DocumentNode, context, format);
            context.Close();
            if (section.Blocks.Count == 0)
            {
                section.Blocks.Add(new Paragraph());
            }

            return document;
        }

        private sealed class ImportContext
        {
            private readonly Action<Block> addBlock;

            public ImportContext(Action<Block> addBlock)
            {
                this.addBlock = addBlock;
            }

            public Paragraph Current { get; private set; }

            public DocumentList List { get; set; }

            public int ListLevel { get; set; } = -1;

            public Paragraph StartParagraph()
            {
                Close();
                Current = new Paragraph();
                addBlock(Current);
                return Current;
            }

            public Paragraph EnsureParagraph() => Current ?? StartParagraph();

            public void AddBlock(Block block)
            {
                Close();
                addBlock(block);
            }

            public void Close() => Current = null;
        }

        private void ReadChildren(HtmlNode parent, ImportContext context, Span format)
        {
            foreach (var node in parent.ChildNodes)
            {
                ReadNode(node, context, format);
            }
        }

        private void ReadNode(HtmlNode node, ImportContext context, Span format)
        {
            var tag = node.Name.ToLowerInvariant();
            if (node.NodeType == HtmlNodeType.Text)
            {
                var text = System.Text.RegularExpressions.Regex.Replace(HtmlEntity.DeEntitize(node.InnerText), @"[\r\n\t ]+", " ");
                if (context.Current == null && string.IsNullOrWhiteSpace(text))
                {
                    return;
                }

                if (text.Length > 0)
                {
                    context.EnsureParagraph().Inlines.Add(format.CopyFormatting(text));
                }

                return;
            }

            if (node.NodeType != HtmlNodeType.Element || tag == "head" || tag == "script" || tag == "style" || tag == "title")
            {
                return;
            }

            var style = ParseStyle(node.GetAttributeValue("style", string.Empty));
            var inner = ApplyInlineFormat(tag, style, node, format);
            if (BlockTags.Contains(tag))
            {
                // An empty block (<p></p>, as the parser leaves a <p> that the next <p> closes) shows nothing, as in a browser.
                if (!node.HasChildNodes)
                {
                    return;
                }

                var paragraph = context.StartParagraph();
                ApplyParagraphFormat(paragraph, style, node);
                if (tag.Length == 2 && tag[0] == 'h' && char.IsDigit(tag[1]))
                {
                    paragraph.HeadingLevel = tag[1] - '0';
                    inner.FontStyle |= TextStyle.Bold;
                }

                ReadChildren(node, context, inner);
                context.Close();
                return;
            }

            switch (tag)
            {
                case "br":
                    context.EnsureParagraph().Inlines.Add(new Break(BreakType.LineBreak));
                    return;
                case "img":
                    var image = ReadImage(node, style);
                    if (image != null)
                    {
                        context.EnsureParagraph().Inlines.Add(image);
                    }

                    return;
                case "ul":
                case "ol":
                    var savedList = context.List;
                    context.List = new DocumentList(tag == "ol" ? DefaultListStyles.Numbered : DefaultListStyles.Bulleted);
                    context.ListLevel++;
                    context.Close();
                    ReadChildren(node, context, inner);
                    context.ListLevel--;
                    context.List = savedList;
                    context.Close();
                    return;
                case "li":
                    var item = context.StartParagraph();
                    ApplyParagraphFormat(item, style, node);
                    if (context.List != null)
                    {
                        item.ListItemInfo = new ListItemInfo(context.List, Math.Max(0, context.ListLevel));
                    }

                    ReadChildren(node, context, inner);
                    context.Close();
                    return;
                case "table":
                    context.AddBlock(ReadTable(node, inner));
                    return;
            }

            ReadChildren(node, context, inner);
        }

        private Table ReadTable(HtmlNode node, Span format)
        {
            var table = new Table();
            var rows = node.Descendants("tr").Where(tr => tr.Ancestors("table").First() == node);
            foreach (var tr in rows)
            {
                var row = new TableRow();
                table.Rows.Add(row);
                foreach (var td in tr.ChildNodes.Where(c => c.Name == "td" || c.Name == "th"))
                {
                    var cell = new TableCell { ColumnSpan = Math.Max(1, td.GetAttributeValue("colspan", 1)) };
                    row.Cells.Add(cell);
                    var style = ParseStyle(td.GetAttributeValue("style", string.Empty));
                    var width = style.TryGetValue("width", out var cssWidth) ? cssWidth : td.GetAttributeValue("width", null);
                    cell.PreferredWidth = ParseWidth(width);
                    if (style.TryGetValue("background-color", out var background))
                    {
                        cell.Background = ParseColor(background, Color.Transparent);
                    }

                    var cellContext = new ImportContext(cell.Blocks.Add);
                    var cellFormat = td.Name == "th" ? WithStyle(format, TextStyle.Bold) : format;
                    ReadChildren(td, cellContext, cellFormat);
                    cellContext.Close();
                    if (cell.Blocks.Count == 0)
                    {
                        cell.Blocks.Add(new Paragraph());
                    }
                }
            }

            return table;
        }

        private static Span WithStyle(Span format, TextStyle style)
        {
            var copy = format.CopyFormatting(string.Empty);
            copy.FontStyle |= style;
            return copy;
        }

        private static TableWidthUnit ParseWidth(string width)
        {
            if (string.IsNullOrWhiteSpace(width))
            {
                return null;
            }

            width = width.Trim().ToLowerInvariant();
            if (width.EndsWith("%") && float.TryParse(width.TrimEnd('%'), NumberStyles.Float, CultureInfo.InvariantCulture, out var percent))
            {
                return new TableWidthUnit(TableWidthUnitType.Percent, percent);
            }

            var length = ParseLength(width);
            return length.HasValue ? new TableWidthUnit((float)length.Value) : null;
        }

        private static ImageInline ReadImage(HtmlNode node, Dictionary<string, string> style)
        {
            var src = node.GetAttributeValue("src", string.Empty);
            var marker = src.IndexOf(";base64,", StringComparison.OrdinalIgnoreCase);
            if (!src.StartsWith("data:", StringComparison.OrdinalIgnoreCase) || marker < 0)
            {
                return null;
            }

            var data = Convert.FromBase64String(src.Substring(marker + 8));
            var mime = src.Substring(5, marker - 5);
            var extension = mime.Contains("/") ? mime.Substring(mime.IndexOf('/') + 1) : "png";
            double width = ParseLength(style.TryGetValue("width", out var w) ? w : node.GetAttributeValue("width", null)) ?? 0;
            double height = ParseLength(style.TryGetValue("height", out var h) ? h : node.GetAttributeValue("height", null)) ?? 0;
            if (width == 0 || height == 0)
            {
                try
                {
                    using (var image = Image.FromStream(new System.IO.MemoryStream(data)))
                    {
                        width = width == 0 ? image.Width : width;
                        height = height == 0 ? image.Height : height;
                    }
                }
                catch (ArgumentException)
                {
                }
            }

            return new ImageInline(data, extension, width, height);
        }

        private Span ApplyInlineFormat(string tag, Dictionary<string, string> style, HtmlNode node, Span format)
        {
            var result = format.CopyFormatting(string.Empty);
            switch (tag)
            {
                case "b": case "strong": case "th": result.FontStyle |= TextStyle.Bold; break;
                case "i": case "em": result.FontStyle |= TextStyle.Italic; break;
                case "u": case "ins": result.UnderlineType = UnderlineType.Single; break;
                case "sub": result.BaselineAlignment = BaselineAlignment.Subscript; break;
                case "sup": result.BaselineAlignment = BaselineAlignment.Superscript; break;
                case "a": result.HyperlinkUri = node.GetAttributeValue("href", null); break;
                case "font":
                    var face = node.GetAttributeValue("face", null);
                    if (!string.IsNullOrEmpty(face)) result.FontFamily = face.Split(',')[0].Trim('\'', '"', ' ');
                    var color = node.GetAttributeValue("color", null);
                    if (!string.IsNullOrEmpty(color)) result.ForeColor = ParseColor(color, result.ForeColor);
                    break;
            }

            if (tag == "a" || (format.HyperlinkUri != null))
            {
                result.HyperlinkUri = result.HyperlinkUri ?? format.HyperlinkUri;
            }

            foreach (var pair in style)
            {
                switch (pair.Key)
                {
                    case "font-weight":
                        result.FontStyle = pair.Value == "bold" || pair.Value == "bolder" || (int.TryParse(pair.Value, out var weight) && weight >= 600)
                            ? result.FontStyle | TextStyle.Bold : result.FontStyle & ~TextStyle.Bold;
                        break;
                    case "font-style":
                        result.FontStyle = pair.Value == "italic" || pair.Value == "oblique" ? result.FontStyle | TextStyle.Italic : result.FontStyle & ~TextStyle.Italic;
                        break;
                    case "text-decoration":
                    case "text-decoration-line":
                        result.UnderlineType = pair.Value.Contains("underline") ? UnderlineType.Single : UnderlineType.None;
                        break;
                    case "font-size":
                        var size = ParseLength(pair.Value);
                        if (size.HasValue) result.FontSize = size.Value;
                        break;
                    case "font-family":
                        result.FontFamily = pair.Value.Split(',')[0].Trim('\'', '"', ' ');
                        break;
                    case "color":
                        result.ForeColor = ParseColor(pair.Value, result.ForeColor);
                        break;
                    case "background-color":
                    case "background":
                        if (tag != "p" && tag != "div" && tag != "td" && tag != "table")
                        {
                            result.HighlightColor = ParseColor(pair.Value, result.HighlightColor);
                        }

                        break;
                }
            }

            return result;
        }

        private static void ApplyParagraphFormat(Paragraph paragraph, Dictionary<string, string> style, HtmlNode node)
        {
            var align = style.TryGetValue("text-align", out var cssAlign) ? cssAlign : node.GetAttributeValue("align", string.Empty).ToLowerInvariant();
            switch (align)
            {
                case "center": paragraph.TextAlignment = RadTextAlignment.Center; break;
                case "right": paragraph.TextAlignment = RadTextAlignment.Right; break;
                case "justify": paragraph.TextAlignment = RadTextAlignment.Justify; break;
            }

            if (style.TryGetValue("margin-left", out var left))
            {
                paragraph.LeftIndent = ParseLength(left) ?? 0;
            }

            if (style.TryGetValue("margin-right", out var right))
            {
                paragraph.RightIndent = ParseLength(right) ?? 0;
            }

            if (style.TryGetValue("line-height", out var lineHeight) && double.TryParse(lineHeight, NumberStyles.Float, CultureInfo.InvariantCulture, out var spacing))
            {
                paragraph.LineSpacing = spacing;
            }

            if (style.TryGetValue("background-color", out var background))
            {
                paragraph.Background = ParseColor(background, paragraph.Background);
            }
        }

        private static Dictionary<string, string> ParseStyle(string style)
        {
            var result = new Dictionary<string, string>();
            foreach (var declaration in HtmlEntity.DeEntitize(style).Split(';'))
            {
                var colon = declaration.IndexOf(':');
                if (colon > 0)
                {
                    result[declaration.Substring(0, colon).Trim().ToLowerInvariant()] = declaration.Substring(colon + 1).Trim().ToLowerInvariant();
                }
            }

            return result;
        }

        /// <summary>A CSS length in DIP (px, pt, em relative to 16px, in, cm).</summary>
        private static double? ParseLength(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            value = value.Trim().ToLowerInvariant();
            var number = new string(value.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            if (!double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out var amount))
            {
                return null;
            }

            var unit = value.Substring(number.Length).Trim();
            switch (unit)
            {
                case "pt": return Unit.PointToDip(amount);
                case "em": return amount * 16;
                case "in": return amount * 96;
                case "cm": return amount * 96 / 2.54;
                case "%": return null;
                default: return amount;
            }
        }

        private static Color ParseColor(string value, Color fallback)
        {
            try
            {
                value = value.Trim();
                if (value.StartsWith("rgb", StringComparison.OrdinalIgnoreCase))
                {
                    var parts = value.Substring(value.IndexOf('(') + 1).TrimEnd(')').Split(',').Select(p => int.Parse(p.Trim(), CultureInfo.InvariantCulture)).ToArray();
                    return Color.FromArgb(parts[0], parts[1], parts[2]);
                }

                if (value == "transparent")
                {
                    return Color.Transparent;
                }

                return ColorTranslator.FromHtml(value);
            }
            catch (Exception)
            {
                return fallback;
            }
        }

        #endregion

        #region Export

        public override string Export(RadDocument document)
        {
            var classes = new Dictionary<string, string>();
            var body = new StringBuilder();
            foreach (var section in document.Sections)
            {
                WriteBlocks(section.Blocks, body, classes);
            }

            var head = new StringBuilder("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /><title>Untitled</title>");
            if (classes.Count > 0)
            {
                head.Append("<style type=\"text/css\">");
                foreach (var pair in classes)
                {
                    head.Append('.').Append(pair.Value).Append(" { ").Append(pair.Key).Append(" } ");
                }

                head.Append("</style>");
            }

            return "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">"
                + "<html xmlns=\"http://www.w3.org/1999/xhtml\"><head>" + head + "</head><body>" + body + "</body></html>";
        }

        private string StyleAttribute(string css, Dictionary<string, string> classes)
        {
            if (css.Length == 0)
            {
                return string.Empty;
            }

            if (ExportSettings.StylesExportMode == StylesExportMode.Inline)
            {
                return " style=\"" + css + "\"";
            }

            if (!classes.TryGetValue(css, out var name))
            {
                name = "s_" + classes.Count.ToString(CultureInfo.InvariantCulture);
                classes.Add(css, name);
            }

            return " class=\"" + name + "\"";
        }

        private void WriteBlocks(IEnumerable<Block> blocks, StringBuilder html, Dictionary<string, string> classes)
        {
            var openLists = new Stack<string>();
            foreach (var block in blocks)
            {
                var paragraph = block as Paragraph;
                var level = paragraph != null && paragraph.IsInList ? paragraph.ListItemInfo.ListLevel : -1;
                while (openLists.Count > level + 1)
                {
                    html.Append("</").Append(openLists.Pop()).Append('>');
                }

                while (paragraph != null && openLists.Count < level + 1)
                {
                    var listTag = paragraph.ListItemInfo.List.Style.Levels[0].NumberingFormat == ListNumberingFormat.Decimal ? "ol" : "ul";
                    openLists.Push(listTag);
                    html.Append('<').Append(listTag).Append('>');
                }

                if (paragraph != null)
                {
                    WriteParagraph(paragraph, html, classes, level >= 0 ? "li" : paragraph.HeadingLevel > 0 ? "h" + paragraph.HeadingLevel : "p");
                }
                else
                {
                    WriteTable((Table)block, html, classes);
                }
            }

            while (openLists.Count > 0)
            {
                html.Append("</").Append(openLists.Pop()).Append('>');
            }
        }

        private void WriteParagraph(Paragraph paragraph, StringBuilder html, Dictionary<string, string> classes, string tag)
        {
            var css = new StringBuilder();
            if (paragraph.TextAlignment != RadTextAlignment.Left) css.Append("text-align: ").Append(paragraph.TextAlignment.ToString().ToLowerInvariant()).Append(';');
            if (paragraph.LeftIndent != 0) css.Append("margin-left: ").Append(Px(paragraph.LeftIndent)).Append(';');
            if (paragraph.RightIndent != 0) css.Append("margin-right: ").Append(Px(paragraph.RightIndent)).Append(';');
            if (paragraph.LineSpacing != 1) css.Append("line-height: ").Append(paragraph.LineSpacing.ToString(CultureInfo.InvariantCulture)).Append(';');
            if (paragraph.Background.A != 0) css.Append("background-color: ").Append(Css(paragraph.Background)).Append(';');
            html.Append('<').Append(tag).Append(StyleAttribute(css.ToString(), classes)).Append('>');
            foreach (var inline in paragraph.Inlines)
            {
                switch (inline)
                {
                    case Span span:
                        WriteSpan(span, html, classes);
                        break;
                    case Break _:
                        html.Append("<br />");
                        break;
                    case ImageInline image when ExportSettings.ImageExportMode != ImageExportMode.None:
                        html.Append("<img src=\"data:image/").Append(image.Extension).Append(";base64,").Append(Convert.ToBase64String(image.Data))
                            .Append("\" width=\"").Append(Math.Round(image.Width).ToString(CultureInfo.InvariantCulture))
                            .Append("\" height=\"").Append(Math.Round(image.Height).ToString(CultureInfo.InvariantCulture)).Append("\" alt=\"\" />");
                        break;
                }
            }

            if (paragraph.Inlines.Count == 0)
            {
                html.Append("&nbsp;");
            }

            html.Append("</").Append(tag).Append('>');
        }

        private void WriteSpan(Span span, StringBuilder html, Dictionary<string, string> classes)
        {
            var css = new StringBuilder();
            css.Append("font-family: '").Append(span.FontFamily).Append("';");
            css.Append("font-size: ").Append(Math.Round(Unit.DipToPoint(span.FontSize), 1).ToString(CultureInfo.InvariantCulture)).Append("pt;");
            if (span.FontStyle.HasFlag(TextStyle.Bold)) css.Append("font-weight: bold;");
            if (span.FontStyle.HasFlag(TextStyle.Italic)) css.Append("font-style: italic;");
            if (span.UnderlineType != UnderlineType.None) css.Append("text-decoration: underline;");
            if (span.ForeColor.ToArgb() != Color.Black.ToArgb()) css.Append("color: ").Append(Css(span.ForeColor)).Append(';');
            if (span.HighlightColor.A != 0) css.Append("background-color: ").Append(Css(span.HighlightColor)).Append(';');
            if (span.BaselineAlignment != BaselineAlignment.Baseline) css.Append("vertical-align: ").Append(span.BaselineAlignment == BaselineAlignment.Subscript ? "sub" : "super").Append(';');
            if (span.HyperlinkUri != null)
            {
                html.Append("<a href=\"").Append(WebUtility.HtmlEncode(span.HyperlinkUri)).Append("\">");
            }

            html.Append("<span").Append(StyleAttribute(css.ToString(), classes)).Append('>').Append(WebUtility.HtmlEncode(span.Text)).Append("</span>");
            if (span.HyperlinkUri != null)
            {
                html.Append("</a>");
            }
        }

        private void WriteTable(Table table, StringBuilder html, Dictionary<string, string> classes)
        {
            html.Append("<table").Append(StyleAttribute(table.LayoutMode == TableLayoutMode.Fixed ? "table-layout: fixed;border-collapse: collapse;" : "border-collapse: collapse;", classes)).Append('>');
            foreach (var row in table.Rows)
            {
                html.Append("<tr>");
                foreach (var cell in row.Cells)
                {
                    var css = new StringBuilder("border: 1px solid black;");
                    if (cell.PreferredWidth != null && cell.PreferredWidth.Type != TableWidthUnitType.Auto)
                    {
                        css.Append("width: ").Append(cell.PreferredWidth.Type == TableWidthUnitType.Percent
                            ? cell.PreferredWidth.Value.ToString(CultureInfo.InvariantCulture) + "%" : Px(cell.PreferredWidth.Value)).Append(';');
                    }

                    if (cell.Background.A != 0) css.Append("background-color: ").Append(Css(cell.Background)).Append(';');
                    html.Append("<td").Append(cell.ColumnSpan > 1 ? " colspan=\"" + cell.ColumnSpan + "\"" : string.Empty).Append(StyleAttribute(css.ToString(), classes)).Append('>');
                    WriteBlocks(cell.Blocks, html, classes);
                    html.Append("</td>");
                }

                html.Append("</tr>");
            }

            html.Append("</table>");
        }

        private static string Px(double value) => Math.Round(value, 2).ToString(CultureInfo.InvariantCulture) + "px";

        private static string Css(Color color) => "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");

        #endregion
    }
}
