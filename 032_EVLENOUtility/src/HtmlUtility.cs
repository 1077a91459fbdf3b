using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using HtmlAgilityPack;
using Torrarix.LM;

namespace EVLENO.Utility
{
    /// <summary>
    /// All members are static, and HtmlDecoding is declared with 'this' as an extension on string,
    /// which needs this class to stay static, non-generic and not nested.
    /// </summary>
    public static class HtmlUtility
    {
        /// <summary>
        /// Culture US
        /// </summary>
        public static readonly CultureInfo CultureUs = new CultureInfo("en-US");

        /// <summary>
        /// this string contains path of temp help file downloaded from network 
        /// </summary>
        private static string tempHelpFilePath;

        /// <summary>
        /// The highlighting colors.
        /// </summary>
        private static Dictionary<Color, string> _highlightingColors = new Dictionary<Color, string>
                                                                           {
                                                                               { Color.Transparent, "none" },
                                                                               { Color.Black, "black" },
                                                                               { Color.Blue, "blue" },
                                                                               { Color.Cyan, "cyan" },
                                                                               { Color.FromArgb(255, 0, 0, 128), "darkBlue" },
                                                                               { Color.FromArgb(255, 0, 128, 128), "darkCyan" },
                                                                               { Color.FromArgb(255, 128, 128, 128), "darkGray" },
                                                                               { Color.FromArgb(255, 0, 128, 0), "darkGreen" },
                                                                               { Color.FromArgb(255, 128, 0, 128), "darkMagenta" },
                                                                               { Color.FromArgb(255, 128, 0, 0), "darkRed" },
                                                                               { Color.FromArgb(255, 128, 128, 0), "darkYellow" },
                                                                               { Color.FromArgb(255, 0, 255, 0), "green" },
                                                                               { Color.FromArgb(255, 192, 192, 192), "lightGray" },
                                                                               { Color.FromArgb(255, 255, 0, 255), "magenta" },
                                                                               { Color.Red, "red" },
                                                                               { Color.White, "white" },
                                                                               { Color.Yellow, "yellow" },
                                                                               { Color.FromArgb(255, 255, 0, 0), "red" },
                                                                               { Color.FromArgb(255, 255, 255, 0), "yellow" },
                                                                               { Color.FromArgb(255, 0, 0, 255), "blue" },
                                                                               { Color.FromArgb(255, 0, 0, 0), "black" },
                                                                               { Color.FromArgb(255, 0, 255, 255), "cyan" },
                                                                               { Color.FromArgb(255, 255, 255, 255), "white" },
                                                                           };

        /// <summary>
        /// The highlighting color to strings.
        /// </summary>
        private static Dictionary<string, Color> _highlightingStringToColors = InvertDictionary(_highlightingColors);

