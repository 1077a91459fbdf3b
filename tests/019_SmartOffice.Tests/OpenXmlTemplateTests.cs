/*
 * Applies the Open XML group templates to the Task group of Tasks.xsd and reopens the saved .docx
 * to check what they wrote: tables, labelled fields, styled headings and list numbering. Build
 * clears the static BaseTemplate.WordDocument before and after each build, so no document is
 * carried from one test to the next. FieldsFoundAgain maps each content control's tag back to a
 * schema element, in document order, so the expected Title, State and Due sequences also check the
 * order in which fields were laid out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.XSD;
using NTemplate;
using SmartOffice.Word.OpenXml.TemplateLibrary;
using SmartOffice.Word.OpenXml.TemplateLibrary.GroupTemplates;
using SmartWordInterface;
using Xunit;

public class OpenXmlTemplateTests
{
    /// <summary>
    /// Build passes this as the repository's TemplateGuid, and FieldsFoundAgain asserts it as the
    /// first part of every tag.
    /// </summary>
    private const string DocumentGuid = "doc-1";

    private static Schema LoadSchema()
    {
        var repository = new SchemaRepository();
        repository.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tasks.xsd"), "urn:tasks");
        return repository["urn:tasks"];
    }

    private static Element TaskGroup(Schema schema)
    {
        // Single throws unless exactly one Task element sits under the first root element.
        return schema.RootElements[0].SubElements.Single(element => element.Name == "Task");
    }

    /// <summary>
    /// Applies the template to the group the way the document generator does (the shared package
    /// set first) and hands back the saved .docx reopened.
    /// </summary>
    private static WordprocessingDocument Build(ITemplate<DataContextTag, List<OpenXmlElement>> template, Element group, List<DataFilter> filter = null)
    {
        var stream = new MemoryStream();
        BaseTemplate.WordDocument = null;
        using (BaseTemplate.CreateDocument(stream))
        {
            // GroupLevel 1 applies the template as a top-level group; Filter stays null unless a
            // test passes one.
            var result = template.ApplyTemplate(new DataContextTag(null)
            {
                Element = group,
                Repository = new GenericControlRepository { TemplateGuid = DocumentGuid },
                GroupLevel = 1,
                Filter = filter
            });
            Assert.NotNull(result);
        }
        // Cleared again after the using block has closed the package, so a later test never finds
        // this document set.
        BaseTemplate.WordDocument = null;
        // ToArray takes the bytes once the package is closed, and false opens the copy read-only.
        return WordprocessingDocument.Open(new MemoryStream(stream.ToArray()), false);
    }

    /// <summary>
    /// The schema elements the document's content controls stand for, found again from the
    /// "document guid,xsd tag" each control carries.
    /// </summary>
    private static string[] FieldsFoundAgain(WordprocessingDocument document, Schema schema)
    {
        // Each tag is split on commas: part 0 must be DocumentGuid and part 1 is the xsd tag
        // looked up in the schema.
        return document.MainDocumentPart.Document.Body.Descendants<SdtElement>()
            .Select(sdt => sdt.SdtProperties.GetFirstChild<Tag>().Val.Value.Split(','))
            .Select(tag => { Assert.Equal(DocumentGuid, tag[0]); return schema.GetElementByXsdTag(tag[1]).Name; })
            .ToArray();
    }

    [Fact]
    public void TableTemplateWritesAHeaderRowAndARowOfFieldsIntoTheDocx()
    {
        var schema = LoadSchema();
        using (var document = Build(new TableTemplate(), TaskGroup(schema)))
        {
            // Row 0 is the header row of element names, and row 1 holds the fields.
            var rows = document.MainDocumentPart.Document.Body.Elements<Table>().Single().Elements<TableRow>().ToArray();

            Assert.Equal(new[] { "Title", "State", "Due" }, rows[0].Elements<TableCell>().Select(cell => cell.InnerText));
            Assert.Equal(new[] { "Title", "State", "Due" }, FieldsFoundAgain(document, schema));
            // SingleOrDefault throws if the field row holds more than one date control, and
            // NotNull fails if it holds none.
            Assert.NotNull(rows[1].Descendants<SdtContentDate>().SingleOrDefault());
        }
    }

    [Fact]
    public void FormTemplateWritesALabelledFieldPerElement()
    {
        var schema = LoadSchema();
        using (var document = Build(new SimpleFormTemplate(), TaskGroup(schema)))
        {
            Assert.Equal(new[] { "Title", "State", "Due" }, FieldsFoundAgain(document, schema));
            var text = document.MainDocumentPart.Document.Body.InnerText;
            Assert.Contains("Title", text);
            Assert.Contains("Due", text);
        }
    }

    [Fact]
    public void HeadingTemplateWritesTheStyledGroupHeadingBeforeItsChildTable()
    {
        var schema = LoadSchema();
        var heading = new HeadingTemplate { Children = new ITemplate<DataContextTag, List<OpenXmlElement>>[] { new TableTemplate() } };
        using (var document = Build(heading, TaskGroup(schema)))
        {
            var body = document.MainDocumentPart.Document.Body;
            var first = body.Elements<Paragraph>().First();

            Assert.Equal("Heading1", first.ParagraphProperties.ParagraphStyleId.Val.Value);
            // TrimEnd drops trailing whitespace, so only the group name is compared.
            Assert.Equal("Task", first.InnerText.TrimEnd());
            Assert.True(body.Elements<Table>().Any());
            Assert.Equal(new[] { "Title", "State", "Due" }, FieldsFoundAgain(document, schema));
        }
    }

    [Fact]
    public void HeadingTemplatesSetAsAListWriteTheHeadingOnADefinedList()
    {
        var schema = LoadSchema();
        // The implicit array type is HeadingTemplate, so CustomHeadingTemplate goes through the
        // same steps as a HeadingTemplate.
        foreach (var heading in new[] { new HeadingTemplate(), new CustomHeadingTemplate() })
        {
            // With no children, only the heading paragraph is written.
            heading.Children = new ITemplate<DataContextTag, List<OpenXmlElement>>[0];
            heading.SetParamValue(HeadingTemplate.IsBulletParam, "true");
            using (var document = Build(heading, TaskGroup(schema), new List<DataFilter>()))
            {
                var first = document.MainDocumentPart.Document.Body.Elements<Paragraph>().First();
                var lists = document.MainDocumentPart.NumberingDefinitionsPart.Numbering.Elements<NumberingInstance>();

                Assert.Equal("Heading1", first.ParagraphProperties.ParagraphStyleId.Val.Value);
                // If the paragraph has no numbering, the null-conditional yields null, which is
                // not among the int? ids, so the assertion fails instead of throwing a
                // NullReferenceException.
                Assert.Contains(first.ParagraphProperties.NumberingProperties?.NumberingId.Val.Value, lists.Select(list => (int?)list.NumberID.Value));
            }
        }
    }

    [Fact]
    public void BulletTemplateWritesTheGroupAsAListParagraphOnADefinedList()
    {
        var schema = LoadSchema();
        using (var document = Build(new BulletTemplate(), TaskGroup(schema)))
        {
            var paragraph = document.MainDocumentPart.Document.Body.Elements<Paragraph>().Single();
            var lists = document.MainDocumentPart.NumberingDefinitionsPart.Numbering.Elements<NumberingInstance>();

            // The paragraph's numbering id must match a NumberingInstance defined in the numbering
            // part.
            Assert.Contains(paragraph.ParagraphProperties.NumberingProperties.NumberingId.Val.Value, lists.Select(list => list.NumberID.Value));
            Assert.Equal(new[] { "Title", "State", "Due" }, FieldsFoundAgain(document, schema));
        }
    }

    [Fact]
    public void GroupTemplatesRefuseAnElementWithoutSimpleFields()
    {
        // The first root element is Project, whose sub-elements are groups rather than simple
        // fields, so both templates must decline it.
        var project = LoadSchema().RootElements[0];
        var context = new DataContextTag(null) { Element = project };

        Assert.False(new TableTemplate().IsApplicable(context));
        Assert.False(new BulletTemplate().IsApplicable(context));
    }
}
