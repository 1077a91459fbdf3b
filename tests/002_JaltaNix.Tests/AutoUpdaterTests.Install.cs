using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

/// <summary>The update's install: the installed version is uninstalled, the downloaded .msi installed (msiexec stand-in).</summary>
public partial class AutoUpdaterTests
{
    [Fact]
    public void Install_after_download_uninstalls_the_installed_version_and_gives_msiexec_the_downloaded_msi()
    {
        Serve(Path.Combine("2.0.0.0", "setup.exe"), "setup 2.0");
        Serve(Path.Combine("2.0.0.0", "SmartWord4TFS.msi"), "msi 2.0");
        var installed = Path.Combine(Directory.CreateDirectory(Path.Combine(_root, "1.0.0.0")).FullName, "SmartWord4TFS.msi");
        File.WriteAllText(installed, "msi 1.0");
        using (var msiexec = Process.Start(InRoot(new ProcessStartInfo(Path.Combine(Msiexec, "msiexec"), "/i " + installed) { UseShellExecute = false })))
            msiexec.WaitForExit();
        var msiexecFolder = Path.Combine(_root, "home", ".local", "share", "msiexec");
        // Each products line is tab-separated. Field 0 is the product code and field 2 the .msi
        // path, as the asserts below read them.
        var installedCode = File.ReadAllText(Path.Combine(msiexecFolder, "products")).Split('\t')[0];
        var lines = new List<string>();

        // Set before StartAutoUpdater, which reads it only while building the child's environment.
        _installsUpdate = true;
        using (var process = StartAutoUpdater(SetupFile("1.0.0.0"), "AutoUpdaterTests"))
        {
            ReadUntil(process, null, lines);
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
        }

        // msiexec's output comes through the auto-updater's: the old version's uninstall, then the download's install.
        var steps = lines.Where(line => line.StartsWith("Pressed: ") || line.StartsWith("msiexec: ")).ToList();
        Assert.Equal(new[] { "Pressed: Download", "Pressed: Install", "msiexec: uninstalled " + installedCode }, steps.Take(3));
        // Single: the uninstall removed the 1.0 entry, so only the new product is left.
        var product = Assert.Single(File.ReadAllLines(Path.Combine(msiexecFolder, "products"))).Split('\t');
        Assert.Equal("msiexec: installed SmartWord4TFS " + product[0] + " from " + product[2], steps[3]);
        Assert.Equal("msi 2.0", File.ReadAllText(product[2]));
        // The installed .msi must be the copy downloaded under the child's TMPDIR, not the 1.0
        // file under _root.
        Assert.StartsWith(Path.Combine(_root, "tmp"), product[2]);
    }

    [Fact]
    public void Install_downloads_the_served_version_when_an_older_download_is_left_in_temp()
    {
        Serve(Path.Combine("2.0.0.0", "setup.exe"), "setup 2.0");
        Serve(Path.Combine("2.0.0.0", "SmartWord4TFS.msi"), "msi 2.0");
        // An earlier run downloaded 1.5 and recorded it, as the download form does.
        var earlier = Directory.CreateDirectory(Path.Combine(_root, "tmp", "earlier")).FullName;
        File.WriteAllText(Path.Combine(earlier, "setup.exe"), "setup 1.5");
        File.WriteAllText(Path.Combine(earlier, "SmartWord4TFS.msi"), "msi 1.5");
        var appData = Directory.CreateDirectory(Path.Combine(_root, "home", ".config", "SmartOffice4TFS")).FullName;
        // The record points at the 1.5 download. The test passes only if the updater fetches 2.0
        // rather than reusing it.
        new XElement("folder", new XElement("tempPath", earlier), new XElement("version", "1.5.0.0")).Save(Path.Combine(appData, "tempFolder.xml"));

        _installsUpdate = true;
        using (var process = StartAutoUpdater(SetupFile("1.0.0.0"), "AutoUpdaterTests"))
        {
            ReadUntil(process, null, new List<string>());
            process.WaitForExit();
        }

        var product = Assert.Single(File.ReadAllLines(Path.Combine(_root, "home", ".local", "share", "msiexec", "products"))).Split('\t');
        Assert.Equal("msi 2.0", File.ReadAllText(product[2]));
    }
}
