// Stands in for Word's tables (Tables, Table, Rows/Row, Columns/Column, Cells/Cell): a table is a span of its
// document's story in which each cell ends with "\r\a" and each row ends with one more "\r\a", as Word's
// Range.Text shows them; rows, columns and cells are read from that span.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Office.Interop.Word;
using Range = Microsoft.Office.Interop.Word.Range;

namespace Microsoft.Office.Model
{
    public sealed class WordTable : Table
    {
        internal const string EndMark = "\r\a";
        private readonly WordDocument _document;

        public WordTable(WordDocument document, int start, int end, int columns)
        {
            _document = document;
            Start = start;
            End = end;
            ColumnCount = columns;
        }

        internal int Start { get; set; }
        internal int End { get; set; }
        internal int ColumnCount { get; }

        /// <summary>The table's w:tblLook (which of its rows and columns its style marks out), written back in WordOpenXML.</summary>
        internal DocumentFormat.OpenXml.Wordprocessing.TableLook Look { get; set; }
        internal int RowCount => Marks().Count / (ColumnCount + 1);

        /// <summary>The end (after its "\r\a") of each cell and row end in the table, in order.</summary>
        private List<int> Marks()
        {
            var marks = new List<int>();
            var text = _document.Story.ToString(Start, End - Start);
            for (var i = text.IndexOf(EndMark, StringComparison.Ordinal); i >= 0; i = text.IndexOf(EndMark, i + 2, StringComparison.Ordinal)) marks.Add(Start + i + 2);
            return marks;
        }

        internal WordCell CellAt(int position)
        {
            var marks = Marks();
            for (var i = 0; i < marks.Count; i++)
            {
                if (position >= marks[i] || i % (ColumnCount + 1) == ColumnCount) continue;
                return new WordCell(this, i / (ColumnCount + 1) + 1, i % (ColumnCount + 1) + 1);
            }
            return null;
        }

        /// <summary>The row (1-based) the position is in; a row's end mark belongs to its row.</summary>
        internal int RowAt(int position)
        {
            var marks = Marks();
            var index = marks.FindIndex(m => position < m);
            return index < 0 ? RowCount : index / (ColumnCount + 1) + 1;
        }

        /// <summary>A row's [start, end), its end mark included.</summary>
        internal Tuple<int, int> RowSpan(int row) => Tuple.Create(CellSpan(row, 1).Item1, CellSpan(row, ColumnCount).Item2 + 2);

        internal Tuple<int, int> CellSpan(int row, int column)
        {
            var marks = Marks();
            var index = (row - 1) * (ColumnCount + 1) + column - 1;
            if (row < 1 || column < 1 || column > ColumnCount || index >= marks.Count) throw new COMException("The requested member of the collection does not exist.");
            return Tuple.Create(index == 0 ? Start : marks[index - 1], marks[index]);
        }

        internal WordDocument Doc => _document;

        public Application Application => _document.WordApplication;
        public Range Range => new WordRange(_document, Start, End);
        public Rows Rows => new WordRows(this);
        public Columns Columns => new WordColumns(this);
        public Borders Borders { get; set; } = new WordBorders();
        /// <summary>
        /// Any row and column are accepted here, and the error only comes when the cell's Range is
        /// read. Word's Table.Cell throws at once for a cell that does not exist.
        /// </summary>
        public Cell Cell(int Row, int Column) => new WordCell(this, Row, Column);
        public void Select() => Range.Select();

        public sealed class WordBorders : Borders
        {
            public int Enable { get; set; } = 1;
            public WdLineStyle InsideLineStyle { get; set; } = WdLineStyle.wdLineStyleSingle;
            public WdLineStyle OutsideLineStyle { get; set; } = WdLineStyle.wdLineStyleSingle;
            /// <summary>
            /// Enumerating these borders yields nothing in this stub, unlike Word, whose Borders
            /// collection yields a Border object for each border.
            /// </summary>
            public IEnumerator GetEnumerator() => Enumerable.Empty<object>().GetEnumerator();
        }
    }

    public sealed class WordTables : Tables
    {
        private readonly WordDocument _document;
        private readonly List<WordTable> _items;

        public WordTables(WordDocument document, int start, int end)
        {
            _document = document;
            _items = document.TableList.Where(t => t.Start < end && t.End > start || t.Start <= start && start < t.End).OrderBy(t => t.Start).ToList();
        }

        internal static WordTable TableAt(WordDocument document, int position) => document.TableList.Where(t => t.Start <= position && position < t.End).OrderByDescending(t => t.Start).FirstOrDefault();

        internal static Cells CellsOf(WordDocument document, int start, int end)
        {
            var table = TableAt(document, start) ?? throw new COMException("The range is not in a table.");
            var first = table.CellAt(start);
            var last = table.CellAt(Math.Max(start, end - 1)) ?? first;
            var cells = new List<Cell>();
            for (var row = first.RowIndex; row <= last.RowIndex; row++)
            for (var column = 1; column <= table.ColumnCount; column++)
                if ((row > first.RowIndex || column >= first.ColumnIndex) && (row < last.RowIndex || column <= last.ColumnIndex)) cells.Add(new WordCell(table, row, column));
            return new WordCells(cells);
        }

