using System;
using System.Collections;
using System.Configuration;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using SmartWord4TFSCustomActions;
using Xunit;

// Signs one DLL with a self-signed publisher that it trusts for the current user. Mono keeps
// HKLM in files; MONO_REGISTRY_PATH, set before the first registry access, moves it to this
// fixture's folder.
public class SignedLibrary : IDisposable
{
    /// <summary>
    /// Each fixture gets its own temp folder; Dispose deletes it with everything in it.
    /// </summary>
    public readonly string Folder = InstallerCustomActionTests.NewFolder();

    public readonly string SignedDll;

    private readonly X509Certificate2 publisher;

    public SignedLibrary()
    {
        // The variable holds for the whole process, so every registry write in this test class
        // lands in this folder.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Folder, "registry"));
        SignedDll = Path.Combine(Folder, "signed.dll");
        // Signing a copy leaves the assembly itself unsigned; the Unsigned.dll case relies on
        // that.
        File.Copy(typeof(InstallerCustomAction).Assembly.Location, SignedDll);
        // -r makes the certificate self-signed and -sv writes its private key; cert2spc turns it
        // into the SPC file signcode needs.
        InstallerCustomActionTests.Run("makecert", "-n \"CN=Custom Action Test\" -r -sv key.pvk cert.cer", Folder);
        InstallerCustomActionTests.Run("cert2spc", "cert.cer cert.spc", Folder);
        InstallerCustomActionTests.Run("signcode", "-spc cert.spc -v key.pvk signed.dll", Folder);
        publisher = new X509Certificate2(Path.Combine(Folder, "cert.cer"));
        // Adding the publisher to the current user's TrustedPublisher store is what makes
        // signed.dll count as trusted; Dispose removes it again.
        UsePublisherStore(store => store.Add(publisher));
    }

    public void Dispose()
    {
        UsePublisherStore(store => store.Remove(publisher));
        Directory.Delete(Folder, true);
    }

    private static void UsePublisherStore(Action<X509Store> action)
    {
        var store = new X509Store(StoreName.TrustedPublisher, StoreLocation.CurrentUser);
        // ReadWrite is needed for both Add and Remove.
        store.Open(OpenFlags.ReadWrite);
        action(store);
        store.Close();
    }
}

// The code under test needs MONO_IOMAP=all for its "\\" joins.
public class InstallerCustomActionTests : IClassFixture<SignedLibrary>, IDisposable
{
    private static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

    /// <summary>
    /// A new root per test holds the fake Visual Studio tree and the app folder.
    /// </summary>
    private readonly string root = NewFolder();

    private readonly string signedDll;

    public InstallerCustomActionTests(SignedLibrary library)
    {
        signedDll = library.SignedDll;

        // A Visual Studio 2015 root with Common7\IDE, registered under the VS7 key the code reads.
        using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\SxS\VS7"))
        {
            // The value points at root/vs; Common7/IDE is looked up beneath it.
            key.SetValue("14.0", Path.Combine(root, "vs"));
        }
    }

    public void Dispose()
    {
        Directory.Delete(root, true);
    }

    [Fact]
    public void CopyTFSLibrariesToApplicationFolder_CopiesTrustedDllsOfTheFoundVisualStudio()
    {
        var ide = Path.Combine(root, "vs", "Common7", "IDE");
        AddFile(ide, "PrivateAssemblies/Microsoft.TeamFoundation.Client.dll", signedDll);
        AddFile(ide, "PrivateAssemblies/Sub/Nested.dll", signedDll);
        // An unsigned dll, a signed file that is not a dll, and a dll under CommonExtensions must
        // all be left out.
        AddFile(ide, "PrivateAssemblies/Unsigned.dll", typeof(InstallerCustomAction).Assembly.Location);
        AddFile(ide, "PrivateAssemblies/readme.txt", signedDll);
        AddFile(ide, "Extensions/Team/Microsoft.TeamFoundation.Git.dll", signedDll);
        AddFile(ide, "CommonExtensions/Other.dll", signedDll);
        var app = Directory.CreateDirectory(Path.Combine(root, "app")).FullName;

        new InstallerCustomAction().CopyTFSLibrariesToApplicationFolder(app);

        Assert.Equal(new[] { "Microsoft.TeamFoundation.Client.dll", "Nested.dll" },
            FileNames(Path.Combine(app, "TFS2015", "PrivateAssemblies")));
        Assert.Equal(new[] { "Microsoft.TeamFoundation.Git.dll" }, FileNames(Path.Combine(app, "TFS2015", "Extensions")));
        // FileNames throws on a missing folder, so this also checks that ReferenceAssemblies is
        // created even when empty.
        Assert.Empty(FileNames(Path.Combine(app, "TFS2015", "ReferenceAssemblies")));
    }

