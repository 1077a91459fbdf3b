// Stands in for Word's Sections/Section and its Headers/Footers (HeaderFooter): the in-memory document is one
// section whose three headers and three footers (primary, first page, even pages) are each a story of their
// own, empty until the code writes to their Range. Reached late-bound only (no interop declaration calls them).
using System.Collections;
using System.Linq;
using Range = Microsoft.Office.Interop.Word.Range;

namespace Microsoft.Office.Model
{
    public sealed class WordSection
    {
        internal WordSection(WordDocument document)
        {
            Headers = new HeadersFooters(document, "Header");
            Footers = new HeadersFooters(document, "Footer");
        }

        public HeadersFooters Headers { get; }
        public HeadersFooters Footers { get; }
    }

    public sealed class HeadersFooters : IEnumerable
    {
        private readonly HeaderFooter[] _items;

        internal HeadersFooters(WordDocument document, string kind)
        {
            _items = Enumerable.Range(1, 3).Select(i => new HeaderFooter(document, kind + i)).ToArray();
        }

        public int Count => _items.Length;

        /// <summary>By WdHeaderFooterIndex: 1 primary, 2 first page, 3 even pages.</summary>
        public HeaderFooter this[int Index] => _items[Index - 1];

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public sealed class HeaderFooter
    {
        private readonly WordDocument _story;

        internal HeaderFooter(WordDocument document, string name)
        {
            _story = new WordDocument(document.WordApplication, name);
        }

        public Range Range => _story.Content;
    }
}
