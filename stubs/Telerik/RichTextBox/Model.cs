// Stands in for the rich-text document model of the Telerik WinForms RichTextBox
// (Telerik.WinControls.RichTextBox.Model): a document tree of sections, paragraphs, spans, images, breaks
// and tables, with the members the callers use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.RichTextBox.Lists;
using Telerik.WinControls.RichTextBox.Model.Styles;

namespace Telerik.WinControls.RichTextBox.Model
{
    public abstract class DocumentElement
    {
        protected DocumentElement()
        {
            Children = new DocumentElementCollection(this);
        }

        public DocumentElement Parent { get; internal set; }

        public DocumentElementCollection Children { get; }

        /// <summary>All descendants of the given type, depth first in document order.</summary>
        public IEnumerable<T> EnumerateChildrenOfType<T>() where T : DocumentElement
        {
            foreach (var child in Children)
            {
                if (child is T match)
                {
                    yield return match;
                }

                foreach (var inner in child.EnumerateChildrenOfType<T>())
                {
                    yield return inner;
                }
            }
        }
    }

    public class DocumentElementCollection : IEnumerable<DocumentElement>
    {
        private readonly List<DocumentElement> items = new List<DocumentElement>();
        private readonly DocumentElement owner;

        internal DocumentElementCollection(DocumentElement owner)
        {
            this.owner = owner;
        }

        public int Count => items.Count;

        public DocumentElement this[int index] => items[index];

        public void Add(DocumentElement element)
        {
            element.Parent?.Children.Remove(element);
            element.Parent = owner;
            items.Add(element);
        }

        public bool Remove(DocumentElement element)
        {
            if (!items.Remove(element))
            {
                return false;
            }

            element.Parent = null;
            return true;
        }

        public void Clear()
        {
            items.ForEach(i => i.Parent = null);
            items.Clear();
        }

        public IEnumerator<DocumentElement> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>A typed view of an element's children.</summary>
    public class DocumentElementCollection<T> : IEnumerable<T> where T : DocumentElement
    {
        private readonly DocumentElement owner;

        internal DocumentElementCollection(DocumentElement owner)
        {
            this.owner = owner;
        }

        public int Count => owner.Children.Count;

        public T this[int index] => (T)owner.Children[index];

        public T First => owner.Children.Count == 0 ? null : (T)owner.Children[0];

        public T Last => owner.Children.Count == 0 ? null : (T)owner.Children[owner.Children.Count - 1];

        public void Add(T element) => owner.Children.Add(element);

        public bool Remove(T element) => owner.Children.Remove(element);

        public void Clear() => owner.Children.Clear();

        public IEnumerator<T> GetEnumerator() => owner.Children.Cast<T>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SectionCollection : DocumentElementCollection<Section>
    {
        internal SectionCollection(DocumentElement owner) : base(owner) { }
    }

    public class BlockCollection : DocumentElementCollection<Block>
    {
        internal BlockCollection(DocumentElement owner) : base(owner) { }
    }

    public class InlineCollection : DocumentElementCollection<Inline>
    {
        internal InlineCollection(DocumentElement owner) : base(owner) { }
    }

    public class TableRowCollection : DocumentElementCollection<TableRow>
    {
        internal TableRowCollection(DocumentElement owner) : base(owner) { }
    }

    public class TableCellCollection : DocumentElementCollection<TableCell>
    {
        internal TableCellCollection(DocumentElement owner) : base(owner) { }
    }

    public enum DocumentLayoutMode
    {
        Paged,
        Flow
    }

    public class PageLayoutSettings
    {
        public PageLayoutSettings(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; set; }

        public float Height { get; set; }
    }

    /// <summary>Converts between device independent pixels (1/96 inch), points and twips.</summary>
    public static class Unit
    {
        public static double DipToPoint(double value) => value * 72.0 / 96.0;

        public static double PointToDip(double value) => value * 96.0 / 72.0;

        public static double DipToTwip(double value) => value * 15.0;

        public static double TwipToDip(double value) => value / 15.0;
    }

    public class RadDocument : DocumentElement
    {
        public RadDocument()
        {
            Sections = new SectionCollection(this);
            DefaultPageLayoutSettings = new PageLayoutSettings(816, 1056);
            SectionDefaultPageMargin = new Padding(96);
            CaretPosition = new DocumentPosition(this);
            Selection = new DocumentSelection(this);
        }

