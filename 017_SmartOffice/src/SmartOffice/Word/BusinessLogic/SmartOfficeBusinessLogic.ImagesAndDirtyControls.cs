/*
 * Rewrites rich-text HTML so that each image points to a file in the temp folder, and works out
 * which content controls of a Word document changed since their stored snapshot.
 * GetImageUrlReplacedHtml loads each image from a URL or from an inline base64 payload, saves it,
 * and swaps the tag, using GetImageExtensionFromBase64, GetImageFormat and GetImageSize for the
 * format and size. The dirty-control path starts in worker_DoWork, which holds _lockVariable and
 * unpacks its argument list into FindDirtyControlThread. That method checks stored against current
 * revision and save time, refreshes the embedded data XML through
 * UpdateRichContentAndEmbedDataXml, and hashes rich text values. It then marks controls Dirty,
 * either by a flat comparison or by a recursive positional walk of the XML tree.
 */
namespace SmartOffice.Word.BusinessLogic
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Xml;
    using System.Drawing.Imaging;
    using System.Xml.Linq;
    using System.Xml.XPath;
    using Microsoft.Office.Interop.Word;
    using EVLENO.BaseBusinessLogic;
    using EVLENO.Domain.ContentControl.Word;
    using EVLENO.XSD;
    using EVLENO.Utility;
    using System.Drawing;

    public partial class SmartOfficeBusinessLogic : BaseBusinessLogic
    {
        #region Private Methods
        /// <summary>
        /// The get image url replaced html.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="repository">
        /// The repository.
        /// </param>
        /// <returns>
        /// Return the modified HTML
        /// </returns>
        private string GetImageUrlReplacedHtml(string value, ContentControlRepository repository)
        {
            // Null or empty input returns an empty string rather than null, so callers can always
            // treat the result as text.
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // Invalid image tags are stripped first, so the loop below only sees tags that
            // DocumentUtility.ExtractImageTag accepts.
            value = DocumentUtility.RemoveInvalidImageTag(value);
            var matches = DocumentUtility.ExtractImageTag(value);
            foreach (Match match in matches)
            {
                // Each image is handled inside its own try block; a failure on one image leaves
                // that tag unchanged in value, and the loop moves on to the next match.
                try
                {
                    bool bFound = false;
                    // GetRandomFileName already contains a dot and a random extension; the image
                    // extension is added after it when the temp path is built.
                    var randomFile = Path.GetRandomFileName();
                    // Splitting on commas separates an inline data URI into its header, such as
                    // data:image/png;base64, and its payload. A tag with no comma gives a single
                    // element and is loaded as a URL below.
                    var base64String = match.Value.Split(',');
                    // An empty extension is allowed here; GetImageFormat then returns null, and
                    // the format and extension are taken from the loaded image's RawFormat
                    // instead.
                    var extension = this.GetImageExtensionFromBase64(base64String);
                    var originalSize = new List<int>();
                    Image img = null;
                    // Group 1 of the extraction match is the image source. It is HTML-decoded so
                    // that entities such as &amp; in a query string become the characters that Uri
                    // and the later text replacement need.
                    string imageUrl = match.Groups[1].Value;
                    imageUrl = HtmlUtility.HtmlDecoding(imageUrl);
                    #region Code to get original image size..
                    var imageOrigianlSize = new List<int>();
                    #endregion
                    // A URL source is read from a local file when DocumentUtility treats the
                    // location as secure, and through a stream otherwise.
                    if (base64String.Length == 1)
                    {
                        var uri = new Uri(imageUrl);
                        if (DocumentUtility.IsSecureLocation(uri))
                        {
                            img = DocumentUtility.GetImageFromFilePath(DocumentUtility.GetSecureLocationImage(uri));
                        }
                        else
                        {
                            img = DocumentUtility.GetUriStream(uri);
                        }

                        // Errors while sizing are swallowed and leave bFound false, so the new tag
                        // is then written without width and height.
                        try
                        {
                            if (img != null)
                            {
                                imageOrigianlSize.Add(img.Width);
                                imageOrigianlSize.Add(img.Height);
                            }

                            // The loaded pixel size and the full tag text go to FindOriginalSize.
                            // When it reports success, originalSize holds the width and height
                            // that are written into the replacement tag.
                            bFound = DocumentUtility.FindOriginalSize(match.Groups[0].Value, originalSize, bFound, imageOrigianlSize);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        // For an inline image, a canvas size is first looked up in the header
                        // part. If none is found, size attributes are parsed from the payload text
                        // that follows the base64 data.
                        var imageSize = HtmlUtility.GetImageCanvasSize(base64String[0]);
                        var imageSizeData = new List<int>();
                        var data1 = string.Empty;
                        // With no canvas size, the payload is cut at its first double quote. For
                        // the payload iVBOR..." width="40" height="20", data1 becomes iVBOR... and
                        // GetImageSize turns the remaining text into [40, 20].
                        if (imageSize.Count == 0)
                        {
                            var index = base64String[1].IndexOf('"');
                            var imageSizeValue = base64String[1].Substring(index);
                            imageSizeData = imageSize.Count == 2 ? imageSize : this.GetImageSize(imageSizeValue);
                            data1 = base64String[1].Remove(index);
                            if (data1.Contains('"'))
                            {
                                data1 = data1.Replace('"', ' ');
                            }
                        }
                        else
                        {
                            // When a canvas size was found, the payload is cut at its last double
                            // quote instead. A canvas size with exactly two entries is used
                            // directly, without parsing the text.
                            var index = base64String[1].LastIndexOf('"');
                            var imageSizeValue = base64String[1].Substring(index);
                            imageSizeData = imageSize.Count == 2 ? imageSize : this.GetImageSize(imageSizeValue);
                            // Quotes still left before the last one are turned into spaces rather
                            // than removed, so data1 keeps its length.
                            data1 = base64String[1].Remove(index);
                            if (data1.Contains('"'))
                            {
                                data1 = data1.Replace('"', ' ');
                            }
                        }

                        // The size list passed here can be empty or null when neither the canvas
                        // nor the payload gave dimensions.
                        img = DocumentUtility.ConvertBase64StringToImage(data1, imageSizeData);
                    }

                    // A null format means the extension was empty or not in GetImageFormat's list.
                    // The image's own RawFormat then supplies both the save format and the file
                    // extension.
                    var format = GetImageFormat(extension);
                    if (format == null)
                    {
                        format = HtmlUtility.GetImageFormatFromRawFormat(img.RawFormat);
                        extension = HtmlUtility.GetImageFormatExtension(img.RawFormat);
                    }

                    // The file name is the temp folder, then the random name, then the extension.
                    // For example, a random name of x1y2z3w4.abc with a png header gives
                    // x1y2z3w4.abc.png.
                    var path = Path.GetTempPath() + randomFile + extension;
                    // Image.Save without a format is used only when neither the extension nor
                    // RawFormat produced a known ImageFormat.
                    if (format != null)
                    {
                        img.Save(path, format);
                    }
                    else
                    {
                        img.Save(path);
                    }

                    string writeTag;
                    // With a size found, the new tag carries unquoted width and height values;
                    // otherwise it carries only src. Either way every other attribute of the
                    // original tag is dropped.
                    if (bFound)
                    {
                        writeTag = "<img width=" + originalSize[0] + " height=" + originalSize[1] + " src=\"" + path + "\"/>";
                        LoggingHelper.LogDebug(this.GetType(), writeTag);
                    }
                    else
                    {
                        writeTag = "<img src=\"" + path + "\"/>";
                    }
				
					// The alt attribute of the original tag is read. When it contains
					// AttachmentDownload.ashx? in any letter case, the original tag is kept and
					// wrapped in a link whose href is the alt value.
					Match regImg = Regex.Match(match.Value, "<img.+?alt=[\"'](.+?)[\"'].*?>", RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);
                    string REGEX_STRING = "AttachmentDownload.ashx?";
                    var imgAlt = regImg.Groups[1].Value;
                    if (regImg.Success && imgAlt.ToLower().Contains(REGEX_STRING.ToLower()))
                    {
                        var replacehref = string.Format("{0}{1}{2}{3}{4}", @"<a href=""", imgAlt, @""">", match.Value, "</a>");
                        // Both replacements act on every occurrence in the whole HTML: each copy
                        // of the tag is wrapped, then each copy of the source URL is pointed at
                        // the temp file.
                        value = value.Replace(match.Value, replacehref);
                        value = value.Replace(imageUrl, path);
                    }
                    else
                    {
                    // Otherwise every copy of the original tag text is replaced by the generated
                    // tag, so a later match whose text equals this one finds nothing left to
                    // replace.
                    value = value.Replace(match.Value, writeTag);
                    }
                }
                catch
                {
                    // catch.
                }
            }

            // The temp files written above are not removed here; the returned HTML refers to them
            // by their full path.
            return value;
        }

        /// <summary>
        /// Identify and get the extension from Base64 String, by splitting by ','.
        /// </summary>
        /// <param name="base64String">The Base64 String, can include base64 string, size, data:image/png;base64..etc</param>
        /// <returns>Returns extension of the Base64 String(given as input).</returns>
        private string GetImageExtensionFromBase64(string[] base64String)
        {
            // The text between the first slash and the next semicolon of the first element becomes
            // the extension, so data:image/png;base64 gives .png. Text without a slash makes the
            // [1] index throw, which the caller's per-image catch absorbs.
            if (base64String != null && base64String.Count() > 0)
            {
                var strArray = base64String[0].Split('/')[1].Split(';');
                if (strArray.Count() > 0 && !string.IsNullOrEmpty(strArray[0]))
                {
                    return "." + strArray[0];
                }
            }

            return string.Empty;
        }

        private static bool FindOriginalSize(string imageSize, List<int> originalSize, bool requiredOriginalSize)
        {
            // The patterns with = read width and height attributes, and the patterns with : read
            // style values such as width: 40px. Each captures the value up to a quote, a space or
            // the end of the tag.
            string regWidth = "<img[^>]*?width\\s*=\\s*[\"']?([^'\" >]+?)[ '\"][^>]*?>";
            string regHeight = "<img[^>]*?height\\s*=\\s*[\"']?([^'\" >]+?)[ '\"][^>]*?>";
            string regStyleWidth = "<img[^>]*?width\\s*:\\s*[\"']?([^'\" >]+?)[ '\"][^>]*?>";
            string regStyleheight = "<img[^>]*?height\\s*:\\s*[\"']?([^'\" >]+?)[ '\"][^>]*?>";
            string styleFloat = "<img[^>]*?width\\s*=\\s*[\"']?([^'\" >]+?)[ '\"][^>]*?>";
            string styleFloatHeight = "<img[^>]*?height\\s*=\\s*[\"']?([^'\" >]+?)>";

            MatchCollection matches = Regex.Matches(imageSize, regHeight, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            MatchCollection matchesTitle = Regex.Matches(imageSize, regWidth, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            MatchCollection heightMatches = Regex.Matches(imageSize, regStyleheight, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            MatchCollection widthMatches = Regex.Matches(imageSize, regStyleWidth, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            MatchCollection attributeWidthMatches = Regex.Matches(imageSize, styleFloat, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            MatchCollection attributeHeightMatches = Regex.Matches(imageSize, styleFloatHeight, RegexOptions.IgnoreCase | RegexOptions.Singleline);

            // Each pair is used only when both of its patterns match exactly once. Attribute
            // values are tried first, then style values, then the last pair; zero matches or
            // several tags skip a pair.
            if (matchesTitle.Count == 1 && matches.Count == 1)
            {

                string width = matchesTitle[0].Groups[1].Value;
                string height = matches[0].Groups[1].Value;

                int parseValue;
                // TryParse leaves 0 when parsing fails, so an attribute value of 40px yields 0
                // rather than an error. The style branch strips units first through
                // GetNumberFromString.
                Int32.TryParse(width, out parseValue);
                originalSize.Add(parseValue);
                Int32.TryParse(height, out parseValue);
                originalSize.Add(parseValue);
                requiredOriginalSize = true;
            }
            else if (widthMatches.Count == 1 && heightMatches.Count == 1)
            {
                string width = widthMatches[0].Groups[1].Value;
                string height = heightMatches[0].Groups[1].Value;

                width = GetNumberFromString(width);
                height = GetNumberFromString(height);

                int parseValue;
                Int32.TryParse(width, out parseValue);
                originalSize.Add(parseValue);
                Int32.TryParse(height, out parseValue);
                originalSize.Add(parseValue);
                requiredOriginalSize = true;
            }
            else if (attributeWidthMatches.Count == 1 && attributeHeightMatches.Count == 1)
            {
                string attributeWidth = attributeWidthMatches[0].Groups[1].Value;
                string attributeHeight = attributeHeightMatches[0].Groups[1].Value;

                int parseValue;
                Int32.TryParse(attributeWidth, out parseValue);
                originalSize.Add(parseValue);
                Int32.TryParse(attributeHeight, out parseValue);
                originalSize.Add(parseValue);
                requiredOriginalSize = true;
            }

            // When no pair matched, the incoming flag is returned unchanged, so a true argument
            // stays true even though no sizes were added.
            return requiredOriginalSize;
        }

        private static string GetNumberFromString(string width)
        {
            string data = width;
            string imageWidth = string.Empty;
            // Splitting on runs of non-digits leaves only the digit groups, and the first
            // non-empty group wins. For example, 40.5px gives 40 and 007px gives 7, while text
            // with no digits gives an empty string.
            foreach (string str in Regex.Split(data, @"\D+", RegexOptions.IgnoreCase))
            {
                if (!string.IsNullOrEmpty(str))
                {
                    // A digit run larger than the int range makes int.Parse throw, and this method
                    // does not catch it.
                    imageWidth = int.Parse(str).ToString(DocumentUtility.CultureUs);
                    break;
                }
            }

            return imageWidth;
        }

        public static ImageFormat GetImageFormat(string extension)
        {
            // The extension needs a leading dot, and the text after the first dot is matched
            // without regard to case. So .PNG gives Png, while png, an empty string or a.b.png
            // give null.
            var formatSplit = extension.Split('.');
            if (formatSplit.Count() <= 1 || string.IsNullOrEmpty(formatSplit[1]))
            {
                return null;
            }

            switch (formatSplit[1].ToLower())
            {
                case "jpeg":
                    {
                        return ImageFormat.Jpeg;
                    }

                case "jpg":
                    {
                        return ImageFormat.Jpeg;
                    }

                case "bmp":
                    {
                        return ImageFormat.Bmp;
                    }

                case "png":
                    {
                        return ImageFormat.Png;
                    }

                case "tiff":
                    {
                        return ImageFormat.Tiff;
                    }

                case "gif":
                    {
                        return ImageFormat.Gif;
                    }

                case "ico":
                    {
                        return ImageFormat.Icon;
                    }

                case "wmf":
                    {
                        return ImageFormat.Wmf;
                    }

                case "emf":
                    {
                        return ImageFormat.Emf;
                    }

                // Unlisted extensions return null, which makes GetImageUrlReplacedHtml fall back
                // to the image's RawFormat.
                default:

                    return null;
            }
        }

        private List<int> GetImageSize(string imageSize)
        {
            if (string.IsNullOrEmpty(imageSize))
            {
                return null;
            }

            // Both words must appear in the text, in any letter case; otherwise the method returns
            // null, as it does for empty input.
            if (imageSize.ToLower().Contains("width") && imageSize.ToLower().Contains("height"))
            {
                // The text is split on equals signs, and the first digit run of each piece is
                // collected. A piece without digits makes int.Parse throw, and the catch skips it.
                // Numbers keep text order, so height written before width gives [height, width],
                // and any extra numeric attributes add more entries.
                var widthHeight = imageSize.Split('=');
                var sizeData = new List<int>();
                foreach (var data in widthHeight)
                {
                    try
                    {
                        var returnValue = int.Parse(Regex.Match(data, @"\d+").Value, NumberFormatInfo.InvariantInfo);
                        sizeData.Add(returnValue);
                    }
                    catch
                    {
                        // catch.
                    }
                }

                return sizeData;
            }

            return null;
        }

        /// <summary>
        /// Find Dirty Controls. Reads the properties of the given document.
        /// </summary>
        /// <param name="repository">The content control repository</param>
        /// <param name="document">The current word document.</param>
        public void FindDirtyControls(ContentControlRepository repository, Document document)
        {
            Dictionary<string, string> dataFromDocument = null;
            // GetDocumentProperties receives the dictionary through a ref parameter, starting from
            // null.
            BaseBusinessLogic.GetDocumentProperties(document, ref dataFromDocument);
        }

        /// <summary>
        /// Shows the buttons again once the background work has completed.
        /// </summary>
        /// <param name="sender">source of the event</param>
        /// <param name="e">Any event arguments</param>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Shows the buttons that FindDirtyControlThread hides before its comparison, once the
            // background work has ended.
            this.OnShowHideButtons(true);
            this.OnShowHideButtons(true);
        }

        /// <summary>
        /// Do current work.
        /// </summary>
        /// <param name="sender">source of the event</param>
        /// <param name="e">Any event arguments</param>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The lock on _lockVariable lets only one dirty-control scan run at a time on this
            // object; a second worker waits until the first one finishes.
            lock (_lockVariable)
            {
                try
                {
                    // The argument must be a list holding the repository, the document and the
                    // data XML, in that order. Items are cast with as, so an item of the wrong
                    // type arrives as null and makes FindDirtyControlThread return early.
                    var data = e.Argument as List<object>;
                    if (data == null || data.Count <= 1)
                    {
                        return;
                    }

                    var repository = data[0] as ContentControlRepository;
                    var document = data[1] as Document;
                    var dataXml = data[2] as XDocument;

                    this.FindDirtyControlThread(repository, document, dataXml);
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and not rethrown, so the worker's completion arguments
                    // report no error.
                    LoggingHelper.LogException(this.GetType(), ex);
                }
            }
        }

        /// <summary>
        /// Find the controls which are dirty.
        /// </summary>
        /// <remarks>
        /// Adding a control from another document into an opened document does not mark any other control
        /// as dirty. Hence the repository need to be verified to locate the dirty controls.
        /// </remarks>
        public void FindDirtyControlThread(
          ContentControlRepository repository, Document document, XDocument documentProperties)
        {
            // A missing input ends the scan before the buttons are hidden and before the try
            // block, so the finally block below does not run for these returns.
            if (documentProperties == null || documentProperties.Root == null || repository == null || document == null || repository.EvlenoProperty == null)
            {
                return;
            }

            try
            {
                // A stored snapshot without DocumentProperties text cannot be compared, so the
                // scan stops with only a debug log.
                if (repository.EvlenoProperty.DocumentProperties == null)
                {
                    LoggingHelper.LogDebug(this.GetType(), "Document saved on old build.");
                    return;
                }

                // With regression disabled, no comparison runs. The data XML is refreshed only
                // when the repository flags an implicit compatibility change, and the finally
                // block still runs after this return.
                bool isRegressionEnabled = ResourceReaderUtility.ReadBooleanFromConfiguration(ConfigurationValues.RegressionEnabled);
                if (!isRegressionEnabled)
                {
                    if (repository.IsCompatibilityImplicitChange)
                    {
                        this.UpdateRichContentAndEmbedDataXml(repository, document);
                    }

                    return;
                }

                // From here on the buttons are hidden. The catch below shows them again on
                // failure, and worker_RunWorkerCompleted shows them when the scan runs through the
                // worker.
                this.OnShowHideButtons(false);
                if (documentProperties.Root == null)
                {
                    return;
                }

                // If the serialized current properties equal the stored text exactly, nothing has
                // changed, and no control is marked.
                string documentStringProperties = documentProperties.Root.ToString();
                if (repository.EvlenoProperty.DocumentProperties == documentStringProperties)
                {
                    return;
                }

                XDocument currentDocumentProperties;
                try
                {
                    // Any failure inside this block, such as a missing element giving a null
                    // Value, is swallowed, and the scan goes on to the full comparison.
                    XDocument compressedDocumentProperties = XDocument.Load(new StringReader(repository.EvlenoProperty.DocumentProperties));

                    // The ns prefix is registered, but the XPath expressions below use unprefixed
                    // names, so they only match elements that have no namespace.
                    XmlNamespaceManager manager = new XmlNamespaceManager(new NameTable());
                    string schemaUri = repository.EvlenoSchema.SchemaUri;
                    manager.AddNamespace("ns", schemaUri);

                    var currRevisionNumber = documentProperties.XPathSelectElement("/DocumentProperties/Revisionnumber", manager);
                    var currLastSavedTime = documentProperties.XPathSelectElement("/DocumentProperties/Lastsavetime", manager);
                    var lastLastSavedTime = compressedDocumentProperties.XPathSelectElement("/DocumentProperties/Lastsavetime", manager);

                    // When both formats fail to parse, the default DateTime remains. Two
                    // unparsable times therefore format to the same string and count as equal.
                    DateTime evlenoDocDateTime = new DateTime();
                    string evlenoDocumentTime = currLastSavedTime.Value.Trim();
                    try
                    {
                        // The fixed pattern with milliseconds is tried first, under the invariant
                        // culture. The class-level dateTimeFormat is tried second, and its null
                        // provider means the current culture.
                        evlenoDocDateTime = DateTime.ParseExact(evlenoDocumentTime, "yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        try
                        {
                            evlenoDocDateTime = DateTime.ParseExact(evlenoDocumentTime, dateTimeFormat, null);
                        }
                        catch (Exception ex) 
                        {
                            LoggingHelper.LogDebug(this.GetType(), ex.Message);
                        }
                    }

                    // Both times are compared as strings in the same millisecond pattern, so
                    // differences smaller than a millisecond are ignored.
                    string evlenoDateTime = evlenoDocDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fff");
                    DateTime documentDate = new DateTime();
                    string documentTime = lastLastSavedTime.Value.Trim();

                    try
                    {
                        documentDate = DateTime.ParseExact(documentTime, "yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            documentDate = DateTime.ParseExact(documentTime, dateTimeFormat, null);
                        }
                        catch (Exception)
                        {
                            LoggingHelper.LogDebug(this.GetType(), ex.Message);
                        }
                    }

                    string currentDocDateTime = documentDate.ToString("yyyy-MM-ddTHH:mm:ss.fff");
                    LoggingHelper.LogDebug(this.GetType(), "evleno last save: " + currentDocDateTime + "current doc last save:" + evlenoDateTime);
                    int evlenoRevisionNumer;
                    int currentDocumentRevisionNumber;
                    // Both revision numbers must parse as integers; otherwise the two early exits
                    // are skipped and the full comparison runs.
                    if (int.TryParse(currRevisionNumber.Value, out evlenoRevisionNumer) && int.TryParse(compressedDocumentProperties.XPathSelectElement("/DocumentProperties/Revisionnumber", manager).Value, out currentDocumentRevisionNumber))
                    {
                        LoggingHelper.LogDebug(this.GetType(), "EVLENO Revision Number: " + currentDocumentRevisionNumber.ToString(CultureInfo.InvariantCulture) + "Current Document Revision Number:" + evlenoRevisionNumer.ToString(CultureInfo.InvariantCulture));
                        // The local names are crossed: evlenoRevisionNumer holds the current
                        // document's value and currentDocumentRevisionNumber holds the stored one.
                        // The log lines inherit the same swap.
                        if (currentDocumentRevisionNumber == evlenoRevisionNumer)
                        {
                            LoggingHelper.LogDebug(this.GetType(), "Document Last Save Time and EVLENO Properties Last Save Time is same.");
                            return;
                        }

                        // Equal last-save times also end the scan. Only when both the revision
                        // number and the save time differ does execution reach the comparison
                        // below.
                        if (evlenoDateTime == currentDocDateTime)
                        {
                            LoggingHelper.LogDebug(this.GetType(), "Document Last Save Time and EVLENO Properties Last Save Time is same.");
                            return;
                        }

                        LoggingHelper.LogDebug(this.GetType(), "Last save time is not same. Document Time:" + evlenoDateTime + ", EVLENO Properties Time: " + currentDocDateTime);
                    }
                }
                catch
                {
                    ////Not Required: Exception seems to be harmless , for backward compatibility.
                }

                // The current data XML is extracted with its rich text refreshed. A null result
                // means there is no embedded XML, so there is nothing to compare against.
                currentDocumentProperties = this.UpdateRichContentAndEmbedDataXml(repository, document);

                if (currentDocumentProperties == null)
                {
                    return;
                }

                // The previous snapshot is stored zipped; an empty unzip result stops the scan.
                var previousDocumentProperties = ZipUtility.Unzip(repository.EvlenoProperty.CompresedDataXml);
                if (previousDocumentProperties == null || string.IsNullOrEmpty(previousDocumentProperties))
                {
                    return;
                }

                var compressedXDocument = XDocument.Parse(previousDocumentProperties);

                // Rich text values in the current XML are replaced by Base64 hashes. This matches
                // the hashed form that CompareAndMarkContentControl expects in the stored
                // snapshot, so the deep comparison compares like with like.
                this.SetRichControlHashValue(repository, currentDocumentProperties);

                LoggingHelper.LogDebug(this.GetType(), "Deep Comparasion to find dirty controls");
                // Configuration chooses between two comparisons. The flat one checks each
                // control's cached value against the stored XML; the deep one walks the current
                // and stored trees side by side.
                bool isDeepMergeEnabled = ResourceReaderUtility.ReadBooleanFromConfiguration(ConfigurationValues.DeepMergeDocument);

                if (!isDeepMergeEnabled)
                {
                    this.CompareAndMarkContentControl(repository, compressedXDocument);
                }
                else
                {
                    this.DeepCompareAndMarkContentControl(repository, currentDocumentProperties.Root, compressedXDocument.Root);
                }
            }
            catch (Exception ex)
            {
                // On failure the buttons are shown again and the implicit-change flag is cleared,
                // so the finally block leaves the compatibility mode alone.
                LoggingHelper.LogException(this.GetType(), ex);
                this.OnShowHideButtons(true);
                repository.IsCompatibilityImplicitChange = false;
            }
            catch
            {
                // Another thread may be updating the repository!!
            }
            finally
            {
                // This runs after every return inside the try. For Office version 14 or later with
                // a pending implicit change, it sets the current compatibility mode and clears the
                // flag so the change happens only once.
                if (repository.OfficeVersion >= 14 && repository.IsCompatibilityImplicitChange)
                {
                    document.SetCompatibilityMode(Convert.ToInt32(WdCompatibilityMode.wdCurrent));
                    repository.IsCompatibilityImplicitChange = false;
                }
            }
        }

        private void SetRichControlHashValue(ContentControlRepository repository, XDocument dataxml)
        {
            var baseContentControls = repository?.BaseContentControls;
            if (baseContentControls == null)
            {
                return;
            }

            // Only rich text controls are hashed. A control whose XPath finds no element, or whose
            // hash is null, keeps its original text.
            var richTextContentControls = baseContentControls.Where(bcc => bcc is RichTextContentControl);
            foreach (BaseContentControl contentControl in richTextContentControls)
            {
                XElement element = XmlUtility.GetElementByXPath(dataxml, contentControl.XPath);
                if (element == null)
                {
                    continue;
                }

                var currentValue = element.Value;
                var hashValue = this.GetHashValue(currentValue);
                if (hashValue == null)
                {
                    continue;
                }
                var hashValueInBase64 = Convert.ToBase64String(hashValue);
                // The element is overwritten in place, so the caller's XDocument now holds hashes
                // instead of the rich text markup.
                element.SetValue(hashValueInBase64);
            }
        }

        private void CompareAndMarkContentControl(
          ContentControlRepository repository, XDocument compressedXDocument)
        {
            // Each control's CachedValue is compared with the stored element at its XPath: rich
            // text compares Base64 hashes, and every other control compares raw text. Controls are
            // only ever set Dirty here, never cleared, and controls without a stored element are
            // left unchanged.
            foreach (BaseContentControl contentControl in repository.BaseContentControls)
            {
                string cachedValue = contentControl.CachedValue;
                XElement element = XmlUtility.GetElementByXPath(compressedXDocument, contentControl.XPath);

                if (element == null)
                {
                    continue;
                }

                string compressedDataValue;
                if (contentControl is RichTextContentControl)
                {
                    // A null hash gives nothing to compare, so that control is skipped and not
                    // marked.
                    byte[] cachedValueHashInBytes = this.GetHashValue(cachedValue);
                    if (cachedValueHashInBytes == null)
                    {
                        continue;
                    }

                    string cachedValueHashIdBase64 = Convert.ToBase64String(cachedValueHashInBytes);
                    compressedDataValue = element.Value;
                    if (cachedValueHashIdBase64 != compressedDataValue)
                    {
                        contentControl.Dirty = true;
                    }
                }
                else
                {
                    compressedDataValue = element.Value;
                    if (cachedValue != compressedDataValue)
                    {
                        contentControl.Dirty = true;
                    }
                }
            }
        }

        private XDocument UpdateRichContentAndEmbedDataXml(ContentControlRepository repository, Document document)
        {
            XDocument embeddedDataXml = null;
            int officeDocumentCompatibilityVersion, officeDocumentCompatibilityMode;
            try
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // The embedded XML for the schema URI is written into the memory stream; an
                    // empty stream makes the method return null.
                    DocumentUtility.ExtractEmbededXml(
                      document, repository.EvlenoSchema.SchemaUri, memoryStream);

                    if (memoryStream.Length <= 0)
                    {
                        return embeddedDataXml;
                    }

                    // The stream is rewound so that the reader starts from the first byte of the
                    // extracted XML.
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    embeddedDataXml = XDocument.Parse(new StreamReader(memoryStream).ReadToEnd());
                }
            }
            catch
            {
                // Any failure to extract or parse the XML makes the method return null without
                // touching the document.
                embeddedDataXml = null;
            }

            if (embeddedDataXml == null)
            {
                return null;
            }

            // Rich text nodes are filled with each control's current WordOpenXML before the
            // compatibility checks, so every non-null return carries the refreshed values.
            this.UpdateRichTextContentInDataXml(embeddedDataXml, repository);

            // The compatibility mode starts equal to the Office version and is read from the
            // document only above version 12; if that read fails, the version value is kept.
            officeDocumentCompatibilityVersion = repository.OfficeVersion;
            officeDocumentCompatibilityMode = officeDocumentCompatibilityVersion;

            try
            {
                if (officeDocumentCompatibilityVersion > 12)
                {
                    officeDocumentCompatibilityMode = document.CompatibilityMode;
                }
            }
            catch
            {
                // Another thread may be updating the repository!!
            }

            // Only documents in mode 14 go further; for any other mode the refreshed XML is
            // returned without being written back. For example, Office 15 with a mode 15 document
            // returns here.
            if (officeDocumentCompatibilityMode != 14)
            {
                return embeddedDataXml;
            }

            // For an Office version above 14 with a mode 14 document, the refreshed XML is
            // embedded back together with its schema. A pending implicit change then moves the
            // document to the current mode and clears the flag.
            if (officeDocumentCompatibilityVersion > 14)
            {
                var schema = repository.EvlenoSchema;
                if (schema != null)
                {
                    XDocument schemaXDocument = schema.GetSchemaXml();
                    DocumentUtility.EmbedXmlIntoDocument(document, embeddedDataXml, schemaXDocument, schema.SchemaUri);
                }

                if (repository.IsCompatibilityImplicitChange)
                {
                    document.SetCompatibilityMode(Convert.ToInt32(WdCompatibilityMode.wdCurrent));
                    repository.IsCompatibilityImplicitChange = false;
                }
            }

            return embeddedDataXml;
        }

        /// <summary>
        /// Update the content control values.
        /// </summary>
        /// <param name="dataXml">The Extracted Data Xml</param>
        /// <param name="repository">The repository of content controls</param>
        /// <remarks>Only Rich text containing multimedia should be updated.</remarks>
        private void UpdateRichTextContentInDataXml(XDocument dataXml, ContentControlRepository repository)
        {
            if (dataXml == null || repository == null)
            {
                return;
            }

            // FindAll keeps the repository's order, so the first rich text control in the list
            // decides the mapping check below.
            var rccContentControls = repository.BaseContentControls.FindAll(cc => cc is RichTextContentControl);
            if (rccContentControls.Count <= 0)
            {
                return;
            }

            var contentControl = rccContentControls.FirstOrDefault();

            // When that first control is XML-mapped, the method returns without updating any
            // element for any control.
            if (contentControl != null && contentControl.Control.XMLMapping.IsMapped)
            {
                return;
            }

            XmlNamespaceManager manager = new XmlNamespaceManager(new NameTable());
            string schemaUri = repository.EvlenoSchema.SchemaUri;
            manager.AddNamespace("ns", schemaUri);

            foreach (BaseContentControl bcc in rccContentControls)
            {
                try
                {
                    if (string.IsNullOrEmpty(bcc.XPath))
                    {
                        continue;
                    }

                    if (dataXml.Root != null)
                    {
                        // The element is selected using the control's own XPath and the ns prefix
                        // mapped to the schema URI; a control whose XPath finds nothing is
                        // skipped.
                        var node = dataXml.XPathSelectElement(bcc.XPath, manager);
                        if (node == null)
                        {
                            continue;
                        }

                        // The element receives the control's whole range as WordOpenXML markup,
                        // not its plain text. A failure on one control skips only that control.
                        node.SetValue(bcc.Control.Range.WordOpenXML);
                    }
                }
                catch
                {
                    // Another thread may be updating the repository!!
                }
            }
        }

        private void DeepCompareAndMarkContentControl(ContentControlRepository repository, XElement currentDocumentNode, XElement compressedXDocumentNode)
        {
            // Equal subtrees end the recursion at once. Two elements that differ only in a deep
            // leaf are descended until that leaf is reached.
            if (XNode.DeepEquals(currentDocumentNode, compressedXDocumentNode))
            {
                return;
            }

            if (currentDocumentNode.HasElements)
            {
                var currentDocumentNodeElements = currentDocumentNode.Elements().ToList();
                var previousDataNodeElements = compressedXDocumentNode.Elements().ToList();
                // A current element with children is not descended when the stored element is a
                // leaf, so nothing under it is marked.
                if (!compressedXDocumentNode.HasElements)
                {
                    return;
                }

                foreach (var currentDocNode in currentDocumentNodeElements)
                {
                    // Child elements are paired by position. When the stored node has fewer
                    // children, the extra current children have no counterpart and are skipped.
                    int index = currentDocumentNodeElements.IndexOf(currentDocNode);
                    if (index != -1 && index < previousDataNodeElements.Count)
                    {
                        XElement compressedXDocNode = previousDataNodeElements[index];
                        DeepCompareAndMarkContentControl(repository, currentDocNode, compressedXDocNode);
                    }
                }
            }
            else
            {
                // A differing current leaf is matched to a control by its absolute XPath. Leaves
                // with no matching control are ignored, and at most one control, the first match,
                // is marked.
                string absoluteXPath = XmlUtility.GetAbsoluteXPath(currentDocumentNode);
                var bcc = repository.BaseContentControls.FirstOrDefault(bcc1 => bcc1.XPath == absoluteXPath);
                if (bcc == null)
                {
                    return;
                }

                bcc.Dirty = true;
            }
        }
        #endregion
        #region CommandLine Commands
        public void InvokeCommandLineCommands()
        {
            bool refresh = false;

            foreach (var arg in Environment.GetCommandLineArgs())
            {
                // Any argument that contains /Refresh, anywhere in its text and with matching
                // letter case, sets the flag. The first argument, the program path, is checked
                // too.
                if (arg.Contains("/Refresh"))
                {
                    refresh = true;
                    break;
                }
            }

            if (refresh)
            {
                var upload = new Thread(() =>
                {
                });

                upload.Start();
            }
        }
        #endregion
    }
}
