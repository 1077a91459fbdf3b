using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using JaltaNix.AutoUpdater.AutoUpdateService;
using JaltaNix.AutoUpdater.Form;
using JaltaNix.AutoUpdater.Uc;
using Xunit;

public partial class AutoUpdaterTests : IDisposable
{
    // The build output (the test run may load the assemblies from a shadow copy).
    private static readonly string BinFolder = Path.GetDirectoryName(new Uri(typeof(AutoUpdaterRunner).Assembly.CodeBase).LocalPath);
    /// <summary>
    /// Each test gets its own instance and so a fresh folder. Served files, homes and temp folders
    /// are never shared, and Dispose deletes the folder.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "002_JaltaNix_" + Guid.NewGuid().ToString("N"));
    private readonly string _served;
    private readonly UpdateService.UpdateService _service;
    /// <summary>
    /// Five levels up from the build output is where the stubs folder is looked for. Changing the
    /// output folder's depth breaks this path.
    /// </summary>
    private static readonly string Msiexec = Path.GetFullPath(Path.Combine(BinFolder, "..", "..", "..", "..", "..", "stubs", "Msiexec"));
    private bool _installsUpdate;

    public AutoUpdaterTests()
    {
        _served = Directory.CreateDirectory(Path.Combine(_root, "served")).FullName;
        Directory.CreateDirectory(Path.Combine(_root, "home", ".config"));
        Directory.CreateDirectory(Path.Combine(_root, "tmp"));
        _service = new UpdateService.UpdateService(_served);
    }

    public void Dispose()
    {
        _service.Dispose();
        // Recursive, so it also removes what the child processes wrote under home and tmp.
        Directory.Delete(_root, true);
    }

    private void Serve(string relativePath, string content)
    {
        var path = Path.Combine(_served, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, content);
    }

    private string SetupFile(string installedVersion)
    {
        var path = Path.Combine(_root, "setup.xml");
        // ServerUrl points the updater at the in-process service. ProductVersion is the installed
        // version the served versions are compared with.
        File.WriteAllText(path, "<ArgumentsData><ProductName>SmartWord4TFS</ProductName><ProductTitle>SmartWord4DevOps</ProductTitle>"
            + "<ProductVersion>" + installedVersion + "</ProductVersion><ServerUrl>" + _service.ServiceUrl + "</ServerUrl>"
            + "<HelpModified>2020-01-01T00:00:00</HelpModified><BaseDirectory>" + _root + "</BaseDirectory></ArgumentsData>");
        return path;
    }

