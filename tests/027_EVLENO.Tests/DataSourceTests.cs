/*
 * Loads a two-task data document with its schema into a TfsDataSource and checks how each element
 * is mapped. The tests cover group versus field, positional XPaths, lookup by XPath and the
 * following sibling element.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;
using EVLENO.BaseWordAddIn;
using EVLENO.XSD;
using Xunit;

public class DataSourceTests
{
    private const string Xsd =
        "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' xmlns:tns='urn:tasks' targetNamespace='urn:tasks' elementFormDefault='qualified'>" +
        "<xs:element name='Project'><xs:complexType><xs:sequence><xs:element name='Task' maxOccurs='unbounded'><xs:complexType><xs:sequence>" +
        "<xs:element name='Title' type='xs:string'/><xs:element name='State' type='xs:string' minOccurs='0'/>" +
        "</xs:sequence></xs:complexType></xs:element></xs:sequence></xs:complexType></xs:element></xs:schema>";

    /// <summary>
    /// The first Task has a Title and a State and the second has only a Title, so XPaths to State
    /// exist for Task 1 only.
    /// </summary>
    private const string Data =
        "<tns:Project xmlns:tns='urn:tasks'><tns:Task><tns:Title>A</tns:Title><tns:State>New</tns:State></tns:Task>" +
        "<tns:Task><tns:Title>B</tns:Title></tns:Task></tns:Project>";

    /// <summary>The import's data source as the document generator service builds it: data and schema only.</summary>
    private static TfsDataSource Load()
    {
        var xsd = XmlSchema.Read(new StringReader(Xsd), null);
        var set = new XmlSchemaSet();
        set.Add(xsd);
        // Compiling fills in post-compilation information on xsd itself. Only that compiled xsd
        // goes on to the data source; the set does not.
        set.Compile();
        var source = new TfsDataSource(XDocument.Parse(Data), new Schema(xsd));
        // Load calls this before returning, so every test queries an already loaded source.
        source.LoadDataInMemory();
        return source;
    }

    [Fact]
    public void ImportDataIsMappedIntoGroupsAndTheirFields()
    {
        var source = Load();
        var task = source.XDocument.Root.Elements().Last();

        var group = source.GetDataToTemplateMapping(task);
        var field = source.GetDataToTemplateMapping(task.Elements().First());

        Assert.True(group.IsGroup);
        // The XPaths carry positions: Task[2] is the second Task, and a field under it gets [1].
        Assert.Equal("/tns:Project/tns:Task[2]", group.Xpath);
        Assert.False(field.IsGroup);
        Assert.Equal("/tns:Project/tns:Task[2]/tns:Title[1]", field.Xpath);
        Assert.Equal(group.Xpath, field.GroupId);
        Assert.Equal("Title", field.Element.Name);
        Assert.Equal("B", field.Value);
        // Five is the number of elements below the root: two Task groups plus the fields Title,
        // State and Title.
        Assert.Equal(5, source.DataToTemplateMappings.Count());
    }

    [Fact]
    public void AFieldIsFoundByItsXPath()
    {
        var source = Load();
        var state = source.XDocument.Root.Elements().First().Elements().Last();

        Assert.Same(source.GetDataToTemplateMapping(state), source.GetDataToTemplateMapping("/tns:Project/tns:Task[1]/tns:State[1]"));
        // Task 2 has no State, so this XPath maps to nothing.
        Assert.Null(source.GetDataToTemplateMapping("/tns:Project/tns:Task[2]/tns:State[1]"));
    }

    [Fact]
    public void TheNextElementIsTheFollowingSibling()
    {
        var source = Load();
        var tasks = source.XDocument.Root.Elements().ToArray();
        var title = source.GetDataToTemplateMapping(tasks[0].Elements().First());
        var state = source.GetDataToTemplateMapping(tasks[0].Elements().Last());

        // Title's next XPath is its following sibling, State. State is the last child, so it has
        // no next element.
        Assert.Equal("/tns:Project/tns:Task[1]/tns:State[1]", title.NextElementXpath);
        Assert.Same(tasks[1], source.GetDataToTemplateMapping(tasks[0]).NextElement);
        Assert.Null(state.NextElement);
    }
}
