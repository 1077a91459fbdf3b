/*
 * Runs a background auto-updater driven by command-line arguments. It can uninstall and rerun a
 * bundled setup, copy files or directories, download missing library files from a server, or ask a
 * WCF service whether a newer product version and help file exist. Invoke is the entry point: it
 * reads an ArgumentsData XML file into the product, version, service and path properties, calls
 * CheckUpdates, and then either shows a tray icon offering the update or refreshes the help file
 * and exits with a status code. The tray icon opens a download dialog hosting DownloadUc, whose
 * download folder and version are saved to tempFolder.xml under roaming AppData so a later run can
 * recognise a finished download. The static library path fetches an HTML listing, parses file
 * links, downloads each file asynchronously, and after the last completion launches an elevated
 * installer to copy them, ending through InstallerProcessKillEvent.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using JaltaNix.AutoUpdater.AutoUpdateService;
using SmartOffice.AutoUpdater.Properties;
using JaltaNix.AutoUpdater.Uc;


namespace JaltaNix.AutoUpdater.Form
{
    public partial class JaltaNixAutoUpdateNotifier : System.Windows.Forms.Form
    {
     
        #region members & Properties
        /// <summary>
        /// Raw command-line arguments captured by the constructor; Invoke picks its mode from their
        /// count and first value, and ValidateArguments reads the argument XML path from the first
        /// entry.
        /// </summary>
        private readonly string[] _args;
        private const string SmartOffice4Tfs = "SmartOffice4TFS";
        /// <summary>
        /// Project data returned by the update service in CheckUpdates; ServerVersion,
        /// CreateDownloadForm and DownloadUc all read it, so it must be set before the tray balloon
        /// or download form is shown.
        /// </summary>
        private ProjectData _projectDataXml;
        /// <summary>
        /// Download dialog built lazily by CreateDownloadForm and reused by ShowDownloadForm until
        /// the recorded download folder no longer holds the expected files.
        /// </summary>
        private System.Windows.Forms.Form _downloadForm;
        private bool _isShow;
        private const string TempFileName = "CheckForUpdate";
        public const string SmartOfficeMessageBoxTitle = "SmartWord4DevOps";
        private DownloadUc downloadUc;
        /// <summary>
        /// Progress window shared by the static library-download methods and the WebClient
        /// completion handler; every finish or failure path closes and disposes it only if it is
        /// not already disposed.
        /// </summary>
        private static TalleFen.Forms.ProgressStatusForm _progressbar;
        /// <summary>
        /// Product name captured by DownloadFilesFromServer for the message asking the user to
        /// close running instances after the copy.
        /// </summary>
        private static string _productName;

        /// <summary>
        /// Count of completed async library downloads; WcDownloadOnDownloadFileCompleted launches
        /// the copy step when it reaches TotalFileCount.
        /// </summary>
        public static int DownloadingCount { get; set; }
        public static int TotalFileCount { get; set; }
        /// <summary>
        /// Copy callback that returns the exception raised while launching the copy, or null when
        /// the launch succeeded; callers treat any non-null result as failure.
        /// </summary>
        public delegate Exception CopyFilesdelegate(string arguments);
        public delegate void InstallerProcessKillDelegate();
        /// <summary>
        /// Raised by the library-download path at each finish or failure; Invoke subscribes a
        /// handler that exits the process with code 100.
        /// </summary>
        public static event CopyFilesdelegate copyingProcessEvent;
        public static event InstallerProcessKillDelegate InstallerProcessKillEvent;
        public bool IsAvailableServerVersion { get; set; }
        public bool IsHelpAvailableServerVersion { get; set; }
        public string SmartOfficeProductName { get; set; }
        public string SmartOfficeProductTitle { get; set; }
        public string CurrentVersion { get; set; }
        public string ServiceUrl { get; set; }
        /// <summary>
        /// Returns the server's product version, or an empty string until CheckUpdates has stored
        /// project data, or when that data carries no version.
        /// </summary>
        public string ServerVersion
        {
            get
            {
                if (_projectDataXml == null)
                {
                    return string.Empty;
                }
                if (string.IsNullOrEmpty(_projectDataXml.productVersionField))
                {
                    return string.Empty;
                }
                return _projectDataXml.productVersionField;

            }
        }
        public string DownloadedLocation { get; set; }
        public DownloadInfo DownloadedInfo { get; set; }
        /// <summary>
        /// True when PROCESSOR_ARCHITECTURE ends in 64, for example AMD64 gives true and x86 gives
        /// false. A 32-bit process on 64-bit Windows sees x86 in this variable, so the result
        /// follows the process's own view.
        /// </summary>
        public bool Is64BitOs
        {
            get
            {
                var processorArchitechure = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
                Trace.WriteLine("PROCESSOR_ARCHITECTURE : " + processorArchitechure);

                if (string.IsNullOrEmpty(processorArchitechure))
                {
                    return false;
                }
                var endsWith = processorArchitechure.EndsWith("64");
                return endsWith;
            }
        }
        public bool IsSetupExecutable { get; set; }
        public string IconPath { get; set; }
        public string LogoPath { get; set; }
        public bool IsAlreadyDownloaded { get; set; }
        /// <summary>
        /// Local help timestamp from the argument XML; CheckUpdates compares it with the server's
        /// timestamp to decide whether a newer help file exists.
        /// </summary>
        public DateTime HelpModified { get; set; }
        public string HelpUrl { get; set; }
        public string BaseDirectory { get; set; }
        public string DownloadedHelpPath { get; set; }
        public string HelpFileName { get; set; }
        /// <summary>
        /// Path of the CheckForUpdate file in the temp folder, set and deleted by Invoke when an
        /// update is found and no other instance is running.
        /// </summary>
        private string combine = string.Empty;
        #endregion

        #region Constructor 
        /// <summary>
        /// Stores the arguments and builds the designer controls; no update work happens until
        /// Invoke is called.
        /// </summary>
        public JaltaNixAutoUpdateNotifier(string[] args)
        {
            _args = args;
            InitializeComponent();
        }
        /// <summary>
        /// Sets up the tray icon to offer the update: icon from IconPath, mouse handlers, context
        /// menu, and a balloon naming ServerVersion shown for 2000 ms. Nothing happens when
        /// productTitle is null, which is the case when ValidateArguments did not fill
        /// SmartOfficeProductTitle.
        /// </summary>
        private void SetNotifierProperties(string productTitle)
        {
            if (productTitle != null)
            {
                // Any failure loading IconPath, such as a missing file or null path, is swallowed
                // and the icon is left unchanged.
                try
                {
                    var btmp = new Bitmap(IconPath);
                    var ico = Icon.FromHandle(btmp.GetHicon());
                    SmartOfficeNotifyIcon.Icon = !string.IsNullOrEmpty(IconPath) ? ico : Resources.SmartWord;
                }
                catch
                {
                    // ignored
                }
                this.SmartOfficeNotifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this._smartOfficeNotifyIcon_MouseClick);
                this.SmartOfficeNotifyIcon.MouseMove += new System.Windows.Forms.MouseEventHandler(this._smartOfficeNotifyIcon_MouseMove);
                this.SmartOfficeNotifyIcon.ContextMenuStrip = this.contextMenuAutoUpdateNotifier;
                this.SmartOfficeNotifyIcon.Text = productTitle + " Auto-updater";
                this.SmartOfficeNotifyIcon.BalloonTipTitle = (string.Format("{0} {1} {2}", productTitle + " Version", ServerVersion, "available"));
                this.SmartOfficeNotifyIcon.BalloonTipText = (string.Format("{0} {1}", "Click here to install the latest version", ServerVersion));
                // Clicking the balloon opens the same download dialog as the context menu's
                // install item.
                this.SmartOfficeNotifyIcon.BalloonTipClicked += SmartOfficeNotifyIcon_BalloonTipClicked;
                this.SmartOfficeNotifyIcon.ShowBalloonTip(2000);
            }
        }
        void SmartOfficeNotifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            ShowDownloadForm();
        }

        
        /// <summary>
        /// Opens a basic HTTP WCF channel to serviceUrl, asks for the project data of
        /// SmartOfficeProductTitle, and sets the update and help flags and HelpUrl from it.
        /// Exceptions are rethrown after closing the factory; Invoke turns them into exit code 102.
        /// </summary>
        private void CheckUpdates(string serviceUrl)
        {
            var serviceBinding = new BasicHttpBinding();
            var serviceEndpointAddress = new EndpointAddress(serviceUrl);
            using (var factory = new ChannelFactory<IAutoUpdater>(serviceBinding, serviceEndpointAddress))
            {
                IAutoUpdater channel = null;
                try
                {
                    factory.Open();
                    channel = factory.CreateChannel();

                    var projectDataXml = channel.GetProjectDataXml(SmartOfficeProductTitle);

                    // Stored before the null check so ServerVersion reflects the latest answer; a
                    // null answer ends the process with code 102 instead of continuing without
                    // version data.
                    _projectDataXml = projectDataXml;
                    if (projectDataXml == null)
                    {
                        Environment.Exit(102);
                    }
                    // IsAvailableServerVersion drives Invoke's choice between showing the tray
                    // notification and exiting.
                    IsAvailableServerVersion = IsAvailableLatestVersion(CurrentVersion, projectDataXml.productVersionField);

                    IsHelpAvailableServerVersion = IsHelpLatestVersionAvailable(HelpModified, projectDataXml.helpLastModified);
                    HelpUrl = projectDataXml.helpUrl;
                    factory.Close();
                }
                catch (Exception)
                {
                    if (channel != null)
                        factory.Close();
                    throw;
                }
            }
        }
        /// <summary>
        /// Returns true only when the server's help timestamp is strictly later than the local one;
        /// equal or newer local timestamps give false.
        /// </summary>
        private bool IsHelpLatestVersionAvailable(DateTime currentDateTime, DateTime serverDateTime)
        {
            try
            {
                if (currentDateTime == serverDateTime || currentDateTime > serverDateTime)
                {
                    return false;
                }
                if (serverDateTime > currentDateTime)
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;

        }
        /// <summary>
        /// Compares versions numerically through System.Version, so installed 1.2.9 against server
        /// 1.2.10 gives true, where a string comparison would not. Empty or unparsable input gives
        /// false, through the early return or the swallowed parse exception.
        /// </summary>
        private bool IsAvailableLatestVersion(string productInstalledVersion, string productServerVersion)
        {
            try
            {
                if (string.IsNullOrEmpty(productInstalledVersion) || string.IsNullOrEmpty(productServerVersion))
                {
                    return false;
                }
                var productCurrentVer = new Version(productInstalledVersion);
                var productServerVer = new Version(productServerVersion);
                if (productServerVer > productCurrentVer)
                {
                    return true;
                }
               
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Uses System.Version equality, so every component must match: 1.2 and 1.2.0 compare
        /// unequal because the missing build part of 1.2 is -1, not 0. Empty or unparsable input
        /// gives false.
        /// </summary>
        private bool IsSameVersion(string productInstalledVersion, string productServerVersion)
        {
            try
            {
                if (string.IsNullOrEmpty(productInstalledVersion) || string.IsNullOrEmpty(productServerVersion))
                {
                    return false;
                }
                var productCurrentVer = new Version(productInstalledVersion);
                var productServerVer = new Version(productServerVersion);
                if (productServerVer == productCurrentVer)
                {
                    return true;
                }
              
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Looks up the installed product whose name equals msiFileName and uninstalls it by its
        /// product code.
        /// </summary>
        private bool UninstallationProcess(string msiFileName)
        {
            var productPath = msiFileName;
            var productCode = GetProductCode(productPath);
            return UninstallProductByCode(productCode);
        }
        /// <summary>
        /// Runs msiexec /uninstall &lt;code&gt; /quiet through the runas verb and blocks until it
        /// finishes. HasExited is true once WaitForExit returns, so the result reports that msiexec
        /// ended, not its exit code.
        /// </summary>
        private static bool UninstallProductByCode(string code)
        {
            var processArguments = string.Format("{0} {1} {2}", "/uninstall", code, "/quiet");

            var psi = new ProcessStartInfo()
                          {
                              FileName = "msiexec",
                              Arguments = processArguments,
                              CreateNoWindow = true,
                              UseShellExecute = true,
                              Verb = "runas"
                          };
            var process = new Process() { StartInfo = psi };
            process.Start();
            process.WaitForExit();
            return process.HasExited;
        }
        /// <summary>
        /// Reads tempFolder.xml, written by CreateDownloadedFileXml, from the product's AppData
        /// folder. It returns true with the saved version only when tempPath still holds a complete
        /// setup pair according to ValidateTempPath. DownloadedLocation is set from tempPath even
        /// when that validation then fails. A missing AppData folder makes Directory.GetFiles
        /// throw, which is caught and yields false.
        /// </summary>
        private bool ValidateXmlInAppData(out string version)
        {
            try
            {
                var appdataFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), SmartOffice4Tfs);

                var tempFile = Path.Combine(appdataFolderPath, "tempFolder.xml");

                if (Directory.GetFiles(appdataFolderPath).Count() > 0 && File.Exists(tempFile))
                {
                    var document = new XmlDocument();
                    document.Load(tempFile);
                    var tempPathNodes = document.GetElementsByTagName("tempPath").Cast<XmlNode>().ToList();
                    var versionNodes = document.GetElementsByTagName("version").Cast<XmlNode>().ToList();
                    var tempPathNode = tempPathNodes.FirstOrDefault();
                    if (tempPathNode != null)
                    {
                        var tempPath = tempPathNode.InnerText;
                        if (!string.IsNullOrEmpty(tempPath))
                        {
                            DownloadedLocation = tempPath;
                            if (ValidateTempPath(tempPath))
                            {
                                // Takes the first version element; if there is none, the null
                                // dereference throws and the catch returns false.
                                version = versionNodes.FirstOrDefault().InnerText;
                                return (true);

                            }
                        }
                    }
                    version = null;
                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            version = null;
            return false;
        }
        /// <summary>
        /// Queries WMI Win32_Product for an installed product whose Name equals msiPath
        /// case-insensitively and returns its IdentifyingNumber, or an empty string when nothing
        /// matches. The parameter is compared as a product name: ExecuteSetup passes the MSI file
        /// name without extension.
        /// </summary>
        private string GetProductCode(string msiPath)
        {
            var query = "SELECT * FROM Win32_Product";
            var searcher = new ManagementObjectSearcher(query);
            var productCode = string.Empty;
            var wmi = searcher.Get().Cast<ManagementObject>().ToList().Find((ManagementObject wmi1) => (wmi1 != null && (wmi1.GetPropertyValue("Name") != null && wmi1.GetPropertyValue("Name").ToString().ToLower() == (msiPath.ToLower()))));
            if (wmi != null)
            {
                var wmiProperty = wmi.Properties["IdentifyingNumber"];
                if (!string.IsNullOrEmpty(wmiProperty.Value.ToString()))
                {
                    productCode = wmiProperty.Value.ToString();
                }
            }
            return productCode;
        }
        /// <summary>
        /// Accepts the folder only when it exists and holds exactly two files, named setup.exe and
        /// SmartWord4TFS.msi; a third file of any kind makes it fail.
        /// </summary>
        private bool ValidateTempPath(string path)
        {
            if (Directory.Exists(path))
            {
                var filePaths = Directory.GetFiles(path);
                if (filePaths.Count() == 2)
                {
                    var filesName = filePaths.ToList().Select(Path.GetFileName).ToList();
                    if (filesName.Contains("setup.exe") && filesName.Contains("SmartWord4TFS.msi"))
                    {
                        return true;

                    }
                }
            }
            return false;
        }


        #endregion

        #region Methods.
        /// <summary>
        /// Dispatches on the arguments. No arguments runs the uninstall-and-setup sequence without
        /// a product code, and a first argument in hyphenated GUID form, with or without braces,
        /// runs it with that code. Otherwise it handles cleanup, filecopy, directorycopy and a
        /// five-argument downloadfiles request, then reads the argument XML, checks the service,
        /// and either shows the tray notification or refreshes the help file. Exit codes: 100 when
        /// no update is needed, 101 when an update exists but alreadyRunning is true, 102 when the
        /// service call fails or returns nothing.
        /// </summary>
        public void Invoke(bool alreadyRunning)
        {
            if (_args.Length == 0) //Smart office is already running and clicks on update 
            {
                IsSetupExecutable = true;
                ExecuteSetup(Guid.Empty);
                return;
            }
            string firstArgument = _args[0];
            Guid productGuid;
            productGuid = new Guid();
            // A first argument that is not a GUID leaves productGuid at its default; the parse
            // exception is swallowed and the string comparison below decides the mode.
            try
            {
                productGuid = new Guid(Convert.ToString(firstArgument));
            }
            catch
            {
            }
            var guidStringLower = productGuid.ToString().ToLower();
            // Guid.ToString gives the hyphenated form without braces, so braces are trimmed from
            // the argument before comparing; the braced and unbraced forms of the same GUID both
            // match.
            var firstArg = firstArgument.ToLower().Trim(new[] { '{', '}' });
            if (guidStringLower == firstArg)
            {
                IsSetupExecutable = true;
                ExecuteSetup(productGuid);
                return;
            }
            // cleanup shows CleanUpForm modally and then, like the copy modes, falls through to
            // the remaining steps instead of returning.
            if (firstArg == "cleanup")
            {
                var cleanUp = new CleanUpForm();
                cleanUp.ShowDialog();
            }
            else
            {
                var arguments = _args;
                FileCopyProcess(arguments);
            }

            try
            {
                // Expected layout: downloadfiles <library> <basePath> <productName>
                // <productTitle>. The kill event is subscribed before asking so that each end of
                // the download path exits with code 100; answering No continues into the normal
                // update check.
                if (_args.Length == 5 && _args[0] == "downloadfiles")
                {
                    var productTitle = _args[4];
                    InstallerProcessKillEvent += SmartOfficeAutoUpdateNotifier_InstallerProcessKillEvent;

                    if (MessageBox.Show("Team Explorer or it's libraries are required. Click Yes to download?", productTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        var libraryToDownload = _args[1];
                        var basePath = _args[2];
                        var productName = _args[3];
                        DownloadFilesFromServer(libraryToDownload, basePath, productName);
                        return;
                    }
                }
            }
            catch
            {
            }
            try
            {
                // Needs exactly two arguments, the first being the ArgumentsData XML file; any
                // failure leaves the product properties unset and is ignored here.
                ValidateArguments(_args);
            }
            catch
            {
                // ignored
            }
            try
            {
                // With ServiceUrl unset the endpoint constructor throws, which is caught here and
                // ends the process with 102 like any other service failure.
                CheckUpdates(ServiceUrl);

            }
            catch
            {
                Environment.Exit(102);
            }

            if (IsAvailableServerVersion)
            {
                SetNotifierProperties(SmartOfficeProductTitle);
                // A second instance only needs to report that an update exists, so it exits with
                // 101 after setting up the icon.
                if (alreadyRunning)
                {
                    Environment.Exit(101);
                }
                else
                {
                    // Deletes the CheckForUpdate file from the temp folder when present; a missing
                    // file is skipped by the Exists check.
                    combine = Path.Combine(Path.GetTempPath(), TempFileName);
                    if (File.Exists(combine))
                    {
                        File.Delete(combine);
                    }
                    Console.WriteLine("Updates are available.");
                }

                // Help handling: refresh the AppData copy when the server has a newer one;
                // otherwise seed AppData from the copy in BaseDirectory, and download only when
                // neither copy exists. Seeding returns at once, leaving the tray icon up.
                if (IsHelpFileExistInAppData())
                {
                    if (IsHelpAvailableServerVersion)
                    {
                        HelpDownloadingProcess(HelpUrl);
                    }
                }
                else
                {
                    if (IsHelpFileExistInBaseDirectory())
                    {
                        string baseHelpFileName = Path.Combine(BaseDirectory, HelpFileName);
                        string appDataHelpFileName = Path.Combine(GetSmartOfficeAppDataPath(), HelpFileName);
                        FileCopy(baseHelpFileName, appDataHelpFileName);
                        return;
                    }
                    HelpDownloadingProcess(HelpUrl);

                }
                
            }
            else //if smart office not require to update
            {
                // Same help handling as in the update branch, after which the process ends with
                // code 100, since no tray icon is needed.
                if (IsHelpFileExistInAppData())
                {
                    if (IsHelpAvailableServerVersion)
                    {
                        HelpDownloadingProcess(HelpUrl);
                    }
                }
                else if (IsHelpFileExistInBaseDirectory())
                {
                    string baseHelpFileName = Path.Combine(BaseDirectory, HelpFileName);
                    string appDataHelpFileName = Path.Combine(GetSmartOfficeAppDataPath(), HelpFileName);
                    FileCopy(baseHelpFileName, appDataHelpFileName);
                }
                else
                {
                    HelpDownloadingProcess(HelpUrl);

                }
                Environment.Exit(100);
            }
        }
        private void SmartOfficeAutoUpdateNotifier_InstallerProcessKillEvent()
        {
            Environment.Exit(100);
        }
        /// <summary>
        /// Downloads the help file from helpUrl; an empty URL, a malformed URI or a failed download
        /// is swallowed, so help problems do not stop the update flow.
        /// </summary>
        private void HelpDownloadingProcess(string helpUrl)
        {
            try
            {
                if (string.IsNullOrEmpty(helpUrl))
                {
                    return;
                }
                var helpUri = new Uri(helpUrl);

                DownloadHelpFile(helpUri);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// True when HelpFileName exists directly in BaseDirectory; a null BaseDirectory or
        /// HelpFileName makes Path.Combine throw, which yields false.
        /// </summary>
        public bool IsHelpFileExistInBaseDirectory()
        {
            try
            {
                var baseHelpFileName = Path.Combine(BaseDirectory, HelpFileName);
                if (File.Exists(baseHelpFileName))
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Lists the AppData subfolders, matches the product folder by case-insensitive path
        /// comparison, and then checks for HelpFileName inside it; any exception gives false.
        /// </summary>
        public bool IsHelpFileExistInAppData()
        {
            try
            {
                var applicationDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                var foldersInAppData = Directory.GetDirectories(applicationDataFolder).ToList();
                string smartOfficeFolder = System.IO.Path.Combine(applicationDataFolder, SmartOffice4Tfs);
                var foundFolder =
                    foldersInAppData.Find(d => string.Equals(d, smartOfficeFolder, StringComparison.CurrentCultureIgnoreCase));
                if (foundFolder != null && File.Exists(Path.Combine(foundFolder, HelpFileName)))
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Returns the product's AppData folder, creating it when no subfolder matches
        /// case-insensitively. Unlike the checks above it has no catch, so IO errors reach the
        /// caller.
        /// </summary>
        private String GetSmartOfficeAppDataPath()
        {
            var applicationDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var foldersInAppData = Directory.GetDirectories(applicationDataFolder).ToList();
            string smartOfficeFolder = System.IO.Path.Combine(applicationDataFolder, SmartOffice4Tfs);
            var foundFolder =
                foldersInAppData.Find(d => string.Equals(d, smartOfficeFolder, StringComparison.CurrentCultureIgnoreCase));
            if (foundFolder != null)
            {
                return foundFolder;
            }
            var newDir = Directory.CreateDirectory(smartOfficeFolder);
            return newDir.FullName;
        }
        /// <summary>
        /// Downloads the help file synchronously into the product's AppData folder. When a copy
        /// already exists, it downloads to HelpFileName.tmp first and replaces the old file only
        /// afterwards, so a failed download leaves the previous copy in place. Errors are rethrown
        /// as a plain Exception carrying only the message.
        /// </summary>
        private void DownloadHelpFile(Uri uri)
        {
            try
            {
                var applicationDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                var foldersInAppData = Directory.GetDirectories(applicationDataFolder).ToList();
                string smartOfficeFolder = System.IO.Path.Combine(applicationDataFolder, SmartOffice4Tfs);
                var foundFolder =
                    foldersInAppData.Find(d => string.Equals(d, smartOfficeFolder, StringComparison.CurrentCultureIgnoreCase));
                string dir;
                if (foundFolder == null)
                {
                    var newDir = Directory.CreateDirectory(smartOfficeFolder);
                    dir = newDir.FullName;
                }
                else
                {
                    dir = foundFolder;
                }
                if (string.IsNullOrEmpty(dir))
                {
                    return;
                }
                var downloadedFilePath = Path.Combine(dir, HelpFileName);
                string downloadPath = downloadedFilePath;
                if (File.Exists(downloadedFilePath))
                {
                    downloadPath += ".tmp";

                }

                var client = new WebClient();
                client.DownloadFile(uri, downloadPath);
                // The old file is deleted before the move because File.Move fails when the
                // destination already exists.
                if (downloadPath.Contains(".tmp"))
                {
                    File.Delete(downloadedFilePath);
                    File.Move(downloadPath, downloadedFilePath);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }
        private void client_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
        }
        /// <summary>
        /// Copies DownloadedHelpPath into BaseDirectory under HelpFileName, overwriting; it returns
        /// early when either path is empty, and copy errors are swallowed by FileCopy.
        /// </summary>
        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(DownloadedHelpPath) || string.IsNullOrEmpty(BaseDirectory))
                {
                    return;
                }
                var newHelpPath = Path.Combine(BaseDirectory, HelpFileName);
                FileCopy(DownloadedHelpPath, newHelpPath);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handles the three-argument copy modes. filecopy A B copies file A to B with overwrite;
        /// directorycopy A B copies directory B into A, because DirectoryCopyProcess reverses the
        /// order. Other argument shapes do nothing.
        /// </summary>
        private void FileCopyProcess(string[] strings)
        {
            if (strings.Count() == 3 && strings[0] == "filecopy")
            {
                var targetPath = strings[1];
                var sourcePath = strings[2];
                FileCopy(targetPath, sourcePath);
            }
            else if (strings.Count() == 3 && strings[0] == "directorycopy")
            {
                DirectoryCopyProcess(strings);
            }
        }
        /// <summary>
        /// Example: DownloadAllFiles builds directorycopy "&lt;base&gt;" &lt;appFolder&gt;, so
        /// strings[2] is the downloaded library folder and strings[1] is the base directory it is
        /// copied into.
        /// </summary>
        private void DirectoryCopyProcess(string[] strings)
        {
            var targetPath = strings[1];
            DirectoryCopy(strings[2], targetPath, true);
        }
        /// <summary>
        /// Recursively copies a directory tree, creating destination folders as needed. Existing
        /// destination files are kept: CopyTo with overwrite false throws, and only that file is
        /// skipped. Any other failure, including a missing source, abandons that level silently.
        /// </summary>
        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs) // to copy the directory.
        {
            try
            {
                // Get the subdirectories for the specified directory.
                var dir = new DirectoryInfo(sourceDirName);

                if (!dir.Exists)
                {
                    throw new DirectoryNotFoundException(
                        "Source directory does not exist or could not be found: "
                        + sourceDirName);
                }

                DirectoryInfo[] dirs = dir.GetDirectories();
                // If the destination directory doesn't exist, create it.
                if (!Directory.Exists(destDirName))
                {
                    Directory.CreateDirectory(destDirName);
                }

                // Get the files in the directory and copy them to the new location.
                FileInfo[] files = dir.GetFiles();
                foreach (FileInfo file in files)
                {

                    string temppath = System.IO.Path.Combine(destDirName, file.Name);
                    try
                    {
                        file.CopyTo(temppath, false);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }

                }

                // If copying subdirectories, copy them and their contents to new location.
                if (copySubDirs)
                {
                    foreach (DirectoryInfo subdir in dirs)
                    {
                        string temppath = System.IO.Path.Combine(destDirName, subdir.Name);
                        DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
        /// <summary>
        /// Whatever the parameter names say, the first argument is the copy source and the second
        /// the destination, which is overwritten if present; failures are ignored.
        /// </summary>
        private void FileCopy(string targetPath, string sourcePath) // to copy the file.
        {
            try
            {
                File.Copy(targetPath, sourcePath, true);
            }
            catch (Exception)
            {
                // ignored
            }

        }

        /// <summary>
        /// Finds the installer folder beside the executable: on a 64-bit OS the first subfolder
        /// whose path contains x64, otherwise the first containing x86. It uninstalls the current
        /// product, by the given code or, for Guid.Empty, by looking up the MSI's name through WMI,
        /// then starts setup.exe from that folder. Without a code, setup runs with /qn /passive;
        /// with one, it runs interactively.
        /// </summary>
        internal void ExecuteSetup(Guid productGuid)
        {
            Trace.WriteLine("Guid : " + productGuid);
            var path = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
            List<string> files = null;
            if (path == null)
            {
                return;
            }
            Trace.WriteLine("Application.ExecutablePath : " + path);
            var directories = Directory.GetDirectories(path).ToList();
            Trace.WriteLine("Directories count : " + directories.Count);
            var is64Bit = Is64BitOs;
            Trace.WriteLine("Is64BitOs : " + is64Bit.ToString());
            foreach (var directory in directories)
            {
                // On a 64-bit OS, x86 folders are not considered; the first path containing x64 is
                // taken and the loop stops.
                if (is64Bit)
                {
                    var is64BitFolder = directory.Contains("x64");
                    Trace.WriteLine("directory.Contains(\"x64\") : " + is64BitFolder.ToString());
                    if (!is64BitFolder)
                    {
                        continue;
                    }
                    files = Directory.GetFiles(directory).ToList();
                    break;
                }
                var is32BitFolder = directory.Contains("x86");
                Trace.WriteLine("directory.Contains(\"x86\") : " + is32BitFolder.ToString());
                if (!is32BitFolder)
                {
                    continue;
                }
                files = Directory.GetFiles(directory).ToList();
                break;
            }
            // A missing or empty architecture folder shows an error and stops before anything is
            // uninstalled.
            if (files == null || files.Count <= 0)
            {
                Trace.WriteLine("Directories not found on Execution Path");
                MessageBox.Show(@"setup.exe not found", @"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Trace.WriteLine("files.count : " + files.Count);
            // The MSI file name without extension serves as the installed product's display name
            // for the WMI lookup.
            var msiFileName = Path.GetFileNameWithoutExtension(files.Find(file => file.ToLower().EndsWith("msi")));
            bool isUninstalled;
            if (productGuid == Guid.Empty)
            {
                isUninstalled = UninstallationProcess(msiFileName);
            }
            else
            {
                isUninstalled = UninstallationProcess(productGuid);
            }
            if (isUninstalled)
            {
                // Matches the first file whose path contains setup.exe, case-insensitively; setup
                // starts only after the uninstall reported completion.
                var setupFile = files.Find(file => (file.ToLower().Contains("setup.exe")));
                var isExist = File.Exists(setupFile);
                Trace.WriteLine("setupFile exist : " + isExist.ToString());
                if (!isExist)
                {
                    return;
                }
                if (productGuid != Guid.Empty)
                {
                    Trace.WriteLine("Setup file path" + setupFile);
                    Process.Start(setupFile);
                }

                else
                {
                    Trace.WriteLine("Setup file path" + setupFile + " /qn /passive");
                    Process.Start(setupFile, "/qn /passive");
                }

            }
        }

        /// <summary>
        /// Wraps the GUID in braces, the form msiexec takes for a product code.
        /// </summary>
        private bool UninstallationProcess(Guid productCode)
        {
            bool isUninstalled = UninstallProductByCode("{" + productCode + "}");
            return isUninstalled;
        }
        /// <summary>
        /// With exactly two arguments, it loads args[0] as XML, deserializes ArgumentsData, and
        /// copies the product, version, service, icon, help and base-directory values into the
        /// properties. Load failures propagate to the caller, while deserialization failures are
        /// swallowed and leave the properties unset.
        /// </summary>
        private void ValidateArguments(string[] args)
        {
#pragma warning disable 168

            if (args != null && args.Count() == 2)
            {
                var argFile = args[0];
                var doc = XDocument.Load(argFile);
                var serializer = new XmlSerializer(typeof(ArgumentsData));
                try
                {
                    var argData = ((ArgumentsData)serializer.Deserialize(doc.CreateReader())) ?? new ArgumentsData();
                    SmartOfficeProductName = argData.ProductName;
                    SmartOfficeProductTitle = argData.ProductTitle;
                    CurrentVersion = argData.ProductVersion;
                    ServiceUrl = argData.ServerUrl;
                    IconPath = argData.IconPath;
                    LogoPath = argData.LogoPath;
                    HelpModified = argData.HelpModified;
                    HelpFileName = argData.HelpFileName;
                    BaseDirectory = argData.BaseDirectory;
                }
                catch (Exception ex)
                {
                }
                catch
                {
                }

            }
#pragma warning restore 168
        }
        /// <summary>
        /// Starts &lt;SmartOfficeProductTitle&gt;Installer.exe from the temp folder with argument
        /// and returns without waiting for it; a missing installer is a silent no-op.
        /// </summary>
        public void InvokeFileCopyProcessOnlyForHelpFile(string argument)
        {
            Process process = null;
            try
            {
                string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), SmartOfficeProductTitle + @"Installer.exe");
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }
                if (!File.Exists(path))
                {
                    return;
                }
                var psi = new ProcessStartInfo
                {
                    FileName = path,
                    Arguments = argument
                };
                process = new Process { StartInfo = psi };
                process.EnableRaisingEvents = true;
                process.Exited += process_Exited;
                process.Start();

            }
            catch
            {
                if (process != null) process.Kill();
            }

        }
        private void process_Exited(object sender, EventArgs e)
        {

        }
        #endregion

        #region Components
        #region Smart Office Notifier

        private void _smartOfficeNotifyIcon_MouseMove(object sender, MouseEventArgs e)
        {
        }
        /// <summary>
        /// A right click opens the context menu at the cursor, extending upward to the right; any
        /// other button shows the update balloon again for 2000 ms.
        /// </summary>
        private void _smartOfficeNotifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                var customPosition = new System.Drawing.Point(System.Windows.Forms.Cursor.Position.X, System.Windows.Forms.Cursor.Position.Y);
                contextMenuAutoUpdateNotifier.Show(customPosition, ToolStripDropDownDirection.AboveRight);
            }
            else
            {
                this.SmartOfficeNotifyIcon.ShowBalloonTip(2000);
            }
        }
        #endregion
        private void updateIsReadyToInstallToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowDownloadForm();

        }
        /// <summary>
        /// Creates the download dialog on first use, or again when a download was recorded but its
        /// files are gone from the temp folder; creation errors are ignored. The dialog is shown
        /// modally and owned by this form, and only when it is not already visible, so repeated
        /// clicks do not stack dialogs.
        /// </summary>
        private void ShowDownloadForm()
        {
            try
            {
                if (_downloadForm == null)
                {
                    CreateDownloadForm();
                }
                else if (DownloadedInfo != null && !CheckDirectoryAndFilesExists())
                {
                    CreateDownloadForm();
                }
            }
            catch
            {
            }
            if (_downloadForm != null && !_downloadForm.Visible)
            {
                _downloadForm.ShowDialog(this);
            }
        }
        /// <summary>
        /// True when the recorded temp folder exists and either holds no files or holds every file
        /// named by the last segment of each URI in ListUri. A missing folder or any absent name
        /// gives false. Example: a ListUri ending in setup.exe and a.msi needs both names present.
        /// </summary>
        private bool CheckDirectoryAndFilesExists()
        {
            string tempPath = DownloadedInfo.TempFolderPath;
            if (Directory.Exists(tempPath))
            {
                var filePaths = Directory.GetFiles(tempPath);
                if (filePaths.Count() > 0)
                {
                    var filesNames = filePaths.ToList().Select(Path.GetFileName).ToList();
                    foreach (Uri uri in DownloadedInfo.ListUri)
                    {
                        string fileName = Path.GetFileName(uri.OriginalString);
                        if (!filesNames.Contains(fileName))
                        {
                            return false;
                        }
                    }
                }
            }
            else
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Builds a fresh DownloadUc and host form, wires the control's callbacks to this notifier,
        /// and sets the window icon, title, and Enter and Escape buttons. If tempFolder.xml points
        /// to a complete earlier download whose version equals the server version, the control is
        /// switched to its already-downloaded state at DownloadedLocation.
        /// </summary>
        private void CreateDownloadForm()
        {

            downloadUc = new DownloadUc(_projectDataXml, LogoPath, SmartOfficeProductName, SmartOfficeProductTitle);
            downloadUc.GetDownloadedInfo += downloadUc_GetDownloadedInfo;
            downloadUc.Cancel += downloadUc_Cancel;
            downloadUc.Exit += downloadUc_Exit;
            downloadUc.Close += downloadUc_Close;
            _downloadForm = new System.Windows.Forms.Form();
            _downloadForm.Load += _downloadForm_Load;
            _downloadForm.Controls.Add(downloadUc);
            _downloadForm.AutoSize = true;
            _downloadForm.ShowInTaskbar = true;
            try
            {

                var btmp = new Bitmap(IconPath);
                var ico = Icon.FromHandle(btmp.GetHicon());
                _downloadForm.Icon = !string.IsNullOrEmpty(IconPath) ? ico : Resources.SmartWord;
            }
            catch
            {
            }
            _downloadForm.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            _downloadForm.StartPosition = FormStartPosition.CenterScreen;
            _downloadForm.TopMost = false;
            _downloadForm.MaximizeBox = false;
            _downloadForm.Text = SmartOfficeProductTitle + " AutoUpdater";
            _downloadForm.AcceptButton = downloadUc.InstallButton;
            _downloadForm.CancelButton = downloadUc.CancelButton;
            _downloadForm.Focus();
            _downloadForm.TopMost = true;
            try
            {
                string updatedVersion;
                bool isAvailable = ValidateXmlInAppData(out updatedVersion);
                if (isAvailable && !string.IsNullOrEmpty(updatedVersion))
                {
                    if (IsSameVersion(updatedVersion, _projectDataXml.productVersionField))
                    {
                        downloadUc.SetAlreadyDownloadState(DownloadedLocation);
                    }

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

        }
        private void downloadUc_Exit()
        {
            Application.Exit();
        }
        /// <summary>
        /// Records the control's download result and saves its folder and version to
        /// tempFolder.xml, which ValidateXmlInAppData reads on a later run; it returns null in
        /// every case.
        /// </summary>
        private DownloadInfo downloadUc_GetDownloadedInfo(DownloadInfo info)
        {
            DownloadedInfo = info;
            CreateDownloadedFileXml(DownloadedInfo.TempFolderPath, DownloadedInfo.ProductVersion);

            return null;
        }
        private void _downloadForm_Load(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Hides this notifier form; the process keeps running.
        /// </summary>
        private void downloadUc_Cancel()
        {
            Hide();
        }
        /// <summary>
        /// Ends the process immediately with code 0 without leaving the message loop normally,
        /// unlike the Exit handler, which calls Application.Exit.
        /// </summary>
        private void downloadUc_Close()
        {
            Environment.Exit(0);
        }
        private void closeSmartWordAToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }
        /// <summary>
        /// Writes a folder element holding tempPath and version to tempFolder.xml in the product's
        /// AppData folder, replacing any earlier file; CreateDirectory returns the existing folder
        /// when it is already there.
        /// </summary>
        private void CreateDownloadedFileXml(string tempPath, string version)
        {
            var newDir = Directory.CreateDirectory(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), SmartOffice4Tfs));
            var downloadedPath = newDir.FullName;
            var tempPathXmlFile = System.IO.Path.Combine(downloadedPath, "tempFolder.xml");
            var xdocument = new XDocument(
                                new XElement("folder",
                                    new XElement("tempPath", tempPath),
                                new XElement("version", version)));
            xdocument.Save(tempPathXmlFile);

        }
        #endregion


        #region Copy library from Server to Client machine
        /// <summary>
        /// Prefix of listing links that name downloadable files; DownloadFilesFromServer appends
        /// the library folder so that parsing keeps only links under that folder.
        /// </summary>
        private static string knownToken = "HREF=\"/TFSLib/";

        /// <summary>
        /// Downloads a library from the configured library server into
        /// AppData\SmartOffice4TFS\&lt;library&gt; and then has an elevated installer copy it into
        /// basePath. It shows a marquee progress window, fetches the server's HTML listing, parses
        /// the file names and hands off to DownloadAllFiles. The run ends either there or in the
        /// WebClient completion handler. Exceptions are only traced.
        /// </summary>
        public static void DownloadFilesFromServer(string libraryToDownload, string basePath, string productName)
        {
            try
            {
                _productName = productName;
                _progressbar = new TalleFen.Forms.ProgressStatusForm();
                
                var webPageContent = new StringBuilder();
                var fileNames = new StringCollection();
                string baseDirectory = basePath;
                string serverUrl = Settings.Default.LibraryServerUrl + libraryToDownload + "/";
                // Example: library Foo turns the token into HREF="/TFSLib/Foo/, so only entries in
                // that folder match.
                knownToken += libraryToDownload + "/";
                var appFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), SmartOffice4Tfs, libraryToDownload);

                _progressbar.Show();
                _progressbar.SetProgressBarToMarquee();
                _progressbar.UpdateProgress("connecting to server");

                if (!GetHttpContent(webPageContent, serverUrl))
                {
                    if (!_progressbar.IsDisposed)
                    {
                        _progressbar.Close();
                        _progressbar.Dispose();
                    }

                    // A failed listing ends the run through the kill event after closing the
                    // progress window.
                    InstallerProcessKillEvent.Invoke();
                    return;
                }
                _progressbar.UpdateProgress("Download in progress");
                string serverWebPage = webPageContent.ToString();
                ParseFileNamesFromWebPage(fileNames, serverWebPage);
                var directory = Directory.CreateDirectory(appFolderPath);
                // The copy launcher is subscribed before any download can complete, because the
                // completion handler invokes this event.
                copyingProcessEvent += DirectoryCopyProcessInitialize;
                DownloadAllFiles(fileNames, serverUrl, directory.FullName, baseDirectory);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Launches &lt;title&gt;Installer.exe from the temp folder with the copy arguments and
        /// returns without waiting. The later UseShellExecute = true overrides the initializer and
        /// lets the runas verb request elevation. Returns the launch exception, or null when the
        /// process started.
        /// </summary>
        private static Exception DirectoryCopyProcessInitialize(string arguments)
        {
            Exception exception = null;
            try
            {

                var productTitle = GetProductTitle(arguments);
                var installer = productTitle + @"Installer.exe";
                string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), installer);
                var psi = new ProcessStartInfo { FileName = path, Arguments = arguments, UseShellExecute = false };
                psi.UseShellExecute = true;
                psi.Verb = "runas";
#pragma warning disable 219
                var process = new Process { StartInfo = psi, EnableRaisingEvents = true };
                process.Start();
#pragma warning restore 219
            }


            catch (Exception ex)
            {
                exception = ex;
            }

            return exception;
        }
        /// <summary>
        /// Treats the first space-separated token of args as an ArgumentsData XML file and returns
        /// its ProductTitle; any failure, such as a token that is not a loadable file, returns an
        /// empty string.
        /// </summary>
        private static string GetProductTitle(string args)
        {
#pragma warning disable 168
            try
            {


                var argFile = args.Split(' ')[0];
                var doc = XDocument.Load(argFile);
                var serializer = new XmlSerializer(typeof(ArgumentsData));
                var argData = ((ArgumentsData)serializer.Deserialize(doc.CreateReader())) ?? new ArgumentsData();
                return argData.ProductTitle;
            }
            catch (Exception ex)
            {
            }
#pragma warning restore 168
            return "";
        }
        /// <summary>
        /// Strips the trailing .txt from served manifest and package-definition files. lastIndexOf
        /// plus the length of .vsixmanifest (13) or .pkgdef (7) keeps everything up to that
        /// extension. Example: a.vsixmanifest.txt becomes a.vsixmanifest, and b.pkgdef.txt becomes
        /// b.pkgdef; other names pass through unchanged.
        /// </summary>
        private static string RenameFile(string fileName)
        {
            if (fileName.EndsWith(".vsixmanifest.txt"))
            {
                var lastIndexOf = fileName.LastIndexOf(".vsixmanifest.txt", StringComparison.Ordinal);
                return (fileName.Substring(0, lastIndexOf + 13));
            }
            if (fileName.EndsWith(".pkgdef.txt"))
            {
                var lastIndexOf = fileName.LastIndexOf(".pkgdef.txt", StringComparison.Ordinal);
                return (fileName.Substring(0, lastIndexOf + 7));
            }
            return fileName;
        }
        /// <summary>
        /// Downloads every file that is missing locally. When nothing is missing, it launches the
        /// copy at once and finishes the run. Otherwise it starts one async WebClient download per
        /// file and passes the copy arguments as user state, so the completion handler can launch
        /// the copy after the last file.
        /// </summary>
        private static void DownloadAllFiles(StringCollection serverFileNames, string serverUrl, string appFolderPath, string baseDirectory)
        {
            // Example: base C:\App and library folder C:\Data\Foo give directorycopy  "C:\App"
            // C:\Data\Foo; the quotes keep a base path with spaces as one argument for the
            // installer.
            var arguments = string.Format("{0}  {1}  {2}", "directorycopy", "\"" + baseDirectory + "\"", appFolderPath);
            serverFileNames = FilterServerFiles(serverFileNames, appFolderPath);
            if (serverFileNames.Count == 0)
            {
                _progressbar.UpdateProgress("Copying files");
                _progressbar.SetProgressBarToMarquee();
                if (copyingProcessEvent.Invoke(arguments) != null)
                {
                    if (!_progressbar.IsDisposed)
                    {
                        _progressbar.Close();
                        _progressbar.Dispose();
                    }
                    MessageBox.Show("Could not copy the required files.", SmartOfficeMessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    InstallerProcessKillEvent.Invoke();
                    return;
                }
                _progressbar.UpdateProgress("Copying files Completed");

                if (!_progressbar.IsDisposed)
                {
                    _progressbar.Close();
                    _progressbar.Dispose();
                }
                MessageBox.Show("Close instance(s) of " + _productName + " to take affect.", SmartOfficeMessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                InstallerProcessKillEvent.Invoke();//Exit the application.
                return;
            }
            // TotalFileCount is set before any download starts, so the completion handler compares
            // against the full count.
            TotalFileCount = serverFileNames.Count;
            _progressbar.SetProgressBarToBlock(TotalFileCount);
            _progressbar.SetProgressBarValue(TotalFileCount);

            try
            {
                foreach (var fileName in serverFileNames)
                {
                    // Names ending in // are skipped and removed from the expected total. Example:
                    // five names with one such entry leave TotalFileCount at 4, so the fourth
                    // completion triggers the copy.
                    if (fileName.EndsWith(@"//"))
                    {
                        TotalFileCount--;
                        continue;//because of there may be an error at the last file, in that case "ffffdddfdff.dll//".

                    }
                    var addrass = serverUrl + @"/" + fileName;
                    var renamedFileName = RenameFile(fileName);
                    var localPath = appFolderPath + @"/" + renamedFileName;

                    try
                    {
                        using (var wc = new WebClient())
                        {
                            wc.DownloadFileCompleted += WcDownloadOnDownloadFileCompleted;
                            wc.DownloadProgressChanged += WcDownloadOnDownloadProgressChanged;
                            // Starts the download without waiting; each result arrives in
                            // WcDownloadOnDownloadFileCompleted with the copy arguments as
                            // UserState.
                            wc.DownloadFileAsync(new Uri(addrass), localPath, arguments);

                        }
                    }
                    catch (Exception exception1)
                    {
                        Trace.WriteLine(exception1.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Keeps names whose local file, after RenameFile, is absent or zero bytes long, so
        /// completed downloads from an earlier run are not fetched again. Names resolving outside
        /// appFolderPath are dropped. An exception shows a message box and returns the names kept
        /// so far.
        /// </summary>
        private static StringCollection FilterServerFiles(StringCollection serverFileNames, string appFolderPath)
        {
            var filteredServerFileNames = new StringCollection();
            try
            {
                foreach (var fileName in serverFileNames)
                {

                    var localFileName = RenameFile(fileName);
                    var localFilePath = appFolderPath + @"/" + localFileName;
                    if (!IsPathInsideFolder(appFolderPath, localFilePath))
                    {
                        Trace.WriteLine("Skipping file outside of the library folder: " + fileName);
                        continue;
                    }
                    if (File.Exists(localFilePath))
                    {
                        var localFileInfo = new FileInfo(localFilePath);
                        if (localFileInfo.Length == 0)
                        {
                            filteredServerFileNames.Add(fileName);
                        }
                    }
                    else
                    {
                        filteredServerFileNames.Add(fileName);
                    }

                }

            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
                Trace.WriteLine(exception.Message);
            }
            return filteredServerFileNames;
        }
        /// <summary>
        /// Resolves both paths and checks that the file lies under the folder. The trailing
        /// separator on the root stops a sibling prefix from matching: root C:\lib\ rejects
        /// C:\library\x.dll, and lib/../x.dll resolves outside and is rejected. Paths that cannot
        /// be resolved give false.
        /// </summary>
        private static bool IsPathInsideFolder(string folderPath, string filePath)
        {
            try
            {
                var root = Path.GetFullPath(folderPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var fullPath = Path.GetFullPath(filePath);
                return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Scans the HTML for each occurrence of knownToken and adds the text up to the next double
        /// quote. Example: with token HREF="/TFSLib/Foo/, the fragment HREF="/TFSLib/Foo/a.dll"&gt;
        /// yields a.dll. An exception, such as a missing closing quote, is traced and keeps the
        /// names already added.
        /// </summary>
        public static void ParseFileNamesFromWebPage(StringCollection fileNames, string webPageContent)
        {
            try
            {
                int startPosition = webPageContent.IndexOf(knownToken);
                webPageContent = webPageContent.Remove(0, startPosition + knownToken.Length);
                // The loop needs startPosition > 0; IndexOf returns -1 when the token is not
                // found, which ends the loop after the last match.
                while (webPageContent.Length > 0 && startPosition > 0)
                {
                    string fileName = webPageContent.Substring(0, webPageContent.IndexOf("\""));
                    fileNames.Add(fileName);

                    startPosition = webPageContent.IndexOf(knownToken);
                    webPageContent = webPageContent.Remove(0, startPosition + knownToken.Length);
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine(exception.Message);
                
            }

        }
        /// <summary>
        /// Fetches serverUrl and appends the body to webPageString in 8192-byte chunks decoded as
        /// ASCII, so any non-ASCII byte becomes a question mark. On any failure, including HTTP
        /// error statuses that GetResponse throws as WebException, it shows an error box and
        /// returns false.
        /// </summary>
        public static bool GetHttpContent(StringBuilder webPageString, string serverUrl)
        {
            try
            {
                var responseData = new byte[8192];
                string temp = null;
                int bytes = 0;

                //Read response as Stream
                var req = (HttpWebRequest)WebRequest.Create(serverUrl);
                var res = (HttpWebResponse)req.GetResponse();
                var resStream = res.GetResponseStream();


                //Loop and keep reading until we're done (we stop when the result of stream.Read is 0)
                do
                {
                    bytes = resStream.Read(responseData, 0, responseData.Length);
                    if (bytes != 0)
                    {
                        temp = Encoding.ASCII.GetString(responseData, 0, bytes);
                        webPageString.Append(temp);
                    }
                } while (bytes > 0);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, SmartOfficeMessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }
        private static void WcDownloadOnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs downloadProgressChangedEventArgs)
        {
        }
        /// <summary>
        /// Runs once per file. Any error or cancellation aborts the whole run: it closes the
        /// progress window, reports the failure and raises the kill event. Success increments
        /// DownloadingCount; when the count reaches TotalFileCount, the copy arguments from
        /// UserState go to the copy launcher. A failed launch and a successful one each end with a
        /// message and the kill event.
        /// </summary>
        private static void WcDownloadOnDownloadFileCompleted(object sender, AsyncCompletedEventArgs args)
        {
            var arguments = (string)args.UserState;
            if (args.Error != null || args.Cancelled)
            {
                if (args.Error != null) Trace.WriteLine(args.Error.Message);
                if (!_progressbar.IsDisposed)
                {
                    _progressbar.Close();
                    _progressbar.Dispose();
                }
                MessageBox.Show("Could not download the required files.", SmartOfficeMessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                InstallerProcessKillEvent.Invoke();
                return;
            }
            DownloadingCount++;
            _progressbar.UpdateProgress("Downloaded file " + DownloadingCount + " of " + TotalFileCount);
            if (DownloadingCount == TotalFileCount)
            {
                _progressbar.UpdateProgress("Downloading complete");
                _progressbar.UpdateProgress("Copying files");
                _progressbar.SetProgressBarToMarquee();


                if (copyingProcessEvent.Invoke(arguments) != null)
                {
                    if (!_progressbar.IsDisposed)
                    {
                        _progressbar.Close();
                        _progressbar.Dispose();
                    }
                    MessageBox.Show("Could not copy the required files.", SmartOfficeMessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    InstallerProcessKillEvent.Invoke();
                    return;
                }
                _progressbar.UpdateProgress("Copying files Completed");
                var message = "Close instance(s) of " + _productName + " to take affect.";
                if (!_progressbar.IsDisposed)
                {
                    _progressbar.Close();
                    _progressbar.Dispose();
                }
                MessageBox.Show(message, SmartOfficeMessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                InstallerProcessKillEvent.Invoke();//Exit the application.
            }
        }
        #endregion
    }
}
