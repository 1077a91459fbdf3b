// Stands in for Word's Range, Selection, Paragraphs/Paragraph and ListFormat: a live [Start, End) span over an
// in-memory document's story that moves with the edits made before it. Text, InsertBefore/After, Delete,
// collapsing, moving by units and the Information queries work on the story; WordOpenXML and InsertXML hand on
// to DocumentFormat.OpenXml (OpenXmlBridge).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;
using Range = Microsoft.Office.Interop.Word.Range;

namespace Microsoft.Office.Model
{
    public class WordRange : Range
    {
        internal WordRange(WordDocument document, int start, int end)
        {
            Doc = document;
            StartValue = start;
            EndValue = end;
            document.Track(this);
        }

        internal WordDocument Doc { get; private set; }
        internal int StartValue { get; private set; }
        internal int EndValue { get; private set; }

        internal virtual void MoveTo(int start, int end)
        {
            StartValue = Math.Max(0, Math.Min(start, Doc.Length));
            EndValue = Math.Max(StartValue, Math.Min(end, Doc.Length));
        }

        internal void Rebind(WordDocument document, int start, int end)
        {
            Doc = document;
            document.Track(this);
            MoveTo(start, end);
        }

        public int Start { get => StartValue; set => MoveTo(value, Math.Max(value, EndValue)); }
        public int End { get => EndValue; set => MoveTo(Math.Min(StartValue, value), value); }

        /// <summary>A collapsed range's text is null through interop, as Word gives it.</summary>
        public string Text
        {
            get => StartValue == EndValue ? null : Doc.TextOf(StartValue, EndValue);
            set
            {
                var start = StartValue;
                var control = Doc.ControlList.FirstOrDefault(c => c.Start == StartValue && c.End == EndValue && c.ShowingPlaceholderText);
                Doc.Replace(StartValue, EndValue, value);
                var length = (value ?? string.Empty).Length;
                if (control != null && control.Start == start && length > 0) MoveTo(control.Start, control.End);
                else MoveTo(start, start + length);
            }
        }

        public Application Application => Doc.WordApplication;
        public Document Document => Doc;
        public Range Duplicate => new WordRange(Doc, StartValue, EndValue);
        public dynamic Parent => Doc;
        /// <summary>
        /// Always the main text story in this stub; Word reports the story the range is in, such as
        /// a header, footnote or comment.
        /// </summary>
        public WdStoryType StoryType => WdStoryType.wdMainTextStory;
        public ContentControls ContentControls => new WordContentControls(Doc, StartValue, EndValue);
        public ContentControl ParentContentControl => Doc.Innermost(StartValue, EndValue);
        public Paragraphs Paragraphs => new WordParagraphs(Doc, StartValue, EndValue);
        public Tables Tables => new WordTables(Doc, StartValue, EndValue);
        public Cells Cells => WordTables.CellsOf(Doc, StartValue, EndValue);
        public Rows Rows
        {
            get
            {
                var table = WordTables.TableAt(Doc, StartValue) ?? throw new COMException("The range is not in a table.");
                return new WordRows(table, table.RowAt(StartValue), table.RowAt(Math.Max(StartValue, Math.Min(EndValue, table.End) - 1)));
            }
        }
        public Columns Columns => WordTables.TableAt(Doc, StartValue)?.Columns ?? throw new COMException("The range is not in a table.");
        public ListFormat ListFormat => new WordListFormat(this);
        /// <summary>
        /// These collections are always empty in this stub, while Word lists the inline and
        /// floating shapes in the range.
        /// </summary>
        public InlineShapes InlineShapes => new NoShapes();
        public ShapeRange ShapeRange => new NoShapes();
        public Hyperlinks Hyperlinks => new WordHyperlinks(Doc, StartValue, EndValue);

        /// <summary>The font of the range; setting one of its members formats the range from there on.</summary>
        public Font Font
        {
            get => new WordFont(new WordRange(Doc, StartValue, EndValue), null);
            set => Doc.Fonts.Add(new WordFont(new WordRange(Doc, StartValue, EndValue), value));
        }
        /// <summary>
        /// The setter ignores the given format in this stub; Word applies it to the range's
        /// paragraphs.
        /// </summary>
        public ParagraphFormat ParagraphFormat { get => new WordParagraphFormat(this); set { } }
        public string WordOpenXML => OpenXmlBridge.ToFlatOpc(Doc, StartValue, EndValue);

