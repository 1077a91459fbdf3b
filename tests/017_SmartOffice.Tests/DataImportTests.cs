using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;
using EVLENO.Adaptor;
using EVLENO.BaseWordAddIn;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using EVLENO.XSD;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Model;
using NTemplate;
using SmartOffice.Word.BusinessLogic;
using SmartOffice.Word.TemplateLibrary;
using SmartWordInterface;
using Spring.Context.Support;
using Xunit;

/// <summary>
/// Work items in the shape the team-server library generates them (root, a group per work item
/// type, an element per work item) imported into the in-memory Word document through the interop
/// import, the way the add-in's Get Work Item does.
/// </summary>
public class DataImportTests
{
    // The add-in's template file names the library's templates by object name.
    private const string TemplatesXml =
        "<templates>" +
        "<template objectName='Table' name='Table'/>" +
        "<template objectName='Form' name='Form'/>" +
        "</templates>";

    /// <summary>
    /// The chain is Root, then TaskGroup, then unbounded Task elements typed by the Task
    /// complexType with ID, Title and State. The appinfo names the work item type.
    /// </summary>
    private const string Xsd =
        "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' xmlns:ns='urn:project' targetNamespace='urn:project' elementFormDefault='qualified'>" +
        "<xs:element name='Root'><xs:complexType><xs:sequence><xs:element name='TaskGroup'><xs:complexType><xs:sequence>" +
        "<xs:element name='Task' type='ns:Task' maxOccurs='unbounded'/></xs:sequence></xs:complexType></xs:element></xs:sequence></xs:complexType></xs:element>" +
        "<xs:complexType name='Task'><xs:annotation><xs:appinfo>Task</xs:appinfo></xs:annotation><xs:sequence>" +
        "<xs:element name='ID' type='xs:int'/><xs:element name='Title' type='xs:string'/><xs:element name='State' type='xs:string'/>" +
        "</xs:sequence></xs:complexType></xs:schema>";

    /// <summary>
    /// Two tasks, ids 7 and 8. Their order gives the positions Task[1] and Task[2] checked below.
    /// </summary>
    private const string Data =
        "<ns:Root xmlns:ns='urn:project'><ns:TaskGroup>" +
        "<ns:Task><ns:ID>7</ns:ID><ns:Title>Write the report</ns:Title><ns:State>New</ns:State></ns:Task>" +
        "<ns:Task><ns:ID>8</ns:ID><ns:Title>Send the report</ns:Title><ns:State>Done</ns:State></ns:Task>" +
        "</ns:TaskGroup></ns:Root>";

    private readonly WordApplication _word = new WordApplication();
    private readonly Document _document;
    private readonly WordHost _host;
    private readonly ContentControlRepository _repository;
    private readonly Schema _schema;

    public DataImportTests()
    {
        // The template classes are registered under the names the template file uses, so loading
        // can resolve each objectName. GetType with true throws if a class is missing, so a
        // renamed class fails here.
        var context = (StaticApplicationContext)ContextRegistry.GetContext();
        context.RegisterPrototype("Table", typeof(TemplateContainer).Assembly.GetType("SmartOffice.Word.TemplateLibrary.GroupTemplates.TableTemplate", true));
        context.RegisterPrototype("Form", typeof(TemplateContainer).Assembly.GetType("SmartOffice.Word.TemplateLibrary.GroupTemplates.SimpleFormTemplate", true));

        var xmlSchema = XmlSchema.Read(new StringReader(Xsd), null);
        var schemas = new XmlSchemaSet();
        schemas.Add(xmlSchema);
        // Compiling throws on an invalid schema, so a broken Xsd fails in the constructor rather
        // than inside the import.
        schemas.Compile();
        _schema = new Schema(xmlSchema);
        _document = _word.Documents.Add();
        _host = new WordHost(_word);
        _repository = new ContentControlRepository(_document, 16, null) { EvlenoSchema = _schema };
    }

    [Fact]
    public void WorkItemsAreImportedIntoTheDocumentAndBoundToTheirFields()
    {
        var import = new SectionBasedDataImport(_host, Engine.LoadTemplates<DataContextTag, string>(XDocument.Parse(TemplatesXml)), new List<DynamicTemplate>(), _document, false);

        bool cancelled;
        import.ImportAllProcess(null, null, _host, new TfsDataSource(XDocument.Parse(Data), _schema, _repository), _repository, "Import", true, false, out cancelled);

        var imported = _repository.BaseContentControls.Where(control => control.IsImported).ToList();
        // Task[1] is the task with id 7, and Task[2] is the one with id 8.
        Assert.Contains(imported, control => control.XPath.EndsWith("Task[1]/ns:Title[1]") && control.Control.Range.Text == "Write the report");
        Assert.Contains(imported, control => control.XPath.EndsWith("Task[2]/ns:State[1]") && control.Control.Range.Text == "Done");
    }

    [Fact]
    public void ASectionImportLeavesOutTheWorkItemsTheDocumentAlreadyHolds()
    {
        var data = XDocument.Parse(Data);
        var tasks = data.Root.Elements().Single().Elements().ToList();
        var form = Engine.LoadTemplates<DataContextTag, string>(XDocument.Parse(TemplatesXml)).First(template => template.Name == "Form");
        // The insertion point is one before the end of the document content.
        object end = _document.Content.End - 1;
        // Root, then TaskGroup, then Task: the form template is applied to the Task element.
        var task = _schema.RootElements[0].SubElements.Single().SubElements.Single();
        TemplateUtility.ApplyTemplate(new TemplateContainer(form, new DataContextTag(_host) { Element = task, Range = _document.Range(ref end, ref end), Repository = _repository, GroupLevel = 1 }), _host);
        Assert.NotEmpty(_repository.BaseContentControls);
        // Every control is marked as holding work item 7, so the document counts task 7 as already
        // imported.
        _repository.BaseContentControls.ForEach(control => control.MetaInfo.SysRef.Add(new SysRef { Id = "7" }));
        var import = new SectionBasedDataImport(_host, new ITemplate<DataContextTag, string>[0], new List<DynamicTemplate>(), _document, false);

        var toImport = import.GetUnMappedGroupElements(tasks, new TfsDataSource(data, _schema, _repository), _repository);

        // Only task 8 is left to import.
        Assert.Equal(new[] { tasks[1] }, toImport);
    }

    [Fact]
    public void ADataUpdateRemovesEveryElementThatNoControlHoldsAnyMore()
    {
        var data = XDocument.Parse(Data);
        var title = data.Root.Descendants().First(element => element.Name.LocalName == "Title");
        // The only path held is the absolute XPath of the first Title. The control list passed
        // below is empty.
        var kept = new Hashtable { { "title", title.GetAbsoluteXPath() } };
        var import = new DataImportBusinessLogic(_host, new List<DynamicTemplate>(), _document);

        Assert.True(import.UpdateDataXml(new List<BaseContentControl>(), null, ref data, _repository, new Hashtable(), ref kept));

        // The kept Title and its ancestors stay. The second Task and the first Task's ID and State
        // are removed.
        Assert.Equal(new[] { "Root", "TaskGroup", "Task", "Title" }, data.Root.DescendantsAndSelf().Select(element => element.Name.LocalName));
    }
}
