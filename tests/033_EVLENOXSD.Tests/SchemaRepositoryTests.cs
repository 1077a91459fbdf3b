/*
 * Loads Tasks.xsd into a SchemaRepository either from a path or through an XmlSchemaSet, and
 * checks that both routes answer the same queries. The queries cover root elements, complex and
 * simple types, enumerations, xsd tags, and lookups by XPath and by prefixed name.
 */
using System.IO;
using System.Linq;
using System.Xml.Schema;
using EVLENO.XSD;
using Xunit;

public class SchemaRepositoryTests
{
    private const string Uri = "urn:tasks";
    private static readonly string Path = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Tasks.xsd");

    /// <summary>
    /// Both branches read the same file under the same namespace, and the schema is then fetched
    /// back by that namespace.
    /// </summary>
    private static Schema Load(bool compiled)
    {
        var repository = new SchemaRepository();
        if (compiled)
        {
            var set = new XmlSchemaSet();
            set.Add(Uri, Path);
            repository.Load(set);
        }
        else
        {
            repository.Load(Path, Uri);
        }
        return repository[Uri];
    }

    private static string[] Names(System.Collections.Generic.IEnumerable<IName> items)
    {
        return items.Select(item => item.Name).ToArray();
    }

    /// <summary>
    /// Each theory runs once per load route, with the same expectations for both.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AnswersElementsComplexTypesAndEnumerations(bool compiled)
    {
        var schema = Load(compiled);

        Assert.Equal(new[] { "Project" }, Names(schema.RootElements));
        var task = Assert.Single(schema.ComplexTypes);
        Assert.Equal("Task", task.Name);
        Assert.Equal(new[] { "Title", "State", "Due" }, Names(task.Sequence));
        Assert.Equal(new[] { "id", "changedBy" }, Names(task.Attributes));
        // Index 2 is Due, the third element in the sequence.
        Assert.True(task.Elements[2].IsDateType);
        var state = (SimpleType)task.Elements[1].Type;
        Assert.True(state.IsEnum);
        Assert.Equal(new[] { "New", "Done" }, Names(state.Elements));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void XsdTagsCountAttributesBeforeElements(bool compiled)
    {
        var schema = Load(compiled);

        // Attributes are counted first: id and changedBy take 0 and 1, Title takes 2, so State
        // ends in 3.
        var state = schema.GetElementByXsdTag("0-0-3");

        Assert.Equal("State", state.Name);
        Assert.Equal("0-0-3", state.XsdTag.TagString);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ATagFromAnXPathResolvesToItsElement(bool compiled)
    {
        var schema = Load(compiled);

        // Positions in the XPath, such as Task[2], do not change the tag, so the State of any Task
        // gives 0-0-3.
        Assert.Equal("0-0-3", schema.GetXsdTagByXpath("/tns:Project[1]/tns:Task[2]/tns:State[1]"));
        // An XPath without positions also resolves, through its tag, to the right element.
        Assert.Equal("Due", schema.GetElementByXsdTag(schema.GetXTagByXpath("/tns:Project/tns:Task/tns:Due")).Name);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AnEnumeratedFieldsValuesAreNamedByTheirValue(bool compiled)
    {
        var state = Load(compiled).GetElementByXsdTag("0-0-3");

        // The enumeration's values appear as sub elements, each named after its value.
        Assert.Equal(new[] { "New", "Done" }, Names(state.SubElements));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void PrefixedNamesResolveThroughTheRepository(bool compiled)
    {
        var schema = Load(compiled);

        Assert.Equal("Task", schema.GetElementType("tns:Task").Name);
        Assert.Equal("Project", schema.GetElement("tns:Project").Name);
    }

    [Fact]
    public void ARequiredTextTypeWithAPatternIsNoEnumeration()
    {
        var set = new XmlSchemaSet();
        // The pattern only requires one non-whitespace character. A pattern facet with no
        // enumeration values must not make the type count as an enum.
        set.Add(Uri, System.Xml.XmlReader.Create(new StringReader("<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' targetNamespace='urn:tasks'>" +
            "<xs:simpleType name='Text'><xs:restriction base='xs:string'><xs:pattern value='.*[^\\s].*' /></xs:restriction></xs:simpleType></xs:schema>")));
        var repository = new SchemaRepository();
        repository.Load(set);

        Assert.False(repository[Uri].SimpleTypes.Single().IsEnum);
    }

    [Fact]
    public void AnElementTheSchemaLacksIsNotFound()
    {
        var schema = Load(false);

        // Owner is not in the schema, so both the lookup by name and the lookup by XPath return
        // null.
        Assert.Null(schema.GetElementUsingString("Owner"));
        Assert.Null(schema.GetElemetByXpath("/tns:Project/tns:Owner[1]"));
    }
}