        public dynamic get_Style() => new WordStyle(Doc.ParagraphData.TryGetValue(ParagraphMarkAt(StartValue), out var info) && info.Style != null ? (string)info.Style : "Normal");

        /// <summary>Takes a Style, a style name or one of Word's built-in style numbers (-1 Normal, -2 … -10 Heading 1 … 9).</summary>
        public void set_Style([Optional] ref object Style)
        {
            var style = Style is Microsoft.Office.Interop.Word.Style s ? s.NameLocal
                : Style is int builtIn || Style is Enum ? WordStyle.BuiltInName(Convert.ToInt32(Style)) : Style?.ToString();
            foreach (WordParagraph paragraph in Paragraphs) Doc.Info(paragraph.Mark).Style = style;
        }

        internal int ParagraphMarkAt(int position)
        {
            var mark = Doc.Story.ToString().IndexOf('\r', Math.Min(position, Doc.Length - 1));
            return mark < 0 ? Doc.Length - 1 : mark;
        }

        public dynamic get_Information(WdInformation Type)
        {
            var table = WordTables.TableAt(Doc, StartValue);
            switch (Type)
            {
                case WdInformation.wdWithInTable: return table != null;
                case WdInformation.wdStartOfRangeRowNumber: return table?.CellAt(StartValue)?.RowIndex ?? -1;
                case WdInformation.wdEndOfRangeRowNumber: return table?.CellAt(Math.Max(StartValue, EndValue - 1))?.RowIndex ?? -1;
                case WdInformation.wdStartOfRangeColumnNumber: return table?.CellAt(StartValue)?.ColumnIndex ?? -1;
                case WdInformation.wdEndOfRangeColumnNumber: return table?.CellAt(Math.Max(StartValue, EndValue - 1))?.ColumnIndex ?? -1;
                case WdInformation.wdMaximumNumberOfRows: return table?.RowCount ?? -1;
                case WdInformation.wdMaximumNumberOfColumns: return table?.ColumnCount ?? -1;
                // Pages here end only at form-feed characters; Word numbers pages by its layout.
                case WdInformation.wdActiveEndPageNumber:
                case WdInformation.wdActiveEndAdjustedPageNumber:
                    return Doc.TextOf(0, EndValue).Count(c => c == '\f') + 1;
                case WdInformation.wdNumberOfPagesInDocument: return Doc.Story.ToString().Count(c => c == '\f') + 1;
                // Always section 1 in this stub; Word counts the document's sections.
                case WdInformation.wdActiveEndSectionNumber: return 1;
                default: throw new NotSupportedException("Information " + Type + " is not computed by the in-memory document.");
            }
        }

        public bool InsideTable() => WordTables.TableAt(Doc, StartValue) != null;

        public bool InRange(Range Range) => Range is WordRange other && other.Doc == Doc && other.StartValue <= StartValue && EndValue <= other.EndValue;

        public void SetRange(int Start, int End) => MoveTo(Start, End);

        public void Collapse([Optional] ref object Direction)
        {
            var toEnd = Direction is WdCollapseDirection direction && direction == WdCollapseDirection.wdCollapseEnd || Direction is int i && i == 0;
            MoveTo(toEnd ? EndValue : StartValue, toEnd ? EndValue : StartValue);
        }

        public void InsertAfter(string Text)
        {
            var start = StartValue;
            var end = EndValue;
            Doc.Replace(end, end, Text);
            MoveTo(start, end + Text.Length);
        }

        public void InsertBefore(string Text)
        {
            var end = EndValue;
            Doc.Replace(StartValue, StartValue, Text);
            MoveTo(StartValue, end + Text.Length);
        }

        public void InsertParagraph() => Text = "\r";

        public void InsertParagraphAfter() => InsertAfter("\r");

