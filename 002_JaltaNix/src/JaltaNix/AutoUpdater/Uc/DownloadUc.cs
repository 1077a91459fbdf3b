/*
 * A user control that downloads an update's installer files and then installs them. A Download
 * click picks the first installer location from the ProjectData, queues its setup and msi URLs
 * (64-bit or 32-bit by PROCESSOR_ARCHITECTURE), and starts asynchronous WebClient downloads into a
 * new random folder under the temp path. Each completion handler adds to DownloadedCount; once it
 * equals DownloadingCount, the Install button appears and a DownloadInfo is passed to
 * GetDownloadedInfo subscribers. Install runs on a worker thread: it finds an installed product by
 * name through WMI, waits for its host application to close, uninstalls it with msiexec, then
 * starts the downloaded msi and raises Close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Security.AccessControl;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using JaltaNix.AutoUpdater.AutoUpdateService;

namespace JaltaNix.AutoUpdater.Uc
{
    using Form = JaltaNix.AutoUpdater.Form.DownloadInfo;

    public partial class DownloadUc : UserControl
    {
        /// <summary>
        /// Set only by the constructor; read for installer URLs on download, for the version on
        /// completion and for the release-note link.
        /// </summary>
        private ProjectData _productData;

        /// <summary>
        /// The host subscribes to these; each On method copies the delegate to a local before the
        /// null check, so an unsubscribe on another thread between check and call cannot make the
        /// call hit null.
        /// </summary>
        public event CancelEventHandler Cancel;
        public event CloseEventHandler Close;
        public event ExitEventHandler Exit;
        public event AutoUpdateInfo GetDownloadedInfo;
        /// <summary>
        /// Folder name under the roaming application data folder that holds tempFolder.xml.
        /// </summary>
        const string JaltaNix4Tfs = "JaltaNix4TFS";
        protected virtual void OnCancel()
        {
            var eh = Cancel;
            if (eh != null)
                eh(); // call the event
        }

        protected virtual void OnClose()
        {
            var eh = Close;
            if (eh != null)
                eh(); // call the event
        }

        protected virtual void OnExit()
        {
            var eh = Exit;
            if (eh != null)
                eh(); // call the event
        }
        /// <summary>
        /// Returns the subscriber's DownloadInfo, or null when nobody subscribed; with several
        /// subscribers the multicast call returns the last one's value. The completion handler
        /// ignores the result.
        /// </summary>
        protected virtual Form OnGetDownloadedInfo(Form info)
        {
            AutoUpdateInfo autoUpdateInfo = GetDownloadedInfo;
            if (autoUpdateInfo != null)
                return autoUpdateInfo(info); // call the event

            return null;
        }


        public delegate void CancelEventHandler(); // declare a delegate
        public delegate void CloseEventHandler();
        public delegate void ExitEventHandler();
        /// <summary>
        /// Form here is the alias for DownloadInfo declared at the top, not a Windows Forms form.
        /// </summary>
        public delegate Form AutoUpdateInfo(Form info);
        public IButtonControl CancelButton
        {
            get { return btnCancel; }
        }

        public IButtonControl InstallButton
        {
            // Returns btnDownload, the button that starts the download.
            get { return btnDownload; }
        }
        public ProjectData ProductData
        {
            get { return _productData; }
        }

        public bool Is64BitOs
        {
            get
            {
                // For example "AMD64" ends in "64" and gives true, "x86" gives false, and an unset
                // variable gives false.
                string envar = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
                return !String.IsNullOrEmpty(envar) && envar.EndsWith("64");
            }
        }
        /// <summary>
        /// Set by btnDownload_Click to the number of queued URLs, which is two when an installer
        /// location exists.
        /// </summary>
        public int DownloadingCount { get; set; }

        public bool IsDownloadingCompleted
        {
            get
            {
                // Both counts start at 0, so this is true before any download. With two files
                // queued it is false after the first completion (1 vs 2) and true after the
                // second.
                if (DownloadingCount == DownloadedCount)
                    return true;
                return false;
            }
        }

        public int DownloadedCount { get; set; }
        public string DownloadTempFolder { get; set; }
        public List<Uri> FileList { get; set; }

        private string ProductName = "";
        private string ProductTitle = "";
        private string code = string.Empty;
        public string LogoPath { get; set; }
        /// <summary>
        /// The arguments are stored before InitializeComponent, but the logo is assigned after it
        /// because picBox only exists once the designer code has run; a null or empty path replaces
        /// the designer image with none.
        /// </summary>
        public DownloadUc(ProjectData productData, string logoPath,string productName,string productTitle)
        {
            ProductName = productName;
            ProductTitle = productTitle;
            _productData = productData;
            LogoPath = logoPath;
            InitializeComponent();
            picBox.Image = !String.IsNullOrEmpty(LogoPath) ? Image.FromFile(LogoPath) : null;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            OnCancel();
        }

        /// <summary>
        /// Starts the downloads only; completion, counting and the switch to the Install button
        /// happen later in webClient_DownloadFileCompleted.
        /// </summary>
        private void btnDownload_Click(object sender, EventArgs e)
        {
            try
            {
                if (ProductData == null)
                    return;

                // A fresh random folder per click, so files from an earlier attempt are never
                // reused.
                string tempFolder = GetTempFolder();
                Directory.CreateDirectory(tempFolder);
                List<Uri> fileLst = new List<Uri>();

                ProjectDataInstallerLocation[] installerLocationField = ProductData.installerLocationField;
                DownloadTempFolder = tempFolder;

                // Only the first entry of installerLocationField is used, and the setup URL is
                // queued before the msi URL.
                if (Is64BitOs)
                {
                    if (installerLocationField != null)
                    {
                        ProjectDataInstallerLocation bitLocation64 =
                            installerLocationField.FirstOrDefault();
                        if (bitLocation64 != null)
                        {
                            fileLst.Add(new Uri(bitLocation64.setup64BitLocationField));
                            fileLst.Add(new Uri(bitLocation64.msi64BitLocationField));
                            DownloadingCount = fileLst.Count;
                            FileList = fileLst;
                        }
                    }
                }

                else
                {
                    if (installerLocationField != null)
                    {
                        ProjectDataInstallerLocation bitLocation32 =
                            installerLocationField.FirstOrDefault();
                        if (bitLocation32 != null)
                        {
                            fileLst.Add(new Uri(bitLocation32.setup32BitLocationField));
                            fileLst.Add(new Uri(bitLocation32.msi32BitLocationField));
                            DownloadingCount = fileLst.Count;
                            FileList = fileLst;
                        }
                    }
                }
                lblTop.Text = "Download in progress";
                btnDownload.Enabled = false;
                // Every download starts at once with its own WebClient, and all of them update the
                // same progress bar and label, so their percentages interleave.
                foreach (Uri file in fileLst)
                {
                    DownloadingProcess(file, tempFolder);
                }

            }
            catch
            {
                // Any failure, such as a URL string that new Uri rejects, is replaced by an
                // exception with a fixed message.
                throw new Exception("error occur while downloading files");
            }
        }

        private void DownloadingProcess(Uri uri, string tempFolder)
        {
            try
            {
                progressBar1.Value = 0;
                lblPercentage.Text = "0%";

                string fileName = Path.GetFileName(uri.OriginalString);
                string extension = Path.GetExtension(uri.OriginalString);
                string localDownloadPath = Path.ChangeExtension(Path.Combine(tempFolder, fileName), extension);
                WebClient webClient = new WebClient();
                webClient.DownloadFileCompleted += webClient_DownloadFileCompleted;
                webClient.DownloadProgressChanged += webClient_DownloadProgressChanged;
                progressBar1.Visible = true;
                lblPercentage.Visible = true;
                // Returns at once; when started from the UI thread, WebClient raises its progress
                // and completion events back on that thread, so the handlers may touch controls
                // directly.
                webClient.DownloadFileAsync(uri, localDownloadPath);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// ProgressPercentage runs 0 to 100, which matches the progress bar's default range.
        /// </summary>
        private void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            progressBar1.Value = e.ProgressPercentage;
            lblPercentage.Text = e.ProgressPercentage + "%";
        }

        /// <summary>
        /// Runs once per file, so DownloadedCount reaches DownloadingCount only after the last of
        /// them.
        /// </summary>
        private void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                // Any download error shows a message and then ends the whole process with exit
                // code 0, so the count below is not reached.
                if (e.Error != null)
                {
                    MessageBox.Show(@"Network error, cannot download. Check connections, and try again.", "Network error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Environment.Exit(0);
                }
                DownloadedCount += 1;
                if (IsDownloadingCompleted)
                {
                    // The inner assignment shows the Install button and yields true, which is
                    // negated to disable Download.
                    btnDownload.Enabled = !(btnInstall.Visible = true);
                    lblPercentage.Visible = false;
                    lblTop.Text = @"Download Complete";

                    // Carries the completed count, the temp folder, the URL list and the product
                    // version to the host.
                    Form info = new Form(DownloadedCount, DownloadTempFolder, FileList, ProductData.productVersionField);
                    OnGetDownloadedInfo(info);
                }
            }
            catch (Exception ex)
            {
                // Exceptions here, including those thrown by GetDownloadedInfo subscribers, go
                // only to the console.
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Draws random names under the temp path until one matches neither a file nor a directory;
        /// the single | evaluates both checks every time.
        /// </summary>
        private string GetTempFolder()
        {
            string tempFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            while (Directory.Exists(tempFolder) | File.Exists(tempFolder))
                tempFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            return tempFolder;
        }

        /// <summary>
        /// Hands the release-note location to the shell to open; any exception, including a missing
        /// location handler, is swallowed.
        /// </summary>
        private void lblDetails_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                if (_productData != null && !String.IsNullOrEmpty(_productData.releaseNoteLocationField))
                    Process.Start(_productData.releaseNoteLocationField);

            }
            catch
            {
            }
        }

        private void btnInstall_Click(object sender, EventArgs e)
        {
            // A separate thread because Install blocks on the WMI query, the message loop for a
            // running host application and msiexec; its UI updates go back through Invoke.
            Thread th = new Thread(Install);
            th.Start();
        }
        private void Install()
        {
            try
            {
                if (String.IsNullOrEmpty(DownloadTempFolder))
                    return;

                List<string> lst = Directory.GetFiles(DownloadTempFolder).ToList();
                if (lst.Count > 0)
                {
                    // Picks the first file whose name ends in "msi" in any case; the downloaded
                    // setup file is skipped by this test.
                    string msiInstallerMsi32 = lst.Find(file => file.ToLower().EndsWith("msi"));
                    string msiName = ProductName;
                    // When the uninstall step fails or the user cancels, the control returns to
                    // the downloaded state so Install can be pressed again.
                    if (!UninstallationProcess(msiName))
                    {
                        Invoke((MethodInvoker)(() => SetAlreadyDownloadState(DownloadTempFolder)));
                        return;
                    }

                    // Produces, for example, /i "C:\Temp\abc\setup.msi" /norestart.
                    string arguments = string.Format("{0} \"{1}\" {2}", "/i", msiInstallerMsi32, "/norestart");
                    if (!String.IsNullOrEmpty(msiInstallerMsi32))
                    {
                        Process p = new Process

                        {
                            StartInfo = { FileName = "msiexec", Arguments = arguments },

                            EnableRaisingEvents = true
                        };
                        // EnableRaisingEvents is what makes Exited fire; when the installer ends,
                        // p_Exited terminates this process.
                        p.Exited += p_Exited;
                        p.Start();
                        // Close is raised right after the installer starts, without waiting for
                        // it.
                        OnClose();
                    }
                }
            }
            catch
            {
                Invoke((MethodInvoker)(() => SetAlreadyDownloadState(DownloadTempFolder)));
            }
        }

        void p_Exited(object sender, EventArgs e)
        {
            Environment.Exit(0);
        }

        /// <summary>
        /// The name is compared with the lower-cased process name, so it must be lower case and
        /// without ".exe". The company name check runs only for processes whose name already
        /// matched, because &amp;&amp; short-circuits.
        /// </summary>
        public bool IsProcessOpen(string name)
        {
            //here we're going to get a list of all running processes on
            //the computer
            
            foreach (Process clsProcess in Process.GetProcesses())
            {
                //now we're going to see if any of the running processes
                //match the currently running processes. Be sure to not
                //add the .exe to the name you provide, Have to use msFileVersionInfo Class to extract the information related to Application

                if (clsProcess.ProcessName.ToLower()==name && clsProcess.MainModule.FileVersionInfo.CompanyName=="Microsoft Corporation")
                {
                    return true;
                }
                //if the process is found to be running then we
                //return a true
            }
            //otherwise we return a false
            return false;
        }
        /// <summary>
        /// Check If appllication is running then return false else true
        /// </summary>
        public bool IsApplicationRunning(string appname)
        {
            // Maps one of four known product names, compared in lower case, to the process name
            // and captions of its host application; any other name leaves processName empty and
            // returns true at once.
            string processName = string.Empty;
            string caption = string.Empty;
            string productTitle = string.Empty;
            switch (appname.ToLower())
            {
                case "smartword4devops":
                    processName = "winword";
                    caption = "Microsoft Word";
                    productTitle = "SmartWord4DevOps";
                    break;
                case "smartoutlook4tfs":
                    processName = "outlook";
                    caption = "Microsoft Outlook";
                    productTitle = "SmartOutlook4TFS";
                    break;
                case "smartvisio4tfs":
                    processName = "visio";
                    caption = "Microsoft Visio";
                    productTitle = "SmartVisio4TFS";
                    break;
                case "smartexcel4tfs":
                    processName = "excel";
                    caption = "Microsoft Excel";
                    productTitle = "SmartExcel4TFS";
                    break;
            }
            if (string.IsNullOrEmpty(processName)) return true;

            // Each Retry checks the processes again; Cancel returns false. DefaultDesktopOnly lets
            // the box show from this worker thread without an owner window.
            while (IsProcessOpen(processName))
            {
                if (MessageBox.Show(caption + " is running.\n\nPlease close " + caption + " to progress.", productTitle, MessageBoxButtons.RetryCancel, MessageBoxIcon.Information, MessageBoxDefaultButton.Button2, MessageBoxOptions.DefaultDesktopOnly) == DialogResult.Cancel)
                {
                    return false;
                }
            }


            return true;
        }

        private bool UninstallationProcess(string msiName)
        {
            // Runs on the worker thread. Returns true when no installed product matches or after
            // msiexec has exited, and false when the user cancels or any exception occurs.
            try
            {
                Invoke((MethodInvoker)delegate
                {
                    btnInstall.Enabled = false;
                    lblPercentage.Visible = true;
                    lblPercentage.Text = @"Uninstallation in progress";
                });
                // An empty code means the product is not installed, so there is nothing to remove
                // and installation may go on.
                code = GetProductCode(msiName);
                if (string.IsNullOrEmpty(code))
                {
                    return true;
                }
                if (!IsApplicationRunning(ProductTitle))
                    return false;

                // The product code from WMI goes to msiexec /uninstall with /quiet /norestart; the
                // runas verb below asks for elevation.
                string uninstallationProcess = string.Format("{0} {1} {2}", "/uninstall", code, "/quiet /norestart");

                ProcessStartInfo processStartInfo = new ProcessStartInfo("msiexec", uninstallationProcess) { Verb = "runas" };
                Process process1 = new Process { StartInfo = processStartInfo, SynchronizingObject = Parent };
                process1.Start();
                Invoke((MethodInvoker)delegate
                {
                    progressBar1.Style = ProgressBarStyle.Marquee;
                    progressBar1.Refresh();
                });

                // Blocks the worker thread until msiexec ends; HasExited is then true, so the
                // success branch follows.
                process1.WaitForExit();
                if (process1.HasExited)
                {
                    Invoke((MethodInvoker)delegate
                    {
                        lblPercentage.Visible = false;
                        pnlUninstallation.Visible = true;
                    });
                    return true;
                }

            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Replaces the text of the first tempPath element in tempFolder.xml, only when the folder
        /// has files and that file exists.
        /// </summary>
        private void SetTempLocationInXml(string tempPath)
        {
            string dirPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), JaltaNix4Tfs);
            if (Directory.Exists(dirPath))
            {
                string filePath = Path.Combine(dirPath, "tempFolder.xml");
                if (Directory.GetFiles(dirPath).Count() > 0 && File.Exists(filePath))
                {
                    XmlDocument document = new XmlDocument();
                    document.Load(filePath);
                    XmlNode node =
                        document.GetElementsByTagName("tempPath").Cast<XmlNode>().ToList().FirstOrDefault();
                    if (node != null)
                    {
                        node.InnerText = tempPath;
                        document.Save(filePath);
                    }
                }
            }
        }

        private string GetProductCode(string msiName)
        {
            // Win32_Product lists MSI-installed products; the first whose Name equals msiName
            // ignoring case supplies its IdentifyingNumber, the product code msiexec /uninstall
            // takes. No match returns an empty string.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Product");
            string productCode = string.Empty;
            ManagementObject m = searcher.Get().Cast<ManagementObject>().ToList().Find(wmi => wmi != null && wmi.GetPropertyValue("Name") != null && wmi.GetPropertyValue("Name").ToString().ToLower() == msiName.ToLower());
            if (m != null)
            {
                PropertyData property = m.Properties["IdentifyingNumber"];
                if (!String.IsNullOrEmpty(property.Value.ToString()))
                    productCode = property.Value.ToString();
            }
            return productCode;
        }
        /// <summary>
        /// Puts the control into its after-download state and sets the folder Install will read.
        /// </summary>
        public void SetAlreadyDownloadState(string tempFolder)
        {
            btnInstall.Enabled = true;
            btnInstall.Visible = true;
            btnDownload.Enabled = false;
            progressBar1.Visible = false;
            lblPercentage.Visible = false;
            lblTop.Text = @"Download Complete";
            DownloadTempFolder = tempFolder;
        }
        /// <summary>
        /// Creates the JaltaNix4TFS folder in roaming application data, reapplies the access rules
        /// read from it, and writes tempFolder.xml as folder/tempPath/version, overwriting any
        /// earlier file.
        /// </summary>
        private void CreateDownloadedFileXml(string tempPath, string version)
        {
            var directoryInfo = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), JaltaNix4Tfs));
            var directorySecurity = new DirectorySecurity(directoryInfo.FullName, AccessControlSections.All);
            directoryInfo.SetAccessControl(directorySecurity);
            string fileName = Path.Combine(directoryInfo.FullName, "tempFolder.xml");

            XDocument document = new XDocument(new XElement("folder", new XElement("tempPath", tempPath), new XElement("version", version)));
            document.Save(fileName);
        }
    }
}
