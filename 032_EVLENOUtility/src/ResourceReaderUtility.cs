using System;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Xml.Linq;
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

        /// <summary>
        /// Picks the resources of the running Word: the Office 2010 set up to version 14, the 2013 set
        /// for 15 and the 2016 set for later versions.
        /// </summary>
        public static void InitializeResourceManager(Assembly assembly, int officeVersion, string office14BaseName, string office15BaseName, string office16BaseName)
        {
            InitializeResourceManager(assembly, officeVersion <= 14 ? office14BaseName : officeVersion == 15 ? office15BaseName : office16BaseName);
        }

        /// <summary>The culture the add-in's strings are read in, on this thread and the new ones.</summary>
        public static void SetCulture(CultureInfo culture)
        {
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }

        /// <summary>
        /// Reviewer mode belongs to the reviewer edition: its resources carry IsReviewerMode = true.
        /// </summary>
        public static bool IsReviewerMode()
        {
            bool value;
            return bool.TryParse(GetCurrentCultureValue("IsReviewerMode"), out value) && value;
        }

        /// <summary>
        /// The appSettings of the configuration of the given program; with decrypt, a protected
        /// section is unprotected in memory (the file is not changed).
        /// </summary>
        public static AppSettingsSection DecryptAppSettings(bool decrypt, string exePath)
        {
            var section = ConfigurationManager.OpenExeConfiguration(exePath).AppSettings;
            if (decrypt && section.SectionInformation.IsProtected)
            {
                section.SectionInformation.UnprotectSection();
            }
            return section;
        }

        /// <summary>The user's settings file in the application data folder.</summary>
        public static string AppDataFilePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SmartOffice4TFS", "AppData.xml"); }
        }

        /// <summary>A flag of the user's settings file; false when it or the file is missing.</summary>
        public static bool ReadBooleanFromAppData(string key)
        {
            try
            {
                if (!File.Exists(AppDataFilePath))
                {
                    return false;
                }
                bool value;
                var element = XDocument.Load(AppDataFilePath).Root?.Element(key);
                return element != null && bool.TryParse(element.Value, out value) && value;
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(ResourceReaderUtility), exception);
                return false;
            }
        }

        public static Icon ReadResourceIcon(Assembly assembly, string resourceName)
        {
            var stream = ReadResourceStream(assembly, resourceName);
            return stream == null ? null : new Icon(stream);
        }

        /// <summary>The base64 text of the image saved as PNG.</summary>
        public static string GetImageString(Image image)
        {
            using (var memory = new MemoryStream())
            {
                image.Save(memory, ImageFormat.Png);
                return Convert.ToBase64String(memory.ToArray());
            }
        }

        /// <summary>
        /// The image scaled down in proportion so that its base64 text stays under the 60000
        /// characters an embedded rich-text image may take.
        /// </summary>
        public static Image ResizeEmbeddedImageForTelerikRichs(Image image)
        {
            var length = GetImageString(image).Length;
            var resized = image;
            for (var scale = Math.Sqrt(60000.0 / length); length >= 60000 && scale > 0.01; scale *= 0.9)
            {
                resized = new Bitmap(image, new Size(Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale))));
                length = GetImageString(resized).Length;
            }
            return resized;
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

        /// <summary>The setting as a number; null when it is missing or not a number.</summary>
        public static int? ReadIntegerFromConfiguration(ConfigurationValues key)
        {
            int value;
            return int.TryParse(ConfigurationManager.AppSettings.Get(key.ToString()), out value) ? value : (int?)null;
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