        /// <summary>
        /// Unit and Count are ignored in this stub: a collapsed range deletes one character and any
        /// other range deletes its text. Word deletes Count of the given units.
        /// </summary>
        public int Delete([Optional] ref object Unit, [Optional] ref object Count)
        {
            var start = StartValue;
            var end = EndValue;
            if (start == end)
            {
                if (end >= Doc.Length - 1) return 0;
                end++;
            }
            var length = Doc.Length;
            Doc.Replace(start, end, string.Empty);
            MoveTo(start, start);
            return length - Doc.Length;
        }

        public void Select()
        {
            var selection = (WordSelection)Doc.WordApplication.Selection;
            selection.MoveTo(Doc, StartValue, EndValue);
        }

        public void InsertXML(string XML, [Optional] ref object Transform)
        {
            var start = StartValue;
            var length = OpenXmlBridge.InsertXml(Doc, StartValue, EndValue, XML);
            MoveTo(start, start + length);
        }

        public void InsertFile(string FileName, [Optional] ref object Range, [Optional] ref object ConfirmConversions, [Optional] ref object Link, [Optional] ref object Attachment)
        {
            var start = StartValue;
            var length = OpenXmlBridge.InsertFile(Doc, StartValue, EndValue, FileName);
            MoveTo(start, start + length);
        }

        public Range Next([Optional] ref object Unit, [Optional] ref object Count) => Step(Unit, Count, 1);

        public Range Previous([Optional] ref object Unit, [Optional] ref object Count) => Step(Unit, Count, -1);

        private Range Step(object unit, object count, int direction)
        {
            var units = unit is WdUnits u ? u : unit is int n ? (WdUnits)n : WdUnits.wdCharacter;
            var times = count is int c ? c : 1;
            var paragraphs = WordParagraphs.Spans(Doc, 0, Doc.Length);
            if (units == WdUnits.wdParagraph)
            {
                var at = direction > 0 ? Math.Max(StartValue, EndValue - 1) : StartValue;
                var index = paragraphs.FindIndex(p => p.Item1 <= at && at < p.Item2) + direction * times;
                if (index < 0 || index >= paragraphs.Count) return null;
                return new WordRange(Doc, paragraphs[index].Item1, paragraphs[index].Item2);
            }
            if (units == WdUnits.wdCharacter)
            {
                var position = direction > 0 ? EndValue + times - 1 : StartValue - times;
                if (position < 0 || position >= Doc.Length) return null;
                return new WordRange(Doc, position, position + 1);
            }
            throw new NotSupportedException("Moving by " + units + " is not done by the in-memory document.");
        }

        public Range GoToNext(WdGoToItem What) => GoTo(What, 1);

        public Range GoToPrevious(WdGoToItem What) => GoTo(What, -1);

        private Range GoTo(WdGoToItem what, int direction)
        {
            if (what == WdGoToItem.wdGoToHeading)
            {
                var headings = WordParagraphs.Spans(Doc, 0, Doc.Length).Where(p => IsHeading(new WordRange(Doc, p.Item1, p.Item1).get_Style())).ToList();
                var heading = direction > 0 ? headings.FirstOrDefault(p => p.Item1 > StartValue) : headings.LastOrDefault(p => p.Item1 < StartValue);
                return heading == null ? this : new WordRange(Doc, heading.Item1, heading.Item1);
            }
            if (what == WdGoToItem.wdGoToLine)
            {
                // The model lays out no lines: a line is a paragraph.
                object unit = WdUnits.wdParagraph, count = 1;
                var paragraph = direction > 0 ? Next(ref unit, ref count) : Previous(ref unit, ref count);
                return paragraph == null ? this : new WordRange(Doc, paragraph.Start, paragraph.Start);
            }
            if (what != WdGoToItem.wdGoToTable) throw new NotSupportedException("GoTo " + what + " is not done by the in-memory document.");
            var tables = Doc.TableList.OrderBy(t => t.Start).ToList();
            var table = direction > 0 ? tables.FirstOrDefault(t => t.Start > StartValue) : tables.LastOrDefault(t => t.Start < StartValue);
            return table == null ? this : new WordRange(Doc, table.Start, table.Start);
        }

