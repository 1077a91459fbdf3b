// Stands in for the property forms of Word's interop members that C# can't declare on an interface: a
// property whose setter takes its value by reference (Style, AttachedTemplate) and an indexed property
// (Information). Callers write `x.Style = …` or `x.Information[…]` as well as `x.get_Style()`; both reach the
// same accessor.
namespace Microsoft.Office.Interop.Word
{
    public static class WordPropertyForms
    {
        extension(Paragraph paragraph)
        {
            public dynamic Style { get => paragraph.get_Style(); set { object style = value; paragraph.set_Style(ref style); } }
        }

        extension(Range range)
        {
            public dynamic Style { get => range.get_Style(); set { object style = value; range.set_Style(ref style); } }
            public RangeInformation Information => new RangeInformation(range);
        }

        extension(Paragraphs paragraphs)
        {
            public dynamic Style { get => paragraphs.get_Style(); set { object style = value; paragraphs.set_Style(ref style); } }
        }

        extension(ParagraphFormat format)
        {
            public dynamic Style { get => format.get_Style(); set { object style = value; format.set_Style(ref style); } }
        }

        extension(_Document document)
        {
            public dynamic AttachedTemplate { get => document.get_AttachedTemplate(); set { object template = value; document.set_AttachedTemplate(ref template); } }
        }
    }

    /// <summary>The indexer behind <c>range.Information[…]</c>.</summary>
    public sealed class RangeInformation
    {
        private readonly Range _range;

        public RangeInformation(Range range)
        {
            _range = range;
        }

        public dynamic this[WdInformation type] => _range.get_Information(type);
    }
}
