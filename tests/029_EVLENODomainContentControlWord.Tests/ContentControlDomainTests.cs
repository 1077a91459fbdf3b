using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;
using EVLENO.Adaptor;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.XSD;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Model;
using SmartWordInterface;
using Xunit;

public class ContentControlDomainTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own in-memory Word,
    /// document and repository.
    /// </summary>
    private readonly WordApplication _word = new WordApplication();
    private readonly Document _document;
    private readonly ContentControlRepository _repository;
    private readonly Schema _schema;

    public ContentControlDomainTests()
    {
        _document = _word.Documents.Add();
        // This fixed label lets each test check that removing a control leaves exactly "Task: "
        // and the closing paragraph mark.
        _document.Content.Text = "Task: ";
        _repository = new ContentControlRepository(_document, 16, null);
        var schemas = new SchemaRepository();
        var set = new XmlSchemaSet();
        set.Add("urn:task", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Task.xsd"));
        schemas.Load(set);
        _schema = schemas["urn:task"];
    }

    /// <summary>Adds a Word control of the type at the end of the text and lets the factory wrap it for the element.</summary>
    private BaseContentControl Create(WdContentControlType type, string element, bool multiLine)
    {
        // End minus 1 places the control before the document's final paragraph mark.
        object end = _document.Content.End - 1;
        object at = _document.Range(ref end, ref end);
        var word = _document.ContentControls.Add(type, ref at);
        // MultiLine is set before the factory runs, because it decides between the single-line and
        // multiline text classes.
        word.MultiLine = multiLine;
        // The ElementCode "0-0-1" is what ends up in the Word tag, after the repository's
        // TemplateGuid and a comma.
        var tag = new DataContextTag(new WordHost(_word))
        {
            Element = _schema.GetElementUsingString(element),
            Repository = _repository,
            Range = word.Range,
            ElementCode = "0-0-1",
            GroupId = 1,
            ParentId = 0
        };
        return ContentControlFactory.Create(word, tag);
    }

    /// <summary>
    /// The element decides read-only: the same Word type yields the read-only class for Owner and
    /// the editable one for Title.
    /// </summary>
    [Theory]
    [InlineData(WdContentControlType.wdContentControlText, "Title", false, typeof(SimpleTextContentControl))]
    [InlineData(WdContentControlType.wdContentControlText, "Owner", false, typeof(SimpleTextContentControlReadOnly))]
    [InlineData(WdContentControlType.wdContentControlText, "Title", true, typeof(MultilineTextContentControl))]
    [InlineData(WdContentControlType.wdContentControlRichText, "Title", false, typeof(RichTextContentControl))]
    [InlineData(WdContentControlType.wdContentControlRichText, "Owner", false, typeof(RichTextContentControlReadOnly))]
    public void TextKindsAreMadeReadBackAndRemoved(WdContentControlType type, string element, bool multiLine, Type kind)
    {
        MakeReadBackAndRemove(type, element, multiLine, kind);
    }

    /// <summary>
    /// Here the Word control type alone picks the class, always with the Title element.
    /// </summary>
    [Theory]
    [InlineData(WdContentControlType.wdContentControlCheckBox, typeof(CheckBoxContentControl))]
    [InlineData(WdContentControlType.wdContentControlComboBox, typeof(ComboBoxContentControl))]
    [InlineData(WdContentControlType.wdContentControlDropdownList, typeof(DropdownContentControl))]
    [InlineData(WdContentControlType.wdContentControlDate, typeof(DateContentControl))]
    [InlineData(WdContentControlType.wdContentControlPicture, typeof(PictureContentControl))]
    public void ChoiceDateAndPictureKindsAreMadeReadBackAndRemoved(WdContentControlType type, Type kind)
    {
        MakeReadBackAndRemove(type, "Title", false, kind);
    }

    private void MakeReadBackAndRemove(WdContentControlType type, string element, bool multiLine, Type kind)
    {
        var control = Create(type, element, multiLine);

        Assert.IsType(kind, control);
        Assert.Same(control, _repository[control.Id]);
        Assert.Same(control, Assert.Single(_repository.GetBaseContentControls(_document.Content)));
        Assert.Equal(_repository.TemplateGuid + ",0-0-1", control.Control.Tag);
        Assert.Equal(element, control.ElementName);

        var id = control.Id;
        // The wrapper is taken out of the repository first. Delete(true) then removes the Word
        // control together with its contents.
        Assert.True(_repository.Remove(control.Control));
        control.Control.Delete(true);

        Assert.Null(_repository[id]);
        // After removal, the indexer no longer finds the control, but its property entry remains,
        // marked Deleted.
        Assert.True(_repository.EvlenoProperty[id].Deleted);
        Assert.Equal(0, _document.ContentControls.Count);
        Assert.Equal("Task: \r", _document.Content.Text);
    }

    [Fact]
    public void AControlDeletedInTheDocumentIsDroppedAtItsNextLookup()
    {
        var control = Create(WdContentControlType.wdContentControlText, "Title", false);
        var id = control.Id;

        // Clearing the text deletes the control in Word without the repository being told.
        _document.Content.Text = string.Empty;

        // The repository notices the loss only when it is next asked, and drops the control then.
        Assert.Null(_repository[id]);
        Assert.Empty(_repository.BaseContentControls);
    }

    /// <summary>
    /// A rich-text value holding a row of empty content controls (as the add-in's OpenXml side writes fields without
    /// values) goes in at once: each control shows its placeholder once.
    /// </summary>
    [Fact]
    public void EmptyControlsOfARichTextValueShowTheirPlaceholderOnce()
    {
        var control = (RichTextContentControl)Create(WdContentControlType.wdContentControlRichText, "Title", false);
        // A field written without a value: empty properties and empty content.
        const string empty = "<w:sdt><w:sdtPr/><w:sdtContent/></w:sdt>";

        control.SetControlValue("<w:body xmlns:w='http://schemas.openxmlformats.org/wordprocessingml/2006/main'><w:p>" + empty + empty + empty + "</w:p></w:body>");

        var inner = control.Control.Range.ContentControls.Cast<ContentControl>();
        // Each of the three inner controls shows Word's default placeholder exactly once, not
        // repeated or doubled.
        Assert.Equal(Enumerable.Repeat("Click here to enter text.", 3), inner.Select(c => c.Range.Text));
    }

    /// <summary>Word 2013 and later keep only bound controls' data XML up to date, so an unbound control writes its own.</summary>
    [Fact]
    public void AnUnboundControlWritesItsTextIntoTheDataXml()
    {
        var control = Create(WdContentControlType.wdContentControlText, "Title", false);
        control.Control.Range.Text = "Crash on save";
        // The prefix here matches the one declared in the data document parsed below.
        control.XPath = "/ns:Task/ns:Title";
        // With bindings off, the control counts as unbound and must write its own value.
        _repository.KeepControlsBinding = false;
        var data = XDocument.Parse("<ns:Task xmlns:ns='urn:task'><ns:Title>Old</ns:Title></ns:Task>");

        control.UpdateBoundDataXml(data, 15);

        // Root.Value being exactly the new text shows that "Old" was replaced, not added to.
        Assert.Equal("Crash on save", data.Root.Value);
    }
}
