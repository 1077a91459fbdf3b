/*
 * Shows one feedback work item: author, relative change time, state, a clickable id, a star rating
 * taken from the rating text, and a description shown either as HTML in a Telerik rich text box or
 * as plain text. The constructor stores the wrapper and connection, then
 * SetDescriptionFeildControl picks which of the two overlapping description controls is visible
 * and SetViewerFields fills the values; both decide through IsWorkitemRichDescription. For HTML,
 * image tags with URL sources are resized and their sources replaced by base64 data URIs before
 * the markup is converted to WordML and loaded. Clicking the id link raises Id_Click with the
 * wrapper kept in the link's Tag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Net;
using System.IO;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Telerik.WinControls.RichTextBox.FileFormats.OpenXml;
using Telerik.WinControls.RichTextBox.FileFormats.Html;
using Telerik.WinControls.Themes;
using System.Text.RegularExpressions;
using System.Linq;
using EVLENO.Utility;
using SmartOffice.TFSLibrary;
using System.Globalization;

namespace SmartOffice.TFSComponent.UC
{
    public partial class FeedbackViewerUC : UserControl
    {
        #region Events & Handlers
        /// <summary>
        /// Subscribers receive the wrapper that SetViewerFields stored in lblWorkitemId.Tag.
        /// </summary>
        public delegate void Workitemid_ClickEventHandle(WorkItemWrapper workItemWrapper);

        public event Workitemid_ClickEventHandle Id_Click;
        protected virtual void OnIdClick(WorkItemWrapper workitemwrapper)
        {
            // Copying to a local first means a subscriber removing itself between the null check
            // and the call cannot cause a null invocation.
            Workitemid_ClickEventHandle copy = Id_Click;
            if (copy != null)
            {
                copy(workitemwrapper);
            }
        }
        /// <summary>
        /// True only when DescriptionFieldType equals "html" in any letter case; a null wrapper, an
        /// empty type or any other type yields false, which selects the plain text box.
        /// </summary>
        public bool IsWorkitemRichDescription
        {
            get
            {
                if (_workItemWrapper != null)
                {
                    string descFieldType = _workItemWrapper.DescriptionFieldType;
                    if (string.IsNullOrEmpty(descFieldType))
                    {
                        return false; // Plain-Text
                    }
                    else if (!string.IsNullOrEmpty(descFieldType) && descFieldType.ToLower() == "html")
                    {
                        return true; // Rich-Text
                    }
                }

                return false;
            }
        }
        #endregion Events && Handlers

        #region Variables

        private WorkItemWrapper _workItemWrapper = null;
        private ConnectionInfo _connection = null;
        /// <summary>
        /// Assigned in InitializeComponent; richtxtDescription's ThemeName "Windows8" depends on
        /// this theme component existing.
        /// </summary>
        private Windows8Theme windows8Theme1;

        #endregion Variables
        
        #region Constructors
        /// <summary>
        /// With a null wrapper both setup calls do nothing, so the designer's layout and
        /// placeholder label texts stay as they are.
        /// </summary>
        public FeedbackViewerUC(WorkItemWrapper workItemWrapper, ConnectionInfo currentConnection)
        {
            InitializeComponent();

            _workItemWrapper = workItemWrapper;
            _connection = currentConnection;

            SetDescriptionFeildControl();
            SetViewerFields();
        }

        /// <summary>
        /// Assign Feedback field
        /// </summary>
        private void SetViewerFields()
        {
            // Every exception is swallowed, so a failure partway leaves the earlier labels filled
            // and the later ones with their designer text.
            try
            {
                if (_workItemWrapper != null && _workItemWrapper.IsValid())
                {
                    lblCreatedBy.Text = _workItemWrapper.CreatedBy;
                    lblCreatedDate.Text = GetRelativeDateTime(_workItemWrapper.ChangedDate);
                    lblCurrentState.Text = _workItemWrapper.State;
                    lblWorkitemId.Text = _workItemWrapper.Id.ToString(CultureInfo.InvariantCulture);
                    // The click handler reads the wrapper back from Tag rather than from
                    // _workItemWrapper.
                    lblWorkitemId.Tag = _workItemWrapper;
                    if (string.IsNullOrEmpty(_workItemWrapper.Rating))
                    {
                        radRating1.Value = 0;
                    }
                    else
                    {
                        //// Parse Rating Star from Rating Text (5-Very Good, 4-Good, etc) just only pick the number.
                        int ratingNum;
                        // Only the first run of digits is kept, e.g. "4 - Good" gives 4; text with
                        // no digits gives an empty match, TryParse fails and ratingNum stays 0.
                        // The control's Maximum is 5.
                        int.TryParse(System.Text.RegularExpressions.Regex.Match(_workItemWrapper.Rating, @"\d+").Value, out ratingNum);
                        radRating1.RatingElement.SelectedValue =  ratingNum;
                        radRating1.Value = (double)ratingNum;
                    }

                    if(IsWorkitemRichDescription)
                    {
                        SetRichValue(_workItemWrapper.Description);
                    }
                    else
                    {
                        SetPlainTextValue(_workItemWrapper.Description);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Set Description Value in case of Rich-Text (HTML Field Type)
        /// </summary>
        /// <param name="richtextDesc"></param>
        private void SetRichValue(string richtextDesc)
        {          
            HtmlFormatProvider htmlFormatProvider = new HtmlFormatProvider();

            // HTML with image url's (not yet embedded as base64). url's are seen weird in HTML Formatting
            if (!IsBase64Value(richtextDesc))
            {
                // image resize only for url's 
                RegexOptions imgoptions = RegexOptions.IgnoreCase | RegexOptions.Singleline;
                // Group 1 captures the src value up to a quote, space or '>', and the pattern
                // needs a space or quote after it. The matches come from the string as it was
                // before the loop, so the replacements below do not change what is iterated.
                foreach (Match match in Regex.Matches(richtextDesc, @"<img[^>]*?src\s*=\s*[""']?([^'"" >]+?)[ '""][^>]*?>", imgoptions))
                {
                    if (match.Success)
                    {
                        // Groups[0] is the whole tag; it is swapped in the description for the
                        // resized version from SetImageSize.
                        string imgSizedSrc = SetImageSize(match.Groups[0].Value);
                        richtextDesc = richtextDesc.Replace(match.Value, imgSizedSrc);

                        string imageUrl = match.Groups[1].Value;
                        // The Uri constructor needs an absolute URI; a relative src throws, and
                        // the exception ends up in SetViewerFields' empty catch.
                        Uri uriPath = new Uri(imageUrl);

                        Image img = DocumentUtility.GetImageFromFilePath(_connection.SelectedTeamProject.GetSecureLocationImage(uriPath));
                        string base64Value = string.Empty;
                        string contentType = string.Empty;
                        if (img != null)
                        {
                            var imageFormat = img.RawFormat;
                            // The decoder's MIME type has the form "image/png"; Remove(0, 6)
                            // strips "image/" so "png" is passed to GetImageFormat.
                            contentType = ImageCodecInfo.GetImageDecoders().First(c => c.FormatID == imageFormat.Guid).MimeType;
                            base64Value = ImageToBase64(img, GetImageFormat(contentType.Remove(0, 6)));
                        }
                        // Only a source written exactly as src="url" with double quotes is
                        // replaced. When no image was loaded, contentType and base64Value stay
                        // empty and the source becomes "data:;base64,".
                        richtextDesc = richtextDesc.Replace("src=\"" + imageUrl + "\"", "src=\"data:" + contentType + ";base64," + base64Value + "\"");
                        
                    }
                }

                // Append HTML Tags in case it's not availablie
                if (!IsHaveHTML(richtextDesc))
                {
                    // Wrapping happens only when the exact XHTML doctype string that AppendHTML
                    // writes is missing.
                    richtextDesc = AppendHTML(richtextDesc);
                }
            }
            
            // HTML is converted to WordML and then to a RadDocument; the box is read-only, so this
            // is the only way content reaches it.
            string xml = XmlUtility.HtmlToWordMl(richtextDesc);
            richtxtDescription.Document = XmlUtility.OpenXmlCreateRadDocument(xml);
        }

        /// <summary>
        /// Reads width and height numbers from the tag's inline style and writes them into the
        /// tag's width= and height= attributes. The tag comes back unchanged when it has no style
        /// attribute, or lacks either a width= or a height= attribute.
        /// </summary>
        private string SetImageSize(string imageTag)
        {
            RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
            MatchCollection tagMatches = Regex.Matches(imageTag, @"(?<=<)([^/>]+)(\sstyle=['""][^'""]+?['""])([^/>]*)(?=/?>|\s)", options);
            if (tagMatches.Count == 0)
            {
                return imageTag;
            }
            
            Match match = tagMatches[0]; // no cares about multiple <img/> inside one tag its weird case.
            // Case-insensitive, so "width:" inside the style matches; the text runs to the next
            // ';' or '>'.
            Match widthValue = Regex.Match(match.Groups[0].Value, "Width:(.)*?(;|>)", options);
            string cssHeightValue = GetNumberFromString(Regex.Match(match.Groups[0].Value, "Height:(.)*?(;|>)", options).Value);
            string cssWidthValue = GetNumberFromString(widthValue.Value);

            // Height/Width was set prior
            MatchCollection cssExistWidths = Regex.Matches(imageTag, @"width=[^""]*", options);
            MatchCollection cssExisitHeights = Regex.Matches(imageTag, @"height=[^""]*", options);
            if (cssExistWidths.Count == 0 || cssExisitHeights.Count == 0)
            {
                return imageTag;
            }
            // The longer of the first width= and height= matches decides which collection is
            // rewritten.
            MatchCollection matchingValue = cssExistWidths[0].Value.Count() > cssExisitHeights[0].Value.Count() ? cssExistWidths : cssExisitHeights;
            string toMatchString = string.Format("{0}{1} {2}{3}", "width=", cssWidthValue, "height=", cssHeightValue);
            
            string desc = string.Empty;
            
            // Each pass rebuilds desc from the unchanged imageTag, so only the last match's
            // replacement survives.
            foreach (Match item in matchingValue)
            {
                desc = imageTag.Replace(item.Value, toMatchString);
                if (item.Value.EndsWith(">"))
                {
                    desc += ">";
                }
            }

            return desc;
        }

        /// <summary>
        /// Returns the first run of digits, e.g. "Width:120px;" splits into "", "120", "" and gives
        /// "120"; leading zeros are dropped by int.Parse ("007" gives "7"). Input without digits
        /// gives an empty string, and a run too large for int throws.
        /// </summary>
        private static string GetNumberFromString(string width)
        {
            string[] splitVal = Regex.Split(width, @"\D+", RegexOptions.IgnoreCase);
            string num = string.Empty;
            foreach (string value in splitVal)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    num = int.Parse(value).ToString(CultureInfo.InvariantCulture);
                    break;
                }
            }

            return num;
        }
        
        /// <summary>
        /// Set Description Value in case of Plain-Text (Default TextBox Field Type)
        /// </summary>
        /// <param name="textDesc"></param>
        private void SetPlainTextValue(string textDesc)
        {
            // An empty description leaves the text box as the designer left it.
            if (string.IsNullOrEmpty(textDesc))
            {
                return;
            }

            plainTextDescription.Text = textDesc;
        }

        /// <summary>
        /// Set Description Textbox Feild Control based on HTML Formatting.
        /// </summary>
        private void SetDescriptionFeildControl()
        {
            // Rich-Text box  
            if (_workItemWrapper == null)
            {
                return;
            }

            if (IsWorkitemRichDescription)
            {
                richtxtDescription.Visible = true;
                plainTextDescription.Visible = false;
                richtxtDescription.BringToFront();
            }
            else //Plain-Text box
            {
                plainTextDescription.Visible = true;
                richtxtDescription.Visible = false;
                plainTextDescription.BringToFront();
            }
        }

        /// <summary>
        /// Append HTML Tags
        /// </summary>
        /// <param name="richtextDesc"></param>
        /// <returns></returns>
        private string AppendHTML(string richtextDesc)
        {
            // The doctype must match the string IsHaveHTML looks for, so already wrapped text is
            // not wrapped again.
            richtextDesc = "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">" +
                       "<html xmlns=\"http://www.w3.org/1999/xhtml\">" +
                       "<head>" +
                       "</head>" +
                       "<body>" +
                       "<p>" + richtextDesc + "</p>" +
                       "</body>" +
                       "</html>";
            return richtextDesc;
        }

        /// <summary>
        /// Treats the markup as well formed when the Telerik HTML provider imports it without
        /// throwing; any exception gives false.
        /// </summary>
        private bool IsWellFormedHtml(string htmlText, HtmlFormatProvider ht)
        {
            try
            {
                ht.Import(htmlText);
                return true;
            }
            catch{
                return false;
            }
        }

        private bool IsHaveHTML(string richtextDesc)
        {
            if (richtextDesc.Contains("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Both "base64" and src="data:image/ must occur; then SetRichValue skips image processing
        /// and wrapping for the whole description.
        /// </summary>
        private bool IsBase64Value(string richtextDesc)
        {
            if (richtextDesc.Contains("base64") && richtextDesc.Contains("src=\"data:image/"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The request is sent with the current user's default credentials; any failure during the
        /// request or image read returns null.
        /// </summary>
        private static Image GetUriStream(Uri uri)
        {
            try
            {
                WebRequest request = WebRequest.Create(uri.AbsoluteUri);
                request.UseDefaultCredentials = true;

                Stream rs = request.GetResponse().GetResponseStream();
                if (rs != null)
                {
                    return GetUriImage(rs);
                }
            }
            catch
            {
                // Retrival image was been failed.
            }
            return null;
        }
        
        private static Image GetUriImage(Stream stream)
        {      
                return Image.FromStream(stream); ;         
        }

        /// <summary>
        /// The image is re-encoded in the given format before encoding, so the data URI bytes can
        /// differ from the source file.
        /// </summary>
        private string ImageToBase64(Image image, System.Drawing.Imaging.ImageFormat format)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // Convert Image to byte[]
                image.Save(ms, format);
                byte[] imageBytes = ms.ToArray();

                // Convert byte[] to Base64 String
                string base64String = Convert.ToBase64String(imageBytes);
                return base64String;
            }
        }
        
        /// <summary>
        /// The comparison is case-sensitive: only these exact capitalised names are recognised, and
        /// anything else, lowercase names included, falls back to Png.
        /// </summary>
        private ImageFormat GetImageFormat(string imageExt)
        {
            switch (imageExt)
            {
                case "Bmp":
                    return ImageFormat.Bmp;
                case "Gif":
                    return ImageFormat.Gif;
                case "Icon":
                    return ImageFormat.Icon;
                case "Jpeg":
                    return ImageFormat.Jpeg;
                case "Jpg":
                    return ImageFormat.Jpeg;
                case "Tiff":
                    return ImageFormat.Tiff;
                default:
                    return ImageFormat.Png;
            }
        }
        
        /// <summary>
        /// Uses local time, so the change date is expected in local time; a date in the future
        /// gives a negative span and "Just now".
        /// </summary>
        private string GetRelativeDateTime(DateTime date)
        {
            TimeSpan span = DateTime.Now - date;

            if (span.TotalMinutes < 1)
            {
                return "Just now";
            }

            if (span.TotalHours < 1)
            {
                if ((int)span.TotalMinutes != 1)
                {
                    return (int)span.TotalMinutes + " Minutes ago";
                }

                return "1 Minute ago";
            }

            // Example: 90 minutes is 1.5 hours, which is not under 1 hour but under 1 day, and
            // (int)1.5 is 1, giving "1 Hour ago".
            if (span.TotalDays < 1)
            {
                if ((int)span.TotalHours != 1)
                {
                    return (int)span.TotalHours + " Hours ago";
                }
                return "1 Hour ago";
            }

            if (span.TotalDays < 7)
            {
                if ((int)span.TotalDays != 1)
                {
                    return (int)span.TotalDays + " Days ago";
                }

                return "1 Day ago";
            }

            // 30.4368 is 365.242 / 12, an average month; e.g. 20 days gives (int)(20 / 7) = 2 and
            // "2 Weeks ago".
            if (span.TotalDays < 30.4368)
            {
                if ((int)(span.TotalDays / 7) != 1)
                {
                    return (int)(span.TotalDays / 7) + " Weeks ago";
                }

                return "1 Week ago";
            }

            // Example: 45 days gives 45 / 30.4368 = 1.48, truncated to 1, so "1 Month ago".
            if (span.TotalDays < 365.242)
            {
                if ((int)(span.TotalDays / 30.4368) != 1)
                {
                    return (int)(span.TotalDays / 30.4368) + " Months ago";
                }

                return "1 Month ago";
            }

            if ((int)(span.TotalDays / 365.242) != 1)
            {
                return (int)(span.TotalDays / 365.242) + " Years ago";
            }
            return "1 Year ago";
        }

        private void lblWorkitemId_Click(object sender, EventArgs e)
        {
            try
            {
                Control senderControl = sender as Control;

                if (senderControl != null)
                {
                    WorkItemWrapper workitemWrapper = senderControl.Tag as WorkItemWrapper;
                    // The Tag is empty when SetViewerFields did not fill the fields, so no event
                    // is raised.
                    if (workitemWrapper == null)
                    {
                        return;
                    }

                    // Exceptions thrown by subscribers are caught by the empty catch below and do
                    // not leave this handler.
                    OnIdClick(workitemWrapper);
                }
            }
            catch
            {
            }
        }

        #endregion Constructors
    }
}