        /// <summary>A heading style: "Heading 1" … "Heading 9" by name, or Word's built-in heading style numbers (-2 … -10).</summary>
        private static bool IsHeading(object style) => ((Microsoft.Office.Interop.Word.Style)style).NameLocal.StartsWith("Heading", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Returns the range itself in this stub; Word returns an area that the given editor may
        /// change.
        /// </summary>
        public Range GoToEditableRange([Optional] ref object EditorID) => this;

        public int ComputeStatistics(WdStatistic Statistic)
        {
            var text = Doc.TextOf(StartValue, EndValue);
            switch (Statistic)
            {
                case WdStatistic.wdStatisticCharacters: return text.Count(c => !char.IsWhiteSpace(c) && c != '\a');
                case WdStatistic.wdStatisticWords: return text.Split(new[] { ' ', '\r', '\t', '\a', '\v', '\f' }, StringSplitOptions.RemoveEmptyEntries).Length;
                case WdStatistic.wdStatisticParagraphs: return Paragraphs.Count;
                case WdStatistic.wdStatisticPages: return text.Count(c => c == '\f') + 1;
                default: throw new NotSupportedException("Statistic " + Statistic + " is not computed by the in-memory document.");
            }
        }

        /// <summary>
        /// Does nothing in this stub; Word formats the range automatically.
        /// </summary>
        public void AutoFormat()
        {
        }

        public sealed class NoShapes : InlineShapes, ShapeRange
        {
            public int Count => 0;
            public InlineShape this[int Index] => throw new COMException("The requested member of the collection does not exist.");
            public IEnumerator GetEnumerator() => Enumerable.Empty<object>().GetEnumerator();
        }
    }

    /// <summary>A paragraph style, by its name.</summary>
    public sealed class WordStyle : Microsoft.Office.Interop.Word.Style
    {
        public WordStyle(string name)
        {
            NameLocal = name;
        }

        internal static string BuiltInName(int builtIn)
        {
            if (builtIn == -1) return "Normal";
            if (builtIn <= -2 && builtIn >= -10) return "Heading " + (-builtIn - 1);
            throw new NotSupportedException("Built-in style " + builtIn + " is not known to the in-memory document.");
        }

        public string NameLocal { get; set; }
        /// <summary>
        /// Null for every style in this stub; Word gives the list template linked to the style.
        /// </summary>
        public ListTemplate ListTemplate => null;
        public override string ToString() => NameLocal;
    }

    /// <summary>Word's selection: a range of the active document that raises WindowSelectionChange and the content-control enter/exit events.</summary>
    public sealed class WordSelection : WordRange, Selection
    {
        private readonly WordApplication _application;

        internal WordSelection(WordApplication application) : base(new WordDocument(application, "Selection"), 0, 0)
        {
            _application = application;
        }

        internal void MoveTo(WordDocument document, int start, int end)
        {
            var left = document == Doc ? Doc.Innermost(StartValue, EndValue) : null;
            if (document != Doc) Rebind(document, start, end);
            else base.MoveTo(start, end);
            Doc.RaiseEnterExit(left, Doc.Innermost(StartValue, EndValue));
            _application.SelectionChanged();
        }

        public Range Range => new WordRange(Doc, StartValue, EndValue);

        public new void SetRange(int Start, int End) => MoveTo(Doc, Start, End);

        public void InsertNewPage() => TypeText("\f");

        public new void InsertParagraph() => Text = "\r";

        public void TypeParagraph() => TypeText("\r");

        public void TypeBackspace()
        {
            if (StartValue == EndValue && StartValue > 0) base.MoveTo(StartValue - 1, StartValue);
            Doc.Replace(StartValue, EndValue, string.Empty);
            base.MoveTo(StartValue, StartValue);
        }

        private void TypeText(string text)
        {
            var start = StartValue;
            Doc.Replace(StartValue, EndValue, text);
            MoveTo(Doc, start + text.Length, start + text.Length);
        }

        /// <summary>Puts the selected text, its controls and formatting on the application's clipboard (as flat OPC, which Paste inserts).</summary>
        public void Copy() => _application.Clipboard = OpenXmlBridge.ToFlatOpc(Doc, StartValue, EndValue);

