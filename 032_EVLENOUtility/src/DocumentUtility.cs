using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Word;

namespace EVLENO.Utility
{
    /// <summary>
    /// Helpers on Word ranges and on the images an HTML value carries.
    /// </summary>
    public static class DocumentUtility
    {
        private static readonly Regex ImageTag = new Regex("<img[^>]*?src\\s*=\\s*[\"']([^\"']*)[\"'][^>]*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex ImageTagWithoutSource = new Regex("<img(?![^>]*?\\bsrc\\s*=\\s*[\"'][^\"']+[\"'])[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>Drops img tags that have no source.</summary>
        public static string RemoveInvalidImageTag(string html)
        {
            return ImageTagWithoutSource.Replace(html, string.Empty);
        }

        /// <summary>The img tags of the HTML; group 1 of each match is the source.</summary>
        public static MatchCollection ExtractImageTag(string html)
        {
            return ImageTag.Matches(html);
        }

        /// <summary>A file or share path, read from disk rather than fetched.</summary>
        public static bool IsSecureLocation(Uri uri)
        {
            return uri.IsFile || uri.IsUnc;
        }

        public static string GetSecureLocationImage(Uri uri)
        {
            return uri.LocalPath;
        }

        public static Image GetImageFromFilePath(string path)
        {
            return Image.FromStream(new MemoryStream(File.ReadAllBytes(path)));
        }

        public static Image GetUriStream(Uri uri)
        {
            var request = WebRequest.Create(uri);
            request.UseDefaultCredentials = true;
            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return Image.FromStream(new MemoryStream(memory.ToArray()));
            }
        }

        /// <summary>
        /// Fills originalImageSize with the tag's width and height attributes when it has both, or else
        /// with the image's own size; true when the tag gave the size.
        /// </summary>
        public static bool FindOriginalSize(string imageTag, List<int> originalImageSize, bool originalSizeFound, List<int> imageSize)
        {
            var width = Regex.Match(imageTag, "\\bwidth\\s*=\\s*[\"']?(\\d+)", RegexOptions.IgnoreCase);
            var height = Regex.Match(imageTag, "\\bheight\\s*=\\s*[\"']?(\\d+)", RegexOptions.IgnoreCase);
            originalImageSize.Clear();
            if (width.Success && height.Success)
            {
                originalImageSize.Add(int.Parse(width.Groups[1].Value));
                originalImageSize.Add(int.Parse(height.Groups[1].Value));
                return true;
            }
            originalImageSize.AddRange(imageSize);
            return originalSizeFound;
        }

        /// <summary>The image the base64 text holds, drawn at the given width and height when two are given.</summary>
        public static Image ConvertBase64StringToImage(string base64String, List<int> size)
        {
            var image = Image.FromStream(new MemoryStream(Convert.FromBase64String(base64String.Trim())));
            if (size == null || size.Count != 2 || size[0] <= 0 || size[1] <= 0 || (size[0] == image.Width && size[1] == image.Height))
            {
                return image;
            }
            var resized = new Bitmap(image, new Size(size[0], size[1]));
            image.Dispose();
            return resized;
        }

        /// <summary>The leading number of a CSS length such as "20px" ("20").</summary>
        public static string ExtractNumber(string value)
        {
            return Regex.Match(value ?? string.Empty, "-?\\d+(\\.\\d+)?").Value;
        }

        public static bool InsideTable(Range range)
        {
            return (bool)range.get_Information(WdInformation.wdWithInTable);
        }
    }
}