        public SectionCollection Sections { get; }

        /// <summary>Page size in DIP (Letter by default).</summary>
        public PageLayoutSettings DefaultPageLayoutSettings { get; set; }

        public Padding SectionDefaultPageMargin { get; set; }

        public DocumentLayoutMode LayoutMode { get; set; }

        public DocumentPosition CaretPosition { get; }

        public DocumentSelection Selection { get; }

        /// <summary>Raised when the content changes through the editing members.</summary>
        public event EventHandler DocumentContentChanged;

        /// <summary>The last paragraph of the document, created when the document is empty.</summary>
        internal Paragraph EnsureLastParagraph()
        {
            var section = Sections.Last;
            if (section == null)
            {
                section = new Section();
                Sections.Add(section);
            }

            var paragraph = section.EnumerateChildrenOfType<Paragraph>().LastOrDefault();
            if (paragraph == null)
            {
                paragraph = new Paragraph();
                section.Blocks.Add(paragraph);
            }

            return paragraph;
        }

        /// <summary>Deletes the selected content; with the whole document selected one empty paragraph is left.</summary>
        public void Delete(bool deletePreviousIfEmpty)
        {
            if (Selection.IsEmpty)
            {
                return;
            }

            Sections.Clear();
            Selection.Clear();
            EnsureLastParagraph();
            OnContentChanged();
        }

