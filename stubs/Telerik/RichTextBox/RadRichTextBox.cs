// Stands in for the Telerik WinForms rich-text editor (Telerik.WinControls.RichTextBox.RadRichTextBox and its
// document view in Telerik.WinControls.RichTextBox.UI): a plain WinForms control that edits a RadDocument.
// Typing and formatting commands work at the caret, which stands at the end of the document, or on the whole
// document when it is selected.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.RichTextBox.Lists;
using Telerik.WinControls.RichTextBox.Model;
using Telerik.WinControls.RichTextBox.Model.Styles;
using Telerik.WinControls.RichTextBox.UI;

namespace Telerik.WinControls.RichTextBox.UI
{
    public class DocumentView
    {
        private readonly RadRichTextBox owner;

        internal DocumentView(RadRichTextBox owner)
        {
            this.owner = owner;
        }

        public void Delete(bool deletePreviousIfEmpty)
        {
            owner.Document.Delete(deletePreviousIfEmpty);
            owner.Invalidate();
        }
    }
}

namespace Telerik.WinControls.RichTextBox
{
    public class RadRichTextBox : Control, System.ComponentModel.ISupportInitialize
    {
        private const double IndentStep = 24;
        private RadDocument document;
        private readonly Span editingFormat = new Span();

        public RadRichTextBox()
        {
            DocumentView = new DocumentView(this);
            Document = new RadDocument();
            SetStyle(ControlStyles.Selectable | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
            BackColor = Color.White;
        }

        public RadDocument Document
        {
            get => document;
            set
            {
                document = value ?? new RadDocument();
                document.EnsureLastParagraph();
                Invalidate();
            }
        }

        public DocumentView DocumentView { get; }

        public RootRadElement RootElement { get; } = new RootRadElement();

        public string ThemeName { get; set; }

        public bool IsReadOnly { get; set; }

        public bool AutoScroll { get; set; }

        public string HyperlinkToolTipFormatString { get; set; }

        public DocumentLayoutMode LayoutMode
        {
            get => document.LayoutMode;
            set => document.LayoutMode = value;
        }

        /// <summary>The formatting that typed text gets.</summary>
        public StyleDefinition CurrentEditingStyle
        {
            get
            {
                var style = new StyleDefinition();
                style.SetPropertyValue(Span.UnderlineTypeProperty, editingFormat.UnderlineType);
                style.SetPropertyValue(Span.FontFamilyProperty, editingFormat.FontFamily);
                style.SetPropertyValue(Span.FontSizeProperty, (float)editingFormat.FontSize);
                style.SetPropertyValue(Span.FontStyleProperty, editingFormat.FontStyle);
                return style;
            }
        }

        private void ApplyToSpans(Action<Span> change)
        {
            change(editingFormat);
            if (!document.Selection.IsEmpty)
            {
                foreach (var span in document.EnumerateChildrenOfType<Span>())
                {
                    change(span);
                }
            }

            document.OnContentChanged();
            Invalidate();
        }

        private void ApplyToParagraphs(Action<Paragraph> change)
        {
            var paragraphs = document.Selection.IsEmpty ? new[] { document.EnsureLastParagraph() } : document.EnumerateChildrenOfType<Paragraph>().ToArray();
            foreach (var paragraph in paragraphs)
            {
                change(paragraph);
            }

            document.OnContentChanged();
            Invalidate();
        }

        public void ToggleBold() => ApplyToSpans(s => s.FontStyle ^= TextStyle.Bold);

        public void ToggleItalic() => ApplyToSpans(s => s.FontStyle ^= TextStyle.Italic);

        public void ToggleUnderline()
        {
            var underline = editingFormat.UnderlineType == UnderlineType.None ? UnderlineType.Single : UnderlineType.None;
            ApplyToSpans(s => s.UnderlineType = underline);
        }

        public void ChangeFontFamily(string fontFamily) => ApplyToSpans(s => s.FontFamily = fontFamily);

        /// <summary>Sets the font size in DIP.</summary>
        public void ChangeFontSize(double fontSize) => ApplyToSpans(s => s.FontSize = fontSize);

        public void ChangeParagraphLeftIndent(double indent) => ApplyToParagraphs(p => p.LeftIndent = indent);

        public void ChangeParagraphRightIndent(double indent) => ApplyToParagraphs(p => p.RightIndent = indent);

        public void IncrementParagraphLeftIndent() => ApplyToParagraphs(p => p.LeftIndent += IndentStep);

        public void DecrementParagraphLeftIndent() => ApplyToParagraphs(p => p.LeftIndent = Math.Max(0, p.LeftIndent - IndentStep));

        /// <summary>Puts the current paragraph (or all selected ones) into a new list of the style, or out of
        /// any list for the None style.</summary>
        public void ChangeListStyle(ListStyle listStyle)
        {
            var list = listStyle.IsNone ? null : new DocumentList(listStyle);
            ApplyToParagraphs(p => p.ListItemInfo = list == null ? null : new ListItemInfo(list, 0));
        }

        public void Insert(string text)
        {
            if (IsReadOnly)
            {
                return;
            }

            if (!document.Selection.IsEmpty)
            {
                document.Delete(false);
            }

            var lines = text.Replace("\r\n", "\n").Split('\n');
            for (var i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                {
                    var previous = document.EnsureLastParagraph();
                    var paragraph = new Paragraph { ListItemInfo = previous.ListItemInfo == null ? null : new ListItemInfo(previous.ListItemInfo.List, previous.ListItemInfo.ListLevel), LeftIndent = previous.LeftIndent };
                    ((Section)previous.Parent).Blocks.Add(paragraph);
                }

                if (lines[i].Length > 0)
                {
                    document.EnsureLastParagraph().Inlines.Add(editingFormat.CopyFormatting(lines[i]));
                }
            }

            document.OnContentChanged();
            Invalidate();
        }

        public void InsertImage(Stream stream)
        {
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            using (var image = Image.FromStream(new MemoryStream(buffer.ToArray())))
            {
                var extension = new ImageFormatConverter().ConvertToString(image.RawFormat)?.ToLowerInvariant();
                InsertInline(new ImageInline(buffer.ToArray(), extension == "jpeg" || extension == "gif" || extension == "bmp" ? extension : "png", image.Width, image.Height));
            }
        }

        public void InsertImage(Bitmap bitmap)
        {
            using (var buffer = new MemoryStream())
            {
                bitmap.Save(buffer, ImageFormat.Png);
                InsertInline(new ImageInline(buffer.ToArray(), "png", bitmap.Width, bitmap.Height));
            }
        }

        /// <summary>
        /// Inserts the text as a link to the info's address, in the current editing format.
        /// </summary>
        public void InsertHyperlink(HyperlinkInfo hyperlinkInfo, string hyperlinkText)
        {
            var span = editingFormat.CopyFormatting(hyperlinkText);
            span.HyperlinkUri = hyperlinkInfo.NavigateUri;
            InsertInline(span);
        }

        private void InsertInline(Inline inline)
        {
            if (IsReadOnly)
            {
                return;
            }

            document.EnsureLastParagraph().Inlines.Add(inline);
            document.OnContentChanged();
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
        }

        protected override bool IsInputKey(Keys keyData) => (keyData & Keys.KeyCode) == Keys.Enter || (keyData & Keys.KeyCode) == Keys.Back || base.IsInputKey(keyData);

        /// <summary>
        /// Only Ctrl+A, and Delete with a selection, are handled. Arrow, Home and End keys do
        /// nothing here because the caret stays at the end, while in Telerik they move the caret.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Control && e.KeyCode == Keys.A)
            {
                document.Selection.SelectAll();
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Delete && !document.Selection.IsEmpty && !IsReadOnly)
            {
                DocumentView.Delete(false);
                e.Handled = true;
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (e.KeyChar == '\b')
            {
                Backspace();
            }
            else if (e.KeyChar == '\r')
            {
                Insert("\n");
            }
            else if (!char.IsControl(e.KeyChar))
            {
                Insert(e.KeyChar.ToString());
            }

            e.Handled = true;
        }

        private void Backspace()
        {
            if (IsReadOnly)
            {
                return;
            }

            if (!document.Selection.IsEmpty)
            {
                DocumentView.Delete(false);
                return;
            }

            var paragraph = document.EnsureLastParagraph();
            var last = paragraph.Inlines.Last;
            if (last is Span span && span.Text.Length > 1)
            {
                span.Text = span.Text.Substring(0, span.Text.Length - 1);
            }
            else if (last != null)
            {
                paragraph.Inlines.Remove(last);
            }
            else if (paragraph.Parent is Section section && section.Blocks.Count > 1)
            {
                section.Blocks.Remove(paragraph);
            }

            document.OnContentChanged();
            Invalidate();
        }

        /// <summary>
        /// LayoutMode, page size and margins are not used. Every paragraph is drawn in one top-down
        /// flow, starting 4 pixels from the edge, with no line wrapping. Telerik lays out pages in
        /// Paged mode and wraps text to the available width.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var y = 4f;
            var number = 0;
            foreach (var paragraph in document.EnumerateChildrenOfType<Paragraph>())
            {
                var x = 4f + (float)paragraph.LeftIndent;
                if (paragraph.IsInList)
                {
                    number++;
                    var marker = paragraph.ListItemInfo.List.Style.Levels[0].NumberingFormat == ListNumberingFormat.Decimal ? number + "." : "\u2022";
                    e.Graphics.DrawString(marker, Font, Brushes.Black, x, y);
                    x += 16;
                }
                else
                {
                    number = 0;
                }

                var lineHeight = (float)Font.Height;
                foreach (var inline in paragraph.Inlines)
                {
                    if (inline is Span span)
                    {
                        var style = (span.FontStyle.HasFlag(TextStyle.Bold) ? FontStyle.Bold : FontStyle.Regular)
                            | (span.FontStyle.HasFlag(TextStyle.Italic) ? FontStyle.Italic : FontStyle.Regular)
                            | (span.UnderlineType != UnderlineType.None ? FontStyle.Underline : FontStyle.Regular);
                        using (var font = new Font(span.FontFamily ?? Font.FontFamily.Name, (float)Math.Max(1, span.FontSize), style, GraphicsUnit.Pixel))
                        using (var brush = new SolidBrush(span.ForeColor))
                        {
                            var size = e.Graphics.MeasureString(span.Text, font);
                            e.Graphics.DrawString(span.Text, font, brush, x, y);
                            x += size.Width;
                            lineHeight = Math.Max(lineHeight, size.Height);
                        }
                    }
                    else if (inline is ImageInline image)
                    {
                        using (var bitmap = Image.FromStream(new MemoryStream(image.Data)))
                        {
                            e.Graphics.DrawImage(bitmap, x, y, (float)image.Width, (float)image.Height);
                        }

                        x += (float)image.Width;
                        lineHeight = Math.Max(lineHeight, (float)image.Height);
                    }
                    else if (inline is Break)
                    {
                        y += lineHeight;
                        x = 4f + (float)paragraph.LeftIndent;
                    }
                }

                y += lineHeight + 2;
            }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
