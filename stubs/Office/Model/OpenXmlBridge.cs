// Stands in for Word's WordprocessingML reading and writing (Range.WordOpenXML, Range.InsertXML, InsertFile,
// Documents.Open, Document.SaveAs), handed on to DocumentFormat.OpenXml: a span of the in-memory story becomes
// paragraphs (with style and list numbering: pStyle, numPr and a numbering part), runs (bold as w:b), tables (with
// their tblLook) and w:sdt content controls (with tag, alias, id, lock, type, list items, date format, check state,
// placeholder state and data binding) in a flat-OPC or .docx package with a styles part, and back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.CustomXmlDataProperties;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Office.Interop.Word;
using W = DocumentFormat.OpenXml.Wordprocessing;
using W14 = DocumentFormat.OpenXml.Office2010.Word;

namespace Microsoft.Office.Model
{
    internal static class OpenXmlBridge
    {
        // ---- writing ----

        internal static string ToFlatOpc(WordDocument document, int start, int end)
        {
            using (var stream = new MemoryStream())
            using (var package = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
            {
                var main = package.AddMainDocumentPart();
                main.Document = new W.Document(new W.Body(Blocks(document, start, end)));
                AddStyles(main);
                AddNumbering(main);
                // The package holds only the body, styles and numbering parts. Word's WordOpenXML
                // also carries settings, font table, theme and document property parts.
                return package.ToFlatOpcString();
            }
        }

        internal static void Save(WordDocument document, string fileName)
        {
            var extension = Path.GetExtension(fileName).ToLowerInvariant();
            var type = extension == ".dotx" ? WordprocessingDocumentType.Template : extension == ".dotm" ? WordprocessingDocumentType.MacroEnabledTemplate
                : extension == ".docm" ? WordprocessingDocumentType.MacroEnabledDocument : WordprocessingDocumentType.Document;
            // The file gets only the body, styles, numbering and custom XML parts. It has no
            // section properties, settings, theme or document properties, all of which a file
            // saved by Word holds.
            using (var package = WordprocessingDocument.Create(fileName, type))
            {
                var main = package.AddMainDocumentPart();
                main.Document = new W.Document(new W.Body(Blocks(document, 0, document.Length)));
                AddStyles(main);
                AddNumbering(main);
                foreach (var part in ((CustomXmlParts)document.CustomXMLParts).Items)
                {
                    var xmlPart = main.AddCustomXmlPart(CustomXmlPartType.CustomXml);
                    using (var writer = new StreamWriter(xmlPart.GetStream(FileMode.Create), new UTF8Encoding(false))) writer.Write(part.XML);
                    xmlPart.AddNewPart<CustomXmlPropertiesPart>().DataStoreItem = new DataStoreItem { ItemId = part.Id };
                }
            }
        }

        private static List<OpenXmlElement> Blocks(WordDocument document, int start, int end)
        {
            var story = document.Story;
            var blocks = new List<OpenXmlElement>();
            W.Paragraph paragraph = null;
            var i = start;
            while (i < end)
            {
                var table = document.TableList.FirstOrDefault(t => t.Start == i && t.End <= end);
                if (table != null)
                {
                    if (paragraph != null) blocks.Add(paragraph);
                    paragraph = null;
                    blocks.Add(TableXml(document, table, 1, table.RowCount));
                    i = table.End;
                    continue;
                }
                // A range from a cell past that cell's end (whole rows, or cells of rows) is written as a table of the rows it touches, as Word does.
                var host = WordTables.TableAt(document, i);
                var cell = host?.CellAt(i);
                if (cell != null && host.CellSpan(cell.RowIndex, cell.ColumnIndex).Item2 < end)
                {
                    var first = cell.RowIndex;
                    var last = first;
                    while (last < host.RowCount && host.RowSpan(last + 1).Item1 < end) last++;
                    if (paragraph != null) blocks.Add(paragraph);
                    paragraph = null;
                    blocks.Add(TableXml(document, host, first, last));
                    i = host.RowSpan(last).Item2;
                    continue;
                }
                var control = story[i] == WordDocument.OpenMark ? document.ControlList.FirstOrDefault(c => c.Start - 1 == i && c.End < end) : null;
                if (control != null && (document.TextOf(control.Start, control.End).Contains('\r') || document.TableList.Any(t => t.Start >= control.Start && t.End <= control.End)))
                {
                    if (paragraph != null) blocks.Add(paragraph);
                    paragraph = null;
                    blocks.Add(new W.SdtBlock(Properties(control), new W.SdtContentBlock(Blocks(document, control.Start, control.End))));
                    i = control.End + 1;
                    if (i < end && story[i] == '\r') i++;
                    continue;
                }
                if (story[i] == '\r')
                {
                    paragraph = paragraph ?? new W.Paragraph();
                    AddParagraphProperties(document, paragraph, i);
                    blocks.Add(paragraph);
                    paragraph = null;
                    i += i + 1 < end && story[i + 1] == '\a' ? 2 : 1;
                    continue;
                }
                paragraph = paragraph ?? new W.Paragraph();
                i = Inline(document, paragraph, i, end);
            }
            if (paragraph != null || blocks.Count == 0)
            {
                // A paragraph cut off before its mark keeps the mark's style and list, as Word writes it.
                paragraph = paragraph ?? new W.Paragraph();
                var mark = story.ToString().IndexOf('\r', Math.Min(end, story.Length - 1));
                if (mark >= 0) AddParagraphProperties(document, paragraph, mark);
                blocks.Add(paragraph);
            }
            return blocks;
        }

        /// <summary>The paragraph's style (pStyle) and list membership (numPr; the numId is the list's kind, see AddNumbering).</summary>
        private static void AddParagraphProperties(WordDocument document, W.Paragraph paragraph, int mark)
        {
            if (!document.ParagraphData.TryGetValue(mark, out var info) || info.Style == null && info.ListTemplate == null) return;
            var properties = new W.ParagraphProperties();
            if (info.Style != null) properties.AppendChild(new W.ParagraphStyleId { Val = StyleId(info.Style) });
            if (info.ListTemplate != null)
                properties.AppendChild(new W.NumberingProperties(new W.NumberingLevelReference { Val = info.ListLevel - 1 }, new W.NumberingId { Val = (int)info.ListTemplate.Type }));
            paragraph.PrependChild(properties);
        }

        /// <summary>
        /// A numbering part with one list per kind the body uses (numId and abstractNumId are the WdListType):
        /// bullets, simple numbering ("1.") or outline numbering ("1.1."), nine levels each.
        /// </summary>
        private static void AddNumbering(MainDocumentPart main)
        {
            var kinds = main.Document.Descendants<W.NumberingId>().Select(n => n.Val.Value).Distinct().OrderBy(n => n).ToList();
            if (kinds.Count == 0) return;
            var numbering = new W.Numbering();
            foreach (var kind in kinds)
            {
                var type = (WdListType)kind;
                var bullet = type == WdListType.wdListBullet;
                var abstractNum = new W.AbstractNum(new W.MultiLevelType { Val = type == WdListType.wdListOutlineNumbering ? W.MultiLevelValues.Multilevel : W.MultiLevelValues.HybridMultilevel }) { AbstractNumberId = kind };
                // Each list kind gets this one fixed set of nine levels. Word writes the
                // document's own list templates, with their formats, start values and indents.
                for (var level = 0; level < 9; level++)
                {
                    var text = bullet ? "\u2022" : type == WdListType.wdListOutlineNumbering ? string.Concat(Enumerable.Range(1, level + 1).Select(l => "%" + l + ".")) : "%" + (level + 1) + ".";
                    abstractNum.AppendChild(new W.Level(new W.StartNumberingValue { Val = 1 }, new W.NumberingFormat { Val = bullet ? W.NumberFormatValues.Bullet : W.NumberFormatValues.Decimal },
                        new W.LevelText { Val = text }, new W.LevelJustification { Val = W.LevelJustificationValues.Left },
                        new W.PreviousParagraphProperties(new W.Indentation { Left = (720 * (level + 1)).ToString(), Hanging = "360" })) { LevelIndex = level });
                }
                numbering.AppendChild(abstractNum);
            }
            foreach (var kind in kinds) numbering.AppendChild(new W.NumberingInstance(new W.AbstractNumId { Val = kind }) { NumberID = kind });
            main.AddNewPart<NumberingDefinitionsPart>().Numbering = numbering;
        }

        /// <summary>The kind of list a numId names: bullets when its first level is a bullet, outline when it is multilevel, else simple numbering.</summary>
        private static WdListType ListType(int numId, W.Numbering numbering)
        {
            var instance = numbering?.Elements<W.NumberingInstance>().FirstOrDefault(n => n.NumberID?.Value == numId);
            var abstractNum = instance == null ? null : numbering.Elements<W.AbstractNum>().FirstOrDefault(a => a.AbstractNumberId?.Value == instance.AbstractNumId?.Val?.Value);
            if (abstractNum == null) return Enum.IsDefined(typeof(WdListType), numId) ? (WdListType)numId : WdListType.wdListSimpleNumbering;
            var first = abstractNum.Elements<W.Level>().FirstOrDefault(l => (l.LevelIndex?.Value ?? 0) == 0);
            if (first?.NumberingFormat?.Val?.Value == W.NumberFormatValues.Bullet) return WdListType.wdListBullet;
            return abstractNum.MultiLevelType?.Val?.Value == W.MultiLevelValues.Multilevel ? WdListType.wdListOutlineNumbering : WdListType.wdListSimpleNumbering;
        }

        /// <summary>Appends the runs and inline controls from i up to the next paragraph end; returns where it stopped.</summary>
        private static int Inline(WordDocument document, OpenXmlCompositeElement parent, int i, int end)
        {
            var story = document.Story;
            while (i < end && story[i] != '\r')
            {
                if (story[i] == WordDocument.OpenMark)
                {
                    var control = document.ControlList.FirstOrDefault(c => c.Start - 1 == i && c.End < end);
                    if (control == null)
                    {
                        i++;
                        continue;
                    }
                    var content = new W.SdtContentRun();
                    Inline(document, content, control.Start, control.End);
                    parent.AppendChild(new W.SdtRun(Properties(control), content));
                    i = control.End + 1;
                    continue;
                }
                if (story[i] == WordDocument.CloseMark || story[i] == '\a')
                {
                    i++;
                    continue;
                }
                var j = i;
                var bold = WordFont.IsBold(document, i);
                while (j < end && "\r\a\t\v\f".IndexOf(story[j]) < 0 && story[j] != WordDocument.OpenMark && story[j] != WordDocument.CloseMark && WordFont.IsBold(document, j) == bold) j++;
                if (j > i)
                {
                    var run = parent.AppendChild(new W.Run(new W.Text(story.ToString(i, j - i)) { Space = SpaceProcessingModeValues.Preserve }));
                    // Bold is the only run formatting written. Word writes each run's full
                    // formatting, such as italics, font and size.
                    if (bold) run.PrependChild(new W.RunProperties(new W.Bold()));
                }
                else
                {
                    parent.AppendChild(new W.Run(story[j] == '\t' ? (OpenXmlElement)new W.TabChar() : new W.Break { Type = story[j] == '\f' ? W.BreakValues.Page : W.BreakValues.TextWrapping }));
                    j++;
                }
                i = j;
            }
            return i;
        }

        /// <summary>A style's id as Word writes it: "Heading 1" (or built-in style -2) is "Heading1".</summary>
        private static string StyleId(object style)
        {
            return style.ToString().Replace(" ", string.Empty);
        }

        /// <summary>The style's name back from its id: "Heading1" is "Heading 1", as Word shows it.</summary>
        private static string StyleName(string styleId, W.Styles styles)
        {
            var name = styles?.Elements<W.Style>().FirstOrDefault(s => s.StyleId == styleId)?.StyleName?.Val?.Value;
            if (name != null) return char.ToUpperInvariant(name[0]) + name.Substring(1);
            var heading = System.Text.RegularExpressions.Regex.Match(styleId, "^Heading([1-9])$");
            return heading.Success ? "Heading " + heading.Groups[1].Value : styleId;
        }

        /// <summary>A styles part with Normal, the nine headings (outline levels 0–8), List Paragraph and every other style the body names.</summary>
        private static void AddStyles(MainDocumentPart main)
        {
            var styles = new W.Styles(new W.Style(new W.StyleName { Val = "Normal" }, new W.PrimaryStyle()) { Type = W.StyleValues.Paragraph, StyleId = "Normal", Default = true });
            for (var level = 1; level <= 9; level++)
                styles.AppendChild(new W.Style(new W.StyleName { Val = "heading " + level }, new W.BasedOn { Val = "Normal" }, new W.NextParagraphStyle { Val = "Normal" }, new W.PrimaryStyle(),
                    new W.StyleParagraphProperties(new W.KeepNext(), new W.OutlineLevel { Val = level - 1 })) { Type = W.StyleValues.Paragraph, StyleId = "Heading" + level });
            styles.AppendChild(new W.Style(new W.StyleName { Val = "List Paragraph" }, new W.BasedOn { Val = "Normal" }, new W.PrimaryStyle(),
                new W.StyleParagraphProperties(new W.Indentation { Left = "720" }, new W.ContextualSpacing())) { Type = W.StyleValues.Paragraph, StyleId = "ListParagraph" });
            foreach (var id in main.Document.Descendants<W.ParagraphStyleId>().Select(p => p.Val.Value).Distinct().Where(id => styles.Elements<W.Style>().All(st => st.StyleId != id)).ToList())
                styles.AppendChild(new W.Style(new W.StyleName { Val = id }, new W.BasedOn { Val = "Normal" }) { Type = W.StyleValues.Paragraph, StyleId = id });
            main.AddNewPart<StyleDefinitionsPart>().Styles = styles;
        }

        private static W.Table TableXml(WordDocument document, WordTable table, int firstRow, int lastRow)
        {
            // Every table is written with single borders all round and inside. Word writes the
            // table's own style and borders.
            var xml = new W.Table(new W.TableProperties(new W.TableBorders(new W.TopBorder { Val = W.BorderValues.Single }, new W.BottomBorder { Val = W.BorderValues.Single },
                new W.LeftBorder { Val = W.BorderValues.Single }, new W.RightBorder { Val = W.BorderValues.Single }, new W.InsideHorizontalBorder { Val = W.BorderValues.Single }, new W.InsideVerticalBorder { Val = W.BorderValues.Single })));
            if (table.Look != null) xml.GetFirstChild<W.TableProperties>().AppendChild(table.Look.CloneNode(true));
            for (var row = firstRow; row <= lastRow; row++)
            {
                var rowXml = new W.TableRow();
                for (var column = 1; column <= table.ColumnCount; column++)
                {
                    var span = table.CellSpan(row, column);
                    rowXml.AppendChild(new W.TableCell(Blocks(document, span.Item1, span.Item2 - 1)));
                }
                xml.AppendChild(rowXml);
            }
            return xml;
        }

        private static W.SdtProperties Properties(WordContentControl control)
        {
            var properties = new W.SdtProperties();
            if (!string.IsNullOrEmpty(control.Title)) properties.AppendChild(new W.SdtAlias { Val = control.Title });
            if (!string.IsNullOrEmpty(control.Tag)) properties.AppendChild(new W.Tag { Val = control.Tag });
            properties.AppendChild(new W.SdtId { Val = int.Parse(control.ID) });
            if (control.LockContentControl || control.LockContents)
                properties.AppendChild(new W.Lock { Val = control.LockContentControl && control.LockContents ? W.LockingValues.SdtContentLocked : control.LockContents ? W.LockingValues.ContentLocked : W.LockingValues.SdtLocked });
            if (control.Showing) properties.AppendChild(new W.ShowingPlaceholder());
            if (control.Mapping.IsMapped)
                properties.AppendChild(new W.DataBinding { XPath = control.Mapping.XPath, PrefixMappings = control.Mapping.PrefixMappings, StoreItemId = control.Mapping.CustomXMLPart.Id });
            switch (control.Type)
            {
                case WdContentControlType.wdContentControlText:
                    properties.AppendChild(new W.SdtContentText { MultiLine = control.MultiLine });
                    break;
                case WdContentControlType.wdContentControlDropdownList:
                    properties.AppendChild(new W.SdtContentDropDownList(control.Entries.Items.Select(e => new W.ListItem { DisplayText = e.Text, Value = e.Value })));
                    break;
                case WdContentControlType.wdContentControlComboBox:
                    properties.AppendChild(new W.SdtContentComboBox(control.Entries.Items.Select(e => new W.ListItem { DisplayText = e.Text, Value = e.Value })));
                    break;
                case WdContentControlType.wdContentControlDate:
                    properties.AppendChild(new W.SdtContentDate(new W.DateFormat { Val = control.DateDisplayFormat }));
                    break;
                case WdContentControlType.wdContentControlPicture:
                    properties.AppendChild(new W.SdtContentPicture());
                    break;
                case WdContentControlType.wdContentControlCheckBox:
                    properties.AppendChild(new W14.SdtContentCheckBox(new W14.Checked { Val = control.Checked ? W14.OnOffValues.One : W14.OnOffValues.Zero }));
                    break;
                case WdContentControlType.wdContentControlGroup:
                    properties.AppendChild(new W.SdtContentGroup());
                    break;
                case WdContentControlType.wdContentControlBuildingBlockGallery:
                    // The gallery is always written as Quick Parts. Word writes the gallery of the
                    // control's building block type.
                    properties.AppendChild(new W.SdtContentDocPartList(new W.DocPartGallery { Val = "Quick Parts" }, new W.DocPartCategory { Val = control.BuildingBlockCategory ?? string.Empty }));
                    break;
            }
            return properties;
        }

        // ---- reading ----

        private sealed class Fragment
        {
            public readonly StringBuilder Text = new StringBuilder();
            public readonly List<Tuple<W.SdtProperties, int, int>> Controls = new List<Tuple<W.SdtProperties, int, int>>();
            public readonly List<Tuple<int, int, int, W.TableLook>> Tables = new List<Tuple<int, int, int, W.TableLook>>();
            public readonly Dictionary<int, string> Styles = new Dictionary<int, string>();
            public readonly List<Tuple<int, int>> Bold = new List<Tuple<int, int>>();
            public readonly Dictionary<int, Tuple<int, int>> Lists = new Dictionary<int, Tuple<int, int>>();
            public W.Numbering Numbering;
            public W.Styles StyleDefinitions;
        }

        internal static int InsertXml(WordDocument document, int start, int end, string xml)
        {
            W.Body body;
            W.Styles styles = null;
            W.Numbering numbering = null;
            if (xml.Contains("pkg:package"))
            {
                using (var package = WordprocessingDocument.FromFlatOpcString(xml))
                {
                    body = (W.Body)package.MainDocumentPart.Document.Body.CloneNode(true);
                    styles = (W.Styles)package.MainDocumentPart.StyleDefinitionsPart?.Styles?.CloneNode(true);
                    numbering = (W.Numbering)package.MainDocumentPart.NumberingDefinitionsPart?.Numbering?.CloneNode(true);
                }
            }
            else if (xml.Contains("<w:document")) body = new W.Document(xml).Body;
            else if (xml.Contains("<w:body")) body = new W.Body(xml);
            else body = new W.Body(TextOf(xml).Select(text => new W.Paragraph(new W.Run(new W.Text(text) { Space = SpaceProcessingModeValues.Preserve }))));
            return Insert(document, start, end, body, null, styles, numbering);
        }

        /// <summary>
        /// Other XML (an XHTML value, say) goes in as its text, its markup dropped as Word drops custom XML: a paragraph
        /// per innermost XHTML block (p, div, li, h1–h6), else one paragraph. Text that is not XML cannot be inserted.
        /// </summary>
        private static IEnumerable<string> TextOf(string xml)
        {
            System.Xml.Linq.XElement root;
            try
            {
                root = System.Xml.Linq.XElement.Parse(xml);
            }
            catch (System.Xml.XmlException)
            {
                throw new COMException("XML markup cannot be inserted in the specified location.");
            }
            var blocks = new[] { "p", "div", "li", "h1", "h2", "h3", "h4", "h5", "h6" };
            var paragraphs = root.DescendantsAndSelf().Where(e => blocks.Contains(e.Name.LocalName) && !e.Descendants().Any(d => blocks.Contains(d.Name.LocalName))).Select(e => e.Value).ToList();
            return paragraphs.Count > 0 ? paragraphs : new List<string> { root.Value };
        }

        internal static int InsertFile(WordDocument document, int start, int end, string fileName)
        {
            using (var package = WordprocessingDocument.Open(fileName, false))
                return Insert(document, start, end, package.MainDocumentPart.Document.Body, null, package.MainDocumentPart.StyleDefinitionsPart?.Styles, package.MainDocumentPart.NumberingDefinitionsPart?.Numbering);
        }

        internal static void Open(WordDocument document, string fileName)
        {
            using (var package = WordprocessingDocument.Open(fileName, false))
            {
                var parts = (CustomXmlParts)document.CustomXMLParts;
                foreach (var xmlPart in package.MainDocumentPart.CustomXmlParts)
                {
                    string text;
                    using (var reader = new StreamReader(xmlPart.GetStream())) text = reader.ReadToEnd();
                    var id = xmlPart.CustomXmlPropertiesPart?.DataStoreItem?.ItemId?.Value;
                    var part = new CustomXmlPart(parts, id ?? "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}");
                    part.LoadXML(text);
                    parts.Items.Add(part);
                }
                // Only the body, its styles and numbering, and the custom XML parts are read.
                // Headers, footers, section settings and the other parts Word opens are dropped.
                Insert(document, 0, 0, package.MainDocumentPart.Document.Body, parts, package.MainDocumentPart.StyleDefinitionsPart?.Styles, package.MainDocumentPart.NumberingDefinitionsPart?.Numbering);
            }
            document.Saved = true;
        }

        private static int Insert(WordDocument document, int start, int end, W.Body body, CustomXmlParts parts, W.Styles styles, W.Numbering numbering)
        {
            var fragment = new Fragment { StyleDefinitions = styles, Numbering = numbering };
            var blocks = body.ChildElements.Where(e => !(e is W.SectionProperties)).ToList();
            for (var b = 0; b < blocks.Count; b++) Block(blocks[b], fragment, b == blocks.Count - 1);
            var host = document.Innermost(start, end);
            if (host != null && host.Showing)
            {
                start = host.Start;
                end = host.End;
                host.Showing = false;
            }
            end = document.KeepLastMark(end);
            start = Math.Min(start, end);
            document.Check(start, end);
            var added = new List<WordContentControl>();
            document.Splice(start, end, fragment.Text.ToString(), at =>
            {
                foreach (var spec in fragment.Controls)
                {
                    var control = Control(document, spec.Item1, parts ?? (CustomXmlParts)document.CustomXMLParts);
                    control.Start = at + spec.Item2;
                    control.End = at + spec.Item3;
                    document.ControlList.Add(control);
                    added.Add(control);
                }
                foreach (var table in fragment.Tables)
                {
                    // Rows put right after a table with as many columns join it, as in Word.
                    var above = table.Item1 == 0 && fragment.Tables.All(t => t.Item2 <= table.Item2) ? document.TableList.FirstOrDefault(t => t.End == at && t.ColumnCount == table.Item3) : null;
                    if (above != null) above.End = at + table.Item2;
                    else document.TableList.Add(new WordTable(document, at + table.Item1, at + table.Item2, table.Item3) { Look = table.Item4 });
                }
                // A paragraph's properties go to its mark; the last paragraph (which has no mark of its own) keeps them
                // only where it makes up the whole paragraph it ends in.
                var whole = at == 0 || document.Story[at - 1] == '\r' || document.Story[at - 1] == '\a';
                bool Marks(int key) => at + key < document.Length && document.Story[at + key] == '\r' && (key < fragment.Text.Length || whole);
                foreach (var style in fragment.Styles.Where(s => Marks(s.Key))) document.Info(at + style.Key).Style = style.Value;
                foreach (var bold in fragment.Bold) new WordFont(new WordRange(document, at + bold.Item1, at + bold.Item2), null).Bold = -1;
                foreach (var list in fragment.Lists.Where(l => Marks(l.Key)))
                {
                    var info = document.Info(at + list.Key);
                    // A list read in takes the default template of one of three kinds. Word keeps
                    // the file's own numbering definition.
                    info.ListTemplate = document.DefaultList(ListType(list.Value.Item1, fragment.Numbering));
                    info.ListLevel = list.Value.Item2 + 1;
                }
            });
            foreach (var control in added.Where(c => c.Showing).ToList())
            {
                if (control.Start == control.End) document.Splice(control.Start, control.Start, control.PlaceholderString, null);
                else control.SetPlaceholderText(null, null, document.TextOf(control.Start, control.End));
            }
            added.ForEach(c => document.Raise(c, true));
            return fragment.Text.Length;
        }

        private static void Block(OpenXmlElement element, Fragment fragment, bool last)
        {
            var text = fragment.Text;
            switch (element)
            {
                case W.Paragraph paragraph:
                    Inline(paragraph, fragment);
                    var style = paragraph.ParagraphProperties?.ParagraphStyleId?.Val?.Value;
                    if (style != null) fragment.Styles[text.Length] = StyleName(style, fragment.StyleDefinitions);
                    var numberingProperties = paragraph.ParagraphProperties?.NumberingProperties;
                    var numId = numberingProperties?.NumberingId?.Val?.Value ?? 0;
                    if (numId > 0) fragment.Lists[text.Length] = Tuple.Create(numId, numberingProperties.NumberingLevelReference?.Val?.Value ?? 0);
                    if (last) return;
                    text.Append('\r');
                    return;
                case W.SdtBlock block:
                    var start = text.Append(WordDocument.OpenMark).Length;
                    var children = block.SdtContentBlock?.ChildElements.ToList() ?? new List<OpenXmlElement>();
                    for (var c = 0; c < children.Count; c++) Block(children[c], fragment, c == children.Count - 1);
                    fragment.Controls.Add(Tuple.Create(block.SdtProperties, start, text.Length));
                    text.Append(WordDocument.CloseMark);
                    if (!last) text.Append('\r');
                    return;
                case W.Table table:
                    var tableStart = text.Length;
                    var columns = 0;
                    foreach (var row in table.Elements<W.TableRow>())
                    {
                        // A cell-level control (w:sdt around a w:tc) holds its cell's content.
                        var cells = row.Elements().Where(e => e is W.TableCell || e is W.SdtCell).ToList();
                        // Merged cells (gridSpan, vMerge) are not read. Each cell counts as one
                        // column and the table takes its widest row's count, where Word keeps the
                        // merges.
                        columns = Math.Max(columns, cells.Count);
                        foreach (var cell in cells)
                        {
                            var control = cell as W.SdtCell;
                            var controlStart = control == null ? 0 : text.Append(WordDocument.OpenMark).Length;
                            var content = (control?.SdtContentCell?.GetFirstChild<W.TableCell>() ?? cell).ChildElements.Where(e => e is W.Paragraph || e is W.SdtBlock || e is W.Table).ToList();
                            for (var c = 0; c < content.Count; c++) Block(content[c], fragment, c == content.Count - 1);
                            if (control != null)
                            {
                                fragment.Controls.Add(Tuple.Create(control.SdtProperties, controlStart, text.Length));
                                text.Append(WordDocument.CloseMark);
                            }
                            text.Append(WordTable.EndMark);
                        }
                        text.Append(WordTable.EndMark);
                    }
                    fragment.Tables.Add(Tuple.Create(tableStart, text.Length, columns, (W.TableLook)table.GetFirstChild<W.TableProperties>()?.TableLook?.CloneNode(true)));
                    return;
                case W.SdtRun run:
                    Inline(element, fragment);
                    if (!last) text.Append('\r');
                    return;
            }
        }

        private static void Inline(OpenXmlElement parent, Fragment fragment)
        {
            var text = fragment.Text;
            foreach (var element in parent.ChildElements)
            {
                switch (element)
                {
                    case W.ParagraphProperties _:
                    case W.RunProperties _:
                        break;
                    case W.Text t:
                        text.Append(t.Text);
                        break;
                    case W.TabChar _:
                        text.Append('\t');
                        break;
                    case W.Break br:
                        // A column break is read as a line break. Word keeps it as a column break.
                        text.Append(br.Type != null && br.Type.Value == W.BreakValues.Page ? '\f' : '\v');
                        break;
                    case W.SdtRun sdt:
                        var start = text.Append(WordDocument.OpenMark).Length;
                        if (sdt.SdtContentRun != null) Inline(sdt.SdtContentRun, fragment);
                        fragment.Controls.Add(Tuple.Create(sdt.SdtProperties, start, text.Length));
                        text.Append(WordDocument.CloseMark);
                        break;
                    case W.SdtBlock block:
                        Block(block, fragment, true);
                        break;
                    case W.Run run:
                        var from = text.Length;
                        Inline(run, fragment);
                        var bold = run.RunProperties?.Bold;
                        // Of a run's formatting only bold is read. Word keeps italics, fonts,
                        // sizes and the rest.
                        if (bold != null && (bold.Val == null || bold.Val.Value) && text.Length > from) fragment.Bold.Add(Tuple.Create(from, text.Length));
                        break;
                    default:
                        if (element.HasChildren) Inline(element, fragment);
                        break;
                }
            }
        }

        private static WordContentControl Control(WordDocument document, W.SdtProperties properties, CustomXmlParts parts)
        {
            properties = properties ?? new W.SdtProperties();
            var type = properties.GetFirstChild<W.SdtContentText>() != null ? WdContentControlType.wdContentControlText
                : properties.GetFirstChild<W.SdtContentDropDownList>() != null ? WdContentControlType.wdContentControlDropdownList
                : properties.GetFirstChild<W.SdtContentComboBox>() != null ? WdContentControlType.wdContentControlComboBox
                : properties.GetFirstChild<W.SdtContentDate>() != null ? WdContentControlType.wdContentControlDate
                : properties.GetFirstChild<W.SdtContentPicture>() != null ? WdContentControlType.wdContentControlPicture
                : properties.GetFirstChild<W14.SdtContentCheckBox>() != null ? WdContentControlType.wdContentControlCheckBox
                : properties.GetFirstChild<W.SdtContentGroup>() != null ? WdContentControlType.wdContentControlGroup
                : properties.GetFirstChild<W.SdtContentDocPartList>() != null ? WdContentControlType.wdContentControlBuildingBlockGallery
                : WdContentControlType.wdContentControlRichText;
            var id = properties.GetFirstChild<W.SdtId>()?.Val?.Value.ToString();
            var control = new WordContentControl(document, type, id != null && document.ControlList.All(c => c.ID != id) ? id : document.NewControlId())
            {
                Tag = properties.GetFirstChild<W.Tag>()?.Val?.Value,
                Title = properties.GetFirstChild<W.SdtAlias>()?.Val?.Value,
                Showing = properties.GetFirstChild<W.ShowingPlaceholder>() != null
            };
            var locking = properties.GetFirstChild<W.Lock>()?.Val?.Value;
            control.LockContents = locking == W.LockingValues.ContentLocked || locking == W.LockingValues.SdtContentLocked;
            control.LockContentControl = locking == W.LockingValues.SdtLocked || locking == W.LockingValues.SdtContentLocked;
            control.MultiLine = properties.GetFirstChild<W.SdtContentText>()?.MultiLine?.Value ?? false;
            var items = properties.Descendants<W.ListItem>().ToList();
            items.ForEach(item => control.Entries.Items.Add(new WordListEntries.Entry(control.Entries) { Text = item.DisplayText?.Value, Value = item.Value?.Value ?? string.Empty }));
            var dateFormat = properties.GetFirstChild<W.SdtContentDate>()?.GetFirstChild<W.DateFormat>()?.Val?.Value;
            if (dateFormat != null) control.DateDisplayFormat = dateFormat;
            control.InitialiseChecked(properties.GetFirstChild<W14.SdtContentCheckBox>()?.GetFirstChild<W14.Checked>()?.Val?.Value == W14.OnOffValues.One);
            control.BuildingBlockCategory = properties.GetFirstChild<W.SdtContentDocPartList>()?.GetFirstChild<W.DocPartCategory>()?.Val?.Value;
            var binding = properties.GetFirstChild<W.DataBinding>();
            var part = binding == null ? null : parts.Items.FirstOrDefault(p => p.Id == binding.StoreItemId?.Value);
            if (part != null) control.Mapping.Bind(part, binding.XPath?.Value, binding.PrefixMappings?.Value);
            return control;
        }
    }
}