        /// <summary>
        /// Modifieds the HTML.
        /// </summary>
        /// <param name="htmlSource">The HTML source.</param>
        /// <returns></returns>
        public static string ModifiedHtml(string htmlSource)
        {
            // Holds the base64 result for the tag being replaced on each pass of the loops below.
            string embeddedImage = null;

            // Only the body content is searched and returned; input without a body element is used
            // whole. A null input throws here from Regex.Matches and is not caught.
            htmlSource = ExtractBodyTag(htmlSource);
            // Group 1 is the src value up to the first quote, space or '>', and the value must be
            // followed by a space or quote, so an unquoted src right before '>' (for example <img
            // src=a.png>) is not matched and stays as it is.
            var matches = Regex.Matches(htmlSource, @"<img[^>]*?src\s*=\s*[""']?([^'"" >]+?)[ '""][^>]*?>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // Same capture for VML image data elements; these are only used when no img tag
            // matched.
            var matchesForV = Regex.Matches(htmlSource, @"<v:imagedata[^>]*?src\s*=\s*[""']?([^'"" >]+?)[ '""][^>]*?>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            string retuenedHtmlValue = htmlSource;

            foreach (Match match in matches)
            {
                // The src is split on '/' and its fourth segment is passed on, so a src with fewer
                // than four segments, such as "images/a.png", throws IndexOutOfRangeException,
                // which is not caught here.
                embeddedImage = ResourceReaderUtility.EmbeddedImageBase64(match.Groups[1].Value.Split('/')[3]);
                // The new tag holds only src, so width, height, alt and every other attribute of
                // the matched tag are dropped.
                string modifiedHtml = "<img src=\"" + embeddedImage + "\"" + "/>";

                // Replace changes every copy of this exact tag text, so duplicate tags are all
                // handled on the first pass and later identical matches find nothing more to
                // replace.
                retuenedHtmlValue = retuenedHtmlValue.Replace(match.Value, modifiedHtml);
            }

            // VML elements are rewritten only when the document has no matching img tag at all; a
            // document with both keeps its VML elements unchanged.
            if (matches.Count == 0)
            {
                foreach (Match match in matchesForV)
                {
                    embeddedImage = ResourceReaderUtility.EmbeddedImageBase64(match.Groups[1].Value.Split('/')[3]);
                    string modifiedHtml = "<img src=\"" + embeddedImage + "\"" + "/>";

                    retuenedHtmlValue = retuenedHtmlValue.Replace(match.Value, modifiedHtml);
                }
            }

            // The fallback is htmlSource as it stands after body extraction, not the original
            // argument, so the result is always body content when a body element exists.
            return !string.IsNullOrEmpty(retuenedHtmlValue) ? retuenedHtmlValue : htmlSource;
        }

        /// <summary>
        /// Extracts the body tag.
        /// </summary>
        /// <param name="htmlSource">The HTML source.</param>
        /// <returns></returns>
        public static string ExtractBodyTag(string htmlSource)
        {
            // The content group is greedy under Singleline, so it runs from the first body start
            // tag to the last </body>, and at most one match can occur.
            var matches = Regex.Matches(htmlSource, "<body([^>]*)>(.*)</body>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

            foreach (Match match in matches)
            {
                try
                {
                    // The pattern has two groups, so group 2, the text between the tags, is taken;
                    // for "<html><body class='x'>Hi</body></html>" the result is "Hi".
                    htmlSource = match.Groups.Count > 2 ? match.Groups[2].Value : match.Groups[0].Value;
                }
                catch
                {
                    // ignored
                }
            }

            // Input without a body element is returned unchanged.
            return htmlSource;
        }

        /// <summary>
        /// Gets the HTML outside HTML tag.
        /// </summary>
        /// <param name="html">The HTML.</param>
        /// <returns></returns>
        public static string GetHtmlOutsideHtmlTag(string html)
        {
            // Greedy match from the first html start tag to the last </html>; used to find
            // whatever comes before the html element, such as a doctype or a clipboard header.
            Match match = Regex.Match(html, "<html([^>]*)>(.*)</html>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // Stays empty when there is no html element, or when the lookup below throws.
            var matchResult = string.Empty;
            try
            {
                // replace body part with empty string
                if (match.Success && match.Groups.Count > 0)
                {
                    var matchValue = match.Groups[0].Value;
                    // The searched text is the match itself, so IndexOf returns where the html
                    // element begins; for "<!DOCTYPE html><html>…</html>" the index is 15 and the
                    // result is "<!DOCTYPE html>".
                    var indexOfMatch = html.IndexOf(matchValue, StringComparison.OrdinalIgnoreCase);
                    matchResult = html.Substring(0, indexOfMatch);
                }
            }
            catch
            {
                // ignored
            }

            return matchResult;
        }

        /// <summary>
        /// Convert inline-block to block and apply pr in case of div tag, Apply to all
        /// Convert font family to Segoe UI and font size to 12px in case of no inline style
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static string HandleRichTextIssues(string value)
        {
            // The builder is only used to make a lowercased, trimmed copy for the start and end
            // tests; the value itself is appended untrimmed.
            var htmlSource = new StringBuilder(value);
            var returnedHtml = new StringBuilder();
            var lowerTrimString = htmlSource.ToString().ToLower().Trim();
            // The value is wrapped in an html and body element, and the body gets the default font
            // family.
            returnedHtml.Append("<html>");
            returnedHtml.Append("<body style=\"font-family: Segoe UI;\">");

            // Input that starts with a table, after trimming and in any case (for example "
            // <TABLE>"), gets an empty paragraph before it.
            if (lowerTrimString.StartsWith("<table"))
            {
                returnedHtml.Append("<p>&nbsp;</p>");
            }

            returnedHtml.Append(value);

            // Input that ends with a closed ordered or unordered list, bare or as the last thing
            // in a div, gets an empty paragraph after it.
            if (lowerTrimString.EndsWith("</ol>") ||
                lowerTrimString.EndsWith("</ul>") || lowerTrimString.EndsWith("</ol></div>") || lowerTrimString.EndsWith("</ul></div>"))
            {
                returnedHtml.Append("<p>&nbsp;</p>");
            }

            returnedHtml.Append("</body>");
            returnedHtml.Append("</html>");

            return returnedHtml.ToString();
        }

        /// <summary>
        /// Check whether value has HTML content or not
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static bool IsValueHtml(string value)
        {
            // Any '<' followed later by '>' counts, across newlines: "a < b > c" gives true and
            // "a<b" gives false. A null value throws ArgumentNullException.
            return Regex.IsMatch(value, "<(.|\\n)*?>");
        }

        /// <summary>
        /// Extracts the HTML tag.
        /// </summary>
        /// <param name="htmlSource">The HTML source.</param>
        /// <returns>Everything inside HTML tags</returns>
        public static string ExtractHtmlTag(string htmlSource)
        {
            // Null and empty input give an empty string rather than null.
            if (string.IsNullOrEmpty(htmlSource))
            {
                return string.Empty;
            }

            // Greedy from the first html start tag to the last </html>, so there is at most one
            // match and anything outside the element is dropped.
            var matches = Regex.Matches(htmlSource, "<html([^>]*)>(.*)</html>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

            foreach (Match match in matches)
            {
                try
                {
                    // Group 0 keeps the html start and end tags themselves.
                    htmlSource = match.Groups[0].Value;

                    // replace unwanted html tags
                    var titles = Regex.Matches(htmlSource, "<title([^>]*)>(.*)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    foreach (Match title in titles)
                    {
                        htmlSource = htmlSource.Replace(title.Value, string.Empty);
                    }
                }
                catch
                {
                    // ignored
                }
            }

            // Without an html element the input is returned as it was, title included.
            return htmlSource;
        }

        /// <summary>
        /// Cleans the word HTML.
        /// </summary>
        /// <param name="html">The HTML.</param>
        /// <returns></returns>
        public static string CleanWordHtml(string html)
        {
            // Patterns run in order: comments, title elements, unquoted class attributes,
            // structural tags (meta, link, o: and st-digit prefixed tags, head, html, body, and
            // tags opening with "<!["), then double-quoted v: attributes. Only tags go, never
            // their inner text; (\w|\W) matches newlines even without Singleline.
            var sbList = new StringCollection { @"<!--(\w|\W)+?-->", @"<title>(\w|\W)+?</title>", @"\s?class=\w+", @"<(meta|link|/?o:|/?st\d|/?head|/?html|body|/?body|!\[)[^>]*?>", @"\s+v:\w+=""[^""]+""" };

            foreach (string sb in sbList)
            {
                // Matching ignores case, so <p class=MsoNormal> becomes <p>, while class="x" in
                // quotes is kept because \w+ must follow '=' directly.
                html = Regex.Replace(
                    html,
                    sb,
                    string.Empty,
                    RegexOptions.IgnoreCase);
            }

            return html;
        }

        /// <summary>
        /// Cleans the HTML body tags.
        /// </summary>
        /// <param name="html">The body HTML.</param>
        /// <returns></returns>
        public static string CleanHtmlBodyTags(string html)
        {
            // Only the title element and the structural tags are removed here; comments, class
            // attributes and v: attributes stay, unlike CleanWordHtml.
            var sbList = new StringCollection { @"<title>(\w|\W)+?</title>", @"<(meta|link|/?o:|/?st\d|/?head|/?html|body|/?body|!\[)[^>]*?>" };

            foreach (string sb in sbList)
            {
                html = Regex.Replace(
                    html,
                    sb,
                    string.Empty,
                    RegexOptions.IgnoreCase);
            }

            return html;
        }

        /// <summary>
        /// Modifieds the telerik control HTML.
        /// </summary>
        /// <param name="htmlSource">The HTML source.</param>
        /// <returns></returns>
        public static string ModifiedTelerikControlHtml(string htmlSource)
        {
            // Unlike ModifiedHtml, the whole input is searched and returned; no body extraction is
            // done first.
            MatchCollection matches = Regex.Matches(htmlSource, @"<img[^>]*?src\s*=\s*[""']?([^'"" >]+?)[ '""][^>]*?>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

            // telerik control place the image html tag under v:imagedata html element
            MatchCollection matchesForV = Regex.Matches(htmlSource, @"<v:imagedata[^>]*?src\s*=\s*[""']?([^'"" >]+?)[ '""][^>]*?>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            string retuenedHtmlValue = htmlSource;

            foreach (Match match in matches)
            {
                // The src is expected to be a data URI: "data:image/png;base64,AAAA" splits into
                // the header "data:image/png;base64" and the payload "AAAA". A src without a comma
                // throws IndexOutOfRangeException at image[1], which is not caught.
                string[] image = match.Groups[1].Value.Split(',');
                var embeddedImage = ResourceReaderUtility.Base64ToImage(image[1]);

                // base64 string from telerik contain extension as tmp
                // because of the tmp extension image is not showed
                // so to make it work we replaced the extension with jpg because
                // we always get the images as png, jpg, jpeg from outlook
                // we only have wrong extension scenario when image is moved within telerik control
                // so our fall back is jpg
                string extention = GetImageExtensionFromBase64(image);
                // Width and height are read from the whole matched tag; two values are used as
                // given, otherwise the decoded image's own size is used.
                List<int> canvasSize = GetImageCanvasSize(match.Groups[0].Value);
                int width;
                int height;

                if (canvasSize.Count == 2)
                {
                    width = canvasSize[0];
                    height = canvasSize[1];
                }
                else
                {
                    Size size = embeddedImage.Size;

                    // Large images get a fixed 600x400 box rather than a scaled one: a 1200x300
                    // image is also set to 600 by 400, since only one of the two limits has to be
                    // exceeded.
                    if (embeddedImage.Height > 400 || embeddedImage.Width > 600)
                    {
                        height = 400;
                        width = 600;
                    }
                    else
                    {
                        width = size.Width;
                        height = size.Height;
                    }
                }

                // An empty extension falls back to jpg and a header naming tmp is treated as png;
                // the header form keeps its leading dot (".png"), which Path.ChangeExtension
                // accepts with or without.
                if (string.IsNullOrEmpty(extention))
                {
                    extention = "jpg";
                }
                else if (extention.Contains("tmp"))
                {
                    extention = "png";
                }

                // set the image extension to png
                // default telerik output is set to tmp
                // here we need to tell the Word 2007+ NS the exact image extension
                // we have set the defult to png cuz telerik supportes png, jpg, and jpeg formats only
                // curently
                string tempFile = Path.ChangeExtension(Path.GetTempFileName(), extention);
                // Save(string) does not choose the encoding from the new extension; the extension
                // only names the file that EmbeddedImageBase64 then reads.
                embeddedImage.Save(tempFile);

                string embeddedImageBase64 = ResourceReaderUtility.EmbeddedImageBase64(tempFile);

                // Produces, for example, "WIDTH:120px;HEIGHT:80px;", a style that
                // GetImageCanvasSize can read back into 120 and 80.
                string sizeToSet = "WIDTH:" + width + "px;" + "HEIGHT:" + height + "px;";
                var modifiedHtml = "<img style=\"" + sizeToSet + "\" src=\"" + embeddedImageBase64 + "\"" + "/>";

                // The whole tag is replaced, so any attribute other than the size style and src is
                // lost, in every copy of the tag.
                retuenedHtmlValue = retuenedHtmlValue.Replace(match.Value, modifiedHtml);
                // The debug log is written under the DocumentUtility type, not this class.
                LoggingHelper.LogDebug(typeof(DocumentUtility), modifiedHtml);
            }

            // The VML branch runs only when no img tag matched, and gives width and height as
            // attributes instead of a style.
            if (matches.Count == 0)
            {
                foreach (Match match in matchesForV)
                {
                    // Same data URI split as above; a src without a comma throws here too.
                    string[] image = match.Groups[1].Value.Split(',');
                    var embeddedImage = ResourceReaderUtility.Base64ToImage(image[1]);

                    // base64 string from telerik contain extension as tmp
                    // because of the tmp extension image is not showed
                    // so to make it work we replaced the extension with jpg because
                    // we always get the images as png, jpg, jpeg from outlook
                    // we only have wrong extension scenario when image is moved within telerik control
                    // so our fall back is jpg
                    List<int> canvasSize = GetImageCanvasSize(match.Groups[0].Value);
                    string extention = GetImageExtensionFromBase64(image);
                    int width;
                    int height;

                    if (canvasSize.Count == 2)
                    {
                        width = canvasSize[0];
                        height = canvasSize[1];
                    }
                    else
                    {
                        Size size = embeddedImage.Size;

                        if (embeddedImage.Height > 400 || embeddedImage.Width > 600)
                        {
                            height = 400;
                            width = 600;
                        }
                        else
                        {
                           width = size.Width;
                           height = size.Height;
                        }
                    }

                    if (string.IsNullOrEmpty(extention))
                    {
                        extention = "jpg";
                    }
                    else if (extention.Contains("tmp"))
                    {
                        extention = "png";
                    }

                    // set the image extension to png
                    // default telerik output is set to tmp
                    // here we need to tell the Word 2007+ NS the exact image extension
                    // we have set the defult to png cuz telerik supportes png, jpg, and jpeg formats only
                    // curently
                    string tempFile = Path.ChangeExtension(Path.GetTempFileName(), extention);
                    embeddedImage.Save(tempFile);

                    string embeddedImageBase64 = ResourceReaderUtility.EmbeddedImageBase64(tempFile);

                    // Attribute form, for example width="600" height="400", where the img branch
                    // uses an inline style.
                    var modifiedHtml = "<img width=\"" + width + "\" height=\"" + height + "\" src=\"" + embeddedImageBase64 + "\"" + "/>";

                    retuenedHtmlValue = retuenedHtmlValue.Replace(match.Value, modifiedHtml);
                    LoggingHelper.LogDebug(typeof(DocumentUtility), modifiedHtml);
                }
            }

            return !string.IsNullOrEmpty(retuenedHtmlValue) ? retuenedHtmlValue : htmlSource;
        }

        /// <summary>
        /// Modifieds the telerik control HTML for TFS.
        /// </summary>
        /// <param name="htmlSource">The HTML source.</param>
        /// <returns></returns>
        public static string ModifiedTelerikControlHtmlForTfs(string htmlSource)
        {
            // Works on body content only; images go to temp files referenced by file URI instead
            // of being embedded as base64.
            htmlSource = ExtractBodyTag(htmlSource);
            MatchCollection matches = Regex.Matches(htmlSource, @"<img[^>]*?src\s*=\s*[""']?([^'"" >]+?)[ '""][^>]*?>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

            // telerik control place the image html tag under v:imagedata html element
            MatchCollection matchesForV = Regex.Matches(htmlSource, @"<v:imagedata[^>]*?src\s*=\s*[""']?([^'"" >]+?)[ '""][^>]*?>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            string retuenedHtmlValue = htmlSource;

            foreach (Match match in matches)
            {
                var htmlImageTag = match.Groups[0].Value;
                // The header extension picked here is used for the tmp and empty checks, but for a
                // decoded image it is replaced below by the image's real format.
                var extention = GetImageExtensionFromBase64(match.Groups[1].Value.Split(','));
                if (string.IsNullOrEmpty(extention))
                {
                    extention = "jpg";
                }
                else if (extention.Contains("tmp"))
                {
                    extention = "png";
                }

                List<int> canvasSize = GetImageCanvasSize(htmlImageTag);

                // The payload after the first comma is decoded again; a src without a comma throws
                // IndexOutOfRangeException, which is not caught.
                var inlinedImage = ResourceReaderUtility.Base64ToImage(match.Groups[1].Value.Split(',')[1]);

                // When decoding yields null, the tag is left untouched and nothing is logged.
                if (inlinedImage != null)
                {
                    // The extension now comes from the decoded bytes, so a header naming tmp still
                    // produces a file named after its true format, for example ".png".
                    extention = GetImageFormatExtension(inlinedImage.RawFormat);
                    var tempFile = TempManagerUtility.GetTempFileName(extention);
                    // Returns null for formats outside the eight listed in
                    // GetImageFormatFromRawFormat, in which case Save uses its own choice of
                    // encoder.
                    ImageFormat imageFormat = GetImageFormatFromRawFormat(inlinedImage.RawFormat);
                    if (imageFormat != null)
                    {
                        inlinedImage.Save(tempFile, imageFormat);
                    }
                    else
                    {
                        inlinedImage.Save(tempFile);
                    }

                    Uri tempUrl = new Uri(tempFile);
                    int width;
                    int height;

                    if (canvasSize.Count == 2)
                    {
                        width = canvasSize[0];
                        height = canvasSize[1];
                        // A zero dimension takes the other one: width 0 and height 150 give 150 by
                        // 150; both zero stays 0 by 0.
                        width = width == 0 ? height : width;
                        height = height == 0 ? width : height;
                    }
                    else
                    {
                        Size size = inlinedImage.Size;

                        if (inlinedImage.Height > 400 || inlinedImage.Width > 600)
                        {
                            height = 400;
                            width = 600;
                        }
                        else
                        {
                            width = size.Width;
                            height = size.Height;
                        }
                    }

                    // The replacement tag holds only width, height and the file URI.
                    var modifiedHtml = "<img width=\"" + width + "\" height=\"" + height + "\" src=\"" + tempUrl.AbsoluteUri + "\"" + "/>";
                    retuenedHtmlValue = retuenedHtmlValue.Replace(match.Value, modifiedHtml);

                    LoggingHelper.LogDebug(typeof(DocumentUtility), modifiedHtml);
                }
            }

            if (matches.Count == 0)
            {
                // The VML branch runs only when no img tag matched; it names the temp file from
                // the header extension rather than the decoded format.
                foreach (Match match in matchesForV)
                {
                    List<int> canvasSize = GetImageCanvasSize(match.Groups[0].Value);
                    string[] image = match.Groups[1].Value.Split(',');
                    var extention = GetImageExtensionFromBase64(image);
                    if (string.IsNullOrEmpty(extention))
                    {
                        extention = "jpg";
                    }
                    else if (extention.Contains("tmp"))
                    {
                        extention = "png";
                    }

                    var inlinedImage = ResourceReaderUtility.Base64ToImage(image[1]);
                    var tempFile = Path.ChangeExtension(Path.GetTempFileName(), extention);
                    ImageFormat imageFormat = GetImageFormatFromRawFormat(inlinedImage.RawFormat);
                    if (imageFormat != null)
                    {
                        inlinedImage.Save(tempFile, imageFormat);
                    }
                    else
                    {
                        inlinedImage.Save(tempFile);
                    }

                    Uri tempUrl = new Uri(tempFile);
                    int width;
                    int height;

                    // Here the tag's values are used as read; the zero substitution of the img
                    // branch is not applied.
                    if (canvasSize.Count == 2)
                    {
                        width = canvasSize[0];
                        height = canvasSize[1];
                    }
                    else
                    {
                        Size size = inlinedImage.Size;

                        if (inlinedImage.Height > 400 || inlinedImage.Width > 600)
                        {
                            height = 400;
                            width = 600;
                        }
                        else
                        {
                          width = size.Width;
                          height = size.Height;
                        }
                    }

                    var modifiedHtml = "<img width=\"" + width + "\" height=\"" + height + "\" src=\"" + tempUrl.AbsoluteUri + "\"" + "/>";
                    retuenedHtmlValue = retuenedHtmlValue.Replace(match.Value, modifiedHtml);

                    LoggingHelper.LogDebug(typeof(DocumentUtility), modifiedHtml);
                }
            }

            return !string.IsNullOrEmpty(retuenedHtmlValue) ? retuenedHtmlValue : htmlSource;
        }

        /// <summary>
        /// Modify existing html for WMF images only
        /// </summary>
        /// <param name="htmlSource">HTML source</param>
        /// <param name="wmfBase64String">wmfBase64String</param>
        /// <returns>Modified html with WMF base64string</returns>
        public static string ModifiedHtmlForWmfImages(string htmlSource, List<string> wmfBase64String)
        {
            // A null or empty list returns the input as given, without the body extraction done on
            // the other path.
            if (wmfBase64String == null || wmfBase64String.Count == 0)
            {
                return htmlSource;
            }

            htmlSource = ExtractBodyTag(htmlSource);
            MatchCollection matches = Regex.Matches(htmlSource, @"<img[^>]*?src\s*=\s*[""']?([^'"" >]+?)[ '""][^>]*?>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // Advances once per WMF image in document order, so the list must hold at least as
            // many strings as there are WMF images, or the indexer throws
            // ArgumentOutOfRangeException, which is not caught.
            var wmfImageStringIndex = 0;
            string retuenedHtmlValue = htmlSource;

            foreach (Match match in matches)
            {
                // Needs a '/' in the src before the first comma; a plain file name such as "a.png"
                // makes GetImageExtensionFromBase64 throw.
                string extention = GetImageExtensionFromBase64(match.Groups[1].Value.Split(','));
                // A substring test, so both ".wmf" and ".x-wmf" headers count as WMF.
                if (extention.Contains("wmf"))
                {
                    var decodedHtmlString = match.Groups[1].Value.Split(',');
                    // Only the payload changes and the header stays: "data:image/x-wmf;base64,OLD"
                    // becomes "data:image/x-wmf;base64,NEW".
                    decodedHtmlString[1] = wmfBase64String[wmfImageStringIndex];
                    var replacedString = decodedHtmlString[0] + "," + decodedHtmlString[1];

                    // The src text is replaced, not the whole tag, and every copy of that src in
                    // the document changes.
                    retuenedHtmlValue = retuenedHtmlValue.Replace(match.Groups[1].Value, replacedString);
                    wmfImageStringIndex++;
                }
            }

            return !string.IsNullOrEmpty(retuenedHtmlValue) ? retuenedHtmlValue : htmlSource;
        }

        /// <summary>
        /// Gets the width and height of an image tag.
        /// </summary>
        /// <param name="imageSizes">The image tag or size declaration.</param>
        /// <returns></returns>
        public static List<int> GetImageCanvasSize(string imageSizes)
        {
            // Returns two numbers (width, height) when a size is recognised, an empty list when
            // none is, and null if anything throws.
            var intSize = new List<int>();

            try
            {
                string sizeCollection = imageSizes;

                // Despite the names, these two patterns read CSS declarations such as width:50% in
                // a style; the value runs up to the next space or quote, so
                // style="width:50%;height:20%" gives the width text "50%;height:20%", later
                // reduced to 50.
                string regExForWidthPercentage = @"<img[^>]*?width\s*:\s*[""']?([^'"" >]+?)[ '""][^>]*";
                string regExForHeightPercentage = @"<img[^>]*?height\s*:\s*[""']?([^'"" >]+?)[ '""][^>]*";
                // Attribute form width=… or height=…, quoted or not, but the value must be
                // followed by a space or quote.
                string regExForWidthNumeric = @"<img[^>]*?width\s*=\s*[""']?([^'"" >]+?)[ '""][^>]*?>";
                string regExForHeightNumeric = @"<img[^>]*?height\s*=\s*[""']?([^'"" >]+?)[ '""][^>]*?>";
                string regExForWidthConvertedImage = @"/<img[^>]+style[^>]+none[^>]+>/";
                string regExForHeightConvertedImage = @"/<img[^>]+style[^>]+none[^>]+>/";

                // For word 2013
                string regExForWidthNumeric2013 = @"<img[^>]*?width\s*=\s*[""']?([^'"" >]+?)[ '""][^>]*?>";
                // Unlike the numeric pattern, this one accepts a value right before '>', so <img
                // width=120 height=80> fails the numeric branch for height and is handled by the
                // third branch as 120 by 80.
                string regExForHeightNumeric2013 = @"<img[^>]*?height\s*=\s*[""']?([^'"" >]+?)>";

                MatchCollection matchesForHeightPercentage =
                            Regex.Matches(
                                sizeCollection,
                                regExForHeightPercentage,
                                RegexOptions.IgnoreCase | RegexOptions.Singleline);
                MatchCollection matchesForWidthPercentage =
                            Regex.Matches(
                                sizeCollection,
                                regExForWidthPercentage,
                                RegexOptions.IgnoreCase | RegexOptions.Singleline);
                MatchCollection matchesForHeightNumeric =
                            Regex.Matches(
                                sizeCollection,
                                regExForHeightNumeric,
                                RegexOptions.IgnoreCase | RegexOptions.Singleline);
                MatchCollection matchesForWidthNumeric =
                            Regex.Matches(
                                sizeCollection,
                                regExForWidthNumeric,
                                RegexOptions.IgnoreCase | RegexOptions.Singleline);
                MatchCollection matchesForWidthNumeric2013 =
                            Regex.Matches(
                                sizeCollection,
                                regExForWidthNumeric2013,
                                RegexOptions.IgnoreCase | RegexOptions.Singleline);
                MatchCollection matchesForHeightNumeric2013 =
                            Regex.Matches(
                                sizeCollection,
                                regExForHeightNumeric2013,
                                RegexOptions.IgnoreCase | RegexOptions.Singleline);
                MatchCollection matchesForWidthConvertedImage =
                            Regex.Matches(
                                sizeCollection,
                                regExForWidthConvertedImage,
                                RegexOptions.IgnoreCase | RegexOptions.Singleline);
                MatchCollection matchesForHeightConvertedImage =
                            Regex.Matches(
                                sizeCollection,
                                regExForHeightConvertedImage,
                                RegexOptions.IgnoreCase | RegexOptions.Singleline);

                // Each branch needs exactly one width and one height match, so a string holding
                // two sized img tags skips that branch and falls through to later ones.
                if (matchesForWidthNumeric.Count == 1 && matchesForHeightNumeric.Count == 1)
                {
                    string widthValue = matchesForWidthNumeric[0].Groups[1].Value;
                    string heightValue = matchesForHeightNumeric[0].Groups[1].Value;
                    // Decimal values are rounded with the US culture: "120.6" becomes 121, and
                    // Convert.ToInt32 rounds halves to even, so "120.5" becomes 120. A value that
                    // does not parse or is not positive stays as text and ends up as 0.
                    if (widthValue.Contains('.'))
                    {
                        float w;
                        float.TryParse(widthValue, NumberStyles.Number, CultureUs, out w);
                        if (w > 0)
                        {
                            int wInt = Convert.ToInt32(w);
                            widthValue = wInt.ToString();
                        }
                    }

                    if (heightValue.Contains('.'))
                    {
                        float h;
                        float.TryParse(heightValue, NumberStyles.Number, CultureUs, out h);
                        if (h > 0)
                        {
                            int hInt = Convert.ToInt32(h);
                            heightValue = hInt.ToString();
                        }
                    }

                    int intWidth;
                    // A failed parse leaves 0, so "auto" becomes a 0 size; the same variable is
                    // reused for the height.
                    int.TryParse(widthValue, out intWidth);
                    intSize.Add(intWidth);
                    int.TryParse(heightValue, out intWidth);
                    intSize.Add(intWidth);
                }
                else if (matchesForWidthPercentage.Count == 1 && matchesForHeightPercentage.Count == 1)
                {
                    string widthValue = matchesForWidthPercentage[0].Groups[1].Value;
                    string heightValue = matchesForHeightPercentage[0].Groups[1].Value;
                    // Only the first run of digits is kept, so "12.5px" gives "12" (cut off, not
                    // rounded) and "50%;height:20%" gives "50".
                    var formattedWidthNumber = GetNumberFromString(widthValue);
                    var formattedHeightNumber = GetNumberFromString(heightValue);

                    int intWidth;
                    int.TryParse(formattedWidthNumber, out intWidth);
                    intSize.Add(intWidth);
                    int.TryParse(formattedHeightNumber, out intWidth);
                    intSize.Add(intWidth);
                }
                else if (matchesForWidthNumeric2013.Count == 1 && matchesForHeightNumeric2013.Count == 1)
                {
                    string widthValue = matchesForWidthNumeric2013[0].Groups[1].Value;
                    string heightValue = matchesForHeightNumeric2013[0].Groups[1].Value;

                    if (widthValue.Contains('.'))
                    {
                        float w;
                        float.TryParse(widthValue, NumberStyles.Number, CultureUs, out w);
                        if (w > 0)
                        {
                            int wInt = Convert.ToInt32(w);
                            widthValue = wInt.ToString();
                        }
                    }

                    if (heightValue.Contains('.'))
                    {
                        float h;
                        float.TryParse(heightValue, NumberStyles.Number, CultureUs, out h);
                        if (h > 0)
                        {
                            heightValue = Convert.ToInt32(h).ToString();
                        }
                    }

                    int intWidth;
                    int.TryParse(widthValue, out intWidth);
                    intSize.Add(intWidth);
                    int.TryParse(heightValue, out intWidth);
                    intSize.Add(intWidth);
                }
                else if (sizeCollection.Contains("WIDTH") && sizeCollection.Contains("HEIGHT"))
                {
                    string[] size = imageSizes.Split(';');
                    int intSizeTag;
                    int.TryParse(size[0].Split(':')[1].Replace("px", string.Empty), out intSizeTag);
                    intSize.Add(intSizeTag);
                    int.TryParse(size[1].Split(':')[1].Replace("px", string.Empty), out intSizeTag);
                    intSize.Add(intSizeTag);
                }
            }
            catch
            {
                // Callers that read Count on the result must allow for this null.
                return null;
            }

            return intSize;
        }

        /// <summary>
        /// Gets the image extension from base64.
        /// </summary>
        /// <param name="base64String">The base64 string.</param>
        /// <returns></returns>
        public static string GetImageExtensionFromBase64(string[] base64String)
        {
            // Expects the src already split on ','; for ["data:image/png;base64", …] the header
            // splits to "png;base64", then to "png", and ".png" is returned.
            if (base64String != null && base64String.Count() > 0)
            {
                // A first element without '/' throws IndexOutOfRangeException at the next line,
                // which is not caught here.
                string[] splittedFirstPart = base64String[0].Split('/');

                string[] splittedSecondPart = splittedFirstPart[1].Split(';');
                // A header such as "data:image/;base64" has an empty type and gives an empty
                // string.
                if (splittedSecondPart.Count() > 0 && !string.IsNullOrEmpty(splittedSecondPart[0]))
                {
                    return ("." + splittedSecondPart[0]);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Compare two html 
        /// one from clipboard
        /// one after telerik process
        /// make sure count of images in wordml equals count of images in telerik html
        /// if count of images not equals will place the clipboard html
        /// </summary>
        /// <param name="telerikHtml">The telerik HTML.</param>
        /// <param name="clipboardHtml">The clipboard HTML.</param>
        /// <returns></returns>
        public static string HtmlComparision(string telerikHtml, string clipboardHtml)
        {
            // With either input null or empty, the processed HTML is returned unchanged.
            if (string.IsNullOrEmpty(telerikHtml) || string.IsNullOrEmpty(clipboardHtml))
            {
                return telerikHtml;
            }

            var returnedHtml = new StringBuilder();

            // The processed HTML with all paragraphs taken out; the chosen paragraphs are put back
            // into it below.
            string tableOPHtmlModified = Regex.Replace(telerikHtml, "<p[^>]*>(.*?)<\\/p>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // Paragraphs are paired by position, so the two lists are compared index by index.
            MatchCollection matchesTableOPHtmlAvailablePara = Regex.Matches(telerikHtml, "<p[^>]*>(.*?)<\\/p>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            MatchCollection matchesClipboardHtmlAvailablePara = Regex.Matches(clipboardHtml, "<p[^>]*>(.*?)<\\/p>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

            // With fewer processed paragraphs than clipboard ones the processed HTML is returned
            // as is. With more, the loop goes on, and the extra indexes have no clipboard partner:
            // the indexer throws, the catch swallows it, and those paragraphs are not appended.
            if (matchesTableOPHtmlAvailablePara.Count != matchesClipboardHtmlAvailablePara.Count)
            {
                int lengthOP = matchesTableOPHtmlAvailablePara.Count;
                int lengthCp = matchesClipboardHtmlAvailablePara.Count;
                int differenceOf = lengthOP - lengthCp;

                if (differenceOf < 0)
                {
                    return telerikHtml;
                }
            }

            for (int i = 0; i <= (matchesTableOPHtmlAvailablePara.Count - 1); i++)
            {
                try
                {
                    Match matchTableHtmlPara = matchesTableOPHtmlAvailablePara[i];
                    Match matchClipboardHtmlPara = matchesClipboardHtmlAvailablePara[i];

                    string outputTableHtmlPara = matchTableHtmlPara.Groups[0].Value;
                    string clipboardHtmlPara = matchClipboardHtmlPara.Groups[0].Value;

                    MatchCollection tableOutputmatchesForImage = Regex.Matches(outputTableHtmlPara, @"<img[^>]*?src\s*=\s*[""']?([^'"" >]+?)[ '""][^>]*?>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

                    MatchCollection clipboardmatchesForImages = Regex.Matches(clipboardHtmlPara, @"<img[^>]*?src\s*=\s*[""']?([^'"" >]+?)[ '""][^>]*?>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

                    // Equal img counts keep the processed paragraph; different counts use the
                    // clipboard paragraph at the same index.
                    if (tableOutputmatchesForImage.Count == clipboardmatchesForImages.Count)
                    {
                        returnedHtml.Append(matchTableHtmlPara.Value);
                    }
                    else
                    {
                        // Match.Result treats its argument as a replacement pattern, so '$'
                        // sequences in the clipboard paragraph, such as "$1" or "$$", are expanded
                        // instead of copied.
                        string modifiedValue = matchTableHtmlPara.Result(matchesClipboardHtmlAvailablePara[i].Value);
                        returnedHtml.Append(modifiedValue);
                    }
                }
                catch
                {
                    // ignored
                }
            }

            string modifiedSourceTableOutputHtml = returnedHtml.ToString();

            // The paragraphs go after the last body start tag, in any case and with any
            // attributes. Without a body tag they go at the start.
            Match htmlBodyTagMatch = Regex.Match(tableOPHtmlModified, "<body(>|\\s+[^>]*>)", RegexOptions.IgnoreCase | RegexOptions.RightToLeft);
            // For "<html><body>" the tag starts at 6 and is 6 long, so the paragraphs are inserted
            // at index 12.
            int htmlBodyTagIndex = htmlBodyTagMatch.Success ? htmlBodyTagMatch.Index + htmlBodyTagMatch.Length : 0;
            string modifiedOutputHtml = tableOPHtmlModified.Insert(htmlBodyTagIndex, modifiedSourceTableOutputHtml);

            return !string.IsNullOrEmpty(modifiedOutputHtml) ? modifiedOutputHtml : telerikHtml;
        }

        /// <summary>
        /// Modifies the empty paragraph.
        /// </summary>
        /// <param name="htmlString">The HTML string.</param>
        /// <param name="isRefresh">if set to <c>true</c> [is refresh].</param>
        /// <returns></returns>
        public static string ModifyEmptyParagraph(string htmlString, bool isRefresh = false)
        {
            try
            {
                // Matches come from the original string while htmlString keeps changing, so a
                // paragraph already rewritten through another match is no longer found and its
                // Replace does nothing.
                MatchCollection matches = Regex.Matches(htmlString, "<p[^>]*>(.*?)<\\/p>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                // These two carry over between paragraphs and are reset only after the refresh
                // replacement has used them.
                bool containsSpanElement = false;
                string paraValueToSet = string.Empty;

                foreach (Match match in matches)
                {
                    if (match.Groups.Count > 1)
                    {
                        string matchValue = match.Value;
                        string paraTagValue = match.Groups[1].Value;

                        if (isRefresh)
                        {
                            // In refresh mode, a paragraph that opens a span but never closes it
                            // gets "&nbsp;</span>" added so the span is closed.
                            bool hasSpanTagWhenFirstRender = paraTagValue.ToLower().Contains("<span");

                            if (hasSpanTagWhenFirstRender)
                            {
                                var validateSpanStyle = Regex.Match(paraTagValue.ToLower(), "<span[^>]*>\\s*<\\/span>", RegexOptions.IgnoreCase);
                                if (!validateSpanStyle.Success && !paraTagValue.ToLower().Contains("</span>"))
                                {
                                    // For example, the content "<span style='x'>Text" becomes
                                    // "<span style='x'>Text&nbsp;</span>".
                                    paraValueToSet = string.Format("{0}{1}{2}", paraTagValue, "&nbsp;", "</span>");
                                    containsSpanElement = true;
                                }
                            }
                        }

                        // Finds the first span in the paragraph that holds only whitespace.
                        Match matchFewStyles = Regex.Match(paraTagValue, "<span[^>]*>\\s*<\\/span>", RegexOptions.IgnoreCase);
                        if (matchFewStyles.Success)
                        {
                            // check whether empty span element in html
                            // convert empty span element to non empty span 
                            // and apply style in case of para case and not cell
                            // Sometime Telerik will truncate the style if place insid para tag
                            try
                            {
                                // XElement needs well-formed XML. Unquoted attributes or HTML-only
                                // entities make it fail, and the catch then replaces the whole
                                // span with a bare &nbsp;, losing its style.
                                XElement element = XElement.Parse(matchFewStyles.Value);
                                // XElement writes attributes in double quotes, so "<span
                                // style='a'></span>" comes back as "<span
                                // style=\"a\">&nbsp;</span>".
                                element.Value = "&nbsp;";
                                string spanTag = element.ToString();
                                // Setting Value escapes '&', so the entity is turned back into a
                                // literal &nbsp; after serialisation.
                                spanTag = spanTag.Replace("&amp;nbsp;", "&nbsp;");
                                // Every identical empty span in the document gets the same filled
                                // form.
                                htmlString = htmlString.Replace(matchFewStyles.Value, spanTag);
                            }
                            catch
                            {
                                htmlString = htmlString.Replace(matchFewStyles.Value, "&nbsp;");
                            }
                        }

                        if (isRefresh)
                        {
                            if (containsSpanElement)
                            {
                                // The fix is applied inside the paragraph text first, then that
                                // paragraph is replaced wherever it occurs.
                                string paraValueToReplace = matchValue.Replace(paraTagValue, paraValueToSet);
                                htmlString = htmlString.Replace(matchValue, paraValueToReplace);
                                containsSpanElement = false;
                            }
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }

            return htmlString;
        }

        /// <summary>
        /// Modified hyperlinks in html
        /// </summary>
        /// <param name="htmlSource">html source</param>
        /// <param name="hyperLinks">hyper links</param>
        /// <returns></returns>
        public static string ModifiedHyperlinksInHTML(string htmlSource, Dictionary<int, string> hyperLinks)
        {
            // A null or empty map returns the input as given, without body extraction.
            if (hyperLinks == null || hyperLinks.Count == 0)
            {
                return htmlSource;
            }

            htmlSource = ExtractBodyTag(htmlSource);
            // Group 1 is the href value without its quotes, matched under the same space-or-quote
            // rule as the image patterns.
            var matches = Regex.Matches(htmlSource, @"<a[^>]*?href\s*=\s*[""']?([^'"" >]+?)[ '""][^>]*?>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            int i = 0;
            string retuenedHtmlValue = htmlSource;
            // Links are paired by position: the n-th anchor gets the n-th value in the order the
            // dictionary enumerates.
            var linksInDoc = new List<KeyValuePair<int, string>>(hyperLinks);
            foreach (Match match in matches)
            {
                try
                {
                    // With more anchors than entries the indexer throws, the empty catch keeps
                    // that anchor unchanged, and the counter does not advance.
                    string valueToCheck = linksInDoc[i].Value;
                    var reqMatch = match.Groups[1].Value;
                    int matchLength = reqMatch.Length;
                    // Searches from the start of the whole current text, ignoring case, so if the
                    // same URL appears earlier, for example as plain text, that earlier copy is
                    // the one replaced.
                    int index = retuenedHtmlValue.IndexOf(reqMatch, StringComparison.InvariantCultureIgnoreCase);

                    // Remove and Insert splice in place; a value not found gives index -1, Remove
                    // throws, and the anchor is left as it was.
                    retuenedHtmlValue = retuenedHtmlValue.Remove(index, matchLength);
                    retuenedHtmlValue = retuenedHtmlValue.Insert(index, valueToCheck);

                    i++;
                }
                catch
                {
                }
            }

            return !string.IsNullOrEmpty(retuenedHtmlValue) ? retuenedHtmlValue : htmlSource;
        }

        /// <summary>
        /// Indent outline and bullet lists format
        /// </summary>
        /// <param name="htmlComparision">html comparision</param>
        /// <returns>path of modified html</returns>
        public static string AdjustOutlineListFomatIndentation(string htmlComparision)
        {
            try
            {
                // The input must be well-formed XML; otherwise the failed result is ignored and
                // the input is returned unchanged.
                OperationResult stringAsXmlResult = HtmlUtility.GetStringAsXml(htmlComparision);
                if (stringAsXmlResult.OperationStatus == OperationStatusTypes.Success)
                {
                    var xmlDoc = stringAsXmlResult.Tag as XmlDocument;
                    bool hasChildSpan = false;
                    if (xmlDoc != null)
                    {
                        // Assumes the root's second child is the body (as in html, head, body) and
                        // that all its children are elements; a text node there makes Cast throw
                        // InvalidCastException, which is caught, and the input is returned.
                        XmlElement ol = xmlDoc.ChildNodes[0].ChildNodes[1].ChildNodes.Cast<XmlElement>().ToList().Find(tag => tag.Name.ToLower() == "ol");
                        if (ol != null)
                        {
                            // Enumerating as XmlElement also throws on a text or whitespace node
                            // between list items; the catch below then returns the input
                            // unchanged.
                            foreach (XmlElement li in ol)
                            {
                                if (li.HasChildNodes)
                                {
                                    XmlElement spanTag = li.ChildNodes.Cast<XmlElement>().ToList().Find(tag => tag.Name.ToLower() == "span");
                                    if (spanTag != null)
                                    {
                                        hasChildSpan = true;
                                        break;
                                    }
                                }
                            }

                            // check whether need changes to outline list format or not
                            if (hasChildSpan == false)
                            {
                                var updatedHtml = string.Empty;
                                // The list's contents are replaced by the string RemoveExtraTags
                                // returns, and the whole document is serialised again.
                                var htmlString = HtmlUtility.RemoveExtraTags(ol, updatedHtml);
                                ol.InnerXml = htmlString;
                                htmlComparision = xmlDoc.OuterXml;
                            }
                        }
                    }
                }

                return htmlComparision;
            }
            catch
            {
                // ignored
            }

            // Reached only after an exception, with the input unchanged.
            return htmlComparision;
        }

        /// <summary>
        /// Method to return string as xml
        /// </summary>
        /// <param name="workItemFieldValue">string type</param>
        /// <returns>OperationResult type</returns>
        public static OperationResult GetStringAsXml(string workItemFieldValue)
        {
            var xmlDocument = new XmlDocument();

            try
            {
                // LoadXml rejects HTML that is not well-formed, such as unclosed tags or named
                // entities like &nbsp;. The exception is returned in the result rather than
                // thrown.
                xmlDocument.LoadXml(workItemFieldValue);
                // Tag carries the loaded XmlDocument; callers cast it back, as
                // AdjustOutlineListFomatIndentation does.
                return new OperationResult(OperationStatusTypes.Success, xmlDocument);
            }
            catch (Exception ex)
            {
                return new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
        }

        /// <summary>
        /// Remove all span tags including tag which container multiple child ol
        /// </summary>
        /// <param name="ol">ol xml element type</param>
        /// <param name="updatedHtml">string type</param>
        /// <returns>updated html</returns>
        public static string RemoveExtraTags(XmlElement ol, string updatedHtml)
        {
            try
            {
                // The children are copied to a list first, because assigning InnerXml below
                // replaces the parent's child nodes during the loop.
                foreach (XmlElement li in ol.ChildNodes.OfType<XmlElement>().ToList())
                {
                    // Stops at the first item that has a span child element; an item holding text
                    // makes Cast throw, which ends the whole pass through the empty catch.
                    var spanInsideLiTag = li.ChildNodes.Cast<XmlElement>().ToList().Find(ele => ele.Name.ToLower() == "span");
                    if (spanInsideLiTag != null)
                    {
                        break;
                    }

                    var olElement = li.ChildNodes.OfType<XmlElement>().ToList().Find(ele => ele.Name.ToLower() == "ol");
                    // An item holding a nested list replaces all of its parent's contents with
                    // that nested list's contents: <ol><li><ol><li>B</li></ol></li></ol> becomes
                    // <ol><li>B</li></ol>.
                    if (olElement != null && li.ParentNode != null && olElement.ParentNode != null && olElement.ParentNode.ParentNode != null)
                    {
                        li.ParentNode.InnerXml = olElement.InnerXml;
                        updatedHtml = olElement.InnerXml;
                    }

                    if (olElement != null)
                    {
                        // Recurses into the nested list; the value returned is the inner XML most
                        // recently assigned on the way down, or the incoming value if nothing was
                        // flattened.
                        updatedHtml = RemoveExtraTags(olElement, updatedHtml);
                    }
                }
            }
            catch
            {
            }

            return updatedHtml;
        }

        /// <summary>
        /// The get image format from raw format.
        /// </summary>
        /// <param name="rawFormat">
        /// The raw format.
        /// </param>
        /// <returns>
        /// The <see cref="ImageFormat"/>.
        /// </returns>
        public static ImageFormat GetImageFormatFromRawFormat(ImageFormat rawFormat)
        {
            // ImageFormat.Equals compares the format Guid, so the RawFormat of a decoded image
            // equals these static instances.
            if (rawFormat.Equals(ImageFormat.Jpeg))
            {
                return ImageFormat.Jpeg;
            }

            if (rawFormat.Equals(ImageFormat.Bmp))
            {
                return ImageFormat.Bmp;
            }

            if (rawFormat.Equals(ImageFormat.Png))
            {
                return ImageFormat.Png;
            }

            if (rawFormat.Equals(ImageFormat.Tiff))
            {
                return ImageFormat.Tiff;
            }

            if (rawFormat.Equals(ImageFormat.Gif))
            {
                return ImageFormat.Gif;
            }

            if (rawFormat.Equals(ImageFormat.Icon))
            {
                return ImageFormat.Icon;
            }

            if (rawFormat.Equals(ImageFormat.Wmf))
            {
                return ImageFormat.Wmf;
            }

            if (rawFormat.Equals(ImageFormat.Emf))
            {
                return ImageFormat.Emf;
            }

            // Any other format, such as MemoryBmp for a bitmap built in memory, gives null, which
            // callers take as "let Save choose".
            return default(ImageFormat);
        }

        /// <summary>
        /// The get image format extension.
        /// </summary>
        /// <param name="rawFormat">
        /// The raw format.
        /// </param>
        /// <returns>
        /// The <see cref="ImageFormat"/>.
        /// </returns>
        public static string GetImageFormatExtension(ImageFormat rawFormat)
        {
            // Covers the same eight formats as GetImageFormatFromRawFormat; TIFF maps to the
            // four-letter ".tiff", which GetImageFormat also accepts.
            if (rawFormat.Equals(ImageFormat.Jpeg))
            {
                return ".jpg";
            }

            if (rawFormat.Equals(ImageFormat.Bmp))
            {
                return ".bmp";
            }

            if (rawFormat.Equals(ImageFormat.Png))
            {
                return ".png";
            }

            if (rawFormat.Equals(ImageFormat.Tiff))
            {
                return ".tiff";
            }

            if (rawFormat.Equals(ImageFormat.Gif))
            {
                return ".gif";
            }

            if (rawFormat.Equals(ImageFormat.Icon))
            {
                return ".ico";
            }

            if (rawFormat.Equals(ImageFormat.Wmf))
            {
                return ".wmf";
            }

            if (rawFormat.Equals(ImageFormat.Emf))
            {
                return ".emf";
            }
            
            // return jpg as default for other case
            return ".jpg";
        }

        /// <summary>
        /// Get color name from Color code
        /// </summary>
        /// <param name="colorCode">The color code.</param>
        /// <returns>
        /// color's name
        /// </returns>
        public static string GetColorFromColorCode(string colorCode)
        {
            // Empty or null codes give an empty string instead of a colour name.
            if (string.IsNullOrEmpty(colorCode))
            {
                return string.Empty;
            }

            // The code is given without '#', for example "FFFF00", which becomes an unnamed ARGB
            // colour and matches the FromArgb key "yellow"; "00FF00" gives "green". An invalid
            // code such as "GG0000" makes ColorTranslator.FromHtml throw, which is not caught.
            var colorName = GetColorName(ColorTranslator.FromHtml("#" + colorCode));

            if (string.IsNullOrEmpty(colorName))
            {
                return "yellow";
            }

            return colorName;
        }

        /// <summary>
        /// Gets the name of the color.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns></returns>
        private static string GetColorName(Color color)
        {
            // Colours not in the map, such as "#123456", fall back to "yellow".
            if (_highlightingColors != null && _highlightingColors.Count > 0 && _highlightingColors.ContainsKey(color))
            {
                return _highlightingColors[color];
            }

            return "yellow";
        }

        /// <summary>
        /// Checks the HTML background color and font.
        /// </summary>
        /// <param name="sourceHtml">The source HTML.</param>
        /// <param name="pageWidth">Width of the page.</param>
        /// <returns></returns>
        public static string HtmlStylesValidation(string sourceHtml, float pageWidth = 0.0f)
        {
            if (string.IsNullOrEmpty(sourceHtml))
            {
                return sourceHtml;
            }

            // Matches the body of every tag that has a quoted style attribute; the lookbehind
            // keeps '<' out, so <td style="x" class=y> gives td style="x" class=y.
            MatchCollection stylesAndTable = Regex.Matches(sourceHtml, @"(?<=<)([^/>]+)(\sstyle=['""][^'""]+?['""])([^/>]*)(?=/?>|\s)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // The font-family pass runs first and reduces each font list to its first font.
            string modifiedHtml = ValidateHtmlStyleStructure(sourceHtml, stylesAndTable, "font-family:(.)*?(;|>)");

            // The tags are matched again because the first pass rewrote them, so the old match
            // texts may no longer be present.
            stylesAndTable = Regex.Matches(modifiedHtml, @"(?<=<)([^/>]+)(\sstyle=['""][^'""]+?['""])([^/>]*)(?=/?>|\s)", RegexOptions.IgnoreCase | RegexOptions.Singleline);

            // Order: background shorthand to background-color, then pt, in and % values in
            // paragraph start tags to pixels, then table width, padding, border and unit handling.
            // PixelsConversion matches case-sensitively, so uppercase <P> tags are not converted.
            return ValidateTableStructure(PixelsConversion(ValidateHtmlStyleStructure(modifiedHtml, stylesAndTable, "background:(.)*?(;|>)", true), "<p(>|\\s+[^>]*>)", pageWidth), pageWidth);
        }

        /// <summary>
        /// validate of table rows and table data cells
        /// </summary>
        /// <param name="html">The html.</param>
        public static string ValidateHtmlTableStructure(string html)
        {
            try
            {
                // Each cell is taken from its start tag to the first </td> after it, lazily,
                // across newlines.
                MatchCollection tdTags = Regex.Matches(
                    html,
                    @"<td[\s\S]+?<\/td>",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline);
                try
                {
                    // Each cell's paragraphs are examined, but the changes are written into the
                    // whole document rather than into the cell text.
                    foreach (object tdTag in tdTags) 
                    { 
                        MatchCollection matchesAvailablePara = Regex.Matches(
                            tdTag.ToString(),
                            "<p[^>]*>(.*?)<\\/p>",
                            RegexOptions.IgnoreCase | RegexOptions.Singleline);

                        // Reset for each cell, so a paragraph fix found in one cell is not carried
                        // into the next.
                        bool containsSpanElement = false;
                        string paraValueToSet = string.Empty;

                        foreach (Match match in matchesAvailablePara)
                        {
                            if (match.Groups.Count > 1)
                            {
                                string matchValue = match.Value;
                                string paraTagValue = match.Groups[1].Value;
                                var hasSpanTag = paraTagValue.ToLower().Contains("<span");

                                if (hasSpanTag)
                                {
                                    var validateSpanStyle = Regex.Match(paraTagValue.ToLower(), "<span[^>]*>\\s*<\\/span>", RegexOptions.IgnoreCase);
                                    if (validateSpanStyle.Success && !paraTagValue.ToLower().Contains("</span>"))
                                    {
                                        paraValueToSet = string.Format("{0}{1}{2}", paraTagValue, "&nbsp;", "</span>");
                                        containsSpanElement = true;
                                    }
                                }

                                // Finds the first span in the paragraph that holds only
                                // whitespace.
                                Match matchFewStyles = Regex.Match(paraTagValue, "<span[^>]*>\\s*<\\/span>", RegexOptions.IgnoreCase);
                                if (matchFewStyles.Success)
                                {
                                    // Every identical empty span anywhere in the document is
                                    // replaced by &nbsp;, which drops its styling.
                                    html = html.Replace(matchFewStyles.Value, "&nbsp;");
                                }

                                if (containsSpanElement)
                                {
                                    string paraValueToReplace = matchValue.Replace(paraTagValue, paraValueToSet);
                                    html = html.Replace(matchValue, paraValueToReplace);
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            catch
            {
                
            }

            return html;
        }

        private static string ValidateTableStructure(string html, float pageWidth)
        {
            
            try
            {
                // Start tags of each table element type are collected from the same input, before
                // any of them is rewritten.
                MatchCollection tableTags = Regex.Matches(
                    html,
                    @"<table(>|\s+[^>]*>)",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline);
                

                MatchCollection tdTags = Regex.Matches(
                    html,
                    @"<td(>|\s+[^>]*>)",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline);
               

                MatchCollection trTags = Regex.Matches(
                    html,
                    @"<tr(>|\s+[^>]*>)",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline);
                

                MatchCollection thTags = Regex.Matches(
                    html,
                    @"<th(>|\s+[^>]*>)",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline);
                

                // widthRe matches an unquoted width attribute of two or three characters followed
                // by a space, '|' or '>', such as "width=50 " or "width=5.5>"; "width=5",
                // "width=1000" and width="50" do not match. The style pattern finds an existing
                // width declaration, which makes the attribute be ignored.
                html = HandleTags(html, tableTags, "width=[0-9].?[0-9][ | >]", @"width:\s*((([0-9]*.?[0-9]*)(in|px|pt){0,1})|(auto));");
                html = HandleTags(html, tdTags, "width=[0-9].?[0-9][ | >]", @"width:\s*((([0-9]*.?[0-9]*)(in|px|pt){0,1})|(auto));");
                html = HandleTags(html, trTags, "width=[0-9].?[0-9][ | >]", @"width:\s*((([0-9]*.?[0-9]*)(in|px|pt){0,1})|(auto));");
                html = HandleTags(html, thTags, "width=[0-9].?[0-9][ | >]", @"width:\s*((([0-9]*.?[0-9]*)(in|px|pt){0,1})|(auto));");

                // Runs after the width moves so that cell processing sees the new style widths.
                html = HandleConversions(html, pageWidth);
            }
            catch
            {
                //ignore
            }

            return html;
        }

        private static string HandleConversions(string html, float pageWidth)
        {
            try
            {
                // The alternation removes either a bare "<font>" start tag (its end tag stays) or
                // a font element with attributes and only whitespace inside.
                MatchCollection fontTags = Regex.Matches(
                    html,
                    @"<font(>|\s+[^>]*>\s*?</font>)",
                    RegexOptions.IgnoreCase);

                if (fontTags.Count > 0)
                {
                    foreach (Match fontMatch in fontTags)
                    {
                        html = html.Replace(fontMatch.Value, "");
                    }
                }

                // Only the first empty paragraph after a table gets a nbsp, because the loop
                // breaks after one change. The text inserted is "&nbsp" without a semicolon.
                MatchCollection brTags = Regex.Matches(
                    html,
                    @"</table>(\s+)?<p(>|\s+[^>]*>)(\s|</?\s?br\s?/?>)*</p>",
                    RegexOptions.IgnoreCase);

                if (brTags.Count > 0)
                {
                    foreach (Match matchBrTag in brTags)
                    {
                        string modifiedBrTag = matchBrTag.Value;
                        // For "</table><p></p>" the paragraph start tag becomes "<p>&nbsp", giving
                        // "</table><p>&nbsp</p>".
                        Match pTagMatch = Regex.Match(
                            modifiedBrTag,
                            @"<p(>|\s+[^>]*>)",
                            RegexOptions.IgnoreCase);
                        if (pTagMatch.Success)
                        {
                            string modifiedpTag = pTagMatch.Value;
                            modifiedpTag = modifiedpTag.Replace(">", ">&nbsp");
                            modifiedBrTag = modifiedBrTag.Replace(pTagMatch.Value, modifiedpTag);
                            html = html.Replace(matchBrTag.Value, modifiedBrTag);
                            break;
                        }
                    }
                }

                // Each cell is changed as a fragment and then written back over its original text
                // by TableRowAndDataHandling.
                MatchCollection tdTags = Regex.Matches(
                    html,
                    @"<td[\s\S]+?<\/td>",
                    RegexOptions.IgnoreCase);

                if (tdTags.Count > 0)
                {
                    foreach (Match match in tdTags)
                    {
                        string tdMatchValue = match.Value;
                        Match imgMatch = Regex.Match(
                            tdMatchValue,
                            @"<img([\w\W]+?)>",
                            RegexOptions.IgnoreCase);
                        // An img is removed only when no double-quoted src appears anywhere in the
                        // cell, so one image with a src keeps other images in the same cell.
                        if (imgMatch.Success &&
                            !Regex.Match(
                                tdMatchValue,
                                @"src=""([^ "">]+)""",
                                RegexOptions.IgnoreCase).Success)
                        {
                            tdMatchValue = tdMatchValue.Replace(imgMatch.Value, string.Empty);
                        }

                        Match tdTagMatch = Regex.Match(
                            tdMatchValue,
                            @"<td(>|\s+[^>]*>)",
                            RegexOptions.IgnoreCase);
                        // The style is looked up in the cell's start tag only, not in its content.
                        Match styleMatchForTdTag = Regex.Match(
                            tdTagMatch.Value,
                            @"style=([\\]|['""][^'""]+?['""])([^/>]*)(?=/?>|\s)",
                            RegexOptions.IgnoreCase);

                        if (tdTagMatch.Success && styleMatchForTdTag.Success)
                        {
                            Match tdTagInHtml = Regex.Match(
                                    tdMatchValue,
                                    @"<td(>|\s+[^>]*>)",
                                    RegexOptions.IgnoreCase);
                            string tdMatchTag = tdTagInHtml.Value;

                            // The padding value runs over letters, digits, parentheses, commas,
                            // dots and whitespace, stopping at ';' or a quote.
                            Match padding = Regex.Match(
                               tdMatchTag,
                               @"padding:([A-Za-z0-9\(\,\)\.?\s]*)",
                               RegexOptions.IgnoreCase);

                            if (padding.Success)
                            {
                                string[] paddingInParts = padding.Value.Split(':');
                                var paddingsSplit = paddingInParts[1].Split(' ');
                                StringBuilder sb = new StringBuilder();

                                // Plain numbers get "px": "5" becomes "5px". Values that already
                                // have a unit, such as "5pt", fail the parse with the US culture
                                // and are not added to the builder.
                                for (int i = 0; i < paddingsSplit.Length; i++)
                                {
                                    double convertedValue;
                                    if (double.TryParse(paddingsSplit[i], NumberStyles.Number, CultureUs, out convertedValue))
                                    {
                                        paddingsSplit[i] = paddingsSplit[i] + "px";
                                        sb.Append(paddingsSplit[i] + " ");
                                    }
                                }

                                // More than four parts leaves the padding as it is.
                                if (paddingsSplit.Count() <= 4)
                                {
                                    int paddingsLength = paddingsSplit.Length;
                                    if (paddingsLength == 1)
                                    {
                                        sb.AppendFormat(paddingsSplit[0] + " " + paddingsSplit[0] + " " + paddingsSplit[0] + " " + paddingsSplit[0]);
                                    }
                                    else if (paddingsLength == 2)
                                    {
                                        sb.AppendFormat(paddingsSplit[0] + " " + paddingsSplit[1] + " " + paddingsSplit[0] + " " + paddingsSplit[1]);
                                    }
                                    else if (paddingsLength == 3)
                                    {
                                        sb.AppendFormat(paddingsSplit[0] + " " + paddingsSplit[1] + " " + paddingsSplit[2] + " " + paddingsSplit[1]);
                                    }

                                    if (sb.Length > 0)
                                    {
                                        string modifiedValue = string.Format(
                                            "{0}:{1}",
                                            paddingInParts[0],
                                            sb.ToString().Trim());
                                        // The new value goes into the start tag and then into the
                                        // cell fragment; the document itself changes only when the
                                        // fragment is written back.
                                        string modifiedHtmlV = tdMatchTag.Replace(padding.Value, modifiedValue);
                                        tdMatchValue = tdMatchValue.Replace(tdTagMatch.Value, modifiedHtmlV);
                                    }
                                }
                            }
                            else
                            {
                                // A cell style without padding gets zero padding added after its
                                // last ';'. When there is no ';', it goes at the start of the
                                // style value.
                                int indexLastColon = tdMatchTag.LastIndexOf(';');
                                if (indexLastColon < 0)
                                {
                                    indexLastColon = styleMatchForTdTag.Groups[1].Index;
                                }
                                string modifiedHtmlV = tdMatchTag.Insert(indexLastColon + 1, "padding:0px 0px 0px 0px;");
                                tdMatchValue = tdMatchValue.Replace(tdTagMatch.Value, modifiedHtmlV);
                            }
                        }

                        // Every paragraph start tag in the cell loses its line-height and gets
                        // zero padding and margin.
                        MatchCollection paraStyles = Regex.Matches(
                            tdMatchValue,
                            @"<p(>|\s+[^>]*>)",
                            RegexOptions.IgnoreCase);
                        if (paraStyles.Count > 0)
                        {
                            foreach (Match matchParaTag in paraStyles)
                            {
                                string modifiedParaTag = matchParaTag.Value;

                                // The line-height value may include '%'; only the value is
                                // removed, so its ';' stays.
                                Match match1 = Regex.Match(
                                        modifiedParaTag,
                                        @"line-height:(([A-Za-z0-9\(\%\,\)\.?\s]*)|;)",
                                        RegexOptions.IgnoreCase);
                                if(match1.Success)
                                {
                                    modifiedParaTag = modifiedParaTag.Replace(match1.Value, "");
                                }

                                Match styleMatch = Regex.Match(
                                        modifiedParaTag,
                                        @"style=([\\]|['""][^'""]+?['""])([^/>]*)(?=/?>|\s)",
                                        RegexOptions.IgnoreCase);

                                if (styleMatch.Success)
                                {
                                    string modifedstyleMatch = styleMatch.Value;
                                    Match padding = Regex.Match(modifedstyleMatch,
                                        @"padding:([A-Za-z0-9\(\,\)\.?\s]*)",
                                        RegexOptions.IgnoreCase);

                                    Match margin = Regex.Match(modifedstyleMatch,
                                        @"margin:([A-Za-z0-9\(\,\)\.?\s]*)",
                                        RegexOptions.IgnoreCase);

                                    // Existing padding or margin shorthand is set to zero on all
                                    // four sides.
                                    if (padding.Success)
                                    {
                                        string newStyle = modifedstyleMatch.Replace(padding.Value, "padding:0px 0px 0px 0px");
                                        modifiedParaTag = modifiedParaTag.Replace(styleMatch.Value, newStyle);
                                    }

                                    if (margin.Success)
                                    {
                                        string newStyle = modifedstyleMatch.Replace(margin.Value, "margin:0px 0px 0px 0px");
                                        modifiedParaTag = modifiedParaTag.Replace(styleMatch.Value, newStyle);
                                    }
                                    else if (!margin.Success && !padding.Success)
                                    {
                                        int indexLastColon = modifedstyleMatch.LastIndexOf(';');
                                        string modifiedStyleTag = modifedstyleMatch.Insert(indexLastColon + 1, "margin:0px 0px 0px 0px;padding:0px 0px 0px 0px;");
                                        modifiedParaTag = modifiedParaTag.Replace(styleMatch.Value, modifiedStyleTag);
                                    }
                                }
                                else
                                {
                                    // A paragraph without a style gets one by replacing its '>':
                                    // "<p>" becomes "<p style=\"margin:0px 0px 0px 0px;padding:0px
                                    // 0px 0px 0px;\">".
                                    string modifiedStyleTag = string.Format(
                                                " style=\"margin:0px 0px 0px 0px;padding:0px 0px 0px 0px;\">");
                                    modifiedParaTag = modifiedParaTag.Replace(">", modifiedStyleTag);
                                }

                                tdMatchValue = tdMatchValue.Replace(matchParaTag.Value, modifiedParaTag);
                            }
                        }

                        // The original cell text is the key for the replace in the whole document,
                        // so every copy of an identical cell receives the same rewritten fragment.
                        html = TableRowAndDataHandling(
                            html,
                            tdMatchValue,
                            @"<td(>|\s+[^>]*>)|<p(>|\s+[^>]*>)",
                            @"<td(>|\s+[^>]*>)",
                            match,
                            pageWidth);
                    }
                }
            }
            catch (Exception)
            {
            }
            
            return html;
        }

        /// <summary>
        /// The table row and data handling.
        /// </summary>
        /// <param name="html">
        /// The html.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="tdAndParaStartWith">
        /// The td and para start with.
        /// </param>
        /// <param name="tdStartTagRe">
        /// The td start tag re.
        /// </param>
        /// <param name="tdTag">
        /// The td tag.
        /// </param>
        /// <param name="pageWidth">
        /// Width of the page.
        /// </param>
        /// <returns>
        /// The modified html.
        /// </returns>
        private static string TableRowAndDataHandling(
            string html,
            string value,
            string tdAndParaStartWith,
            string tdStartTagRe,
            Match tdTag,
            float pageWidth = 0.0f)
        {
            // Three passes, pt, then in, then %, each on start tags found again after the previous
            // pass, because the converted text no longer matches the old tags.
            var tempValue = value;
            try
            {
                // The pattern matches td and p start tags, so only lengths inside those tags are
                // converted and cell text is left alone.
                MatchCollection matches = Regex.Matches(
                    tempValue,
                    tdAndParaStartWith,
                    RegexOptions.IgnoreCase);
                if (matches.Count > 0)
                {
                    tempValue = TableAndParaStylePointtValidate(@"\.?\d+\.?\d*pt\b", matches, tempValue);
                }

                MatchCollection matchesInches = Regex.Matches(
                    tempValue,
                    tdAndParaStartWith,
                    RegexOptions.IgnoreCase);
                if (matchesInches.Count > 0)
                {
                    tempValue = TableAndParaStyleInchesValidate(@"\.?\d+\.?\d*in\b", matchesInches, tempValue);
                }

                MatchCollection matchesPercentage = Regex.Matches(
                    tempValue,
                    tdAndParaStartWith,
                    RegexOptions.IgnoreCase);
                if (matchesPercentage.Count > 0)
                {
                    // With the default pageWidth of 0 every percentage becomes 0px; with 600,
                    // "50%" becomes "300px".
                    tempValue = TableAndParaStylePercentageValidate(@"\.?\d+\.?\d*%", matchesPercentage, tempValue, pageWidth);
                }

                // Border expansion runs on the first td start tag of the fragment after unit
                // conversion, so its values are already in pixels.
                value = SetBorderFormatOfTd(tdStartTagRe, tempValue);

                // The whole original cell text is swapped for the converted fragment in the
                // document.
                html = html.Replace(tdTag.Value, value);

                return html;
            }
            catch (Exception ex)
            {
                // An exception, for example from SetBorderFormatOfTd on a side declared twice, is
                // logged, and that cell is left as it was.
                LoggingHelper.LogException(typeof(HtmlUtility), ex);
            }

            return html;
        }

        /// <summary>
        /// Same three-pass conversion as TableRowAndDataHandling, but for whatever tag pattern is
        /// given, matched case-sensitively, and with no border step.
        /// </summary>
        private static string PixelsConversion(string value, string re, float pageWidth = 0.0f)
        {
            var tempValue = value;
            try
            {
                MatchCollection matches = Regex.Matches(
                    tempValue,
                    re);
                if (matches.Count > 0)
                {
                    tempValue = TableAndParaStylePointtValidate(@"\.?\d+\.?\d*pt\b", matches, tempValue);
                }

                MatchCollection matchesInches = Regex.Matches(
                    tempValue,
                    re);
                if (matchesInches.Count > 0)
                {
                    tempValue = TableAndParaStyleInchesValidate(@"\.?\d+\.?\d*in\b", matchesInches, tempValue);
                }

                MatchCollection matchesPercentage = Regex.Matches(
                    tempValue,
                    re);
                if (matchesPercentage.Count > 0)
                {
                    tempValue = TableAndParaStylePercentageValidate(@"\.?\d+\.?\d*%", matchesPercentage, tempValue, pageWidth);
                }

                return tempValue;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(HtmlUtility), ex);
            }

            // Reached only after an exception; the original value is returned and partial
            // conversions are discarded.
            return value;
        }

        /// <summary>
        /// Convert Pt tableAndPara styles to pixels
        /// </summary>
        /// <param name="containDigitEndWithPtInString">Pt digit char regex</param>
        /// <param name="matches">matches in para and td</param>
        /// <param name="tempValue">value to be validated</param>
        /// <returns>Returns string after removing invalid style </returns>
        private static string TableAndParaStylePointtValidate(
            string containDigitEndWithPtInString,
            MatchCollection matches,
            string tempValue)
        {
            // Each matched tag holding pt values is converted and then replaced in every copy; for
            // example "<p style=\"margin:12pt\">" becomes "<p style=\"margin:16px\">" (12 × 96 /
            // 72).
            foreach (Match tdMatch in matches)
            {
                string tdValue = tdMatch.Value;

                // The pattern accepts "12pt", ".5pt" and "10.5pt", and the trailing \b keeps it
                // from matching inside a longer word such as "12ptx".
                MatchCollection matchCollection = Regex.Matches(
                    tdValue,
                    containDigitEndWithPtInString);

                if (matchCollection.Count > 0)
                {
                    tdValue = UnitConversion(tdValue, matchCollection, containDigitEndWithPtInString);
                    // A tag already changed through an earlier identical match is no longer found,
                    // so this Replace does nothing for it.
                    tempValue = tempValue.Replace(tdMatch.Value, tdValue);
                }
            }

            return tempValue;
        }

        /// <summary>
        /// Convert Inches tableAndPara styles to pixels
        /// </summary>
        /// <param name="containDigitEndWithInchesInString">Inches digit char regex</param>
        /// <param name="matches">matches in para and td</param>
        /// <param name="tempValue">value to be validated</param>
        /// <returns>Returns string after removing invalid style </returns>
        private static string TableAndParaStyleInchesValidate(
            string containDigitEndWithInchesInString,
            MatchCollection matches,
            string tempValue)
        {
            // Same as the point pass, for inch values: "0.5in" becomes "48px".
            foreach (Match tdMatch in matches)
            {
                string tdValue = tdMatch.Value;

                MatchCollection matchCollection = Regex.Matches(
                    tdValue,
                    containDigitEndWithInchesInString);

                if (matchCollection.Count > 0)
                {
                    tdValue = UnitConversion(tdValue, matchCollection, containDigitEndWithInchesInString);
                    tempValue = tempValue.Replace(tdMatch.Value, tdValue);
                }
            }

            return tempValue;
        }

        public static string AddEmptyPara(string htmlValue)
        {
            // Matches a span, div or p start tag followed, apart from whitespace, by a table start
            // tag anywhere in the value; a null value throws from Regex.Match.
            if (string.IsNullOrEmpty(
                    Regex.Match(
                        htmlValue,
                        @"((<span[^>]*>)|(<div[^>]*>)|(<p[^>]*>))\s*<table",
                        RegexOptions.IgnoreCase).Value))
            {
                return htmlValue;
            }

            // The empty paragraph goes in front of the whole value, not at the matched place:
            // "<div> <table>…" becomes "<p>&nbsp;</p><div> <table>…".
            htmlValue = "<p>&nbsp;</p>" + htmlValue.ToString();
            return htmlValue;
        }

        /// <summary>
        /// Convert Percentage tableAndPara styles to pixels
        /// </summary>
        /// <param name="containDigitEndWithPercentage">Percent digit char regex</param>
        /// <param name="matches">matches in para and td</param>
        /// <param name="tempValue">value to be validated</param>
        /// <param name="pageWidth">Width of the page.</param>
        /// <returns>
        /// Returns string after removing invalid style
        /// </returns>
        private static string TableAndParaStylePercentageValidate(
            string containDigitEndWithPercentage,
            MatchCollection matches,
            string tempValue,
            float pageWidth)
        {
            // Same as the point pass, for percentages, scaled by pageWidth through UnitConversion.
            foreach (Match tdMatch in matches)
            {
                string tdValue = tdMatch.Value;

                MatchCollection matchCollection = Regex.Matches(
                    tdValue,
                    containDigitEndWithPercentage);

                if (matchCollection.Count > 0)
                {
                    tdValue = UnitConversion(tdValue, matchCollection, containDigitEndWithPercentage, pageWidth);
                    tempValue = tempValue.Replace(tdMatch.Value, tdValue);
                }
            }

            return tempValue;
        }

        private static string UnitConversion(string value, MatchCollection collection, string regexEndWithUnit, float pageWidth = 0.0f)
        {
            // The number of passes is fixed by the first count; each pass converts the first value
            // still left, since converted "px" text no longer matches. "margin:12pt 6pt" becomes
            // "margin:16px 6pt" and then "margin:16px 8px".
            int i = collection.Count;

            for (int j = 0; j < i; j++)
            {
                if (j > 0)
                {
                    collection = Regex.Matches(value, regexEndWithUnit);
                }

                if (collection.Count > 0)
                {
                    Match match = collection[0];
                    string group = match.Value;

                    double valueToBeConvert;
                    double convertedOuput = 0;
                    // Parsed with the US culture, so ".5" gives 0.5 and "10.5" gives 10.5.
                    valueToBeConvert =
                        Convert.ToDouble(
                            Regex.Match(
                                group,
                                @"\.?\d+\.?\d*")
                                .Value,
                                CultureUs);

                    // The unit is decided by testing the matched text again, so the caller's
                    // pattern chooses which units are touched while this method can convert any of
                    // the three.
                    if (Regex.IsMatch(group, @"\.?\d+\.?\d*pt\b"))
                    {
                        convertedOuput = ConvertPointToPixels(valueToBeConvert);
                    }
                    else if (Regex.IsMatch(group, @"\.?\d+\.?\d*in\b"))
                    {
                        convertedOuput = ConvertInchesToPixels(valueToBeConvert);
                    }
                    else if (Regex.IsMatch(group, @"\.?\d+\.?\d*%"))
                    {
                        convertedOuput = ConvertPercentageToPixels(valueToBeConvert, pageWidth);
                    }

                    // Printed with the US format and no grouping, so 1.1pt gives "1.47px" after
                    // rounding to two decimals.
                    string numberValue = convertedOuput.ToString(CultureUs.NumberFormat);
                    string valueToInsert = string.Format("{0}{1}", numberValue, "px");

                    // match.Index points into the current value, so Remove and Insert replace
                    // exactly that occurrence and no other copy.
                    int indexOfValue = match.Index;
                    value = value.Remove(indexOfValue, group.Length);
                    value = value.Insert(indexOfValue, valueToInsert);
                }
            }

            return value;
        }

        private static string SetBorderFormatOfTd(string tdStartTagRe, string value)
        {
            // CSS border-style keywords, used to find the style token among a border's values.
            string[] colours = { "none", "hidden", "dotted", "dashed", "solid", "double", "groove", "ridge", "inset", "outset", "initial", "inherit" };
            List<string> styleList = colours.ToList();

            // Only the first td start tag in the fragment is processed, which is the cell's own
            // tag when a cell is passed in.
            Match matchTd = Regex.Match(
                                value,
                                tdStartTagRe,
                                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (matchTd.Success)
            {
                string matchTdValue = matchTd.Value;
                // The border shorthand up to its ';'; rgb(...) colours are allowed as whole
                // tokens.
                Match borderMatch = Regex.Match(
                                        matchTdValue,
                                        @"border:([A-zA-Z0-9\.?\s+\#!@#%&\-_+={}]|(rgb\([^)]*\)))*;");

                // Per-side declarations, each up to its ';'; each one found removes its side from
                // the sides the shorthand will later be written to.
                MatchCollection borderSeparated = Regex.Matches(
                                                    matchTdValue,
                    @"\bborder-left:([A-zA-Z0-9\.?\s+\#!@#%&\(\)\,\-_+={}])*;|\bborder-top:([A-zA-Z0-9\.?\s+\#!@#%&\(\)\,\-_+={}])*;|\bborder-right:([A-zA-Z0-9\.?\s+\#!@#%&\(\)\,\-_+={}])*;|\bborder-bottom:([A-zA-Z0-9\.?\s+\#!@#%&\(\)\,\-_+={}])*;");

                // Clockwise CSS order: top, right, bottom, left; this array shrinks as per-side
                // declarations are found.
                string[] separatedBorders = new[]
                                                {
                                                    "border-top", "border-right", "border-bottom", "border-left"
                                                };

                // Longhand border-color, border-width and border-style declarations; each one's
                // values are spread over the four sides below.
                MatchCollection singleBorder = Regex.Matches(
                                                    matchTdValue,
                                                    @"border-color:([A-Za-z0-9\(\,\#\)\.?\s0]*)|border-width:([A-Za-z0-9\(\,\)\.?\s]*)|border-style:([A-Za-z0-9\(\,\)\.?\s]*)");

                if (singleBorder.Count > 0)
                {
                    StringBuilder bottomSb = new StringBuilder();
                    StringBuilder leftSb = new StringBuilder();
                    StringBuilder rightSb = new StringBuilder();
                    StringBuilder topSb = new StringBuilder();

                    foreach (Match match in singleBorder)
                    {
                        // The declaration is split at ':' into name and value; the value's tokens
                        // are then placed by position.
                        string matchValue = match.Value.Trim();
                        string[] splitValues = matchValue.Split(':');

                        // Spaces inside rgb(...) are removed so each colour stays one token:
                        // "rgb(1, 2, 3) red" becomes "rgb(1,2,3) red". The matches are found again
                        // after each edit because removing spaces moves the later indexes.
                        MatchCollection matchesRgb = Regex.Matches(
                                                    splitValues[1],
                                                    @"(rgb\([^)]*\))",
                                                    RegexOptions.IgnoreCase | RegexOptions.Singleline);

                        if (matchesRgb.Count > 0)
                        {
                            for (int j = 0; j < matchesRgb.Count; j++)
                            {
                                if (j > 0)
                                {
                                    matchesRgb = Regex.Matches(
                                                    splitValues[1],
                                                    @"(rgb\([^)]*\))",
                                                    RegexOptions.IgnoreCase | RegexOptions.Singleline);
                                }

                                Match rgbMatch = matchesRgb[j];
                                string modifiedRgbValue = rgbMatch.Value.Replace(" ", "");
                                int index = rgbMatch.Index;
                                splitValues[1] = splitValues[1].Remove(index, rgbMatch.Length);
                                splitValues[1] = splitValues[1].Insert(index, modifiedRgbValue);
                            }
                        }

                        string[] splittedValues = splitValues[1].Trim().Split(' ');

                        for (int i = 0; i < splittedValues.Length; i++)
                        {
                            double convertedValue;
                            if (double.TryParse(splittedValues[i], NumberStyles.Number, CultureUs, out convertedValue))
                            {
                                // Plain numbers get "px", so "1" becomes "1px"; tokens with units
                                // or colours stay as they are.
                                splittedValues[i] = splittedValues[i] + "px";
                            }
                        }

                        var tFlag = false;
                        var lFlag = false;
                        var rFlag = false;
                        var bFlag = false;

                        int length = splittedValues.Length;
                        // Tokens go to top, right, bottom and left in turn, and the builders are
                        // shared by all the longhands. So "border-width:1 2;border-style:solid;"
                        // gives top "1px solid", right "2px solid", bottom "1px solid" and left
                        // "2px solid".
                        for (int i = 0; i < length; i++)
                        {
                            string value1 = splittedValues[i].Trim();

                            
                            if (tFlag == false)
                            {
                                topSb.AppendFormat(value1 + " ");
                                tFlag = true;
                            }
                            else if (rFlag == false)
                            {
                                rightSb.AppendFormat(value1 + " ");
                                rFlag = true;
                            }
                            else if (bFlag == false)
                            {
                                bottomSb.AppendFormat(value1 + " ");
                                bFlag = true;
                            }
                            else if (lFlag == false)
                            {
                                leftSb.AppendFormat(value1 + " ");
                                lFlag = true;
                            }
                        }

                        // Fills the sides a short list leaves out, as CSS does: one value for all
                        // sides; two for top/bottom and right/left; three sets left from the
                        // second value.
                        if (length == 1)
                        {
                            rightSb.AppendFormat(splittedValues[0] + " ");
                            bottomSb.AppendFormat(splittedValues[0] + " ");
                            leftSb.AppendFormat(splittedValues[0] + " ");
                        }
                        else if (length == 2)
                        {
                            bottomSb.AppendFormat(splittedValues[0] + " ");
                            leftSb.AppendFormat(splittedValues[1] + " ");
                        }
                        else if (length == 3)
                        {
                            leftSb.AppendFormat(splittedValues[1] + " ");
                        }

                        // The longhand is removed only when ';' follows it directly, as in
                        // "border-width:1 2;".
                        matchTdValue = matchTdValue.Replace(matchValue + ";", "");
                    }

                    // A side left empty takes its opposite side's builder: top and bottom, right
                    // and left.
                    if (string.IsNullOrEmpty(topSb.ToString()))
                    {
                        topSb = bottomSb;
                    }

                    if (string.IsNullOrEmpty(bottomSb.ToString()))
                    {
                        bottomSb = topSb;
                    }

                    if (string.IsNullOrEmpty(rightSb.ToString()))
                    {
                        rightSb = leftSb;
                    }

                    if (string.IsNullOrEmpty(leftSb.ToString()))
                    {
                        leftSb = rightSb;
                    }

                    // For example "border-top:1px solid;border-right:2px solid;border-bottom:1px
                    // solid;border-left:2px solid;".
                    string modifiedValue = string.Format("{0};{1};{2};{3};", separatedBorders[0] + ":" + topSb.ToString().Trim(), separatedBorders[1] + ":" + rightSb.ToString().Trim(), separatedBorders[2] + ":" + bottomSb.ToString().Trim(), separatedBorders[3] + ":" + leftSb.ToString().Trim());
                    Match styleMatchInMatchTdValue = Regex.Match(
                        matchTdValue,
                        @"style=([\\]|['""][^'""]+?['""])([^/>]*)(?=/?>|\s)",
                        RegexOptions.IgnoreCase);
                    if (styleMatchInMatchTdValue.Success)
                    {
                        string styleMatchTagValue = styleMatchInMatchTdValue.Value;
                        // The per-side declarations go after the last ';' of the style match in
                        // the tag.
                        int indexLastColon = styleMatchTagValue.LastIndexOf(';');
                        string modifiedHtml = styleMatchTagValue.Insert(indexLastColon + 1, modifiedValue);
                        string htmlModified = matchTdValue.Replace(styleMatchInMatchTdValue.Value, modifiedHtml);
                        value = value.Replace(matchTd.Value, htmlModified);
                    }
                }

                if (borderSeparated.Count > 0)
                {
                    foreach (Match matchesStyle in borderSeparated)
                    {
                        string borderStyle = matchesStyle.Value;
                        string[] strings = borderStyle.Split(':');

                        // The side is removed from the remaining list, so the shorthand handling
                        // below will not overwrite it. A side declared twice gives index -1 the
                        // second time, the array access throws, and TableRowAndDataHandling logs
                        // it and leaves the cell unchanged.
                        List<string> borderPositionList = separatedBorders.ToList();
                        int i = borderPositionList.FindIndex(
                                                                bor => bor.StartsWith(strings[0]));
                        borderPositionList.Remove(separatedBorders[i]);
                        separatedBorders = borderPositionList.ToArray();

                        // Every ';' in the value is removed before it is split into tokens.
                        strings[1] = RemoveString(strings[1], ";");

                        MatchCollection matchesRgb = Regex.Matches(
                                                    strings[1],
                                                    @"(rgb\([^)]*\))",
                                                    RegexOptions.IgnoreCase);

                        if (matchesRgb.Count > 0)
                        {
                            for (int j = 0; j < matchesRgb.Count; j++)
                            {
                                if (j > 0)
                                {
                                    matchesRgb = Regex.Matches(
                                                    strings[1],
                                                    @"(rgb\([^)]*\))",
                                                    RegexOptions.IgnoreCase);
                                }

                                Match rgbMatch = matchesRgb[j];
                                string modifiedRgbValue = rgbMatch.Value.Replace(" ", "");
                                int index = rgbMatch.Index;
                                strings[1] = strings[1].Remove(index, rgbMatch.Length);
                                strings[1] = strings[1].Insert(index, modifiedRgbValue);
                            }
                        }
                        
                        var splitLines = strings[1].Split(' ');
                        var borderPositions = splitLines.ToList();
                        // Sorting puts a width first and a style keyword ahead of other tokens:
                        // "border-top:solid 1px black;" becomes "border-top:1px solid black; ".
                        borderPositions.Sort(BorderStyleComparer);

                        // Only rewritten when the order changed and there are at least three
                        // tokens.
                        if (!borderPositions.SequenceEqual(splitLines) && borderPositions.Count() > 2)
                        {
                            string modifiedString = string.Format("{0}:{1} {2} {3}; ", strings[0], borderPositions[0], borderPositions[1], borderPositions[2]);

                            matchTdValue = matchTdValue.Replace(borderStyle, modifiedString);
                        }
                    }

                    value = value.Replace(matchTd.Value, matchTdValue);
                }
                
                // The shorthand is written out for each side that still has no declaration of its
                // own.
                if (borderMatch.Success)
                {
                    string matchedBorder = borderMatch.Value;

                    string[] splittedBorders = matchedBorder.Split(':');
                    splittedBorders[1] = RemoveString(splittedBorders[1], ";");

                    MatchCollection matchesRgb = Regex.Matches(splittedBorders[1], @"(rgb\([^)]*\))", RegexOptions.IgnoreCase | RegexOptions.Singleline);

                    if (matchesRgb.Count > 0)
                    {
                        for (int j = 0; j < matchesRgb.Count; j++)
                        {
                            if (j > 0)
                            {
                                matchesRgb = Regex.Matches(
                                                splittedBorders[1],
                                                @"(rgb\([^)]*\))",
                                                RegexOptions.IgnoreCase | RegexOptions.Singleline);
                            }

                            Match rgbMatch = matchesRgb[j];
                            string modifiedRgbValue = rgbMatch.Value.Replace(" ", "");
                            int index = rgbMatch.Index;
                            splittedBorders[1] = splittedBorders[1].Remove(index, rgbMatch.Length);
                            splittedBorders[1] = splittedBorders[1].Insert(index, modifiedRgbValue);
                        }
                    }

                    // The tokens are ordered as width, style, colour by BorderStyleComparer.
                    var borderPositions = splittedBorders[1].Split(' ').ToList();

                    borderPositions.Sort(BorderStyleComparer);

                    string modifiedValueToInsert = null;

                    if (borderPositions.Count() == 3)
                    {
                        modifiedValueToInsert = string.Format("{0} {1} {2}; ", borderPositions[0], borderPositions[1], borderPositions[2]);
                    }
                    else if (borderPositions.Count() == 2)
                    {
                        // Two tokens without a style keyword get "none" between them: "border:1px
                        // red;" becomes "1px none red; " for each side.
                        if (!borderPositions.Exists(s => styleList.Contains(s)))
                        {
                            borderPositions.Insert(1, "none");
                        }

                        modifiedValueToInsert = borderPositions.Count() == 3
                            ? string.Format("{0} {1} {2}; ", borderPositions[0], borderPositions[1], borderPositions[2])
                            : string.Format("{0} {1}; ", borderPositions[0], borderPositions[1]);
                    }
                    else
                    {
                        // Any other token count keeps only the first token after sorting.
                        modifiedValueToInsert = string.Format("{0};", borderPositions[0]);
                    }

                    StringBuilder sb = new StringBuilder();

                    // With border-left declared on its own, only top, right and bottom are written
                    // here.
                    for (int k = 0; k < separatedBorders.Length; k++)
                    {
                        string valuesToInsert = string.Format("{0}:{1}", separatedBorders[k], modifiedValueToInsert);
                        sb.AppendFormat(valuesToInsert);
                    }

                    // The shorthand in the tag is replaced by the per-side declarations, and the
                    // tag is then replaced in the fragment.
                    string htmlConverted = matchTdValue.Replace(matchedBorder, sb.ToString());
                    value = value.Replace(matchTd.Value, htmlConverted);
                }
            }

            return value;
        }

        /// <summary>
        /// A comparison for List.Sort: a token that looks like a length (number plus px, pt or in)
        /// sorts first, then a border-style keyword; all other pairs compare equal.
        /// </summary>
        private static int BorderStyleComparer(string x, string y)
        {
            string[] colours = { "none", "hidden", "dotted", "dashed", "solid", "double", "groove", "ridge", "inset", "outset", "initial", "inherit" };

            if (Regex.Match(x, @"\.?\d+\.?\d*(px|pt|in)").Success)
            {
                return -1;
            }

            if (Regex.Match(y, @"\.?\d+\.?\d*(px|pt|in)").Success)
            {
                return 1;
            }

            if (colours.Contains(x))
            {
                return -1;
            }

            if (colours.Contains(y))
            {
                return 1;
            }
            
            return 0;
        }

        /// <summary>
        /// Sorts the string array.
        /// </summary>
        /// <param name="split">The splitted array from border string</param>
        /// <returns>Sorted string array</returns>
        private static string[] SortStringArray(string[] split)
        {
            // Puts a token with a decimal number in slot 0, a style keyword in slot 1, and any
            // other token in the last slot of an array of the same length; a later token
            // overwrites an earlier one in the same slot.
            List<string> borderdStylesList = new List<string>
                                                                    {
                                                                        "none",
                                                                        "hidden",
                                                                        "dotted",
                                                                        "dashed",
                                                                        "solid",
                                                                        "double",
                                                                        "groove",
                                                                        "ridge",
                                                                        "inset",
                                                                        "outset",
                                                                        "initial",
                                                                        "inherit"
                                                                    };

            string[] modifiedStringArray = new string[split.Length];

            if (split != null && split.Count() > 1)
            {
                for (int i = 0; i < split.Length; i++)
                {
                    // Needs a decimal point: "1.5px" counts as a width but "1px" does not.
                    bool containWidth = Regex.Match(split[i], @"\.?\d+\.\d*").Success;

                    if (containWidth && modifiedStringArray.Length > 0)
                    {
                        modifiedStringArray[0] = split[i];
                    }

                    bool containStyle = borderdStylesList.Contains(split[i]);

                    if (containStyle && modifiedStringArray.Length > 1)
                    {
                        modifiedStringArray[1] = split[i];
                    }

                    if (!containWidth && !containStyle)
                    {
                        modifiedStringArray[modifiedStringArray.Length - 1] = split[i];
                    }
                }

                split = modifiedStringArray;
            }

            return split;
        }

        /// <summary>
        /// Convert inches to pixel
        /// </summary>
        /// <param name="inch">inch value</param>
        /// <returns>Returns pixel</returns>
        private static double ConvertInchesToPixels(double inch)
        {
            // 96 pixels per inch, rounded to two decimals: 0.25in gives 24.
            return Math.Round(96 * inch, 2);
        }

        /// <summary>
        /// The convert point to pixels.
        /// </summary>
        /// <param name="ptValue">The pt value.</param>
        /// <returns></returns>
        private static double ConvertPointToPixels(double ptValue)
        {
            // 72 points per inch, so pixels are points × 96 / 72: 10pt gives 13.33.
            return Math.Round(ptValue * 96 / 72, 2);
        }

        private static double ConvertPercentageToPixels(double percent, float pageWidth)
        {
            // A share of the given page width: 25% of 816 gives 204; a pageWidth of 0 always gives
            // 0.
            return Math.Round(pageWidth * (percent / 100), 2);
        }

        /// <summary>
        /// Handle Tags
        /// </summary>
        /// <param name="html">html value</param>
        /// <param name="tags">The tags.</param>
        /// <param name="widthRe">widthRe</param>
        /// <param name="styleWidhtRe">styleWidhtRe</param>
        /// <returns>Modifed html</returns>
        private static string HandleTags(string html, MatchCollection tags, string widthRe, string styleWidhtRe)
        {
            try
            {
                // Each start tag is changed on its own copy and then replaced in every copy in the
                // document.
                foreach (Match tagMatch in tags)
                {
                    string matchValue = tagMatch.Value;

                    MatchCollection matches = Regex.Matches(
                        matchValue,
                        widthRe,
                        RegexOptions.IgnoreCase | RegexOptions.Singleline);

                    MatchCollection bothStylesExists = Regex.Matches(
                       matchValue,
                       styleWidhtRe,
                       RegexOptions.IgnoreCase | RegexOptions.Singleline);

                    foreach (Match width in matches)
                    {
                        // The attribute is only moved into the style when the tag has no width
                        // declaration yet.
                        if (bothStylesExists.Count == 0)
                        {
                            // "width=50 " becomes "width:50", and a trailing '>' is trimmed, as in
                            // "width=50>".
                            string widthValue = width.Value.Replace(
                                                "=",
                                                ":").Trim();
                            widthValue = widthValue.Replace(
                                "%",
                                "");

                            if (widthValue.EndsWith(
                                ">"))
                            {
                                widthValue = widthValue.TrimEnd('>');
                            }

                            // Matched case-sensitively, unlike the other patterns, so an uppercase
                            // STYLE attribute is not found and the width is not moved.
                            Match styleMatch = Regex.Match(
                                                matchValue,
                                                @"style=([\\]|['""][^'""]+?['""])([^/>]*)(?=/?>|\s)");
                            if (styleMatch.Success)
                            {
                                string tdMatchValue = styleMatch.Value;
                                // For <td style="color:red;" width=50 > the result is <td
                                // style="color:red;width:50px;" width=50 >; the width attribute
                                // itself stays.
                                int indexLastColon = tdMatchValue.LastIndexOf(';');
                                string modifiedHtml = tdMatchValue.Insert(indexLastColon + 1, widthValue + "px;");
                                matchValue = matchValue.Replace(styleMatch.Value, modifiedHtml);
                            }
                        }
                    }

                    html = html.Replace(tagMatch.Value, matchValue);
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(HtmlUtility), ex);
            }

            return html;
        }

        /// <summary>
        /// Modifieds the HTML styles.
        /// </summary>
        /// <param name="sourceHtml">The source HTML.</param>
        /// <returns></returns>
        public static string TabularFieldHtmlStylesValidation(string sourceHtml)
        {
            try
            {
                var modifiedHtml = sourceHtml;
                // "&quot;" is turned into "'" before any parsing, so encoded quotes inside style
                // values become single quotes.
                modifiedHtml = modifiedHtml.Replace("&quot;", "'");

                if (string.IsNullOrEmpty(sourceHtml))
                {
                    return sourceHtml;
                }

                // Each paragraph with its content, up to the first </p>.
                MatchCollection paraTags = Regex.Matches(
                    modifiedHtml,
                    "<p(>|\\s+[^>]*>).*?<\\/p>",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline);

                foreach (object paraTagMatch in paraTags)
                {
                    string paraTagMatchValue = ((Match)paraTagMatch).Value;

                    Match matchesParaTag = Regex.Match(
                        paraTagMatchValue,
                        "<p(>|\\s+[^>]*>)",
                        RegexOptions.IgnoreCase | RegexOptions.Singleline);

                    Match fontFamilyTagMatch = null;
                    Match fontSizeTagMatch = null;

                    // Finds the paragraph start tag's first font-family and font-size
                    // declarations; true when either exists.
                    bool  paraContainsStyles = TagContainsStyling(matchesParaTag.Value, out fontFamilyTagMatch, out fontSizeTagMatch);

                    MatchCollection spantags = Regex.Matches(
                            paraTagMatchValue,
                            "<span(>|\\s+[^>]*>).*?<\\/span>",
                            RegexOptions.IgnoreCase | RegexOptions.Singleline);

                    foreach (object frontMatch in spantags)
                    {
                        Match spanTagMatch = Regex.Match(
                            ((Match)frontMatch).Value,
                            "<span(>|\\s+[^>]*>)",
                            RegexOptions.IgnoreCase | RegexOptions.Singleline);

                        Match fontfamilyTagMatch1 = null;
                        Match fontSizeTagMatch1 = null;
                        bool spanContainsStyles = TagContainsStyling(spanTagMatch.Value, out fontfamilyTagMatch1, out fontSizeTagMatch1);


                        // A span gets the default style only when neither the span nor its
                        // paragraph declares a font family or size.
                        if(!spanContainsStyles)
                        {
                            if (!paraContainsStyles)
                            {
                                AddDefaulatStyleToTag(spanTagMatch, ref modifiedHtml, "span", fontfamilyTagMatch1, fontSizeTagMatch1);
                            }
                        }

                        // The span's font-family is normalised whether or not a default was added.
                        NormalizeStyle(spanTagMatch, fontfamilyTagMatch1, fontSizeTagMatch1, ref modifiedHtml);
                    }

                    if (!paraContainsStyles)
                    {
                        // AddDefaulatStyleToTag is reached only when both font matches are null,
                        // so the default always includes the 12px size here.
                        AddDefaulatStyleToTag(matchesParaTag, ref modifiedHtml, "p", fontFamilyTagMatch, fontSizeTagMatch);
                    }

                    NormalizeStyle(matchesParaTag, fontFamilyTagMatch, fontSizeTagMatch, ref modifiedHtml);
                }

                // The background shorthand becomes background-color: "background:#FFFF00;" becomes
                // "background-color: #FFFF00;", and "lightgrey" becomes "lightgray".
                MatchCollection tables = Regex.Matches(
                    modifiedHtml,
                    "background:(.)*?(;|>)",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline);
                foreach (Match table in tables)
                {
                    try
                    {
                        string matchT4Value = table.Value;
                        string[] colorSplit = matchT4Value.Split(':');

                        if (colorSplit.Count() > 1)
                        {
                            string color = colorSplit[1];
                            color = RemoveString(color, ";");
                            color = color.Trim();

                            if (color.Contains("lightgrey"))
                            {
                                color = "lightgray";
                            }

                            // A value that ended at '>' instead of ';' is still rewritten with a
                            // ';' ending.
                            modifiedHtml = modifiedHtml.Replace(matchT4Value, "background-color: " + color + ";");
                        }
                    }
                    catch
                    {
                    }
                }

                // Only the exact uppercase words change, anywhere in the text, including element
                // text; "BACKGROUND-COLOR" becomes "BACKGROUND-color".
                modifiedHtml = modifiedHtml.Replace("COLOR", "color");
                modifiedHtml = modifiedHtml.Replace("FONT-SIZE", "font-size");
                // A page width of 0 is passed, so any percentage in cell and paragraph tags
                // becomes 0px.
                modifiedHtml = HandleConversions(modifiedHtml, 0);

                return modifiedHtml;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(HtmlUtility), ex);
                return sourceHtml;
            }
        }

        /// <summary>
        /// Normalizes the style.
        /// </summary>
        /// <param name="startTag">The start tag.</param>
        /// <param name="fontMatch">The font match.</param>
        /// <param name="fontSize">The font size.</param>
        /// <param name="html">The HTML.</param>
        private static void NormalizeStyle(Match startTag, Match fontMatch, Match fontSize, ref string html)
        {
            try
            {
                // A null font match throws here and the empty catch leaves the HTML unchanged.
                string fontFamilyValue = fontMatch.Value;
                if (!string.IsNullOrEmpty(fontFamilyValue))
                {
                    // Declarations with more than one ':' are left as they are.
                    var elements = fontFamilyValue.Split(':');
                    if (elements.Count() != 2) return;
                    var cssStyles = elements.FirstOrDefault();
                    var fontFamilyStyle = elements.Last();
                    // Only the first font of a list is looked up: "font-family:'times new roman',
                    // serif;" looks up "times new roman" among the installed font families,
                    // ignoring case.
                    var fonts = fontFamilyStyle.Split(',');
                    fonts[0] = RemoveString(fonts[0], ";");
                    fonts[0] = RemoveString(fonts[0], "'");
                    fonts[0] = RemoveString(fonts[0], "\"");
                    fonts[0] = fonts[0].Trim();
                    var matchingFontName = FontFamily.Families.FirstOrDefault(ff => ff.Name.ToLower() == fonts[0].ToLower());
                    if (matchingFontName != null)
                    {
                        // When the font is installed, the whole value, fallbacks included, is
                        // replaced by its proper name, for example "Times New Roman".
                        fontFamilyStyle = matchingFontName.Name;
                    }

                    if (cssStyles == null) return;

                    // The property name is lowercased and the match's last character (';', '>' or
                    // a quote) is put back: "FONT-FAMILY:arial;" becomes "font-family:Arial;" when
                    // Arial is installed.
                    var formatedString = string.Format("{0}{1}{2}{3}", cssStyles.ToLower(), ":", fontFamilyStyle, fontFamilyValue.Last());
                    var returnValue = html.Replace(fontMatch.Value, formatedString);
                    html = returnValue;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds the defaulat style to tag.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="html">The HTML.</param>
        /// <param name="tagName"></param>
        /// <param name="fontFamilyMatch"></param>
        /// <param name="fontSizeMatch"></param>
        private static void AddDefaulatStyleToTag(Match tag, ref string html, string tagName, Match fontFamilyMatch, Match fontSizeMatch)
        {
            if (tagName == null)
            {
                throw new ArgumentNullException("tagName");
            }

            // Inserts an uppercase STYLE attribute right after the tag name with the default font
            // family, plus a 12px size when no size was found.
            string styleToReplace = string.Format("<" + tagName + " STYLE=\"font-family: Segoe UI;\"");
            if (fontSizeMatch == null)
            {
                styleToReplace = string.Format("<" + tagName + " STYLE=\"font-family: Segoe UI; font-size: 12px;\"");
            }

            string modifiedTag;
            // The case is tested with an ordinal search, so "<p" and "<P" are both handled; a tag
            // that already has a style attribute ends up with two.
            if (tag.Value.IndexOf("<"+tagName, StringComparison.Ordinal) > -1 )
            {
                modifiedTag = tag.Value.Replace("<"+tagName, styleToReplace);
            }
            else
            {
                modifiedTag = tag.Value.Replace("<" + tagName.ToUpper(), styleToReplace);
            }
            // Every copy of this start tag in the document gets the attribute.
            html = html.Replace(tag.Value, modifiedTag);
        }


        private static bool TagContainsStyling(string htmlTag, out Match fontFamilyMatch, out Match fontSizeMatch)
        {
            // When no double-quoted style attribute is present, the patterns below switch to
            // single quotes.
            var styleRegex = "style=[\"]";
            var styleRegexMatch = "";
            bool isUsingSingleCode = false;

            var styleRegexmatches = Regex.Matches(htmlTag, styleRegex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (styleRegexmatches.Count == 0)
            {
                styleRegexMatch = @"(style+)=[']?((?:.(?![']?\\s+(?:\S+)=|[>']))+.)[']?";
                isUsingSingleCode = true;
            }
            else
            {
                styleRegexMatch = @"(style+)=[""]?((?:.(?![""]?\\s+(?:\S+)=|[>""]))+.)[""]?";
            }

            var matches = Regex.Matches(htmlTag, styleRegexMatch, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            bool containsFont = false;
            
            // The value ends at ';', '>' or the closing quote of the attribute.
            string fontFamilyRegex = isUsingSingleCode ? @"font-family:(.)*?(;|>|')" : @"font-family:(.)*?(;|>|"")";
            string fontSizeRegex = isUsingSingleCode ? @"font-size:(.)*?(;|>|')" : @"font-size:(.)*?(;|>|"")";
            fontFamilyMatch = null;
            fontSizeMatch = null;

            // check whether font family and font-size is available in para or in span tag
            foreach (object styleMatch in matches)
            {
                string styleValue = ((Match)styleMatch).Value;

                // Only the first font-family and the first font-size found over all style matches
                // are kept.
                if (fontFamilyMatch == null)
                {
                    MatchCollection fontFamilyMatches =
                   Regex.Matches(styleValue, fontFamilyRegex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    if (fontFamilyMatches.Count > 0)
                    {
                        fontFamilyMatch = fontFamilyMatches[0];
                        containsFont = true;
                    }
                }

                if (fontSizeMatch == null)
                {
                    MatchCollection fontSizeMatches =
                  Regex.Matches(styleValue, fontSizeRegex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    if (fontSizeMatches.Count > 0)
                    {
                        fontSizeMatch = fontSizeMatches[0];
                        containsFont = true;
                    }
                }
            }

            // True when either declaration exists; for <span style="font-size:10pt"> the result is
            // true, with fontFamilyMatch null.
            return containsFont;
        }

        /// <summary>
        /// Set the font style and other styles in html in para tag
        /// </summary>
        /// <param name="paraStyles">The style matches.</param>
        /// <param name="fontFamilyRe">The font family regex.</param>
        /// <param name="fontSizeRe">The font size regex.</param>
        /// <param name="para">The para.</param>
        /// <param name="html">The HTML.</param>
        /// <param name="tag">The tag name.</param>
        /// <returns>
        /// Modifed html
        /// </returns>
        private static string SetStyleInHtml(
            MatchCollection paraStyles,
            string fontFamilyRe,
            string fontSizeRe,
            Match para,
            string html,
            string tag)
        {
            Match familyMatch = null;
            Match fontSizeMatch = null;
            string styleValue = string.Empty;

            // find font family in table 
            foreach (object styleMatch in paraStyles)
            {
                // Stops at the first style with a font-family; styleValue is then that style, or
                // the last one when none has a font-family.
                styleValue = ((Match)styleMatch).Value;

                // get default font family declaration
                MatchCollection fontFamilyMatches =
                    Regex.Matches(styleValue, fontFamilyRe, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (fontFamilyMatches.Count > 0)
                {
                    familyMatch = fontFamilyMatches[0];
                    break;
                }
            }

            // get default font size declaration
            MatchCollection fontSizeMatches =
                Regex.Matches(styleValue, fontSizeRe, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (fontSizeMatches.Count > 0)
            {
                fontSizeMatch = fontSizeMatches[0];
            }

            if (familyMatch == null)
            {
                // Without a font family, the default style is inserted after the tag name, as in
                // AddDefaulatStyleToTag.
                string styleToReplace = string.Format("<" + tag + " STYLE=\"font-family: Segoe UI;\"");
                if (fontSizeMatch == null)
                {
                    styleToReplace = string.Format("<" + tag + " STYLE=\"font-family: Segoe UI; font-size: 12px;\"");
                }

                string modifiedPara;
                // check whether lower case paragraph or upper case, case affects reg ex matching
                if (para.Value.IndexOf("<" + tag, StringComparison.Ordinal) > -1)
                {
                    modifiedPara = para.Value.Replace("<" + tag, styleToReplace);
                }
                else
                {
                    modifiedPara = para.Value.Replace("<" + tag.ToUpper(), styleToReplace);
                }

                html = html.Replace(para.Value, modifiedPara);
            }
            else
            {
                // With a font family, the first listed font is matched against installed fonts and
                // the declaration is rewritten with the property name in lowercase.
                var formatedString = familyMatch.Value;
                if (!string.IsNullOrEmpty(formatedString))
                {
                    var elements = formatedString.Split(':');
                    if (elements.Count() != 2) return html;
                    var cssStyles = elements.FirstOrDefault();
                    var fontFamilyStyle = elements.Last();
                    var fonts = fontFamilyStyle.Split(',');
                    fonts[0] = RemoveString(fonts[0], ";");
                    fonts[0] = RemoveString(fonts[0], "'");
                    fonts[0] = fonts[0].Trim();
                    var matchingFontName = FontFamily.Families.FirstOrDefault(ff => ff.Name.ToLower() == fonts[0].ToLower());
                    if (matchingFontName != null)
                    {
                        fontFamilyStyle = matchingFontName.Name;
                    }

                    if (cssStyles == null) return html;

                    var returnValue = cssStyles.ToLower() + ":" + fontFamilyStyle + familyMatch.Value.Last();
                    html = html.Replace(familyMatch.Value, returnValue);
                }
            }

            return html;
        }

        /// <summary>
        /// Removes the string.
        /// </summary>
        /// <param name="str">The string.</param>
        /// <param name="strToRemove">The string to remove.</param>
        /// <returns></returns>
        private static string RemoveString(string str, string strToRemove)
        {
            // Each pass deletes one character at the found position, so whole occurrences are
            // removed only for one-character strings, which is how every caller here uses it. A
            // null string is returned as null.
            try
            {
                while (str.IndexOf(strToRemove, StringComparison.Ordinal) > -1)
                {
                    str = str.Remove(str.IndexOf(strToRemove, StringComparison.Ordinal), 1);
                }
            }
            catch
            {
            }

            return str;
        }

        /// <summary>
        /// Sets the valid table paragraph background color.
        /// </summary>
        /// <param name="sourceHtml">The source HTML.</param>
        /// <returns></returns>
        public static string SetValidTableParagraphBackgroundColor(string sourceHtml)
        {
            return sourceHtml;
        }

        private static string ValidateHtmlStyleStructure(string sourceHtml, MatchCollection styles, string styleRE, bool isBackgroundColorProcess = false)
        {
            // Each tag body with a style is rewritten in the document as a whole copy; the first
            // exception returns the original HTML, dropping every change made so far.
            string modifiedHtml = sourceHtml;
            foreach (Match style in styles)
            {
                try
                {
                    string matchValue = string.Empty;
                    bool execuateFurther = false;

                    // get font family from match value
                    // font family start mean will have font-family declaration
                    // followed by colon and text 
                    try
                    {
                        // The tag text is HTML-decoded first, so font-family:&quot;Arial&quot; is
                        // read as font-family:"Arial".
                        foreach (Match emtchForff in Regex.Matches(DecodeHtml(style.Value), styleRE, RegexOptions.IgnoreCase | RegexOptions.Singleline))
                        {
                            string ff = emtchForff.Value;

                            if (!string.IsNullOrEmpty(ff))
                            {
                                string[] arr = ff.Split(':');
                                if (arr.Count() == 2)
                                {
                                    var cssStyle = arr.FirstOrDefault();
                                    var fontType = arr.Last();

                                    // in case of multiple fonts to one object (TNR, Arial, Calibri)
                                    // only get first font out of it
                                    var fonts = fontType.Split(',');

                                    if (!isBackgroundColorProcess)
                                    {
                                        // check whether the ff involved with single font case or multiple font
                                        // if multiple ff, iterate from array first occurance element
                                        if (fonts.Count() > 1)
                                        {
                                            // Multiple fonts are cut to the first:
                                            // "font-family:Calibri, sans-serif;" becomes
                                            // "font-family:Calibri;".
                                            fontType = string.Format("{0}{1}", fonts[0], ";");
                                        }
                                    }
                                    else
                                    {
                                        // Single-token background values become background-color:
                                        // "background:yellow;" becomes "background-color:yellow;";
                                        // values with several tokens are skipped.
                                        cssStyle = "background-color";

                                        if (fontType.Contains("lightgrey"))
                                        {
                                            fontType = "lightgray;";
                                        }
                                        else
                                        {
                                            fontType = fontType.Replace(", ", ",");
                                            if (fontType.Split(' ').Count() > 1)
                                            {
                                                continue;
                                            }
                                        }
                                    }

                                    // Double quotes become single so the value can sit inside a
                                    // double-quoted style attribute.
                                    if (fontType.Contains("\""))
                                    {
                                        fontType = fontType.Replace("\"", "'");
                                    }

                                    if (cssStyle != null)
                                    {
                                        // Only the last declaration handled is kept, and the loop
                                        // below writes it over every match in this tag.
                                        matchValue = string.Format("{0}{1}{2}", cssStyle.ToLower(), ":", fontType);
                                        execuateFurther = true;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingHelper.LogException(typeof(DocumentUtility), ex);
                    }

                    var textMatchValue = style.Value;
                    if (!isBackgroundColorProcess)
                    {
                        // In the font pass the whole tag text is lowercased, attribute values
                        // included, but the new font declaration keeps the font name's case: "TD
                        // STYLE=\"Font-Family:Arial\"" becomes "td style=\"font-family:Arial\"".
                        textMatchValue = style.Value.ToLower();

                        // negative numbers such as "-1" are normalised here
                        foreach (Match overLappedText in Regex.Matches(textMatchValue, @"-[0-9].?[0-9]", RegexOptions.IgnoreCase))
                        {
                            try
                            {
                                if (string.IsNullOrEmpty(overLappedText.Value))
                                {
                                    continue;
                                }

                                int number;
                                int.TryParse(overLappedText.Value, out number);
                                // Matches '-', a digit, any one character and a digit, or '-' and
                                // two digits; "-12" stays "-12", "-05" becomes "-5", and "-1.5"
                                // fails the integer parse and becomes "0".
                                textMatchValue = textMatchValue.Replace(overLappedText.Value, number.ToString(CultureInfo.InvariantCulture));
                            }
                            catch
                            {
                                // ignored
                            }
                        }
                    }

                    // check weather the style contained font verification matches  
                    // if matches then replace it with new style
                    if (execuateFurther)
                    {
                        // decode the html before replacing
                        // because in RegEx replace the value is what we are sending
                        // not from property, so style.Value is HMTL encoded sometime
                        // and any we will get no matches ad afterwards perform dependant.
                        // Decode to process
                        textMatchValue = DecodeHtml(textMatchValue);

                        // Each declaration matching styleRE in the decoded tag text is replaced
                        // with the rebuilt one.
                        foreach (Match testMatch in Regex.Matches(textMatchValue, styleRE, RegexOptions.IgnoreCase | RegexOptions.Singleline))
                        {
                            textMatchValue = textMatchValue.Replace(testMatch.Value, matchValue);
                        }

                        // The original tag text is the key, so every identical tag changes; the
                        // written text is decoded, so entities elsewhere in the tag are decoded
                        // too.
                        modifiedHtml = modifiedHtml.Replace(style.Value, textMatchValue);
                    }
                    else
                    {
                        if (isBackgroundColorProcess)
                        {
                            // In the background pass, a tag with nothing to change is left exactly
                            // as it was.
                            continue;
                        }

                        // Here some unwanted text will be replaced apart from table
                        modifiedHtml = modifiedHtml.Replace(style.Value, textMatchValue);
                    }
                }
                catch
                {
                    return sourceHtml;
                }
            }

            return modifiedHtml;
        }

        /// <summary>
        /// Will get image url and replace the html content with base64string
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="handleDpi">Value that indicates whether to apply dpi factor or not</param>
        /// <returns></returns>
        public static string GetImageUrlReplacedHtml(string value, bool handleDpi = false)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // Remove invalid image tags with no source before processing
            value = DocumentUtility.RemoveInvalidImageTag(value);

            // Extract all the image link tags present in the string and then iterate them one by one
            var imageCollections = DocumentUtility.ExtractImageTag(value);
            foreach (Match imageTagMatch in imageCollections)
            {
                try
                {
                    bool originalSizeFound = false;
                    // The whole tag is split on ','; a tag without a comma is treated as linking
                    // to an image by URL.
                    string[] splittedBase64 = imageTagMatch.Value.Split(',');
                    string extension = GetImageExtensionFromBase64(splittedBase64);
                    var originalImageSize = new List<int>();

                    Image stream = null;

                    if (splittedBase64.Length == 1)
                    {
                        // embedded as url link
                        Uri uri = new Uri(imageTagMatch.Groups[1].Value);

                        if (DocumentUtility.IsSecureLocation(uri))
                        {
                            stream = DocumentUtility.GetImageFromFilePath(DocumentUtility.GetSecureLocationImage(uri));
                        }
                        else
                        {
                            stream = DocumentUtility.GetUriStream(uri);
                        }

                        try
                        {
                            // If no image came back, reading its size throws and only this inner
                            // catch runs, so originalSizeFound stays false; the later RawFormat
                            // access then throws into the outer catch and the tag is left as it
                            // was.
                            var imageSize = new List<int>
                                            {
                                                stream.Width,
                                                stream.Height
                                            };
                            originalSizeFound = DocumentUtility.FindOriginalSize(imageTagMatch.Groups[0].Value, originalImageSize, originalSizeFound, imageSize);
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                    else
                    {
                        // embedded as base64string
                        // check whether width and height given for img src except telerik.
                        List<int> canvasSize = HtmlUtility.GetImageCanvasSize(splittedBase64[0]);

                        var retainedImageSize = new List<int>();

                        string base64String = string.Empty;
                        // With no size in that part, the payload is cut at its first '"', where
                        // the src ends, and the rest of the tag is searched for width and height:
                        // `AAAA" width="10" height="20"/>` gives the payload "AAAA" and the size
                        // [10, 20].
                        if (canvasSize.Count == 0)
                        {
                            int indexForInvalidChar1 = splittedBase64[1].IndexOf('"');
                            string charAndAfter1 = splittedBase64[1].Substring(indexForInvalidChar1);

                            retainedImageSize = canvasSize.Count == 2 ? canvasSize : GetImageSize(charAndAfter1);

                            // Remove double codes from the string
                            base64String = splittedBase64[1].Remove(indexForInvalidChar1);
                            if (base64String.Contains('"'))
                            {
                                // Any quote left in the payload is turned into a space.
                                base64String = base64String.Replace('"', ' ');
                            }
                        }
                        else
                        {
                            // With a size found, the payload is cut at its last '"' instead.
                            int indexForInvalidChar = splittedBase64[1].LastIndexOf('"');
                            string charAndAfter = splittedBase64[1].Substring(indexForInvalidChar);

                            retainedImageSize = canvasSize.Count == 2 ? canvasSize : GetImageSize(charAndAfter);

                            // Remove double codes from the string
                            base64String = splittedBase64[1].Remove(indexForInvalidChar);
                            if (base64String.Contains('"'))
                            {
                                base64String = base64String.Replace('"', ' ');
                            }
                        }

                        stream = DocumentUtility.ConvertBase64StringToImage(base64String, retainedImageSize);
                    }

                    // The format comes from the header extension first; when that is unknown, both
                    // format and extension come from the decoded image's raw format.
                    var imageFormat = GetImageFormat(extension);
                    if (imageFormat == null)
                    {
                        imageFormat = GetImageFormatFromRawFormat(stream.RawFormat);
                        extension = GetImageFormatExtension(stream.RawFormat);
                    }

                    var tempFile = TempManagerUtility.GetTempFileName(extension);
                    if (imageFormat != null)
                    {
                        stream.Save(tempFile, imageFormat);
                    }
                    else
                    {
                        stream.Save(tempFile);
                    }

                    string modifiedHtmlValue;
                    // originalSizeFound can only be set on the URL branch, so base64 images always
                    // get a plain img with no size.
                    if (originalSizeFound)
                    {
                        if (handleDpi)
                        {
                            // Apply DPI Factor
                            using (Graphics windowGraphics = Graphics.FromHwnd(Process.GetCurrentProcess().MainWindowHandle))
                            {
                                float dotsPerInchX = windowGraphics.DpiX;
                                // Scales by screen DPI over 96: at 144 DPI the factor is 1.5, so
                                // 200 by 100 becomes 300 by 150; the int cast cuts off fractions.
                                float dotsPerInchFactor = dotsPerInchX / 96;
                                originalImageSize[0] = (int)(dotsPerInchFactor * originalImageSize[0]);
                                originalImageSize[1] = (int)(dotsPerInchFactor * originalImageSize[1]);
                            }
                        }

                        // remove img tag and add width and height
                        modifiedHtmlValue = "<img width=" + originalImageSize[0] + " height=" + originalImageSize[1] + " src=\"" + tempFile + "\"" + "/>";
                        LoggingHelper.LogDebug(typeof(DocumentUtility), modifiedHtmlValue);
                    }
                    else
                    {
                        modifiedHtmlValue = "<img src=\"" + tempFile + "\"" + "/>";
                    }

                    // Every copy of the original tag text is replaced.
                    value = value.Replace(imageTagMatch.Value, modifiedHtmlValue);
                }
                catch
                {
                }
            }

            return value;
        }

        /// <summary>
        /// Gets the number from string.
        /// </summary>
        /// <param name="width">The value.</param>
        /// <returns></returns>
        private static string GetNumberFromString(string width)
        {
            string value = width;
            string convertedValue = string.Empty;
            // Splitting on runs of non-digits leaves digit runs, so the first one found is the
            // value: "12.5px" gives "12", "-3" gives "3", and text without digits gives an empty
            // string.
            string[] splitToGetNumberOnly = Regex.Split(value, @"\D+", RegexOptions.IgnoreCase);

            foreach (string s in splitToGetNumberOnly)
            {
                if (!string.IsNullOrEmpty(s))
                {
                    // A digit run too large for int throws OverflowException; inside
                    // GetImageCanvasSize that makes the whole result null.
                    convertedValue = int.Parse(s).ToString(CultureInfo.InvariantCulture);
                    break;
                }
            }

            return convertedValue;
        }

        /// <summary>
        /// Gets the image format.
        /// </summary>
        /// <param name="extension">The extension.</param>
        /// <returns></returns>
        public static ImageFormat GetImageFormat(string extension)
        {
            // Expects a leading dot: ".png" gives Png, while "png" without a dot and "a.b.png"
            // both give null, as does an unknown type such as ".tif". A null extension throws.
            string[] splittedArray = extension.Split('.');

            if (splittedArray.Count() <= 1 || string.IsNullOrEmpty(splittedArray[1]))
            {
                return null;
            }

            switch (splittedArray[1].ToLower())
            {
                case "jpeg":
                    return ImageFormat.Jpeg;
                case "jpg":
                    return ImageFormat.Jpeg;
                case @"bmp":
                    return ImageFormat.Bmp;
                case @"png":
                    return ImageFormat.Png;
                case @"tiff":
                    return ImageFormat.Tiff;
                case @"gif":
                    return ImageFormat.Gif;
                case @"ico":
                    return ImageFormat.Icon;
                case @"wmf":
                    return ImageFormat.Wmf;
                case @"emf":
                    return ImageFormat.Emf;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets the image size.
        /// </summary>
        /// <param name="imageSize">Size of the image.</param>
        /// <returns></returns>
        private static List<int> GetImageSize(string imageSize)
        {
            // Returns null when the text is empty or lacks either "width" or "height", in any
            // case.
            if (string.IsNullOrEmpty(imageSize))
            {
                return default(List<int>);
            }

            if (imageSize.ToLower().Contains("width") && imageSize.ToLower().Contains("height"))
            {
                // The first number of each '='-separated piece is collected, so `border="0"
                // width="10" height="20"` gives [0, 10, 20]; the list can therefore hold more than
                // two values.
                var splittedValues = imageSize.Split('=');
                var imageCanvasSize = new List<int>();

                foreach (string splittedValue in splittedValues)
                {
                    try
                    {
                        // A piece without digits makes int.Parse throw on an empty string; it is
                        // skipped.
                        int currentValue = int.Parse(Regex.Match(splittedValue, @"\d+").Value, NumberFormatInfo.InvariantInfo);
                        imageCanvasSize.Add(currentValue);
                    }
                    catch
                    {
                    }
                }

                return imageCanvasSize;
            }

            return default(List<int>);
        }

        /// <summary>
        /// Creates the HTML.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static string CreateHtml(string value)
        {
            // Start and end are logged around the build; an exception, such as a null value
            // failing at ToLower, leaves the end unlogged.
            long functionLogId = LoggingHelper.LogOperationStart(typeof(HtmlUtility), "CreateHtmlFile");

            StringBuilder html = new StringBuilder();
            // Lowercased but not trimmed, so leading whitespace stops the start tests below from
            // matching.
            var trimmeValue = value.ToLower();
            html.Append("<html>");
            html.Append("<body>");

            // A value starting with a list or a table gets an empty paragraph before it, and one
            // ending with a list gets one after it; unlike HandleRichTextIssues, lists inside a
            // div at the end are not detected.
            if (trimmeValue.StartsWith("<ol") || trimmeValue.StartsWith("<ul"))
            {
                html.Append("<p>&nbsp;</p>");
            }

            if (trimmeValue.StartsWith("<table"))
            {
                html.Append("<p>&nbsp;</p>");
            }

            html.Append(value);

            if (trimmeValue.EndsWith("</ol>") || trimmeValue.EndsWith("</ul>"))
            {
                html.Append("<p>&nbsp;</p>");
            }

            html.Append("</body>");
            html.Append("</html>");

            LoggingHelper.LogOperationEnd(typeof(HtmlUtility), functionLogId, "CreateHtmlFile");

            return html.ToString();
        }

        /// <summary>
        /// Urls the encode.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static string UrlEncode(string path)
        {
            // Encodes the path part of a URL: spaces become %20 rather than '+', and '/' is kept.
            return HttpUtility.UrlPathEncode(path);
        }

        /// <summary>
        /// Encodes the HTML.
        /// </summary>
        /// <param name="decodedHtml">The html.</param>
        public static string EncodeHtml(string decodedHtml)
        {
            // Escapes characters such as <, >, & and quotes as HTML entities.
            return HttpUtility.HtmlEncode(decodedHtml);
        }

        /// <summary>
        /// Decodes the HTML.
        /// </summary>
        /// <param name="encodedHtml">The encoded HTML.</param>
        public static string DecodeHtml(string encodedHtml)
        {
            try
            {
                // Null, empty and failing input all give an empty string, whereas HtmlDecoding
                // returns null for null.
                return string.IsNullOrEmpty(encodedHtml) ? string.Empty : HttpUtility.HtmlDecode(encodedHtml);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(HtmlUtility), ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Inverts the dictionary.
        /// </summary>
        /// <typeparam name="TKey">The type of the key.</typeparam>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        private static Dictionary<TValue, TKey> InvertDictionary<TKey, TValue>(Dictionary<TKey, TValue> source)
        {
            Dictionary<TValue, TKey> result = new Dictionary<TValue, TKey>();
            foreach (KeyValuePair<TKey, TValue> entry in source)
            {
                // Assigning through the indexer lets a later duplicate value overwrite the earlier
                // key instead of throwing.
                result[entry.Value] = entry.Key;
            }

            return result;
        }

        public static string HtmlEncoding(string html)
        {
            // Null and empty strings come back as they were.
            if (!string.IsNullOrEmpty(html))
            {
                return HttpUtility.HtmlEncode(html);
            }

            return html;
        }

        /// <summary>
        /// The html encode.
        /// </summary>
        /// <param name="html">
        /// The html.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string HtmlEncoding(object html)
        {
            // Null gives null; any other object goes to HttpUtility's object overload, which turns
            // the value into a string and encodes it.
            if (html != null)
            {
                return HttpUtility.HtmlEncode(html);
            }

            return null;
        }

        public static string UrlPathEncode(string html)
        {
            if (!string.IsNullOrEmpty(html))
            {
                return HttpUtility.UrlPathEncode(html);
            }

            return html;
        }

        public static string HtmlDecoding(this string html)
        {
            // As an extension method it can be called on a null string, which is returned as is:
            // "a &amp; b".HtmlDecoding() gives "a & b".
            if (!string.IsNullOrEmpty(html))
            {
                return HttpUtility.HtmlDecode(html);
            }

            return html;
        }

        /// <summary>
        /// Download help file from network
        /// </summary>
        /// <param name="uri">file url</param>
        public static void DownloadHelpFile(Uri uri)
        {
            try
            {
                // The file name is the last part of the URL, and the local copy always ends in
                // .chm, so "…/help.zip" is saved as "help.chm" in the temp folder.
                var fileName = Path.GetFileName(uri.OriginalString);

                var downloadTargetPath = Path.ChangeExtension(Path.Combine(Path.GetTempPath(), fileName), "chm");
                // Must be set before the download starts, since the completion handler reads this
                // static field and not the call's arguments.
                tempHelpFilePath = downloadTargetPath;

                var client = new WebClient();

                // downlaoding file asynchronously
                client.DownloadFileCompleted += client_DownloadFileCompleted;
                client.DownloadProgressChanged += client_DownloadProgressChanged;
                // DownloadFileAsync returns at once; errors that happen during the transfer are
                // reported to the completion event, not to this catch.
                client.DownloadFileAsync(uri, downloadTargetPath);
            }
            catch (Exception ex)
            {
                // Only failures raised before the download starts end up here, and they are
                // rethrown as a new Exception that keeps only the message.
                throw new Exception(ex.Message);
            }
        }

        private static void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
        }

        private static void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(tempHelpFilePath))
                {
                    return;
                }

                // The destination is a fixed help file name in the application base directory.
                string path = AppDomain.CurrentDomain.BaseDirectory;

                path = Path.Combine(path, @"Smart_Office_Word_Help.chm");

                // Both paths are wrapped in double quotes so paths with spaces each stay a single
                // argument.
                string downloadedFile = "\"" + tempHelpFilePath + "\"";
                string destinationFile = "\"" + path + "\"";
                // Builds the argument text "filecopy \"<temp file>\" \"<destination>\"", which is
                // passed to InvokeAutoUpdate.
                string arguments = string.Format(
                    "{0} {1} {2}",
                    "filecopy",
                    downloadedFile,
                    destinationFile);

                GeneralUtitlity.InvokeAutoUpdate(arguments, true, false, false, null, false);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(DocumentUtility), ex);
            }
        }

        /// <summary>
        /// Modified Html to convert table paragraphs to Segoe UI
        /// </summary>
        /// <param name="htmlString">html</param>
        /// <param name="isRefresh">is refresh</param>
        /// <returns>converted html</returns>
        public static string ModifyParagraphInTableForDefaultFont(string htmlString, bool isRefresh = false)
        {
            try
            {
                // Every table start tag gets the default font family unless its style already
                // names one.
                MatchCollection tables = Regex.Matches(
                    htmlString,
                    @"<table(>|\s+[^>]*>)",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline);

                foreach (Match match in tables)
                {
                    string tableMatchValue = match.Value;

                    Match styleMatchInTable = Regex.Match(
                        tableMatchValue,
                        @"style=([\\]|['""][^'""]+?['""])([^/>]*)(?=/?>|\s)",
                        RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    if (styleMatchInTable.Success)
                    {
                        if (
                            !Regex.Match(
                                styleMatchInTable.Value,
                                @"font-family:(.)*?(;|>)",
                                RegexOptions.IgnoreCase | RegexOptions.Singleline).Success && styleMatchInTable.Groups.Count > 0)
                        {
                            // Group 1 is the quoted style value: "\"color:red;\"" becomes
                            // "\"color:red;font-family: Segoe UI;\"" after its last ';'.
                            Group matchStyleValue = styleMatchInTable.Groups[1];
                            string matchStyleValueValue = matchStyleValue.Value;

                            int indexLastColon = matchStyleValueValue.LastIndexOf(';');
                            string modifiedmatchStyleValueValue = matchStyleValueValue.Insert(indexLastColon + 1, "font-family: Segoe UI;");
                            // The replace runs over the whole document, so every identical quoted
                            // value, in any tag, gets the font too.
                            htmlString = htmlString.Replace(matchStyleValue.Value, modifiedmatchStyleValueValue);
                        }
                    }
                    else
                    {
                        // For "<table border=1>" the result is "<table border=1
                        // style=\"font-family: Segoe UI;\">".
                        int indexToInsert = tableMatchValue.IndexOf('>');
                        // The style is inserted right before '>'.
                        string htmlTableValue = tableMatchValue.Insert(indexToInsert, " style=\"font-family: Segoe UI;\"");
                        htmlString = htmlString.Replace(match.Value, htmlTableValue);
                    }
                }
            }
            catch
            {
            }

            return htmlString;
        }

        /// <summary>
        /// Html to convert paragraphs to Segoe UI
        /// </summary>
        /// <param name="htmlString">The HTML string.</param>
        /// <param name="isRefresh">if set to <c>true</c> [is refresh].</param>
        /// <returns>converted html</returns>
        public static string ModifyParagraphForDefaultFont(string htmlString, bool isRefresh = false)
        {
            try
            {
                // Each paragraph up to its first </p>; only content without span or font elements
                // is wrapped.
                MatchCollection matches = Regex.Matches(htmlString, @"<p[^>]*>(.*?)<\/p>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                foreach (Match match in matches)
                {
                    if (match.Groups.Count > 1)
                    {
                        string paraTagValue = match.Groups[1].Value;
                        if (!Regex.Match(paraTagValue.ToLower(), @"<span[^>]*>(.*?)<\/span>", RegexOptions.IgnoreCase).Success)
                        {
                            if (!Regex.Match(paraTagValue.ToLower(), @"<font[^>]*>(.*?)<\/font>", RegexOptions.IgnoreCase).Success)
                            {
                                // The content is wrapped in a Segoe UI font element inside a span,
                                // keeping the paragraph's own start tag.
                                string paraStartTag = match.Value.Substring(0, match.Groups[1].Index - match.Index);
                                // For example "<p class=a>Hi</p>" becomes "<p class=a><span><font
                                // face='Segoe UI'>Hi</font></span></p>"; an empty paragraph is
                                // wrapped too.
                                string modifiedValue = string.Format("{0}<span><font face='Segoe UI'>{1}</font></span></p>", paraStartTag, paraTagValue);
                                htmlString = htmlString.Replace(match.Value, modifiedValue);
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return htmlString;
        }

        /// <summary>
        /// Html to convert paragraphs to Segoe UI
        /// </summary>
        /// <param name="htmlString">The HTML string.</param>
        /// <param name="isRefresh">if set to <c>true</c> [is refresh].</param>
        /// <returns>converted html</returns>
        public static string ModifyDivhForDefaultFont(string htmlString, bool isRefresh = false)
        {
            try
            {
                // The lazy match ends at the first </div>, so with nested divs the outer match
                // stops at the inner end tag.
                MatchCollection matches = Regex.Matches(htmlString, @"<div[^>]*>(.*?)<\/div>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                foreach (Match match in matches)
                {
                    if (match.Groups.Count > 1)
                    {
                        string paraTagValue = match.Groups[1].Value;
                        if (!Regex.Match(paraTagValue.ToLower(), @"<span[^>]*>(.*?)<\/span>", RegexOptions.IgnoreCase).Success)
                        {
                            if (!Regex.Match(paraTagValue.ToLower(), @"<font[^>]*>(.*?)<\/font>", RegexOptions.IgnoreCase).Success)
                            {
                                // The rewritten element starts with a bare "<div>", so the
                                // original div's attributes are not carried over.
                                string modifiedValue = string.Format("<div><span><font face='Segoe UI'>{0}</span></div>", paraTagValue);
                                htmlString = htmlString.Replace(match.Value, modifiedValue);
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return htmlString;
        }

        /// <summary>
        /// Apply div element as a container
        /// </summary>
        /// <param name="value">outlook html</param>
        /// <returns>div container applied html</returns>
        public static string ApplyDivElementAsContainer(string value)
        {
            try
            {
                if (string.IsNullOrEmpty(value))
                {
                    return value;
                }

                // Only an exact "<div>" start after trimming counts, so "<div class=x>…" is still
                // wrapped in a new div.
                if (value.Trim().StartsWith("<div>"))
                {
                    return value;
                }
                else
                {
                    return "<div>" + value + "</div>";
                }
            }
            catch (Exception)
            {
            }

            return value;
        }

        /// <summary>
        /// method will loop through all the paragraphs in the document and hanlde empty paragraph
        /// with invalid font or any font on that
        /// </summary>
        /// <param name="wordMl">string value</param>
        /// <returns>returns string after modification</returns>
        public static string HandleEmptyParagraphFonts(string wordMl)
        {
            try
            {
                if (string.IsNullOrEmpty(wordMl))
                {
                    return wordMl;
                }

                XmlDocument xmlDocument = new XmlDocument();
                // The input must be a flat XML package of a word-processing document; LoadXml
                // rejects anything that is not well-formed, and the catch then returns the input
                // unchanged.
                xmlDocument.LoadXml(wordMl);

                // XmlNamespaceManager supports namespaces with and without prefixes.
                // However, if a namespace declaration does not specify a prefix, the prefix string is empty.
                XmlNamespaceManager manager = new XmlNamespaceManager(xmlDocument.NameTable);
                // The pkg and w prefixes are bound so the XPath queries below can address the
                // package and document elements.
                manager.AddNamespace("pkg", "http://schemas.microsoft.com/office/2006/xmlPackage");
                string wordMlNameSpaceUri = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
                manager.AddNamespace("w", wordMlNameSpaceUri);
                
                // Only paragraphs directly in the body and paragraphs directly in cells of
                // top-level tables are visited; nested tables and other parts are not.
                XmlNodeList paraNode = xmlDocument.SelectNodes("/pkg:package/pkg:part/pkg:xmlData/w:document/w:body/w:p", manager);
                XmlNodeList rnode = xmlDocument.SelectNodes("/pkg:package/pkg:part/pkg:xmlData/w:document/w:body/w:tbl/w:tr/w:tc/w:p", manager);

                var xmlNodeList = new List<XmlNodeList> { paraNode, rnode }.Where(allParagraph => allParagraph != null);

                foreach (XmlNodeList xNodeList in xmlNodeList)
                {
                    foreach (XmlNode paragraphNode in xNodeList)
                    {
                        XmlNodeList fNode = paragraphNode.SelectNodes("w:r/w:t", manager);
                        XmlNode rprNode = paragraphNode.SelectSingleNode("w:pPr/w:rPr", manager);

                        // A paragraph with no text run gets a run holding one space, so it is no
                        // longer empty.
                        if (fNode == null || fNode.Count == 0)
                        {
                            XmlNode runNode = paragraphNode.AppendChild(xmlDocument.CreateNode(XmlNodeType.Element, "w:r", wordMlNameSpaceUri));

                            if (rprNode != null)
                            {
                                // The paragraph mark's run properties are copied into the new run,
                                // so that space takes the paragraph's font and size.
                                runNode.AppendChild(rprNode.CloneNode(true));
                            }

                            XmlNode runTextNode = runNode.AppendChild(xmlDocument.CreateNode(XmlNodeType.Element, "w:t", wordMlNameSpaceUri));
                            runTextNode.InnerText = " ";

                            // CreateAttribute binds the xml prefix to the XML namespace, and
                            // "preserve" keeps the single space from being collapsed.
                            XmlAttribute runTextSpaceAttribute = xmlDocument.CreateAttribute("xml:space");
                            runTextSpaceAttribute.Value = "preserve";
                            if (runTextNode.Attributes != null)
                            {
                                runTextNode.Attributes.Append(runTextSpaceAttribute);
                            }

                            // The run is already the last child, so appending it again moves it to
                            // the same place.
                            paragraphNode.AppendChild(runNode);
                        }
                    }
                }

                // The whole package is serialised again, including paragraphs that were not
                // changed.
                return xmlDocument.OuterXml;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(XmlUtility), ex);
            }
            catch
            {
            }

            return wordMl;
        }

        public static string ReplacingBlockquoteTagwithDivTag(string bodyTag)
        {
            try
            {
                // Case-sensitive, so "<BLOCKQUOTE" is left alone; only the tag name changes and
                // attributes are kept. A null input is logged and returned as null.
                bodyTag = bodyTag.Replace("<blockquote", "<div").Replace("</blockquote>", "</div>");
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(HtmlUtility), ex);
            }

            return bodyTag;
        }

        private static void CheckNode(HtmlNode node)
        {
            // A blockquote is renamed to div, and a margin-right declaration ending in ';' in its
            // style is replaced by "margin:0px 0px 0px 40px;".
            if (node.Name.ToLower() == "blockquote")
            {
                node.Name = "div";
                var styleAttribute = node.Attributes.FirstOrDefault(att => att.Name.ToLower() == "style");
                if (styleAttribute != null)
                {
                    var value = styleAttribute.Value;
                    var rightMatch = Regex.Match(value, @"margin-right:([A-Za-z0-9\(\,\)\.?\s]*);");
                    if (rightMatch.Success)
                    {
                        string rightMatchValue = rightMatch.Value;
                        string paddingFormat = "margin:0px 0px 0px 40px;";
                        var modifiedHtmlValue = value.Replace(rightMatchValue, paddingFormat);
                        styleAttribute.Value = modifiedHtmlValue;
                    }
                }
            }

            foreach (var n in node.ChildNodes)
            {
                // Only children that have children of their own are visited, so a childless
                // blockquote is not renamed.
                if (n.HasChildNodes)
                {
                    CheckNode(n);
                }
            }
        }

        /// <summary>
        /// Gets the replaced URL ids.
        /// </summary>
        /// <param name="comments">The comments.</param>
        /// <returns></returns>
        public static Dictionary<int, string> GetReplacedUrlIds(string comments)
        {
            Dictionary<int, string> keyValuePairs = null;
            try
            {
                // Matches the first double-quoted string, allowing backslash-escaped characters
                // inside.
                string regExReplaceId = @"([""])(?:(?=(\\?))\2.)*?\1";
                string regExHrefContainingHyperLinks = @"href=\s*([""])(?:(?=(\\?))\2.)*?\1";
                // A null input throws here before the dictionary is created; the exception is
                // logged and null is returned instead of an empty map.
                MatchCollection hrenHyperLinks = Regex.Matches(comments, regExHrefContainingHyperLinks, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                keyValuePairs = new Dictionary<int, string>();

                if (hrenHyperLinks.Count > 0)
                {
                    foreach (object hyperLinks in hrenHyperLinks)
                    {
                        Match matchIds = Regex.Match(((Match)hyperLinks).Value, regExReplaceId, RegexOptions.IgnoreCase | RegexOptions.Singleline);

                        int idsInt;
                        // href="x-mvwit:workitem/123" gives the key 123, stored with the value
                        // "\"x-mvwit:workitem/123\"", quotes included.
                        string idValue = matchIds.Value.Replace("x-mvwit:workitem/", string.Empty).Replace("\"", string.Empty);
                        // Ids that are not numbers are skipped, and for a repeated id the first
                        // link is kept.
                        if (matchIds.Success && int.TryParse(idValue, out idsInt) && !keyValuePairs.ContainsKey(idsInt))
                        {
                            keyValuePairs.Add(idsInt, matchIds.Value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(HtmlUtility), ex);
            }

            return keyValuePairs;
        }

        public static HtmlDocument LoadHtmlDocument(string html)
        {
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);
            // With OptionOutputAsXml off, Save writes HTML rather than XML.
            doc.OptionOutputAsXml = false;
            doc.OptionCheckSyntax = true;
            doc.OptionFixNestedTags = true;
            return doc;
        }

        public static string ProcessOnLeftMargin(string htmlString)
        {
            StringBuilder builder = new StringBuilder();
            var writer = new StringWriter(builder);
            HtmlDocument htmlParsed = LoadHtmlDocument(htmlString);
            // The walk starts at the document's top nodes with a margin of 0; left margins add up
            // down the tree.
            IterateOnChildren(htmlParsed.DocumentNode.ChildNodes, 0);
            htmlParsed.Save(writer);
            return builder.ToString();
        }

        private static void IterateOnChildren(HtmlNodeCollection childNodes, int parentLeftMargin)
        {
            foreach (HtmlNode childNode in childNodes)
            {
                int modifiedLeftMargin = 0;
                // Nodes with children or non-empty text, whitespace included, add their own
                // margin; other nodes pass 0 to their children.
                if (childNode.HasChildNodes || !string.IsNullOrEmpty(childNode.InnerText))
                {
                    modifiedLeftMargin = ProcessLeftMargin(childNode, parentLeftMargin);
                }

                IterateOnChildren(childNode.ChildNodes, modifiedLeftMargin);
            }
        }

        private static int ProcessLeftMargin(HtmlNode htmlNode, int parentLeftMargin)
        {
            int modifiedLeftMargin = parentLeftMargin;
            // Every attribute, not only style, is searched for a margin shorthand; its last
            // space-separated token is taken as the left margin.
            foreach (HtmlAttribute attribute in htmlNode.Attributes)
            {
                Match margin = Regex.Match(attribute.Value, @"margin:([A-Za-z0-9\(\,\)\.?\s]*)");
                if (margin.Success)
                {
                    var paddingValue = margin.Value.Split(' ').LastOrDefault();
                    if (paddingValue != null)
                    {
                        // The value is read with the US culture and turned into pixels, as
                        // ApplyLeftMargin writes px: ".5in" adds 48, "22.5pt" adds 30.
                        double marginLength;
                        double.TryParse(DocumentUtility.ExtractNumber(paddingValue), NumberStyles.Number, CultureUs, out marginLength);
                        var marginValue = (int)Math.Round(paddingValue.EndsWith("in") ? ConvertInchesToPixels(marginLength)
                            : paddingValue.EndsWith("pt") ? ConvertPointToPixels(marginLength)
                            : paddingValue.EndsWith("cm") ? ConvertInchesToPixels(marginLength / 2.54) : marginLength);
                        // Margins add up down the tree: a parent with ".5in" (48) and a child with
                        // "22.5pt" (30) give 78 for the child's text.
                        modifiedLeftMargin = modifiedLeftMargin + marginValue;
                    }
                }
            }

            // Only a text leaf with a positive total applies the margin, and it is written to its
            // element, not to the text.
            if (htmlNode.HasChildNodes == false && htmlNode.Name == "#text")
            {
                if (modifiedLeftMargin > 0)
                {
                    return ApplyLeftMargin(htmlNode, modifiedLeftMargin);
                }
            }
            return modifiedLeftMargin;
        }

        private static int ApplyLeftMargin(HtmlNode htmlNode, int leftMargin)
        {
            var parentNode = htmlNode.ParentNode;
            // A span holding the text is skipped, so the margin goes on the element around the
            // span.
            if (new[] { "span" }.Contains(parentNode.Name.ToLower()))
            {
                parentNode = parentNode.ParentNode;
            }
            // The target element is renamed to p whatever it was, so a div or a cell element
            // becomes a paragraph.
            parentNode.Name = "p";

            // The whole margin shorthand is set, with the total only on the left: 48 gives
            // "margin:0px 0px 0px 48px;".
            string formatedMargin = string.Format("margin:0px 0px 0px {0}px;", leftMargin);
            if (parentNode.HasAttributes)
            {
                var node = parentNode.Attributes.FirstOrDefault(att => att.Name.ToLower() == "style");
                if (node != null)
                {
                    string styleAttribute = node.Value;
                    Match margin = Regex.Match(styleAttribute, @"margin:([A-Za-z0-9\(\,\)\.?\s]*)");
                    if (margin.Success)
                    {
                        var existingMargin = margin.Value;
                        // An existing margin shorthand is replaced in place; a style without one
                        // gets the margin added after a space.
                        var modifiedStyle = styleAttribute.Replace(existingMargin, formatedMargin);
                        parentNode.SetAttributeValue("style", modifiedStyle);
                    }
                    else
                    {
                        var modifiedStyle = string.Format(styleAttribute + " " + formatedMargin);
                        parentNode.SetAttributeValue("style", modifiedStyle);
                    }
                }
                else
                {
                    parentNode.Attributes.Add("style", formatedMargin);
                }

                return leftMargin;
            }
            // An element with no attributes at all gets a style attribute holding just the margin.
            parentNode.Attributes.Add("style", formatedMargin);
            return leftMargin;
        }
    }
}