        public void Paste()
        {
            var clipboard = _application.Clipboard;
            if (clipboard == null) return;
            var start = StartValue;
            var length = OpenXmlBridge.InsertXml(Doc, StartValue, EndValue, clipboard);
            MoveTo(Doc, start + length, start + length);
        }

        public Range GoTo([Optional] ref object What, [Optional] ref object Which, [Optional] ref object Count, [Optional] ref object Name)
        {
            var backwards = Which != null && Which != System.Type.Missing && Convert.ToInt32(Which) == (int)WdGoToDirection.wdGoToPrevious;
            var range = What is WdGoToItem item ? (backwards ? GoToPrevious(item) : GoToNext(item)) : this;
            MoveTo(Doc, range.Start, range.Start);
            return Range;
        }

        /// <summary>
        /// A line ends at its paragraph mark in this stub; Word moves to the end of the laid-out
        /// line.
        /// </summary>
        public int EndKey([Optional] ref object Unit, [Optional] ref object Extend)
        {
            var units = Unit is WdUnits u ? u : WdUnits.wdLine;
            var end = units == WdUnits.wdStory ? Doc.Length - 1 : ParagraphMarkAt(EndValue);
            var moved = end - EndValue;
            MoveTo(Doc, Extend is int e && e == 1 ? StartValue : end, end);
            return moved;
        }

        public void ClearFormatting()
        {
            foreach (WordParagraph paragraph in Paragraphs) Doc.ParagraphData.Remove(paragraph.Mark);
        }
    }

    public sealed class WordParagraphs : Paragraphs
    {
        private readonly WordDocument _document;
        private readonly List<Tuple<int, int>> _spans;

        public WordParagraphs(WordDocument document, int start, int end)
        {
            _document = document;
            _spans = Spans(document, start, end);
        }

