// Stands in for Word's Font and Hyperlinks/Hyperlink on a range: a font is the character formatting set over a
// live range of the story, a hyperlink an address over its anchor range; both move with the text.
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
        private readonly WordRange _range;
        private string _name = "Calibri";
        private float _size = 11f;
        private int _bold;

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

        public string Name { get => _name; set => Own()._name = value; }
        public float Size { get => _size; set => Own()._size = value; }
        public int Bold { get => _bold; set => Own()._bold = value; }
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
