/*
 * Tests template loading and rendering with GreetingTemplate. That template writes its prefix
 * parameter, then the data context, then each child's rendering in order, and applies only to data
 * that starts with its name. Each test registers the type in the Spring context, loads templates
 * from XML through Engine, and checks the rendered text or the templates picked for a data
 * context.
 */
using System.Linq;
using System.Xml.Linq;
using NTemplate;
using Spring.Context.Support;
using Xunit;

public class GreetingTemplate : BaseTemplate<string, string>
{
    private static readonly IParameter Prefix = new SingleValueParameter("prefix", null);

    public override string ApplyTemplate(string dataContext)
    {
        // A null Children is read as no children. With outer prefix 'Hi ' and one child with
        // prefix ', bye ', 'World' gives 'Hi World' followed by ', bye World'.
        return GetParamValue(Prefix) + dataContext + string.Concat((Children ?? Enumerable.Empty<ITemplate<string, string>>()).Select(child => child.ApplyTemplate(dataContext)));
    }

    public override bool IsApplicable(string datacontext)
    {
        return datacontext.StartsWith(Name);
    }

    public override bool IsMatchApplicable(string datacontext)
    {
        return IsApplicable(datacontext);
    }
}

public class EngineTests
{
    private static ITemplate<string, string>[] Load(string xml)
    {
        ((StaticApplicationContext)ContextRegistry.GetContext()).RegisterPrototype("greeting", typeof(GreetingTemplate));
        return Engine.LoadTemplates<string, string>(XDocument.Parse(xml)).ToArray();
    }

    [Fact]
    public void RendersANestedTemplateWithItsParameters()
    {
        var templates = Load("<templates><template objectName='greeting' name='W'><param name='prefix' value='Hi '/>"
                             + "<template objectName='greeting' name='W'><param name='prefix' value=', bye '/></template></template></templates>");

        Assert.Equal("Hi World, bye World", Assert.Single(templates).ApplyTemplate("World"));
    }

    [Fact]
    public void AnUnknownParameterReadsAsEmpty()
    {
        var template = Assert.Single(Load("<templates><template objectName='greeting' name='W'><param name='suffix' value='!'/></template></templates>"));

        Assert.Equal("World", template.ApplyTemplate("World"));
    }

    [Fact]
    public void OnlyApplicableTemplatesAreReturnedAndCanBePickedByName()
    {
        var templates = Load("<templates><template objectName='greeting' name='X'/><template objectName='greeting' name='W'/></templates>");

        var applicable = Engine.GetApplicableTemplates(templates, "World").ToList();

        // 'World' starts with 'W' but not with 'X', so only the second template applies.
        Assert.Same(templates[1], Assert.Single(applicable));
        Assert.Same(templates[1], applicable.Find(template => template.Name == "W"));
    }
}
