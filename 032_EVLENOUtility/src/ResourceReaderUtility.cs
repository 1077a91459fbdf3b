using System;
using System.Configuration;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using Microsoft.Win32;

namespace EVLENO.Utility
{
    /// <summary>
    /// Reads the add-in's settings, culture-dependent strings and embedded resources. A string with no
    /// resource behind it reads as its key.
    /// </summary>
    public static class ResourceReaderUtility
    {
        private static ResourceManager _resourceManager;
        private static Assembly _resourceAssembly;

        public static void InitializeResourceManager(Assembly assembly, string baseName)
        {
            _resourceAssembly = assembly;
            _resourceManager = new ResourceManager(baseName, assembly);
        }

        public static string GetCurrentCultureValue(string key)
        {
            string value = null;
            try
            {
                value = _resourceManager?.GetString(key, CultureInfo.CurrentUICulture);
            }
            catch (MissingManifestResourceException)
            {
            }
            return string.IsNullOrEmpty(value) ? key : value;
        }

        public static bool ReadBooleanFromConfiguration(ConfigurationValues key)
        {
            bool value;
            return bool.TryParse(ConfigurationManager.AppSettings.Get(key.ToString()), out value) && value;
        }

        public static int ReadIntegerFromConfiguration(ConfigurationValues key)
        {
            int value;
            return int.TryParse(ConfigurationManager.AppSettings.Get(key.ToString()), out value) ? value : 0;
        }

        public static string ReadStringFromRegistry(string keyPath, string valueName)
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(keyPath))
                {
                    return key?.GetValue(valueName) as string;
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(ResourceReaderUtility), exception);
                return null;
            }
        }

        public static Stream ReadResourceStream(Assembly assembly, string resourceName)
        {
            var name = assembly.GetManifestResourceNames().FirstOrDefault(n => n == resourceName || n.EndsWith("." + resourceName, StringComparison.OrdinalIgnoreCase));
            return name == null ? null : assembly.GetManifestResourceStream(name);
        }

        public static Image ReadResourceImage(Assembly assembly, string resourceName)
        {
            var stream = ReadResourceStream(assembly, resourceName);
            return stream == null ? null : Image.FromStream(stream);
        }

        /// <summary>
        /// The base64 text of an image file, or of an embedded resource of that name.
        /// </summary>
        public static string EmbeddedImageBase64(string fileOrResourceName)
        {
            if (File.Exists(fileOrResourceName))
            {
                return Convert.ToBase64String(File.ReadAllBytes(fileOrResourceName));
            }
            var stream = _resourceAssembly == null ? null : ReadResourceStream(_resourceAssembly, fileOrResourceName);
            if (stream == null)
            {
                return null;
            }
            using (stream)
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return Convert.ToBase64String(memory.ToArray());
            }
        }

        public static Image Base64ToImage(string base64)
        {
            var bytes = Convert.FromBase64String(base64);
            return Image.FromStream(new MemoryStream(bytes));
        }
    }
}