        internal void OnContentChanged()
        {
            DocumentContentChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The caret; it stands at the end of the document.</summary>
    public class DocumentPosition
    {
        private readonly RadDocument document;

        internal DocumentPosition(RadDocument document)
        {
            this.document = document;
        }

        /// <summary>
        /// This adds a section and paragraph when the document has none, so reading the caret can
        /// change the document, which Telerik's caret does not do.
        /// </summary>
        public ParagraphLayoutBox GetCurrentParagraphBox()
        {
            return new ParagraphLayoutBox(document.EnsureLastParagraph());
        }
    }

    public class ParagraphLayoutBox
    {
        internal ParagraphLayoutBox(Paragraph paragraph)
        {
            AssociatedParagraph = paragraph;
        }

        public Paragraph AssociatedParagraph { get; }
    }

    /// <summary>The selection; either nothing or the whole document.</summary>
    public class DocumentSelection
    {
        private readonly RadDocument document;

        internal DocumentSelection(RadDocument document)
        {
            this.document = document;
        }

        public bool IsEmpty { get; private set; } = true;

        public void SelectAll() => IsEmpty = false;

        public void Clear() => IsEmpty = true;

        public string GetSelectedText()
        {
            return IsEmpty ? string.Empty : string.Join(Environment.NewLine, document.EnumerateChildrenOfType<Paragraph>().Select(p => p.GetText()));
        }
    }

    public class Section : DocumentElement
    {
        public Section()
        {
            Blocks = new BlockCollection(this);
        }

        public BlockCollection Blocks { get; }
    }

    public abstract class Block : DocumentElement
    {
    }

    public abstract class Inline : DocumentElement
    {
    }

    public enum RadTextAlignment
    {
        Left,
        Center,
        Right,
        Justify
    }

    public class Paragraph : Block
    {
        public Paragraph()
        {
            Inlines = new InlineCollection(this);
        }

        public InlineCollection Inlines { get; }

        public double LineSpacing { get; set; } = 1;

        public Color Background { get; set; } = Color.Transparent;

        public RadTextAlignment TextAlignment { get; set; }

        /// <summary>Left and right indents in DIP.</summary>
        public double LeftIndent { get; set; }

        public double RightIndent { get; set; }

        /// <summary>Heading level 1-6 of a heading paragraph, 0 for body text.</summary>
        public int HeadingLevel { get; set; }

        public ListItemInfo ListItemInfo { get; set; }

        public bool IsInList => ListItemInfo != null;

        internal string GetText()
        {
            return string.Concat(Inlines.Select(i => i is Span s ? s.Text : i is Break ? "\n" : string.Empty));
        }
    }

    public class ListItemInfo
    {
        public ListItemInfo(DocumentList list, int listLevel)
        {
            List = list;
            ListLevel = listLevel;
        }

        public DocumentList List { get; }

        public int ListLevel { get; set; }
    }

    [Flags]
    public enum TextStyle
    {
        Regular = 0,
        Bold = 1,
        Italic = 2
    }

    public enum UnderlineType
    {
        None,
        Single
    }

    public enum BaselineAlignment
    {
        Baseline,
        Subscript,
        Superscript
    }

    public class Span : Inline
    {
        public static readonly StylePropertyDefinition UnderlineTypeProperty = new StylePropertyDefinition("UnderlineType", UnderlineType.None);
        public static readonly StylePropertyDefinition FontFamilyProperty = new StylePropertyDefinition("FontFamily", "Verdana");
        public static readonly StylePropertyDefinition FontSizeProperty = new StylePropertyDefinition("FontSize", 16f);
        public static readonly StylePropertyDefinition FontStyleProperty = new StylePropertyDefinition("FontStyle", TextStyle.Regular);

        public Span()
        {
        }

        public Span(string text)
        {
            Text = text;
        }

        public string Text { get; set; } = string.Empty;

        /// <summary>Font size in DIP.</summary>
        public double FontSize { get; set; } = 16;

        /// <summary>Name of the font family.</summary>
        public string FontFamily { get; set; } = "Verdana";

        public TextStyle FontStyle { get; set; }

        public FontWeight FontWeight
        {
            get => FontStyle.HasFlag(TextStyle.Bold) ? FontWeight.Bold : FontWeight.Normal;
            set => FontStyle = value == FontWeight.Bold ? FontStyle | TextStyle.Bold : FontStyle & ~TextStyle.Bold;
        }

        public UnderlineType UnderlineType { get; set; }

        public Color ForeColor { get; set; } = Color.Black;

        public Color HighlightColor { get; set; } = Color.Transparent;

        public BaselineAlignment BaselineAlignment { get; set; }

        /// <summary>Target of a hyperlink span, null for plain text.</summary>
        public string HyperlinkUri { get; set; }

        internal Span CopyFormatting(string text)
        {
            return new Span(text)
            {
                FontSize = FontSize, FontFamily = FontFamily, FontStyle = FontStyle, UnderlineType = UnderlineType,
                ForeColor = ForeColor, HighlightColor = HighlightColor, BaselineAlignment = BaselineAlignment
            };
        }
    }

    public enum FontWeight
    {
        Normal,
        Bold
    }

    public enum BreakType
    {
        LineBreak,
        PageBreak,
        ColumnBreak
    }

    public class Break : Inline
    {
        public Break(BreakType breakType)
        {
            BreakType = breakType;
        }

        public BreakType BreakType { get; }
    }

    public class ImageInline : Inline
    {
        public ImageInline(byte[] data, string extension, double width, double height)
        {
            Data = data;
            Extension = extension;
            Width = width;
            Height = height;
        }

        /// <summary>The image file bytes, e.g. a PNG.</summary>
        public byte[] Data { get; }

        public string Extension { get; }

        /// <summary>Size in DIP.</summary>
        public double Width { get; set; }

        public double Height { get; set; }
    }

    public enum TableLayoutMode
    {
        AutoFit,
        Fixed
    }

    public enum TableWidthUnitType
    {
        Auto,
        Fixed,
        Percent
    }

    public class TableWidthUnit
    {
        public TableWidthUnit(float value) : this(TableWidthUnitType.Fixed, value)
        {
        }

        public TableWidthUnit(TableWidthUnitType type, float value)
        {
            Type = type;
            Value = value;
        }

        public TableWidthUnitType Type { get; }

        /// <summary>DIP for Fixed, percent for Percent.</summary>
        public float Value { get; }
    }

    public class Table : Block
    {
        public Table()
        {
            Rows = new TableRowCollection(this);
        }

        public TableRowCollection Rows { get; }

        public TableLayoutMode LayoutMode { get; set; }
    }

    public class TableRow : DocumentElement
    {
        public TableRow()
        {
            Cells = new TableCellCollection(this);
        }

        public TableCellCollection Cells { get; }
    }

    public class TableCell : DocumentElement
    {
        public TableCell()
        {
            Blocks = new BlockCollection(this);
        }

        public BlockCollection Blocks { get; }

        public TableWidthUnit PreferredWidth { get; set; }

        public int ColumnSpan { get; set; } = 1;

        public Color Background { get; set; } = Color.Transparent;
    }

    /// <summary>
    /// The address a hyperlink inserted by <see cref="RadRichTextBox.InsertHyperlink"/> points at.
    /// </summary>
    public class HyperlinkInfo
    {
        public string NavigateUri { get; set; }
    }
}