        public int Count => _items.Count;
        public Table this[int Index] => Index >= 1 && Index <= _items.Count ? _items[Index - 1] : throw new COMException("The requested member of the collection does not exist.");
        public IEnumerator GetEnumerator() => _items.GetEnumerator();

        /// <summary>
        /// DefaultTableBehavior and AutoFitBehavior are ignored in this stub, whereas Word applies
        /// them to how the new table is formatted and sized.
        /// </summary>
        public Table Add(Range Range, int NumRows, int NumColumns, [Optional] ref object DefaultTableBehavior, [Optional] ref object AutoFitBehavior)
        {
            var range = (WordRange)Range;
            var start = range.StartValue;
            var text = new StringBuilder();
            for (var row = 0; row < NumRows; row++) text.Append(string.Concat(Enumerable.Repeat(WordTable.EndMark, NumColumns + 1)));
            if (start > 0 && _document.Story[start - 1] != '\r' && _document.Story[start - 1] != '\a')
            {
                _document.Replace(start, start, "\r");
                start++;
            }
            WordTable table = null;
            var end = Math.Max(start, _document.KeepLastMark(range.EndValue));
            _document.Check(start, end);
            _document.Splice(start, end, text.ToString(), at => _document.TableList.Add(table = new WordTable(_document, at, at + text.Length, NumColumns)
            {
                // Word's look for a new table: header row and first column marked, banded rows.
                Look = new DocumentFormat.OpenXml.Wordprocessing.TableLook { Val = "04A0", FirstRow = true, LastRow = false, FirstColumn = true, LastColumn = false, NoHorizontalBand = false, NoVerticalBand = true }
            }));
            return table;
        }
    }

    /// <summary>A table's rows, or (for a range in a table) the rows the range touches.</summary>
    public sealed class WordRows : Rows
    {
        private readonly WordTable _table;
        private readonly int _first;
        private readonly int _last;

        public WordRows(WordTable table) : this(table, 1, -1)
        {
        }

        public WordRows(WordTable table, int first, int last)
        {
            _table = table;
            _first = first;
            _last = last;
        }

        public int Count => (_last < 0 ? _table.RowCount : _last) - _first + 1;
        public Row this[int Index] => Index >= 1 && Index <= Count ? new WordRow(_table, _first + Index - 1) : throw new COMException("The requested member of the collection does not exist.");
        public IEnumerator GetEnumerator() => Enumerable.Range(1, Count).Select(i => this[i]).GetEnumerator();
    }

    public sealed class WordRow : Row
    {
        private readonly WordTable _table;

        public WordRow(WordTable table, int index)
        {
            _table = table;
            Index = index;
        }

        public int Index { get; }
        public Range Range => new WordRange(_table.Doc, _table.RowSpan(Index).Item1, _table.RowSpan(Index).Item2);
        public Cells Cells => new WordCells(Enumerable.Range(1, _table.ColumnCount).Select(c => (Cell)new WordCell(_table, Index, c)).ToList());
    }

    public sealed class WordColumns : Columns
    {
        private readonly WordTable _table;

        public WordColumns(WordTable table)
        {
            _table = table;
        }

        public int Count => _table.ColumnCount;
        public Column this[int Index] => Index >= 1 && Index <= Count ? new WordColumn(Index, Count) : throw new COMException("The requested member of the collection does not exist.");
        public IEnumerator GetEnumerator() => Enumerable.Range(1, Count).Select(i => this[i]).GetEnumerator();
    }

    public sealed class WordColumn : Column
    {
        private readonly int _count;

        public WordColumn(int index, int count)
        {
            Index = index;
            _count = count;
        }

        public int Index { get; }
        public bool IsFirst => Index == 1;
        public bool IsLast => Index == _count;
    }

    public sealed class WordCells : Cells
    {
        private readonly List<Cell> _cells;

        public WordCells(List<Cell> cells)
        {
            _cells = cells;
        }

        public int Count => _cells.Count;
        public Cell this[int Index] => Index >= 1 && Index <= _cells.Count ? _cells[Index - 1] : throw new COMException("The requested member of the collection does not exist.");
        public IEnumerator GetEnumerator() => _cells.GetEnumerator();
    }

    public sealed class WordCell : Cell
    {
        private readonly WordTable _table;

        public WordCell(WordTable table, int row, int column)
        {
            _table = table;
            RowIndex = row;
            ColumnIndex = column;
        }

        public int RowIndex { get; }
        public int ColumnIndex { get; }
        public Row Row => new WordRow(_table, RowIndex);
        public Column Column => new WordColumn(ColumnIndex, _table.ColumnCount);

        public Range Range
        {
            get
            {
                var span = _table.CellSpan(RowIndex, ColumnIndex);
                return new WordRange(_table.Doc, span.Item1, span.Item2);
            }
        }

        public Shading Shading { get; } = new WordShading();
        public WdPreferredWidthType PreferredWidthType { get; set; } = WdPreferredWidthType.wdPreferredWidthAuto;

        public sealed class WordShading : Shading
        {
            public WdColor BackgroundPatternColor { get; set; } = WdColor.wdColorAutomatic;
        }
    }
}
