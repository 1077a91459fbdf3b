// Stands in for Word's Font and Hyperlinks/Hyperlink on a range: a font is the character formatting set over a
// live range of the story (per character the last one set wins; a range that mixes reads wdUndefined), a hyperlink
// an address over its anchor range; both move with the text.
using System;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;
using Range = Microsoft.Office.Interop.Word.Range;

namespace Microsoft.Office.Model
{
    public sealed class WordFont : Font
    {
        /// <summary>What Word answers for a property that differs over the range.</summary>
        internal const int Undefined = 9999999;

        private readonly WordRange _range;
        private string _name;
        private float? _size;
        private int? _bold;

        public WordFont(WordRange range, Font from)
        {
            _range = range;
            if (from == null) return;
            _name = from.Name;
            _size = from.Size;
            _bold = from.Bold;
        }

        internal bool Covers(int start, int end) => _range.StartValue <= start && end <= _range.EndValue;

        private WordFont Own()
        {
            if (!_range.Doc.Fonts.Contains(this)) _range.Doc.Fonts.Add(this);
            return this;
        }

        /// <summary>A property at one character: the last font set over it that sets the property, else Word's default.</summary>
        private static T At<T>(WordDocument document, int position, Func<WordFont, T?> pick, T fallback) where T : struct
        {
            var font = document.Fonts.LastOrDefault(f => f.Covers(position, position + 1) && pick(f).HasValue);
            return font == null ? fallback : pick(font).Value;
        }

        /// <summary>A property over the range: its one value, or Undefined where the characters differ.</summary>
        private T Over<T>(Func<WordFont, T?> pick, T fallback, T undefined) where T : struct
        {
            var own = pick(this);
            if (own.HasValue) return own.Value;
            var start = _range.StartValue;
            var end = Math.Max(start + 1, _range.EndValue);
            // Control, paragraph and cell marks don't count where the range holds text.
            var positions = Enumerable.Range(start, end - start).Where(i => i < _range.Doc.Length && "\r\a\uE000\uE001".IndexOf(_range.Doc.Story[i]) < 0).ToList();
            if (positions.Count == 0) positions.Add(Math.Min(start, _range.Doc.Length - 1));
            var values = positions.Select(i => At(_range.Doc, i, pick, fallback)).Distinct().ToList();
            return values.Count > 1 ? undefined : values.Count == 1 ? values[0] : fallback;
        }

        /// <summary>Whether the character at the position is bold (WordOpenXML writes w:b for it).</summary>
        internal static bool IsBold(WordDocument document, int position) => At(document, position, f => f._bold, 0) != 0;

        public string Name
        {
            get => _name ?? _range.Doc.Fonts.LastOrDefault(f => f._name != null && f.Covers(_range.StartValue, _range.EndValue))?._name ?? "Calibri";
            set => Own()._name = value;
        }

        public float Size { get => Over(f => f._size, 11f, Undefined); set => Own()._size = value; }
        public int Bold { get => Over(f => f._bold, 0, Undefined); set => Own()._bold = value; }
    }

    public sealed class WordHyperlinks : Hyperlinks
    {
        private readonly WordDocument _document;
        private readonly int _start;
        private readonly int _end;

        public WordHyperlinks(WordDocument document, int start, int end)
        {
            _document = document;
            _start = start;
            _end = end;
        }

        private WordHyperlink[] Items => _document.Links.Where(l => l.Anchor.StartValue >= _start && l.Anchor.EndValue <= _end && l.Anchor.EndValue > l.Anchor.StartValue).ToArray();

        public int Count => Items.Length;
        public IEnumerator GetEnumerator() => Items.GetEnumerator();

        public Hyperlink Add(object Anchor, [Optional] ref object Address, [Optional] ref object SubAddress, [Optional] ref object ScreenTip, [Optional] ref object TextToDisplay, [Optional] ref object Target)
        {
            var anchor = (WordRange)Anchor;
            if (TextToDisplay is string text) anchor.Text = text;
            var link = new WordHyperlink(_document, new WordRange(_document, anchor.StartValue, anchor.EndValue)) { Address = Address as string ?? string.Empty };
            _document.Links.Add(link);
            return link;
        }
    }

    public sealed class WordHyperlink : Hyperlink
    {
        private readonly WordDocument _document;

        public WordHyperlink(WordDocument document, WordRange anchor)
        {
            _document = document;
            Anchor = anchor;
        }

        internal WordRange Anchor { get; }
        public string Address { get; set; }
        public Range Range => new WordRange(_document, Anchor.StartValue, Anchor.EndValue);
        public string TextToDisplay { get => Anchor.Text; set => Anchor.Text = value; }
        public void Delete() => _document.Links.Remove(this);
    }
}

namespace Microsoft.Office.Model
{
    using System.Collections.Generic;

    /// <summary>Stands in for Word's bookmarks: names over live ranges of the story.</summary>
    public sealed class WordBookmarks : Bookmarks
    {
        private readonly WordDocument _document;
        internal readonly Dictionary<string, WordRange> Items = new Dictionary<string, WordRange>(StringComparer.OrdinalIgnoreCase);

        public WordBookmarks(WordDocument document)
        {
            _document = document;
        }

        public int Count => Items.Count;
        public bool Exists(string Name) => Items.ContainsKey(Name);
        public IEnumerator GetEnumerator() => Items.Select(i => (Bookmark)new Mark(i.Key, i.Value)).ToList().GetEnumerator();

        public Bookmark Add(string Name, [Optional] ref object Range)
        {
            var range = Range as WordRange ?? (WordRange)_document.WordApplication.Selection;
            Items[Name] = new WordRange(_document, range.StartValue, range.EndValue);
            return new Mark(Name, Items[Name]);
        }

        public sealed class Mark : Bookmark
        {
            private readonly WordRange _range;

            public Mark(string name, WordRange range)
            {
                Name = name;
                _range = range;
            }

            public string Name { get; }
            public Range Range => new WordRange(_range.Doc, _range.StartValue, _range.EndValue);
        }
    }

    /// <summary>Stands in for Word's tracked changes: while TrackRevisions is on, each edit is kept as a revision over the text it put in.</summary>
    public sealed class WordRevisions : Revisions
    {
        internal readonly List<WordRevision> Items = new List<WordRevision>();

        public int Count => Items.Count;
        public void AcceptAll() => Items.Clear();
        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    public sealed class WordRevision : Revision
    {
        private readonly WordRevisions _owner;
        private readonly WordRange _range;

        public WordRevision(WordRevisions owner, WordRange range)
        {
            _owner = owner;
            _range = range;
        }

        public Range Range => new WordRange(_range.Doc, _range.StartValue, _range.EndValue);
        public void Accept() => _owner.Items.Remove(this);
    }
}
