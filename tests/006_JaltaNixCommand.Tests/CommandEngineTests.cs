using System.Collections.Generic;
using System.Reflection;
using System.Xml.Linq;
using JaltaNix.Command;
using Xunit;

[CommandParam("AddItem")]
public class AddItemParam
{
    [CommandProperty("name")]
    public string Name { get; set; }

    [CommandProperty("count")]
    public string Count { get; set; }
}

[CommandImplementor(typeof(AddItemParam))]
public class AddItemCommand
{
    /// <summary>
    /// Static, so every instance the engine creates records here. Invoke clears it first.
    /// </summary>
    public static readonly List<string> Runs = new List<string>();

    [CommandExecutor(typeof(AddItemParam))]
    public void Run(AddItemParam param)
    {
        Runs.Add(param.Name + ":" + param.Count);
    }
}

public class CommandEngineTests
{
    private static List<string> Invoke(string xml)
    {
        AddItemCommand.Runs.Clear();
        // Scans this test assembly for the attributed param, implementor and executor types.
        CommandEngine.Invoker.InitializeEngine(new List<Assembly> { typeof(AddItemCommand).Assembly });
        CommandEngine.Invoker.InvokeCommands(XDocument.Parse(xml));
        return AddItemCommand.Runs;
    }

    [Fact]
    public void RunsTheAttributedCommandWithItsParameters()
    {
        Assert.Equal(new[] { "a:2" }, Invoke("<commands><AddItem name='a' count='2'/></commands>"));
    }

    [Fact]
    public void SkipsAnUnknownCommandAndIgnoresAnUnknownParameter()
    {
        // The unknown element is skipped and "size" is ignored. Count stays null and concatenates
        // as empty, giving "b:".
        Assert.Equal(new[] { "b:" }, Invoke("<commands><Unknown name='x'/><AddItem name='b' size='9'/></commands>"));
    }
}
