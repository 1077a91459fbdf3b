using System;
using System.IO;
using SmartOffice.TFSLibrary;
using Xunit;

/// <summary>
/// The add-in's connect job starts with TFSObjectFactory picking a version library from the
/// TFSLib setting. The host runs the add-in in a domain of its own, based in the add-in's folder
/// (the libraries lie in TFS20xx\ there) and reading the add-in's config (App.config here).
/// </summary>
public class TFSObjectFactoryTests
{
    [Fact]
    public void NewestLibraryInTheSettingGivesTheConnection()
    {
        var setup = new AppDomainSetup
        {
            ApplicationBase = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar,
            ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
        };
        var addInDomain = AppDomain.CreateDomain("add-in", null, setup);
        try
        {
            addInDomain.DoCallBack(PickLibrary);

            Assert.Equal("SmartOffice.TFSLibrary2019 16 ConnectionInfo2019", addInDomain.GetData("pick"));
        }
        finally
        {
            AppDomain.Unload(addInDomain);
        }
    }

    private static void PickLibrary()
    {
        var connection = TFSObjectFactory.CreateConnectionObject();
        AppDomain.CurrentDomain.SetData("pick", $"{TFSObjectFactory.TFSAssembly.GetName().Name} {TFSObjectFactory.TEVersion} {connection?.GetType().Name}");
    }
}
