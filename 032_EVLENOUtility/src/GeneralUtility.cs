/*
 * Static helpers for an Office add-in environment. They check installed browser and Team Explorer
 * versions in the registry and report gaps through a caller-supplied callback, build an HTML
 * feedback body with an inline image, query the OS, format Office product names, open an Outlook
 * draft with an attached file, test URL reachability, look up a help URL, and build or position
 * WinForms controls. The methods share no state: HtmlFromFeedbackDescription calls GetImageUrl,
 * and SendEMailThroughDefault uses OfficeWin32Window to get Outlook's native window handle. Most
 * methods catch exceptions and log them or return a default, but GetImageUrl, GetOSFriendlyName,
 * GetProductName and HtmlFromFeedbackDescription let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Exception = System.Exception;

namespace EVLENO.Utility
{
    #region General Utility Class
    /// <summary>
    /// Provides methods and properties to access other utility components and access environment information
    /// </summary>
    public static class GeneralUtility
    {
        #region Methods

        /// <summary>
        /// Checks if Internet Explorer is missing or version is less than 9
        /// </summary>
        /// <param name="messageLogger"></param>
        public static void CheckInterntExplorerVersion(Action<string> messageLogger)
        {
            // Any exception is discarded, so the callback runs at most once, and only when a
            // version was read and found below the threshold.
            try
            {
                // When the key is absent nothing is reported.
                var ieKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer");
                if (ieKey != null)
                {
                    var dKey = ieKey.GetValue("Version");
                    // The svcVersion value is preferred; the Version value is used only when
                    // svcVersion is absent.
                    var ieVersion = new Version(ieKey.GetValue("svcVersion", dKey).ToString());
                    // System.Version compares field by field, not as text.
                    if (ieVersion < Version.Parse("9.0.8112.16421"))
                    {
                        messageLogger("Internet Explorer 9 Is Missing");
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Check if Team Explorer 2010, 2012, 2013 and 2015 are missing or none of the updates installed
        /// </summary>
        /// <param name="messageLogger"></param>
        public static void CheckTeamExplorerVersions(Action<string> messageLogger)
        {
            try
            {
                // Keys are listed newest release first, each with a Wow6432Node and a native
                // variant, so a newer release that passes its check can suppress the "missing
                // update" messages for older releases read later.
                var paths = new List<string>();

                // Team Explorer 2015
                paths.Add(@"SOFTWARE\Wow6432Node\Microsoft\DevDiv\vs\Servicing\14.0\devenv");
                paths.Add(@"SOFTWARE\Microsoft\DevDiv\vs\Servicing\14.0\devenv");
                paths.Add(@"SOFTWARE\Wow6432Node\Microsoft\DevDiv\vs\Servicing\14.0\teamExplorerCore");
                paths.Add(@"SOFTWARE\Microsoft\DevDiv\vs\Servicing\14.0\teamExplorerCore");

                // Team Explorer 2013
                paths.Add(@"SOFTWARE\Wow6432Node\Microsoft\DevDiv\vs\Servicing\12.0\devenv");
                paths.Add(@"SOFTWARE\Microsoft\DevDiv\vs\Servicing\12.0\devenv");
                paths.Add(@"SOFTWARE\Wow6432Node\Microsoft\DevDiv\vs\Servicing\12.0\teamExplorerCore");
                paths.Add(@"SOFTWARE\Microsoft\DevDiv\vs\Servicing\12.0\teamExplorerCore");

                // Team Explorer 2012
                paths.Add(@"SOFTWARE\Wow6432Node\Microsoft\DevDiv\vs\Servicing\11.0\devenv");
                paths.Add(@"SOFTWARE\Microsoft\DevDiv\vs\Servicing\11.0\devenv");
                paths.Add(@"SOFTWARE\Wow6432Node\Microsoft\DevDiv\vs\Servicing\11.0\teamExplorerCore");
                paths.Add(@"SOFTWARE\Microsoft\DevDiv\vs\Servicing\11.0\teamExplorerCore");

                // Team Explorer 2010
                paths.Add(@"SOFTWARE\Wow6432Node\Microsoft\DevDiv\vs\Servicing\10.0\devenv");
                paths.Add(@"SOFTWARE\Microsoft\DevDiv\vs\Servicing\10.0\devenv");
                paths.Add(@"SOFTWARE\Wow6432Node\Microsoft\DevDiv\vs\Servicing\10.0\bsln");
                paths.Add(@"SOFTWARE\Microsoft\DevDiv\vs\Servicing\10.0\bsln");

                // Each flag records that a release was seen and not reported; the checks for older
                // releases also test the flags of every newer release.
                bool foundTE2015Updates = false;
                bool foundTE2013Updates = false;
                bool foundTE2012Updates = false;
                bool foundTE2010Updates = false;
                bool foundAnyKey = false;

                // The loop stops at the first release reported as missing an update, so at most
                // one such message is sent; the default case does not stop the loop.
                foreach (var path in paths)
                {
                    bool breakFromLoop = false;

                    #region Read Registry Keys

                    RegistryKey rootKey = null;
                    try
                    {
                        LoggingHelper.LogDebug(typeof(GeneralUtility), path);
                        // A failure to open the key is logged and then treated like an absent key.
                        rootKey = Registry.LocalMachine.OpenSubKey(path);
                    }
                    catch (Exception ex1)
                    {
                        LoggingHelper.LogException(typeof(GeneralUtility), ex1);
                    }

                    if (rootKey == null)
                    {
                        LoggingHelper.LogDebug(typeof(GeneralUtility), "Key Not Found : " + path);
                        continue;
                    }

                    // Set as soon as any key opens, whatever its version; only this flag decides
                    // the final "missing" message.
                    foundAnyKey = true;
                    var versionObject = rootKey.GetValue("Version");
                    LoggingHelper.LogDebug(typeof(GeneralUtility), path + "/Version, Value=" + versionObject);


                    // ToString returns the full key name, so this matches the 10.0 paths, whose
                    // Version value gets the prefix needed to parse; e.g. a Version of "30319.1"
                    // becomes "10.0.30319.1".
                    if (rootKey.ToString().Contains("10.0"))
                    {
                        versionObject = "10.0." + versionObject;
                    }

                    // UpdateVersion is preferred, falling back to the Version value, which may
                    // carry the prefix added above.
                    var updateVersionObject = rootKey.GetValue("UpdateVersion", versionObject);
                    LoggingHelper.LogDebug(typeof(GeneralUtility), path + "/UpdateVersion, Value=" + updateVersionObject);
                    var spNameObject = rootKey.GetValue("SPName");
                    LoggingHelper.LogDebug(typeof(GeneralUtility), path + "/SPName, Value=" + spNameObject);
                    
                    #endregion

                    // version check
                    var buildVersion = new Version(updateVersionObject.ToString());
                    LoggingHelper.LogDebug(typeof(GeneralUtility), "/BuildVersion, Value=" + buildVersion);

                    // The case is chosen by the major number of the parsed value, not by the path
                    // it was read from.
                    switch (buildVersion.Major)
                    {
                        case 14: // (TE 2015)
                            // Unlike the older releases there is no lower bound here: any build
                            // below the threshold is reported unless an earlier 14.x key already
                            // passed.
                            if (buildVersion < Version.Parse("14.0.24720") && !foundTE2015Updates)
                            {
                                messageLogger("Update 1 of Team Explorer 2015 is Missing");
                                breakFromLoop = true;
                            }
                            else
                            {
                                foundTE2015Updates = true;
                            }
                            break;
                        case 12: // (TE 2013)
                            // Example: build 12.0.30000 lies between 12.0.0 and the threshold, so
                            // if no 2013 or 2015 key has passed yet it is reported and the loop
                            // stops; a bare 12.0.0 counts as passing.
                            if (buildVersion < Version.Parse("12.0.40629") && buildVersion > Version.Parse("12.0.0") && !foundTE2013Updates && !foundTE2015Updates)
                            {
                                messageLogger("Update 5 of Team Explorer 2013 is Missing");
                                breakFromLoop = true;
                            }
                            else
                            {
                                foundTE2013Updates = true;
                            }
                            break;
                        case 11: // (TE 2012)
                            if (buildVersion < Version.Parse("11.0.61219") && buildVersion > Version.Parse("11.0.0") && !foundTE2012Updates && !foundTE2013Updates && !foundTE2015Updates)
                            {
                                messageLogger("Update 5 of Team Explorer 2012 is Missing");
                                breakFromLoop = true;
                            }
                            else
                            {
                                foundTE2012Updates = true;
                            }
                            break;
                        case 10: // (TE 2010)
                            // A missing SPName counts as passing; only a present value other than
                            // "SP1" is reported.
                            if (spNameObject != null && !spNameObject.Equals("SP1") && !foundTE2010Updates && !foundTE2012Updates && !foundTE2013Updates && !foundTE2015Updates)
                            {
                                messageLogger("Team Explorer 2010 SP1 is Missing");
                                breakFromLoop = true;
                            }
                            else
                            {
                                foundTE2010Updates = true;
                            }
                            break;
                        default: // (TE are not there)
                            // Reached for an unexpected major number; the loop continues, so this
                            // message can be sent more than once.
                            messageLogger("Team Explorer is Missing");
                            break;
                    }
                    if (breakFromLoop)
                    {
                        break;
                    }
                }
                // True only when none of the listed keys could be opened.
                if (!foundAnyKey)
                {
                    messageLogger("Team Explorer is Missing");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets the feedback description in HTML
        /// </summary>
        /// <param name="imageLocation"></param>
        /// <param name="email"></param>
        /// <param name="description"></param>
        /// <returns>HTML String to be send for Feedback mail</returns>
        public static string HtmlFromFeedbackDescription(string imageLocation, string email, string description)
        {
            // The image file is read before any HTML is built, so an unreadable file throws to the
            // caller.
            var imageUrl = GetImageUrl(imageLocation);

            #region append code for html
            StringBuilder sb = new StringBuilder();
            // Each section appears only when its input is non-empty, in the order email, comments,
            // image; the email is trimmed, while the description and image markup are inserted as
            // given.
            sb.Append("<html><body>");
            if (!String.IsNullOrEmpty(email))
            {
                sb.Append("<p><b>Email Address:</b><br>" + email.Trim() + "</p>");
                sb.AppendLine();
            }
            if (!String.IsNullOrEmpty(description))
            {
                sb.Append("<p><b>Comments:</b><br>" + description + "</p>");
                sb.AppendLine();
            }
            if (!String.IsNullOrEmpty(imageUrl))
            {
                // imageUrl is already a complete img tag with inline data, so the picture travels
                // inside the HTML itself.
                sb.Append("<p><b>Image:</b><br>" + imageUrl + "</p>");
            }
            sb.Append("</body></html>");
            #endregion

            return sb.ToString();
        }

        /// <summary>
        /// Get image URL from local system image file
        /// </summary>
        /// <param name="imgFile"></param>
        /// <returns></returns>
        public static string GetImageUrl(string imgFile)
        {
            // Null gives an empty string, which makes HtmlFromFeedbackDescription leave out the
            // image section.
            if (imgFile == null)
            {
                return string.Empty;
            }
            
            // The extension without its dot becomes the MIME subtype and the file bytes are
            // Base64-encoded inline; e.g. "shot.png" gives src="data:image/png;base64,...". A
            // missing file throws from ReadAllBytes.
            return "<img src=\"data:image/" + System.IO.Path.GetExtension(imgFile).Replace(".", "") + ";" + "base64," + Convert.ToBase64String(System.IO.File.ReadAllBytes(imgFile)) + "\" />";
        }

        /// <summary>
        /// Get OS Friendly name / caption
        /// </summary>
        /// <returns></returns>
        public static string GetOSFriendlyName()
        {
            string result = string.Empty;
            var searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem");
            // Only the first returned instance is used; if there is none the result stays empty.
            foreach (var os in searcher.Get())
            {
                result = os["Caption"].ToString();
                break;
            }
            return result;
        }

        /// <summary>
        /// Get product name by version and product name
        /// </summary>
        /// <param name="version"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetProductName(string version, string name)
        {
            // Only the prefixes 12.0, 14.0, 15.0 and 16.0 map to a year; any other version leaves
            // the year empty, so the result ends with a space.
            bool isOffice2007 = version.StartsWith("12.0");
            string officeVersion = string.Empty;

            if (isOffice2007)
                officeVersion = "2007";
            if (version.StartsWith("14.0"))
                officeVersion = "2010";
            if (version.StartsWith("15.0"))
                officeVersion = "2013";
            if (version.StartsWith("16.0"))
                officeVersion = "2016";

            var productNameLength = name.Length;
            if (name.StartsWith("Microsoft"))
            {
                // Example: ("15.0.4420", "Microsoft Outlook"): IndexOf gives 9 and the length is
                // 17-9=8, so Substring(9, 8) is " Outlook" and the method returns "Outlook 2013".
                var indexOf = name.IndexOf(' ');
                var newLength = productNameLength - indexOf;
                name = name.Substring(indexOf, newLength);
            }
            return name.Trim() + " " + officeVersion;
        }

        /// <summary>
        /// Open email in Outlook with log file attached
        /// </summary>
        /// <param name="targetPath"></param>
        /// <param name="productName"></param>
        public static void SendEMailThroughDefault(string targetPath, string productName)
        {
            MailItem mailItem = null;
            Microsoft.Office.Interop.Outlook.Application outlook = null;
            try
            {
                // The subject is the product name followed by "Log file".
                var subject = string.Format("{0} {1}", productName, "Log file");

                // Starts an Outlook COM session; a failure here or in any later step is logged,
                // not thrown.
                outlook = new Microsoft.Office.Interop.Outlook.Application();

                mailItem = (MailItem)outlook.CreateItem(OlItemType.olMailItem);
                mailItem.Subject = subject;
                // The recipient is fixed; callers choose only the attachment path and the subject
                // prefix.
                mailItem.To = "support@vendor.example";
                mailItem.Attachments.Add(targetPath, Type.Missing, Type.Missing, Type.Missing);
                mailItem.Importance = OlImportance.olImportanceHigh;
                // Save stores the item before Display opens it for the user to edit; nothing is
                // sent here.
                mailItem.Save();
                mailItem.Display(Type.Missing);

                // A zero-sized WPF window is given Outlook's active window as its native owner,
                // then shown and closed at once.
                Window win = new Window();

                // ActiveWindow can return null, in which case this step is skipped.
                var activeWindow = outlook.ActiveWindow();
                if (activeWindow != null)
                {
                    var handle = new OfficeWin32Window(activeWindow).Handle;
                    var interopHelper = new WindowInteropHelper(win);
                    interopHelper.Owner = handle;

                    win.MaxWidth = 0;
                    win.MaxHeight = 0;
                    win.Show();
                    win.Close();
                }
            }
            catch (Exception exception)
            {
                #region Log Exception
                LoggingHelper.LogException(typeof(GeneralUtitlity), exception);
                #endregion
            }
            finally
            {
                // Releasing in finally frees the COM references whether or not an exception
                // occurred, the mail item before the application.
                if (mailItem != null)
                {
                    Marshal.ReleaseComObject(mailItem);
                    mailItem = null;
                }
                if (outlook != null)
                {
                    Marshal.ReleaseComObject(outlook);
                    outlook = null;
                }
            }
        }

        /// <summary>
        /// Indicates whether OS is WinXP and higher
        /// </summary>
        /// <returns></returns>
        public static bool IsWinXPOrHigher()
        {
            try
            {
                var os = Environment.OSVersion;
                // On NT, 5.1 and later 5.x versions pass. E.g. 5.0 fails, 5.1 passes, and 6.1
                // passes through the next check whatever the platform.
                if ((os.Platform == PlatformID.Win32NT) && (os.Version.Major == 5) && (os.Version.Minor >= 1))
                    return true;

                if (os.Version.Major > 5)
                    return true;
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(GeneralUtility), exception);
            }
            return false;
        }

        /// <summary>
        /// Checks if Url is available
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool IsValidUrl(string url)
        {
            try
            {
                #region Check if URL either on Internet or on File System
                try
                {
                    // A string that is not an absolute URI throws here and goes on to the file
                    // check.
                    var uri = new Uri(url);

                    if (!uri.IsFile)
                    {
                        // Only non-file URIs that produce an HttpWebRequest are probed; other
                        // schemes fall through to the file check.
                        var request = WebRequest.Create(url) as HttpWebRequest;
                        if (request != null)
                        {
                            request.Method = "Head";

                            // GetResponse throws for error statuses and network failures, and the
                            // inner catch sends those cases to File.Exists too.
                            var response = request.GetResponse() as HttpWebResponse;

                            if (response != null)
                            {
                                response.Close();
                                // Only status 200 counts as available.
                                return (response.StatusCode == HttpStatusCode.OK);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // skip it
                }
                #endregion

                // Reached for file URIs and for every failed web check; the string is tested as a
                // path exactly as given.
                return File.Exists(url);
            }
            catch
            {
                // Any exception from the file check gives false.
                return false;
            }
        }

        /// <summary>
        /// Gets URL of Discover page for help link
        /// </summary>
        /// <param name="product"></param>
        /// <returns>URL of Discover page or empty string</returns>
        public static string GetDiscoverUrl(string product)
        {
            try
            {
                // The first source is a value named after the product under a fixed registry path.
                var value = ResourceReaderUtility.ReadStringFromRegistry(@"SOFTWARE\torraRix Technologies\SmartOfficeHelp", product);
                if (string.IsNullOrEmpty(value))
                {
                    // The fallback is the app setting whose key is the name of the HelpLocation
                    // enum member.
                    var helpLocation = System.Configuration.ConfigurationManager.AppSettings.Get(ConfigurationValues.HelpLocation.ToString());
                    if (!string.IsNullOrEmpty(helpLocation))
                    {
                        value = helpLocation;
                    }
                }

                // Callers always get a non-null string, empty when neither source has a value.
                return string.IsNullOrEmpty(value) ? string.Empty : value;
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// Get a UserControl having MarqueStyle progress bar
        /// </summary>
        /// <param name="controlKey"></param>
        /// <returns>UserControl having MarqueStyle progress bar</returns>
        public static UserControl GetProgressBarControl(string controlKey)
        {
            try
            {
                var progressBar = new ProgressBar();
                progressBar.Style = ProgressBarStyle.Marquee;
                // In marquee style the bar animates continuously without a value; the speed is the
                // delay in milliseconds between updates.
                progressBar.MarqueeAnimationSpeed = 100;
                progressBar.Refresh();

                // The bar keeps its default size and position; the Name lets the control be found
                // by key in a Controls collection.
                var userControl = new UserControl {Name = controlKey, Controls = {progressBar}};
                return userControl;
            }
            catch
            {
                // Returns null on any failure.
                return null;
            }
        }

        /// <summary>
        /// Move the supplied control to the center of its parent
        /// </summary>
        /// <param name="control"></param>
        public static void MoveControlToCentreOfParent(Control control)
        {
            // If the control has no parent, the first Parent access throws and the catch leaves
            // the control where it was.
            try
            {
                // Example: a parent 400 wide and a control 100 wide give Left = 200 - 50 = 150;
                // the height works the same way, and float math keeps the half before
                // Convert.ToInt32 rounds.
                float controlWidth = control.Width;
                float formWidth = (control.Parent.Width / 2f) - (controlWidth / 2f);
                control.Left = Convert.ToInt32(formWidth);

                float controlHeight = control.Height;
                float formHeight = (control.Parent.Height / 2f) - (controlHeight / 2f);
                control.Top = Convert.ToInt32(formHeight);
            }
            catch
            {
            }
        }

        #endregion
    }
    #endregion

    #region Implement IWin32Window for OfficeApplicaiton
    /// <summary>
    /// Wraps an Office window object to expose its native handle, found by matching the window's
    /// caption and a fixed window class with Win32 FindWindow.
    /// </summary>
    public class OfficeWin32Window : System.Windows.Interop.IWin32Window
    {
        /// <summary>
        /// Returns the first top-level window matching both the class and the title, or zero.
        /// </summary>
        [DllImport("user32", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Zero when the constructor found no matching window.
        /// </summary>
        public IntPtr Handle
        {
            get { return _windowHandle; }
        }

        private IntPtr _windowHandle = IntPtr.Zero;

        /// <summary>
        /// windowObject is late-bound: any object with a readable Caption property works, and a
        /// null Caption or a missing property throws.
        /// </summary>
        public OfficeWin32Window(object windowObject)
        {
            var caption = windowObject.GetType()
                .InvokeMember("Caption", BindingFlags.GetProperty, null, windowObject, null)
                .ToString();

            // The lookup runs once, so the handle matches the window title as it was at
            // construction.
            _windowHandle = OfficeWin32Window.FindWindow("rctrl_renwnd32\0", caption);
        }
    }
    #endregion
}
