using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EVLENO.Adaptor;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.XSD;
using JaltaNix.Word.TemplateLibrary;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Model;
using NTemplate;
using SmartOffice.Word.TemplateLibrary;
using SmartWordInterface;
using Spring.Context.Support;
using Xunit;

public class WordTemplateTests
{
    // The add-in's template file names the library's templates by object name.
    private const string TemplatesXml =
        "<templates>" +
        "<template objectName='Table' name='Table'/>" +
        "<template objectName='Form' name='Form'/>" +
        "<template objectName='Heading' name='Heading'><template objectName='Form' name='Form'/></template>" +
        "<template objectName='Field' name='Field'><template objectName='PlainText' name='PlainText'/></template>" +
        "</templates>";

    private readonly WordApplication _word = new WordApplication();
    private readonly Document _document;
    private readonly WordHost _host;
    private readonly ContentControlRepository _repository;
    private readonly Schema _schema;

    public WordTemplateTests()
    {
        var context = (StaticApplicationContext)ContextRegistry.GetContext();
        context.RegisterPrototype("Table", LibraryType("GroupTemplates.TableTemplate"));
        context.RegisterPrototype("Form", LibraryType("GroupTemplates.SimpleFormTemplate"));
        context.RegisterPrototype("Heading", LibraryType("GroupTemplates.HeadingTemplate"));
        context.RegisterPrototype("Field", LibraryType("GroupTemplates.FieldTemplate"));
        context.RegisterPrototype("PlainText", LibraryType("FieldTemplates.PlainTextControlTemplate"));

        _document = _word.Documents.Add();
        _host = new WordHost(_word);
        _repository = new ContentControlRepository(_document, 16, null);
        var schemas = new SchemaRepository();
        schemas.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tasks.xsd"), "urn:tasks");
        _schema = schemas["urn:tasks"];
        _repository.EvlenoSchema = _schema;
    }

    private static Type LibraryType(string name)
    {
        return typeof(TemplateContainer).Assembly.GetType("SmartOffice.Word.TemplateLibrary." + name, true);
    }

    private ITemplate<DataContextTag, string> Template(string name)
    {
        return Engine.LoadTemplates<DataContextTag, string>(XDocument.Parse(TemplatesXml)).First(template => template.Name == name);
    }

    private DataContextTag Context(Element element)
    {
        object end = _document.Content.End - 1;
        return new DataContextTag(_host) { Element = element, ElementCode = element.XsdTag.TagString, Range = _document.Range(ref end, ref end), Repository = _repository, GroupLevel = 1 };
    }

    private Element Task
    {
        get { return _schema.RootElements[0].SubElements.Single(element => element.Name == "Task"); }
    }

    /// <summary>
    /// The schema element each content control in the document stands for, read from its tag
    /// ("document guid,xsd tag,…").
    /// </summary>
    private string[] FieldsInDocument()
    {
        return _document.ContentControls.Cast<ContentControl>()
            .Select(control => _schema.GetElementByXsdTag(control.Tag.Split(',')[1]).Name)
            .ToArray();
    }

    [Theory]
    [InlineData("Form")]
    [InlineData("Table")]
    [InlineData("Heading")]
    public void AGroupTemplatePutsAFieldPerElementIntoTheDocumentAndThePatternIdentifierFindsTheGroup(string name)
    {
        TemplateUtility.ApplyTemplate(new TemplateContainer(Template(name), Context(Task)), _host);

        Assert.Equal(new[] { "Title", "State", "Due" }, FieldsInDocument());
        var identified = new AddInPatternIdentifier(_repository, _schema, _document).GetIdentifiedTemplates(true);
        Assert.Equal(Task.XsdTag.TagString, Assert.Single(identified).GoupXsdTag);
    }

    /// <summary>
    /// As the ribbon inserts a smart part (022 InsertSmartPart): the template read back from the
    /// document's quick parts is applied at the caret, on an empty paragraph after the part.
    /// </summary>
    [Fact]
    public void ApplyFromTheRibbonInsertsTheSmartPartsQuickPartAtTheSelection()
    {
        TemplateUtility.ApplyTemplate(new TemplateContainer(Template("Form"), Context(Task)), _host);
        new AddInPatternIdentifier(_repository, _schema, _document).GetIdentifiedTemplates(true);
        var template = Assert.Single(new AddInPatternIdentifier(_repository, _schema, _document).GetIdentifiedTemplates());
        _document.Content.InsertParagraphAfter();
        _word.Selection.SetRange(_document.Content.End - 1, _document.Content.End - 1);

        template.Apply(false, null);

        Assert.Equal(new[] { "Title", "State", "Due", "Title", "State", "Due" }, FieldsInDocument());
    }