        /// <summary>The [start, end) of each paragraph (its mark included) that [start, end) touches.</summary>
        internal static List<Tuple<int, int>> Spans(WordDocument document, int start, int end)
        {
            var text = document.Story.ToString();
            var spans = new List<Tuple<int, int>>();
            var from = 0;
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] != '\r') continue;
                var to = i + 1 < text.Length && text[i + 1] == '\a' ? i + 2 : i + 1;
                if (start == end ? from <= start && (start < to || to == text.Length) : from < end && to > start) spans.Add(Tuple.Create(from, to));
                from = to;
                i = to - 1;
            }
            return spans;
        }

        public int Count => _spans.Count;
        public Paragraph this[int Index] => Index < 1 || Index > _spans.Count ? throw new COMException("The requested member of the collection does not exist.") : new WordParagraph(_document, _spans[Index - 1]);
        public Paragraph First => this[1];
        public Paragraph Last => this[_spans.Count];

        public Paragraph Add([Optional] ref object Range)
        {
            var at = Range is WordRange range ? range.End : _spans.Last().Item2 - 1;
            _document.Replace(at, at, "\r");
            return new WordParagraph(_document, Spans(_document, at + 1, at + 1).First());
        }

        public dynamic get_Style() => _spans.Count == 0 ? null : this[1].get_Style();

        public void set_Style([Optional] ref object Style)
        {
            foreach (WordParagraph paragraph in this) paragraph.set_Style(ref Style);
        }

        public void Indent()
        {
            foreach (WordParagraph paragraph in this) paragraph.Indent();
        }

        public IEnumerator GetEnumerator() => Enumerable.Range(1, _spans.Count).Select(i => this[i]).GetEnumerator();
    }

    public sealed class WordParagraph : Paragraph
    {
        private readonly WordDocument _document;
        private readonly WordRange _range;

        public WordParagraph(WordDocument document, Tuple<int, int> span)
        {
            _document = document;
            _range = new WordRange(document, span.Item1, span.Item2);
        }

        internal int Mark => _range.ParagraphMarkAt(_range.StartValue);

        public Range Range => new WordRange(_document, _range.StartValue, _range.EndValue);
        public float FirstLineIndent { get => _document.Info(Mark).FirstLineIndent; set => _document.Info(Mark).FirstLineIndent = value; }
        public float LeftIndent { get => _document.Info(Mark).LeftIndent; set => _document.Info(Mark).LeftIndent = value; }

        /// <summary>Drops the paragraph's own formatting (indents); its style stays.</summary>
        public void Reset() => FirstLineIndent = LeftIndent = 0f;
        public dynamic get_Style() => _range.get_Style();
        public void set_Style([Optional] ref object Style) => _range.set_Style(ref Style);
        public void Indent() => LeftIndent += 36f;
        public void Outdent() => LeftIndent = Math.Max(0f, LeftIndent - 36f);

        public Paragraph Next([Optional] ref object Count)
        {
            object unit = WdUnits.wdParagraph;
            var next = _range.Next(ref unit, ref Count);
            return next == null ? null : new WordParagraph(_document, Tuple.Create(next.Start, next.End));
        }

        public Paragraph Previous([Optional] ref object Count)
        {
            object unit = WdUnits.wdParagraph;
            var previous = _range.Previous(ref unit, ref Count);
            return previous == null ? null : new WordParagraph(_document, Tuple.Create(previous.Start, previous.End));
        }
    }

    /// <summary>The paragraph formatting of a range: read from its first paragraph, set on all of them.</summary>
    public sealed class WordParagraphFormat : ParagraphFormat
    {
        private readonly WordRange _range;

        public WordParagraphFormat(WordRange range)
        {
            _range = range;
        }

        private List<ParagraphInfo> Infos => _range.Paragraphs.Cast<WordParagraph>().Select(p => _range.Doc.Info(p.Mark)).ToList();
        private ParagraphInfo First => Infos.FirstOrDefault() ?? new ParagraphInfo();

        public float LeftIndent { get => First.LeftIndent; set => Infos.ForEach(i => i.LeftIndent = value); }
        public float LineSpacing { get => First.LineSpacing; set => Infos.ForEach(i => i.LineSpacing = value); }
        public float SpaceAfter { get => First.SpaceAfter; set => Infos.ForEach(i => i.SpaceAfter = value); }
        public float SpaceBefore { get => First.SpaceBefore; set => Infos.ForEach(i => i.SpaceBefore = value); }
        /// <summary>
        /// This value is kept on this format object only, so it is lost when ParagraphFormat is
        /// read again; in Word each paragraph keeps its own outline level.
        /// </summary>
        public WdOutlineLevel OutlineLevel { get; set; } = WdOutlineLevel.wdOutlineLevelBodyText;
        public ParagraphFormat Duplicate => new WordParagraphFormat(_range);
        public dynamic get_Style() => _range.get_Style();
        public void set_Style([Optional] ref object Style) => _range.set_Style(ref Style);

        /// <summary>Toggles 12 points of space before the paragraphs, as Word's Open/Close Up does.</summary>
        public void OpenOrCloseUp() => SpaceBefore = SpaceBefore > 0f ? 0f : 12f;
    }

    /// <summary>
    /// A range's list formatting: each paragraph keeps the list template it is in (bullets, simple numbering or
    /// outline numbering) and its level. Numbers are not drawn into the text.
    /// </summary>
    public sealed class WordListFormat : ListFormat
    {
        private readonly WordRange _range;

        public WordListFormat(WordRange range)
        {
            _range = range;
        }

        private List<ParagraphInfo> Infos => _range.Paragraphs.Cast<WordParagraph>().Select(p => _range.Doc.Info(p.Mark)).ToList();
        private ParagraphInfo First => Infos.FirstOrDefault();

        public int ListLevelNumber
        {
            get => First?.ListLevel ?? 1;
            set => Infos.ForEach(i => i.ListLevel = Math.Max(1, Math.Min(9, value)));
        }

        public WdListType ListType => First?.ListTemplate?.Type ?? WdListType.wdListNoNumbering;
        public ListTemplate ListTemplate => First?.ListTemplate;

        /// <summary>The list the first paragraph is in: one object per list template, so two paragraphs of a list give the same List.</summary>
        public List List
        {
            get
            {
                var template = First?.ListTemplate;
                if (template == null) return null;
                return template.List != null && template.List.Document == _range.Doc ? template.List : template.List = new WordList(_range.Doc, template);
            }
        }

        private void Apply(WordListTemplate template, object level)
        {
            Infos.ForEach(i =>
            {
                i.ListTemplate = template;
                if (level is int l) i.ListLevel = l;
            });
        }

        public void ApplyBulletDefault([Optional] ref object DefaultListBehavior) => Apply(_range.Doc.DefaultList(WdListType.wdListBullet), null);
        public void ApplyNumberDefault([Optional] ref object DefaultListBehavior) => Apply(_range.Doc.DefaultList(WdListType.wdListSimpleNumbering), null);
        public void ApplyOutlineNumberDefault([Optional] ref object DefaultListBehavior) => Apply(_range.Doc.DefaultList(WdListType.wdListOutlineNumbering), null);

        /// <summary>
        /// Only ApplyLevel is used in this stub; Word also uses ContinuePreviousList, ApplyTo and
        /// DefaultListBehavior.
        /// </summary>
        public void ApplyListTemplateWithLevel(ListTemplate ListTemplate, [Optional] ref object ContinuePreviousList, [Optional] ref object ApplyTo, [Optional] ref object DefaultListBehavior, [Optional] ref object ApplyLevel)
            => Apply((WordListTemplate)ListTemplate, ApplyLevel);

        public void RemoveNumbers([Optional] ref object NumberType) => Infos.ForEach(i => i.ListTemplate = null);

        /// <summary>The paragraphs leave their list (the model draws no numbers, so no number text stays behind).</summary>
        public void ConvertNumbersToText([Optional] ref object NumberType) => RemoveNumbers(ref NumberType);

        public void ListIndent() => Infos.Where(i => i.ListTemplate != null).ToList().ForEach(i => i.ListLevel = Math.Min(9, i.ListLevel + 1));
        public void ListOutdent() => Infos.Where(i => i.ListTemplate != null).ToList().ForEach(i => i.ListLevel = Math.Max(1, i.ListLevel - 1));

        public sealed class WordList : List
        {
            private readonly WordListTemplate _template;

            public WordList(WordDocument document, WordListTemplate template)
            {
                Document = document;
                _template = template;
            }

            internal WordDocument Document { get; }

            /// <summary>The paragraphs (first to last) whose marks are in the list.</summary>
            private List<Tuple<int, int>> Spans
            {
                get
                {
                    var marks = Document.ParagraphData.Where(p => p.Value.ListTemplate == _template).Select(p => p.Key).ToList();
                    return WordParagraphs.Spans(Document, 0, Document.Length).Where(sp => marks.Any(m => sp.Item1 <= m && m < sp.Item2)).ToList();
                }
            }

            public Range Range
            {
                get
                {
                    var spans = Spans;
                    return spans.Count == 0 ? null : new WordRange(Document, spans.First().Item1, spans.Last().Item2);
                }
            }

            /// <summary>
            /// This collection counts the list's paragraphs but enumerates none of them in this
            /// stub; Word enumerates them.
            /// </summary>
            public ListParagraphs ListParagraphs => new Paragraphs(Spans.Count);

            private sealed class Paragraphs : ListParagraphs
            {
                public Paragraphs(int count)
                {
                    Count = count;
                }

                public int Count { get; }
                public IEnumerator GetEnumerator() => Enumerable.Empty<object>().GetEnumerator();
            }
        }
    }

    public sealed class WordListTemplate : ListTemplate
    {
        public WordListTemplate(WdListType type)
        {
            Type = type;
        }

        internal WdListType Type { get; }
        internal WordListFormat.WordList List;
        public ListLevels ListLevels { get; } = new Levels();

        public sealed class Levels : ListLevels
        {
            public int Count => 9;
            /// <summary>
            /// Enumerates the numbers 1 to 9 in this stub; Word enumerates ListLevel objects.
            /// </summary>
            public IEnumerator GetEnumerator() => Enumerable.Range(1, 9).GetEnumerator();
        }
    }
}
