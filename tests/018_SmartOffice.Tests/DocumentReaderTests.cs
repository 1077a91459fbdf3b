using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using EVLENO.Domain.ContentControl.Word;
using Microsoft.Office.Model;
using SmartOffice.Word.OpenXml.BusinessLogic.ReverseEngineering;
using Xunit;
using WordDocument = Microsoft.Office.Interop.Word.Document;
using Table = DocumentFormat.OpenXml.Wordprocessing.Table;

/// <summary>
/// Reverse engineering of a plain document made for the test: a selection of it is read into its
/// headings (the groups to tag) and the tables under headings.
/// </summary>
public class DocumentReaderTests : IDisposable
{
    /// <summary>
    /// A unique file per test instance, deleted in Dispose.
    /// </summary>
    private readonly string _path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".docx");

    public void Dispose()
    {
        File.Delete(_path);
    }

    private static Paragraph Para(string text, string style = null)
    {
        var paragraph = new Paragraph(new Run(new Text(text)));
        // Only headings get paragraph properties. Plain paragraphs carry no style.
        if (style != null)
            paragraph.PrependChild(new ParagraphProperties(new ParagraphStyleId { Val = style }));
        return paragraph;
    }

    private static TableRow Row(params string[] cells)
    {
        return new TableRow(cells.Select(cell => new TableCell(Para(cell))));
    }

    private WordDocument Open()
    {
        // Disposing the package saves and closes the file before Word opens it.
        using (var document = WordprocessingDocument.Create(_path, WordprocessingDocumentType.Document))
        {
            var main = document.AddMainDocumentPart();
            // Two Heading1 paragraphs with text, one empty Heading1, and a table with a header row
            // under "Open tasks", followed by a closing plain paragraph.
            main.Document = new Document(new Body(
                Para("Login fails", "Heading1"),
                Para("The sign-in page stays blank."),
                Para("", "Heading1"),
                Para("Open tasks", "Heading1"),
                new Table(new TableProperties(new TableLook { FirstRow = true }), Row("Title", "State"), Row("Write tests", "New")),
                Para("End")));
        }
        object path = _path;
        return new WordApplication().Documents.Open(ref path);
    }

    [Fact]
    public void TheSelectionIsReadIntoItsHeadingsAndTheTablesUnderHeadings()
    {
        var document = Open();
        var reader = new DocumentReader(new ContentControlRepository(document, 16, null), null, document.Content);

        var levels = reader.GetAllHeadingLevels();
        reader.SetTableList();

        // Every heading in the document is level 1.
        Assert.Equal(new[] { 1 }, levels);
        var context = reader.autoTagContext;
        Assert.Equal(new[] { "Login fails", "Open tasks" }, context.HeadingParagraphsLevels.Keys.Select(paragraph => paragraph.InnerText));
        // The empty Heading1 is not a heading to tag. It is kept apart as an empty heading.
        Assert.Single(context.EmptyHeadingParagraphs);
        var table = Assert.Single(context.TableList);
        // The table takes its name and level from the heading above it.
        Assert.Equal("Open tasks", table.TableName);
        Assert.Equal(1, table.Level);
    }
}
