// Stands in for the format providers of the Telerik WinForms RichTextBox: HTML (HtmlFormatProvider and its
// settings), DOCX (DocxFormatProvider) and plain text (TxtFormatProvider). HTML is read with HtmlAgilityPack,
// DOCX is read and written with DocumentFormat.OpenXml.
using System;
using System.IO;
using System.Text;
using Telerik.WinControls.RichTextBox.Model;

namespace Telerik.WinControls.RichTextBox.FormatProviders
{
    public abstract class DocumentFormatProviderBase
    {
        public abstract RadDocument Import(Stream input);

        public abstract void Export(RadDocument document, Stream output);

        public RadDocument Import(byte[] input)
        {
            using (var stream = new MemoryStream(input))
            {
                return Import(stream);
            }
        }

        public byte[] ExportToArray(RadDocument document)
        {
            using (var stream = new MemoryStream())
            {
                Export(document, stream);
                return stream.ToArray();
            }
        }
    }

    /// <summary>A provider whose format is text: it also reads from and writes to strings.</summary>
    public abstract class TextBasedFormatProviderBase : DocumentFormatProviderBase
    {
        public abstract RadDocument Import(string input);

        public abstract string Export(RadDocument document);

        public override RadDocument Import(Stream input)
        {
            using (var reader = new StreamReader(input, Encoding.UTF8))
            {
                return Import(reader.ReadToEnd());
            }
        }

        public override void Export(RadDocument document, Stream output)
        {
            var bytes = Encoding.UTF8.GetBytes(Export(document));
            output.Write(bytes, 0, bytes.Length);
        }
    }
}

namespace Telerik.WinControls.RichTextBox.FormatProviders.Txt
{
    using System.Linq;
    using Telerik.WinControls.RichTextBox.FormatProviders;

    public class TxtFormatProvider : TextBasedFormatProviderBase
    {
        /// <summary>One paragraph per line.</summary>
        public override RadDocument Import(string input)
        {
            var document = new RadDocument();
            var section = new Section();
            document.Sections.Add(section);
            foreach (var line in (input ?? string.Empty).Replace("\r\n", "\n").Split('\n'))
            {
                var paragraph = new Paragraph();
                if (line.Length > 0)
                {
                    paragraph.Inlines.Add(new Span(line));
                }

                section.Blocks.Add(paragraph);
            }

            return document;
        }

        /// <summary>The text of each paragraph, one per line; table cells are separated by tabs.</summary>
        public override string Export(RadDocument document)
        {
            var lines = document.Sections.SelectMany(s => s.Blocks).SelectMany(BlockLines);
            return string.Join("\r\n", lines);
        }

        private static System.Collections.Generic.IEnumerable<string> BlockLines(Block block)
        {
            if (block is Paragraph paragraph)
            {
                return new[] { paragraph.GetText() };
            }

            var table = (Table)block;
            return table.Rows.Select(r => string.Join("\t", r.Cells.Select(c => string.Join(" ", c.Blocks.SelectMany(BlockLines)))));
        }
    }
}
