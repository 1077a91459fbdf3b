using System;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using JaltaNix.Word.Services;
using SmartWordInterface;
using Xunit;

public class DataXmlGeneratorServiceTests : IDisposable
{
    /// <summary>
    /// xUnit builds one class instance per test, so each test gets its own document file, and
    /// Dispose deletes it.
    /// </summary>
    private readonly string _path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".docx");

    public DataXmlGeneratorServiceTests()
    {
        // The using block closes the package before any test opens the same path.
        using (var document = WordprocessingDocument.Create(_path, WordprocessingDocumentType.Document))
        {
            // Id 101 is a block-level control and id 102 an inline one inside a paragraph, so each
            // control's WordML can be checked not to carry the other's text.
            document.AddMainDocumentPart().Document = new Document(new Body(
                new SdtBlock(new SdtProperties(new SdtId { Val = 101 }), new SdtContentBlock(new Paragraph(new Run(new Text("Steps to reproduce"))))),
                new Paragraph(new SdtRun(new SdtProperties(new SdtId { Val = 102 }), new SdtContentRun(new Run(new Text("Done")))))));
        }
    }

    public void Dispose()
    {
        File.Delete(_path);
    }

    [Fact]
    public void GetWordMlGivesTheContentOfTheControlAsAPackage()
    {
        var service = new DataXmlGeneratorService();
        service.OpenDocument(new GenericControlRepository(), _path);

        var block = service.GetWordMl("101");
        var inline = service.GetWordMl("102");

        Assert.Contains("pkg:package", block);
        Assert.Contains("Steps to reproduce", block);
        Assert.DoesNotContain("Done", block);
        Assert.Contains("Done", inline);
        Assert.DoesNotContain("Steps to reproduce", inline);
    }

    [Fact]
    public void AnUnknownControlOrNoOpenedDocumentGivesAnEmptyString()
    {
        var service = new DataXmlGeneratorService();
        // Without OpenDocument, and for an id with no control, the result is an empty string, not
        // an exception.
        Assert.Equal(string.Empty, service.GetWordMl("101"));

        service.OpenDocument(new GenericControlRepository(), _path);
        Assert.Equal(string.Empty, service.GetWordMl("7"));
    }

    [Fact]
    public void OpeningAMissingFileFails()
    {
        Assert.Throws<FileNotFoundException>(() => new DataXmlGeneratorService().OpenDocument(new GenericControlRepository(), _path + ".missing"));
    }
}