    /// <summary>The auto-updater's Main in a child process, its home and temp folders under _root.</summary>
    private Process StartAutoUpdater(params string[] args)
    {
        // The test executable is run under mono as the child. Each argument is wrapped in quotes
        // so paths with spaces stay one argument. Quotes inside an argument are not escaped.
        var psi = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(BinFolder, "002_JaltaNix.Tests.exe") }.Concat(args).Select(a => "\"" + a + "\"")))
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
        };
        if (_installsUpdate)
            psi.EnvironmentVariables["RUNNER_INSTALLS_UPDATE"] = "1";
        return Process.Start(InRoot(psi));
    }

    /// <summary>Home, data and temp folders under _root; the msiexec stand-in on PATH.</summary>
    private ProcessStartInfo InRoot(ProcessStartInfo psi)
    {
        psi.EnvironmentVariables["HOME"] = Path.Combine(_root, "home");
        psi.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(_root, "home", ".config");
        psi.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(_root, "home", ".local", "share");
        psi.EnvironmentVariables["TMPDIR"] = Path.Combine(_root, "tmp");
        psi.EnvironmentVariables["PATH"] = Msiexec + ":" + Environment.GetEnvironmentVariable("PATH");
        return psi;
    }

    /// <summary>Standard output up to the given line (true), or to the end of the run (false).</summary>
    private static bool ReadUntil(Process process, string line, List<string> lines)
    {
        // Reading runs on a task so the wait below can time out. A ReadLine blocked on a hung
        // child would otherwise hang the test.
        var read = Task.Run(() =>
        {
            string next;
            while ((next = process.StandardOutput.ReadLine()) != null)
            {
                lines.Add(next);
                // When line is null, no read line can equal it, because ReadLine's null ends the
                // loop. Reading then runs to the end of output and returns false.
                if (next == line)
                    return true;
            }
            return false;
        });
        if (!read.Wait(TimeSpan.FromSeconds(90)))
        {
            process.Kill();
            // Killing the child closes its output, so ReadLine returns null and this wait ends.
            // The lines gathered so far go into the failure message.
            read.Wait();
            Assert.Fail("the auto-updater did not finish: " + string.Join("|", lines));
        }
        return read.Result;
    }

    [Theory]
    [InlineData("2.0.0.0", true)]
    [InlineData("1.0.0.0", false)]
    public void Check_finds_an_update_only_when_the_service_holds_a_newer_version(string servedVersion, bool updateExpected)
    {
        Serve(Path.Combine(servedVersion, "setup.exe"), "setup " + servedVersion);
        Serve(Path.Combine(servedVersion, "SmartWord4TFS.msi"), "msi " + servedVersion);

        using (var process = StartAutoUpdater(SetupFile("1.0.0.0"), "AutoUpdaterTests"))
        {
            // Stops at this line with the process still running.
            var found = ReadUntil(process, "Updates are available.", new List<string>());
            Assert.Equal(updateExpected, found);
            if (found)
            {
                // The notifier stays in the tray, waiting for the user.
                Assert.False(process.WaitForExit(1000));
                process.Kill();
            }
            else
            {
                process.WaitForExit();
                // 100 is the exit code of a run with no newer version served.
                Assert.Equal(100, process.ExitCode);
            }
        }
    }

    [Fact]
    public void Check_stops_when_the_setup_file_does_not_exist()
    {
        using (var process = StartAutoUpdater(Path.Combine(_root, "missing.xml"), "AutoUpdaterTests"))
        {
            Assert.False(ReadUntil(process, "Updates are available.", new List<string>()));
            process.WaitForExit();
            // A missing setup file exits with 102, distinct from the 100 of a run that finds
            // nothing.
            Assert.Equal(102, process.ExitCode);
        }
    }

    [Fact]
    public void Downloadfiles_downloads_the_library_and_the_installer_copies_it_into_the_base_folder()
    {
        Serve(Path.Combine("TFSLib", "TeamExplorer", "Client.dll"), "client");
        Serve(Path.Combine("TFSLib", "TeamExplorer", "Client.pkgdef.txt"), "pkgdef");
        // The installer the code starts to copy the files: the auto-updater itself, as the add-in leaves it in temp.
        File.Copy(Path.Combine(BinFolder, "JaltaNix.AutoUpdater.exe"), Path.Combine(_root, "tmp", "Installer.exe"));
        var baseFolder = Path.Combine(_root, "base");
        var lines = new List<string>();

        using (var process = StartAutoUpdater("downloadfiles", "TeamExplorer", baseFolder, "SmartWord4TFS", "SmartWord4DevOps"))
        {
            ReadUntil(process, null, lines);
            process.WaitForExit();
            Assert.Equal(100, process.ExitCode);
        }

        Assert.Equal("MessageBox: Close instance(s) of SmartWord4TFS to take affect.", lines.Last());
        var libraryFolder = Path.Combine(_root, "home", ".config", "SmartOffice4TFS", "TeamExplorer");
        Assert.Equal("client", File.ReadAllText(Path.Combine(libraryFolder, "Client.dll")));
        // The served file ends in .pkgdef.txt, and the saved copy drops the .txt.
        Assert.Equal("pkgdef", File.ReadAllText(Path.Combine(libraryFolder, "Client.pkgdef")));
        var copied = Path.Combine(baseFolder, "Client.pkgdef");
        // The copy can land after the updater has exited, so it is polled: up to 100 tries of 300
        // ms, about 30 s.
        for (var i = 0; i < 100 && !File.Exists(copied); i++)
            Thread.Sleep(300);
        Assert.Equal("pkgdef", File.ReadAllText(copied));
    }

    [Fact]
    public void Download_puts_the_served_installer_into_a_new_temp_folder()
    {
        Serve(Path.Combine("3.1.0.0", "setup.exe"), "setup 3.1");
        Serve(Path.Combine("3.1.0.0", "SmartWord4TFS.msi"), "msi 3.1");
        ProjectData data;
        // Project data comes over basic HTTP from the in-process service.
        using (var client = new AutoUpdaterClient(new BasicHttpBinding(), new EndpointAddress(_service.ServiceUrl)))
        {
            data = client.GetProjectDataXml("SmartWord4DevOps");
        }
        var downloadUc = new DownloadUc(data, null, "SmartWord4TFS", "SmartWord4DevOps");
        DownloadInfo info = null;
        downloadUc.GetDownloadedInfo += downloaded => info = downloaded;

        using (var form = new Form())
        {
            form.Controls.Add(downloadUc);
            form.Show();
            ((Button)downloadUc.InstallButton).PerformClick();
            // DoEvents pumps the form's messages so the completion event can be raised. The loop
            // gives up after 300 × 100 ms, about 30 s.
            for (var i = 0; i < 300 && info == null; i++)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }
        }

        Assert.NotNull(info);
        Assert.Equal("3.1.0.0", info.ProductVersion);
        Assert.Equal("setup 3.1", File.ReadAllText(Path.Combine(info.TempFolderPath, "setup.exe")));
        Assert.Equal("msi 3.1", File.ReadAllText(Path.Combine(info.TempFolderPath, "SmartWord4TFS.msi")));
        // This temp folder is made outside _root, since no environment was redirected in this
        // process, so Dispose would not remove it.
        Directory.Delete(info.TempFolderPath, true);
    }
}