    /// <summary>
    /// A table smart part whose repeatable row is kept as a building block (no WordML stored) adds
    /// a row on repeat, also while the repository holds a hidden field, which has no Word control.
    /// </summary>
    [Fact]
    public void RepeatFromTheBuildingBlockAddsARowBesideAHiddenField()
    {
        TemplateUtility.ApplyTemplate(new TemplateContainer(Template("Table"), Context(Task)), _host);
        new AddInPatternIdentifier(_repository, _schema, _document).GetIdentifiedTemplates(true);
        var template = Assert.Single(new AddInPatternIdentifier(_repository, _schema, _document).GetIdentifiedTemplates());
        var table = _document.Tables[1];
        object description = Type.Missing;
        var block = _word.NormalTemplate.BuildingBlockEntries.Add(template.GoupXsdTag + "Repeatable", WdBuildingBlockTypes.wdTypeQuickParts,
            _repository.EvlenoProperty.DocumentGuid, table.Rows[table.Rows.Count].Range, ref description, WdDocPartInsertOptions.wdInsertContent);
        template.RepeatableQp.WordMl = null;
        template.RepeatableQp.Id = block.ID;
        var hidden = ContentControlFactory.CreateHiddenControl(Task.SubElements.Single(element => element.Name == "State"));
        hidden.MetaInfo.Id = Guid.NewGuid().ToString();
        _repository.Add(hidden);
        _word.Selection.SetRange(_document.Content.End - 1, _document.Content.End - 1);

        template.Apply();

        Assert.Equal(new[] { "Title", "State", "Due", "Title", "State", "Due" }, FieldsInDocument());
    }

    /// <summary>
    /// Two Task headings and a Task form under the second heading: the second Task is indented under the
    /// first, the form one step, and the form is the second Task's child (as a document's saved hierarchy
    /// may hold it). Outdenting both moves each one step (21.6 points) to the left.
    /// </summary>
    [Fact]
    public void OutdentMovesAChildUnderItsParentsHeadingLeftWithTheParent()
    {
        foreach (var name in new[] { "Heading", "Heading", "Form" })
        {
            TemplateUtility.ApplyTemplate(new TemplateContainer(Template(name), Context(Task)), _host);
            _document.Content.InsertParagraphAfter();
        }
        var logic = new HierarchyCreationBusinessLogic(_repository, _host);
        Func<string, BaseContentControl> first = group => _repository.BaseContentControls.Where(control => control.GroupId == group).OrderBy(control => control.StartRange).First();
        Func<string, double> textStart = group => Math.Round(first(group).Control.Range.Paragraphs.First.LeftIndent + Math.Min(first(group).Control.Range.Paragraphs.First.FirstLineIndent, 0f), 1);
        logic.PerformIndent(first("2").Control.Range);
        logic.PerformIndent(first("3").Control.Range);
        _repository.BaseContentControls.FindAll(control => control.GroupId == "3").ForEach(control => control.ParentId = "2");
        Assert.Equal(new[] { 43.2, 21.6 }, new[] { textStart("2"), textStart("3") });

        logic.PerformOutdent(_document.Range(first("2").StartRange, _repository.BaseContentControls.Max(control => control.EndRange)));

        Assert.Equal(new[] { 21.6, 0 }, new[] { textStart("2"), textStart("3") });
    }

    [Fact]
    public void GroupTemplatesRefuseAGroupWithoutSimpleFields()
    {
        var project = Context(_schema.RootElements[0]);

        Assert.False(Template("Table").IsApplicable(project));
        Assert.False(Template("Form").IsApplicable(project));
    }

    [Fact]
    public void TheFieldTemplateAppliesItsChildToTheOneElement()
    {
        var title = Task.SubElements.Single(element => element.Name == "Title");

        TemplateUtility.ApplyTemplate(new TemplateContainer(Template("Field"), Context(title)), _host);

        Assert.Equal(new[] { "Title" }, FieldsInDocument());
    }
}

/// <summary>
/// The pattern identifier as the add-in builds it (017's subclass): it does not stop to ask
/// whether values found in the new groups are kept.
/// </summary>
internal sealed class AddInPatternIdentifier : PatternIdentifier
{
    public AddInPatternIdentifier(ContentControlRepository repository, Schema schema, Document document)
        : base(repository, schema, repository.EvlenoProperty, document)
    {
        AskKeepDefaultValue = false;
    }
}
