using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace EVLENO.Utility
{
    /// <summary>
    /// Compresses the data XML kept in the document properties (GZip of its UTF-8 text) and extracts
    /// zip files such as downloaded process templates.
    /// </summary>
    public static class ZipUtility
    {
        public static byte[] Zip(string text)
        {
            using (var memory = new MemoryStream())
            {
                using (var zip = new GZipStream(memory, CompressionMode.Compress))
                {
                    var bytes = Encoding.UTF8.GetBytes(text);
                    zip.Write(bytes, 0, bytes.Length);
                }
                return memory.ToArray();
            }
        }

        /// <summary>The text Zip compressed; null for no data.</summary>
        public static string Unzip(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }
            using (var zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var reader = new StreamReader(zip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Extracts the zip file into the folder, or into a new temporary folder when none is given;
        /// null when the file can't be extracted.
        /// </summary>
        public static DirectoryInfo UnZip(string zipFilePath, string folder)
        {
            try
            {
                folder = folder ?? Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                new FastZip().ExtractZip(zipFilePath, folder, null);
                return new DirectoryInfo(folder);
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(ZipUtility), exception);
                return null;
            }
        }
    }
}
