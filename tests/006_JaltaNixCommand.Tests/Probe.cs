using Xunit;
public class Probe { [Fact] public void Runs() { Assert.NotNull(JaltaNix.Command.CommandEngine.Invoker); } }
