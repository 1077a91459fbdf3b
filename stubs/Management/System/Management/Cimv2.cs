// Stands in for WMI's root\cimv2 provider, for the classes the parts query, answered from this machine at
// each call:
// - Win32_OperatingSystem: Caption is the OS release's PRETTY_NAME (/etc/os-release, else /usr/lib/os-release).
// - Win32_BaseBoard (Tag "Base Board"): SerialNumber is the board's serial (/sys/class/dmi/id/board_serial,
//   readable by root), else the machine's id (/etc/machine-id) where the board's serial can't be read.
// - Win32_Product: the products Windows Installer installed, i.e. those the msiexec stand-in (stubs/Msiexec)
//   recorded as installed: one a line in <local application data>/msiexec/products (~/.local/share/...),
//   product code (IdentifyingNumber), name (Name) and package path, tab-separated.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    internal static class Cimv2
    {
        public static readonly string ProductsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "msiexec", "products");

        public static List<Dictionary<string, object>> Instances(string className)
        {
            switch (className.ToLowerInvariant())
            {
                case "win32_operatingsystem":
                    string caption;
                    // os-release's default PRETTY_NAME is "Linux".
                    return new List<Dictionary<string, object>> { Instance("Caption", OsRelease().TryGetValue("PRETTY_NAME", out caption) ? caption : "Linux") };
                case "win32_baseboard":
                    return new List<Dictionary<string, object>> { Instance("Tag", "Base Board", "SerialNumber", BoardSerial()) };
                case "win32_product":
                    return !File.Exists(ProductsFile) ? new List<Dictionary<string, object>>() : File.ReadAllLines(ProductsFile)
                        .Where(line => line.Length > 0)
                        .Select(line => line.Split('\t'))
                        .Select(fields => Instance("IdentifyingNumber", fields[0], "Name", fields[1]))
                        .ToList();
                default:
                    throw new NotSupportedException("Invalid class " + className);
            }
        }

        private static Dictionary<string, object> Instance(params object[] namesAndValues)
        {
            var properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i < namesAndValues.Length; i += 2)
                properties[(string)namesAndValues[i]] = namesAndValues[i + 1];
            return properties;
        }

        /// <summary>The os-release file's KEY=value lines, values unquoted.</summary>
        private static Dictionary<string, string> OsRelease()
        {
            var file = File.Exists("/etc/os-release") ? "/etc/os-release" : "/usr/lib/os-release";
            return File.ReadAllLines(file)
                .Where(line => line.Contains("=") && !line.StartsWith("#"))
                .Select(line => line.Split(new[] { '=' }, 2))
                .GroupBy(pair => pair[0].Trim(), pair => pair[1].Trim().Trim('"', '\''))
                .ToDictionary(group => group.Key, group => group.Last());
        }

        private static string BoardSerial()
        {
            try
            {
                var serial = File.ReadAllText("/sys/class/dmi/id/board_serial").Trim();
                if (serial.Length > 0)
                    return serial;
            }
            catch (Exception)
            {
                // Not readable here (no DMI, or not root): the machine's id below.
            }
            return File.ReadAllText("/etc/machine-id").Trim();
        }
    }
}