    [Fact]
    public void CopyTFSLibrariesToApplicationFolder_SetsAsideTheOtherTfsFolders()
    {
        AddFile(Path.Combine(root, "vs", "Common7", "IDE"), "PrivateAssemblies/Microsoft.TeamFoundation.Client.dll", signedDll);
        var app = Directory.CreateDirectory(Path.Combine(root, "app")).FullName;
        Directory.CreateDirectory(Path.Combine(app, "TFS2013"));
        Directory.CreateDirectory(Path.Combine(app, "TFS2015"));

        new InstallerCustomAction().CopyTFSLibrariesToApplicationFolder(app);

        // The other TFS folder is renamed with a leading '-', and TFS2015 is filled again; the
        // ordinal sort puts '-' before 'T'.
        Assert.Equal(new[] { "-TFS2013", "TFS2015" }, Directory.GetDirectories(app).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
    }

    [Fact]
    public void InstallThenUninstall_FillsAndRemovesTheTfsFolderOfTheTargetDir()
    {
        AddFile(Path.Combine(root, "vs", "Common7", "IDE"), "PrivateAssemblies/Microsoft.TeamFoundation.Client.dll", signedDll);
        var app = Directory.CreateDirectory(Path.Combine(root, "app")).FullName + Path.DirectorySeparatorChar;
        var config = Path.Combine(app, "TalleFen.dll.config");
        // It starts as "true"; the install is expected to turn it to "false".
        WriteConfig(config, "EnableAppInsights", "true");
        // The parameter installutil makes of "/targetdir=..." on Windows (Mono's parser keeps the
        // slash in the name and lower-cases the value).
        var installer = new InstallerCustomAction { Context = new InstallContext() };
        installer.Context.Parameters["targetdir"] = app;
        // The same state is passed to Install, OnAfterInstall and Uninstall, as the Installer
        // framework does.
        var state = new Hashtable();

        installer.Install(state);
        // Mono's Installer.Install raises no events; its installutil calls OnAfterInstall itself.
        typeof(Installer).GetMethod("OnAfterInstall", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(installer, new object[] { state });

        Assert.True(File.Exists(Path.Combine(app, "TFS2015", "PrivateAssemblies", "Microsoft.TeamFoundation.Client.dll")));
        Assert.Equal("false", ReadSetting(config, "EnableAppInsights"));

        installer.Uninstall(state);

        Assert.False(Directory.Exists(Path.Combine(app, "TFS2015")));
        // Uninstall removes only the TFS folder; the config file stays.
        Assert.True(File.Exists(config));
    }

    [Fact]
    public void EncryptConfigurationSettings_EncryptsThenDecryptsAppSettings()
    {
        var config = Path.Combine(root, "SmartOfficeEncrypted.config");
        WriteConfig(config, "Password", "secret");

        var encrypted = InstallerCustomAction.EncryptConfigurationSettings(true, config);

        if (IsMono)
        {
            // Mono serializes the unchanged section as empty in Modified save mode (and has no
            // DPAPI provider): the save throws, the call returns null and nothing is encrypted.
            Assert.Null(encrypted);
            return;
        }

        // Encrypting protects the section and leaves no plain value in the file; decrypting
        // restores the readable value.
        Assert.True(encrypted.SectionInformation.IsProtected);
        Assert.DoesNotContain("secret", File.ReadAllText(config));
        Assert.False(InstallerCustomAction.EncryptConfigurationSettings(false, config).SectionInformation.IsProtected);
        Assert.Equal("secret", ReadSetting(config, "Password"));
    }

    [Fact]
    public void EncryptConfigurationSettings_DecryptOfAPlainSectionLeavesTheFile_UnknownSectionOrFileGivesNull()
    {
        var config = Path.Combine(root, "plain.config");
        WriteConfig(config, "Password", "secret");
        var before = File.ReadAllText(config);

        // Decrypting a section that is not protected still returns it and leaves the file byte for
        // byte.
        Assert.False(InstallerCustomAction.EncryptConfigurationSettings(false, config).SectionInformation.IsProtected);
        Assert.Equal(before, File.ReadAllText(config));
        // An unknown section name and a missing file both give null instead of an exception.
        Assert.Null(InstallerCustomAction.EncryptConfigurationSettings(true, config, "noSuchSection"));
        Assert.Null(InstallerCustomAction.EncryptConfigurationSettings(true, Path.Combine(root, "missing.config")));
    }

    [Theory]
    [InlineData(null, false)]
    [InlineData("", true)]
    [InlineData("Sub", true)]
    [InlineData("file.txt", false)]
    public void CheckFolderEmpty_CountsOnlyFilesOfAnExistingFolder(string content, bool expected)
    {
        var folder = Path.Combine(root, "check");
        if (content != null)
        {
            Directory.CreateDirectory(folder);
        }
        if (content == "Sub")
        {
            Directory.CreateDirectory(Path.Combine(folder, content));
        }
        if (content == "file.txt")
        {
            File.WriteAllText(Path.Combine(folder, content), "x");
        }

        Assert.Equal(expected, InstallerCustomAction.CheckFolderEmpty(folder));
    }

    [Theory]
    [InlineData(null, false)]
    [InlineData("", false)]
    [InlineData(@"C:\Program Files\Microsoft Office\root\Office16\", true)]
    public void DoesWordExist_NeedsAnInstallRootWithAPath(string path, bool exists)
    {
        const string installRoot = @"SOFTWARE\Microsoft\Office\16.0\Word\InstallRoot";
        // null writes no key; "" writes an empty Path, which is also rejected.
        if (path != null)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(installRoot))
            {
                key.SetValue("Path", path);
            }
        }

        try
        {
            var error = Record.Exception(() => new InstallerCustomAction().DoesWordExist());
            Assert.Equal(exists ? null : "Microsoft Word 2007 or higher must be installed.", error?.Message);
        }
        finally
        {
            // false: no exception when the key was never written, as in the null case.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Office", false);
        }
    }

    [Fact]
    public void InstallUtil_FindsAndRunsTheInstaller()
    {
        // Mono's installutil takes no /name=value parameters and gives the installer no Context.
        var output = Run("mono", "/usr/lib/mono/4.5/installutil.exe SmartWord4TFSCustomActions.dll",
            Path.GetDirectoryName(typeof(InstallerCustomAction).Assembly.Location));

        Assert.Contains("M: OnAfterInstall", output);
        Assert.Contains("M: OnCommitted", output);
    }

    internal static string Run(string fileName, string arguments, string folder)
    {
        var start = new ProcessStartInfo(fileName, arguments)
        {
            WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true
        };
        using (var process = Process.Start(start))
        {
            // The output is read to the end before WaitForExit, so a full pipe buffer cannot block
            // the child.
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // The output goes into the failure message.
            Assert.True(process.ExitCode == 0, fileName + ": " + output);
            return output;
        }
    }

    private static void AddFile(string folder, string name, string source)
    {
        var target = Path.Combine(folder, name);
        // Creates any missing parent folders, such as Sub/ for Nested.dll.
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        File.Copy(source, target);
    }

    /// <summary>
    /// Top-level files only, sorted ordinally so comparisons are stable; throws if the folder is
    /// missing.
    /// </summary>
    private static string[] FileNames(string folder) =>
        Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();

    private static void WriteConfig(string file, string key, string value) =>
        File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration><appSettings>" +
                                $"<add key=\"{key}\" value=\"{value}\" /></appSettings></configuration>");

    private static string ReadSetting(string file, string key) =>
        ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = file },
            ConfigurationUserLevel.None).AppSettings.Settings[key].Value;

    internal static string NewFolder() =>
        Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
}
