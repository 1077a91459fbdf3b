/*
 * Runs as a setup custom action around Word and Visual Studio files. On install it waits for Word
 * to close, finds a Visual Studio installation that has Team Explorer, and copies that
 * installation's signed assemblies into a version-named TFS folder under the target directory; it
 * then encrypts a config file's appSettings and precompiles the shipped assemblies with ngen.
 * After install it may turn off an app-insights setting, registers the install directory as a Word
 * trusted location, and trusts the main assembly's signing certificate. Uninstall waits for Word
 * again and deletes the versioned TFS folders. Nearly every step swallows its own exceptions, so a
 * failing step is skipped while the base installer calls still run.
 */
using System;
using System.IO;
using System.Linq;
using System.Configuration.Install;
using System.Configuration;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections;
using Microsoft.Win32;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Microsoft.VisualStudio.Setup.Configuration;

namespace SmartWord4TFSCustomActions
{
    /// <summary>
    /// RunInstaller(true) lets the installer tooling find and run this class as a custom action;
    /// setup parameters arrive through Context.Parameters (targetdir, allusers, EnableAppInsight,
    /// UILevel).
    /// </summary>
    [RunInstaller(true)]
    public class InstallerCustomAction : Installer
    {
        #region Constant

        /// <summary>
        /// Folder names looked up under the Visual Studio IDE directory and recreated under the
        /// chosen TFS folder in the install directory.
        /// </summary>
        private const string PrivateAssemblies = "PrivateAssemblies";

        private const string ReferenceAssemblies = "ReferenceAssemblies";

        private const string Extensions = "Extensions";

        private const string CommonExtensions = "CommonExtensions";

        /// <summary>
        /// Message of the exception DoesWordExist throws when no Word install root is found.
        /// </summary>
        private const string WordMustBeInstalled = "Microsoft Word 2007 or higher must be installed.";

        /// <summary>
        /// Registry value name used both for a trusted location's folder and for Word's InstallRoot
        /// lookup. Because this constant hides System.IO.Path inside the class, file path helpers
        /// have to be written as System.IO.Path.
        /// </summary>
        private const string Path = "Path";

        private const string ProductName = "SmartWord4DevOps 2019";

        /// <summary>
        /// A directory counts as a usable Visual Studio root only when this subfolder exists under
        /// it.
        /// </summary>
        private const string CommonIDEDir = "Common7\\IDE";

        /// <summary>
        /// Last-resort subfolder that GetVisualStudioInstallationDir checks for a Common7\IDE
        /// folder.
        /// </summary>
        private const string Preview = "Preview";

        /// <summary>
        /// Prefixes that Predicate compares, case-insensitively, against a setup package's type and
        /// id to detect Team Explorer.
        /// </summary>
        private const string TEProductId = "Microsoft.VisualStudio.Product.TeamExplorer";

        private const string TEId = "Microsoft.VisualStudio.TeamExplorer";

        /// <summary>
        /// Created in InitializeComponent and disposed in Dispose.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Paths relative to the install directory that NgenInstall precompiles; paths missing on
        /// disk are skipped. Install runs the copy step first, and that step renames every TFS
        /// folder except the selected one with a leading dash. Once that rename happens, only the
        /// kept folder's library is still at its listed path.
        /// </summary>
        private string[] assemblyStrings = {
            "TalleFen.dll", "TFS2010\\SmartOffice.TFSLibrary2010.dll",
            "TFS2012\\SmartOffice.TFSLibrary2012.dll",
            "TFS2013\\SmartOffice.TFSLibrary2013.dll",
            "TFS2015\\SmartOffice.TFSLibrary2015.dll",
            "TFS2017\\SmartOffice.TFSLibrary2017.dll",
            "TFS2019\\SmartOffice.TFSLibrary2019.dll",
            "Installer.exe",
            "License.exe",
            "TFSUtility.exe",
            "SmartOffice.Word.ServiceHost.exe",
            "SmartOffice.ProtocolHandler.exe"

        }; 

        #endregion
        
        #region Constructor

        public InstallerCustomAction()
        {
            InitializeComponent();
        }

        #endregion
        

        #region OnCommittedEventHandler

        /// <summary>
        /// Runs after the install transaction. Any exception from the custom steps is swallowed so
        /// that the base handler still runs.
        /// </summary>
        protected override void OnAfterInstall(IDictionary savedState)
        {
            try
            {
                var targetDir = Context.Parameters["targetdir"];

                // Only the literal "1" counts as enabled. A missing parameter or any other value
                // switches the setting off below.
                var addAppInsight = Context.Parameters["EnableAppInsight"] == "1";
                // Get AppInsight Settings

                string appinsightxml = targetDir + "TalleFen.dll.config";

                // The config path is built by plain concatenation, so targetdir must end with a
                // separator: C:\App\ gives C:\App\TalleFen.dll.config. When insights are enabled,
                // the file is left as shipped.
                if (!addAppInsight)
                {
                    SetAppinsight(appinsightxml, "false");
                }

                var allusers = Context.Parameters["allusers"];

                // allusers "1" means a per-machine install, which selects HKLM and the machine
                // certificate store instead of the current user's.
                RegisterCertificateAndAddTrustedLocation(allusers, targetDir);
            }
            catch
            {
            }
            finally
            {
                // Kept in finally so the base installer's after-install handling happens whether
                // or not the custom steps failed.
                base.OnAfterInstall(savedState);
            }
        }

        /// <summary>
        /// Writes a trusted location entry for each Office version that already has a Word Trusted
        /// Locations key, then adds the signer certificate of TalleFen.dll to the TrustedPublisher
        /// store. Each Office version has its own try block, so a failure for one version does not
        /// stop the others or the certificate step.
        /// </summary>
        private void RegisterCertificateAndAddTrustedLocation(string allusers, string path)
        {            
            var isAllusers = allusers == "1";

            var root = isAllusers ? Registry.LocalMachine : Registry.CurrentUser;

            // Office major versions as they appear in registry paths; for example, "16" gives
            // ...\Office\16.0\Word\Security\Trusted Locations.
            foreach (string version in new[] { "16", "15", "14", "12" })
            {
                try
                {
                    string securityFolder =
                        $"Software\\Microsoft\\Office\\{version}.0\\Word\\Security\\Trusted Locations";

                    // Opened read-only only as an existence probe, so entries are never created
                    // for Office versions without this key.
                    var securityFolderRegistryKey = root.OpenSubKey(securityFolder, false);

                    if (securityFolderRegistryKey == null)
                    {
                        continue;
                    }

                    var securityFolderPath = $@"{securityFolder}\SmartWord4DevOps";

                    // CreateSubKey opens the subkey if it already exists, so a repeated install
                    // overwrites the Path value instead of adding a second entry.
                    var vstsFolderRegistryKey = root.CreateSubKey(securityFolderPath);

                    if (vstsFolderRegistryKey == null)
                    {
                        continue;
                    }

                    vstsFolderRegistryKey.SetValue(Path, path);
                    
                    vstsFolderRegistryKey.Close();
                }
                catch
                {

                }
            }

            try
            {
                // Building the certificate from a signed file loads its Authenticode signer
                // certificate. An unsigned or missing file throws, which is caught below, and the
                // store is left untouched.
                X509Certificate2 certificate = new X509Certificate2(path + "TalleFen.dll");
                var storeLocation = isAllusers ? StoreLocation.LocalMachine : StoreLocation.CurrentUser;
                // TrustedPublisher in the machine store for per-machine installs, otherwise in the
                // current user's store.
                X509Store store = new X509Store(StoreName.TrustedPublisher, storeLocation);
                store.Open(OpenFlags.ReadWrite);
                store.Add(certificate);
                store.Close();
            }
            catch
            {
            }
        }

        #endregion

        #region Install

        /// <summary>
        /// Install Event
        /// Run Ngen and Encrypt Config
        /// </summary>
        /// <param name="stateSaver"></param>
        public override void Install(IDictionary stateSaver)
        {
            try
            {
                // If the user cancels while Word is open, this throws; the catch below then skips
                // every remaining step, but base.Install still runs in finally.
                IsWordRunning();

                var targetDir = Context.Parameters["targetdir"];

                // Must run before NgenInstall because it renames the TFS folders that are not
                // selected, which decides which TFS library paths from assemblyStrings still
                // exist.
                CopyTFSLibrariesToApplicationFolder(targetDir);

                var encryptedConfig = System.IO.Path.Combine(targetDir, "SmartOfficeEncrypted.config");

                // Encrypts the appSettings section of that file in place; if the file is absent,
                // the call returns null and nothing changes.
                EncryptConfigurationSettings(true, encryptedConfig, "appSettings");

                // A backslash is appended because NgenInstall joins directory and relative file
                // name by plain concatenation.
                InstallerCustomAction.NgenInstall(assemblyStrings, targetDir + "\\");

                // int.Parse throws when UILevel is missing or not numeric. That exception is
                // swallowed, and because this step runs last, only the browser launch is lost.
                if (int.Parse(Context.Parameters["UILevel"]) >= 3) //MSI 4.0 and Above
                {
                    Process.Start("IExplore.exe", "http://www.product-site.example/smartword4tfs-usage-scenarios/");
                }

            }
            catch
            {
            }

            finally
            {
                try
                {
                    base.Install(stateSaver);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Opens the file as a standalone exe config and overwrites the EnableAppInsights app
        /// setting. If that key is absent, the indexer yields null and the assignment throws; the
        /// exception is swallowed and the file stays unchanged.
        /// </summary>
        public void SetAppinsight(string fileName, string value)
        {
            try
            {
                

                var map = new ExeConfigurationFileMap { ExeConfigFilename = fileName };

                var configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);

                var section = configuration.AppSettings.Settings;

                section["EnableAppInsights"].Value = value;

                configuration.Save();

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs ngen install on each listed file that exists, one after another, and returns
        /// quietly when ngen.exe is not in the runtime directory. Any exception ends the remaining
        /// runs.
        /// </summary>
        public static void NgenInstall(string[] assemblyStrings, string installDir)
        {
            try
            {
                // ngen.exe is taken from the directory of the runtime hosting this action, so its
                // native images target that runtime.
                var ngenExe = System.IO.Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "ngen.exe");

                if (!File.Exists(ngenExe))
                {
                    return;
                }

                // A single Process object is reused for every file. WaitForExit makes each ngen
                // run finish before the next one starts.
                var process = new Process();

                process.StartInfo.FileName = ngenExe;

                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                foreach (var assemblyFileName in assemblyStrings)
                {
                    var filename = installDir + assemblyFileName;
                    if (File.Exists(filename))
                    {
                        // /nodependencies limits ngen to the named assembly, so its references are
                        // not compiled from here.
                        process.StartInfo.Arguments = $"install \"{filename}\" /nodependencies";
                        // The runas verb asks the shell to start ngen elevated.
                        process.StartInfo.Verb = "runas";
                        process.Start();
                        process.WaitForExit();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Encrypts or decrypts one section of a standalone config file in place and returns that
        /// section. It returns null when the file is missing or any step throws, for example when
        /// the section does not exist. Calling it again with the same flag changes nothing, because
        /// of the IsProtected checks.
        /// </summary>
        public static ConfigurationSection EncryptConfigurationSettings(bool encrypt, string fileName, string sectionName = "appSettings")
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return null;
            }

            var map = new ExeConfigurationFileMap
            {
                ExeConfigFilename = fileName
            };

            Configuration configuration = null;

            try
            {
                configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);

                var section = configuration.GetSection(sectionName);

                // A locked section is returned unchanged, without any attempt to protect or
                // unprotect it.
                if (section.ElementInformation.IsLocked || section.SectionInformation.IsLocked)
                {
                    return section;
                }

                if (encrypt && (!section.SectionInformation.IsProtected))
                {
                    // Uses the DPAPI-based provider. ForceSave marks the section as modified so
                    // that Save with Modified mode writes it back to disk.
                    section.SectionInformation.ProtectSection(
                        "DataProtectionConfigurationProvider");

                    section.SectionInformation.ForceSave = true;

                    configuration.Save(ConfigurationSaveMode.Modified);
                }

                // The reverse path: it only decrypts a section that is currently protected.
                if (!encrypt && section.SectionInformation.IsProtected)
                {
                    section.SectionInformation.UnprotectSection();

                    section.SectionInformation.ForceSave = true;

                    configuration.Save(ConfigurationSaveMode.Modified);
                }

                return section;
            }
            catch
            {
            }

            return null;
        }

        #endregion       

        #region Uninstall

        /// <summary>
        /// Waits for Word to close, removes the versioned TFS folders, and always calls the base
        /// uninstall. A cancel in the Word prompt skips the deletion.
        /// </summary>
        public override void Uninstall(IDictionary stateSaver)
        {
            try
            {
                IsWordRunning();

                var currentAppPath = Context.Parameters["targetdir"];

                
                DeleteTFSFolders(currentAppPath);
            }
            catch
            {
            }
            finally
            {
                try
                {
                    base.Uninstall(stateSaver);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Deletes the six folders TFS2010 through TFS2019 directly under the install directory,
        /// when present; other folders are left alone.
        /// </summary>
        private void DeleteTFSFolders(string currentAppPath)
        {
            string tfsFolder = "\\TFS";
            // Trailing separators are trimmed so that appending "\TFS2010" gives one separator:
            // "C:\App\" becomes "C:\App\TFS2010".
            currentAppPath = currentAppPath.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);

            DirectoryInfo appDirectory = new DirectoryInfo(currentAppPath);
            if (!appDirectory.Exists)
            {
                return;
            }

            string tfs2010 = tfsFolder + "2010";
            var tfs2010FolderPath = currentAppPath + tfs2010;
            DeleteSubFolderAndContents(tfs2010FolderPath);

            string tfs2012 = tfsFolder + "2012";
            var tfs2012FolderPath = currentAppPath + tfs2012;
            DeleteSubFolderAndContents(tfs2012FolderPath);

            string tfs2013 = tfsFolder + "2013";
            var tfs2013FolderPath = currentAppPath + tfs2013;
            DeleteSubFolderAndContents(tfs2013FolderPath);

            string tfs2015 = tfsFolder + "2015";
            var tfs2015FolderPath = currentAppPath + tfs2015;
            DeleteSubFolderAndContents(tfs2015FolderPath);

            string tfs2017 = tfsFolder + "2017";
            var tfs2017FolderPath = currentAppPath + tfs2017;
            DeleteSubFolderAndContents(tfs2017FolderPath);

            string tfs2019 = tfsFolder + "2019";
            var tfs2019FolderPath = currentAppPath + tfs2019;
            DeleteSubFolderAndContents(tfs2019FolderPath);
        }

        /// <summary>
        /// Deletes the folder recursively when it exists; a failure is only written to the event
        /// log.
        /// </summary>
        private void DeleteSubFolderAndContents(string path)
        {
            DirectoryInfo dir = new DirectoryInfo(path);

            if (!dir.Exists)
            {
                return;
            }

            try
            {
                dir.Delete(true);
            }
            catch (Exception exception)
            {
                WriteEventLog(exception.Message);
            }
        }
        #endregion

        #region Common Methods

        /// <summary>
        /// Throws WordMustBeInstalled unless one of the InstallRoot keys for Office 12.0 to 16.0,
        /// in the 32-bit or native HKLM view, has a non-empty Path value.
        /// </summary>
        public void DoesWordExist()
        {
            string[] wordPaths =
            {
                 @"SOFTWARE\Wow6432Node\Microsoft\Office\12.0\Word\InstallRoot",
                @"SOFTWARE\Microsoft\Office\12.0\Word\InstallRoot",
                @"SOFTWARE\Wow6432Node\Microsoft\Office\14.0\Word\InstallRoot",
                @"SOFTWARE\Microsoft\Office\14.0\Word\InstallRoot",
                @"SOFTWARE\Wow6432Node\Microsoft\Office\15.0\Word\InstallRoot",
                @"SOFTWARE\Microsoft\Office\15.0\Word\InstallRoot",
                @"SOFTWARE\Wow6432Node\Microsoft\Office\16.0\Word\InstallRoot",
                @"SOFTWARE\Microsoft\Office\16.0\Word\InstallRoot"
            };

            bool found = false;

            foreach (string wordPath in wordPaths)
            {
                try
                {
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(wordPath);

                    if (key == null)
                    {
                        continue;
                    }

                    // An InstallRoot key with an empty or missing Path value does not count as an
                    // installed Word.
                    if (string.IsNullOrEmpty(key.GetValue(Path, null) as string))
                    {
                        continue;
                    }

                    found = true;
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception);
                    continue;
                }
                catch
                {
                    continue;
                }

                // Reached only after found has been set, because every failing case continues; the
                // first valid root ends the search.
                break;
            }

            if (!found)
            {
                throw new Exception(WordMustBeInstalled);
            }
        }

        /// <summary>
        /// Shows a Retry/Cancel prompt until the first winword process found has exited. Cancel
        /// throws to abort the calling step. Other Word processes are not waited on.
        /// </summary>
        private void IsWordRunning()
        {
            var wordProcesses = Process.GetProcessesByName("winword");

            Process processToBeHandled = null;

            if (wordProcesses.Length != 0)
            {
                processToBeHandled = wordProcesses[0];
            }

            // HasExited is queried again on each pass, so the loop ends once the user has closed
            // that Word process and pressed Retry.
            while (processToBeHandled != null && !processToBeHandled.HasExited)
            {
                var yesNo = MessageBox.Show
                    ("Please close Word and Press Retry to continue installation", ProductName, MessageBoxButtons.RetryCancel,
                     MessageBoxIcon.None, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);

                if (yesNo == DialogResult.Cancel)
                {
                    throw new Exception($"SmartWord4TFS installation aborted");
                }
            }
        }

        /// <summary>
        /// Picks a Visual Studio installation and a matching folder name (TFS2019 down to TFS2010),
        /// renames the other TFS folders in the app directory, and copies signed DLLs from the
        /// IDE's PrivateAssemblies, ReferenceAssemblies, Extensions and CommonExtensions folders
        /// into that folder. If no installation is found, nothing is copied. Errors go to the event
        /// log.
        /// </summary>
        public void CopyTFSLibrariesToApplicationFolder(string currentAppPath)
        {
            List<ISetupInstance> vsInstances = new List<ISetupInstance>();

            string visualStudioInstallationDir = null;

            try
            {
                var tfsFolder = "TFS";

                try
                {
                    SetupConfiguration configuration = new SetupConfiguration();
                    var instancesEnum = configuration.EnumAllInstances();
                    var helper = (ISetupHelper) configuration;
                    int fetched;

                    // The setup enumerator is read one instance at a time until a call fetches
                    // none.
                    do
                    {
                        var bufferArray = new ISetupInstance[1];

                        instancesEnum.Next(1, bufferArray, out fetched);

                        if (fetched > 0)
                        {
                            List<ISetupInstance> instances =
                                bufferArray.Where(SetupInstanceNotNull).ToList();

                            vsInstances.AddRange(instances);
                        }

                      
                    } while (fetched > 0);

                    ISetupInstance selectedInstance=null;

                    // Only instances that contain a Team Explorer package, as judged by Predicate,
                    // are considered.
                    var filteredInstances = vsInstances.Where(DoesTeamExplorerPackageExist).ToList();
                    if (filteredInstances.Any())
                    {
                        var sortedInstances = filteredInstances.Where(instance => Version.Parse(instance.GetInstallationVersion()).Major == 16).ToList();
                        selectedInstance = sortedInstances.Where(instance => (instance as ISetupInstanceCatalog)?.IsPrerelease() != true).FirstOrDefault()
                                           ?? sortedInstances.Where(instance => (instance as ISetupInstanceCatalog)?.IsPrerelease() == true).FirstOrDefault();
                    }

                    if (selectedInstance != null)
                    {
                        visualStudioInstallationDir = selectedInstance.GetInstallationPath();
                    }
                    else
                    {
                        // Without a suitable 2019 setup instance, the SxS registry entry for 16.0
                        // is tried.
                        visualStudioInstallationDir = GetVisualStudioInstallationDir(VisualStudioVersion.Vs2019);
                    }

                    // Each step down the chain runs only when the one above found nothing, and the
                    // TFS suffix is added by the level that succeeded. For example, with no 2019
                    // or 2017 but a Team Explorer instance of major 14, tfsFolder becomes
                    // "TFS2015".
                    if (string.IsNullOrEmpty(visualStudioInstallationDir))
                    {
                        // For majors 15 and 14, the first matching instance is taken, without the
                        // release/prerelease preference used for 16.
                        var selectedInstancePS = filteredInstances.Where(instance => Version.Parse(instance.GetInstallationVersion()).Major == 15).FirstOrDefault();
                        if (selectedInstancePS != null)
                        {
                            visualStudioInstallationDir = selectedInstancePS.GetInstallationPath();
                        }
                        else
                        {
                            visualStudioInstallationDir = GetVisualStudioInstallationDir(VisualStudioVersion.Vs2017);
                        }

                        if (string.IsNullOrEmpty(visualStudioInstallationDir))
                        {
                            var selectedInstance14 = filteredInstances.Where(instance => Version.Parse(instance.GetInstallationVersion()).Major == 14).FirstOrDefault();
                            if (selectedInstance14 != null)
                            {
                                visualStudioInstallationDir = selectedInstance14.GetInstallationPath();
                            }
                            else
                            {
                                visualStudioInstallationDir = GetVisualStudioInstallationDir(VisualStudioVersion.Vs2015);
                            }

                            if (string.IsNullOrEmpty(visualStudioInstallationDir))
                            {
                                // Versions below 2015 are looked up only in the registry.
                                visualStudioInstallationDir = GetVisualStudioInstallationDir(VisualStudioVersion.Vs2013);

                                if (string.IsNullOrEmpty(visualStudioInstallationDir))
                                {
                                    visualStudioInstallationDir = GetVisualStudioInstallationDir(VisualStudioVersion.Vs2012);

                                    if (string.IsNullOrEmpty(visualStudioInstallationDir))
                                    {
                                        visualStudioInstallationDir = GetVisualStudioInstallationDir(VisualStudioVersion.Vs2010);

                                        if (!string.IsNullOrEmpty(visualStudioInstallationDir))
                                        {
                                            // If even 2010 is not found, tfsFolder stays "TFS" and
                                            // the empty-directory check below ends the method.
                                            tfsFolder = tfsFolder + "2010";
                                        }
                                    }
                                    else
                                    {
                                        tfsFolder = tfsFolder + "2012";
                                    }
                                }
                                else
                                {
                                    tfsFolder = tfsFolder + "2013";
                                }
                            }
                            else
                            {
                               tfsFolder = tfsFolder + "2015";
                            }
                        }
                        else
                        {
                             tfsFolder = tfsFolder + "2017";
                        }
                    }
                    else
                    {
                        tfsFolder = tfsFolder + "2019";
                    }
                }
                catch( Exception ex)
                {
                  // When the setup configuration query throws, for example because it is
                  // unavailable, control continues with the registry-only chain below.
                  Console.WriteLine(ex);   
                }

                // Registry-only chain from 2015 down. It appends a suffix only when the directory
                // is still empty, so tfsFolder never gets two suffixes.
                if (string.IsNullOrEmpty(visualStudioInstallationDir))
                {
                    visualStudioInstallationDir = GetVisualStudioInstallationDir(VisualStudioVersion.Vs2015);

                    if (string.IsNullOrEmpty(visualStudioInstallationDir))
                    {
                        visualStudioInstallationDir = GetVisualStudioInstallationDir(VisualStudioVersion.Vs2013);

                        if (string.IsNullOrEmpty(visualStudioInstallationDir))
                        {
                            visualStudioInstallationDir = GetVisualStudioInstallationDir(VisualStudioVersion.Vs2012);

                            if (string.IsNullOrEmpty(visualStudioInstallationDir))
                            {
                                visualStudioInstallationDir = GetVisualStudioInstallationDir(VisualStudioVersion.Vs2010);

                                if (!string.IsNullOrEmpty(visualStudioInstallationDir))
                                {
                                    tfsFolder = tfsFolder + "2010";
                                }
                            }
                            else
                            {
                                tfsFolder = tfsFolder + "2012";
                            }
                        }
                        else
                        {
                            tfsFolder = tfsFolder + "2013";
                        }
                    }
                    else
                    {
                         tfsFolder = tfsFolder + "2015";
                    }
                }
                
                if (string.IsNullOrEmpty(visualStudioInstallationDir))
                {
                    return;
                }

                // The IDE subfolder is used when present, so the four source folders below are
                // resolved relative to Common7\IDE; otherwise they are resolved relative to the
                // root itself.
                string common7IdeDirectory = System.IO.Path.Combine(visualStudioInstallationDir, CommonIDEDir);

                if (Directory.Exists(common7IdeDirectory))
                {
                    visualStudioInstallationDir = common7IdeDirectory;
                }

                if (string.IsNullOrEmpty(visualStudioInstallationDir))
                {
                    return;
                }

                //Copy And Rename Folders
                var foldersToBeRenamed = Directory.EnumerateDirectories(currentAppPath)
                                                            .Select(d => new DirectoryInfo(d))
                                                            .Where(dir => dir.Name.StartsWith("tfs", StringComparison.InvariantCultureIgnoreCase) && !dir.Name.Equals(tfsFolder, StringComparison.InvariantCultureIgnoreCase)).ToList();

                // Every subfolder of the app directory whose name starts with "tfs" (in any case),
                // other than the chosen folder, gets a leading dash. With TFS2017 chosen, TFS2019
                // becomes "-TFS2019" and TFS2017 keeps its name.
                foldersToBeRenamed.ForEach(folder =>
                                           {
                                               folder.RenameTo("-" + folder.Name);
                                           });

                // The destination layout is <app>\<tfsFolder>\PrivateAssemblies,
                // ReferenceAssemblies and Extensions.
                var tfsPrivateAssembliesDestination = System.IO.Path.Combine(currentAppPath, tfsFolder, PrivateAssemblies);

                DirectoryInfo visualStudioPrivateAssemblies = new DirectoryInfo(System.IO.Path.Combine(visualStudioInstallationDir, PrivateAssemblies));

                DirectoryInfo applicationPrivateAssemblies = new DirectoryInfo(tfsPrivateAssembliesDestination);

                DirectoryInfo visualStudioReferenceAssemblies = new DirectoryInfo(System.IO.Path.Combine(visualStudioInstallationDir, ReferenceAssemblies));

                DirectoryInfo applicationReferenceAssemblies = new DirectoryInfo(System.IO.Path.Combine(currentAppPath, tfsFolder, ReferenceAssemblies));

                DirectoryInfo visualStudioExtensionsAssemblies = new DirectoryInfo(System.IO.Path.Combine(visualStudioInstallationDir, Extensions));

                DirectoryInfo applicationExtensionsAssemblies = new DirectoryInfo(System.IO.Path.Combine(currentAppPath, tfsFolder, Extensions));

                DirectoryInfo visualStudioCommonExtensionsAssemblies = new DirectoryInfo(System.IO.Path.Combine(visualStudioInstallationDir, CommonExtensions));

                // Existing destination files are never overwritten, so on a name clash the copy
                // from Extensions, made first, wins over CommonExtensions, which shares its
                // destination. The two extension copies take only files whose names begin with
                // "Microsoft." or "System.".
                CopyFolderToDestination(visualStudioPrivateAssemblies, applicationPrivateAssemblies, null, true);
                // Copying reference assemblies to TFS folder
                CopyFolderToDestination(visualStudioReferenceAssemblies, applicationReferenceAssemblies, null, true);
                CopyFolderToDestination(visualStudioExtensionsAssemblies, applicationExtensionsAssemblies, new string[] { "Microsoft.", "System." }, true);
                CopyFolderToDestination(visualStudioCommonExtensionsAssemblies, applicationExtensionsAssemblies, new string[] { "Microsoft.", "System." }, true);
            }
            catch(Exception exception)
            {
                WriteEventLog(exception.Message);
            }

        }

        /// <summary>
        /// Filter for the enumeration buffer. Calling the two getters makes an instance that throws
        /// on them raise inside the enumeration's try block, which sends control to the registry
        /// fallback.
        /// </summary>
        private bool SetupInstanceNotNull(ISetupInstance setupInstance)
        {
            if (setupInstance != null)
            {
                setupInstance.GetInstallationPath();
                setupInstance.GetInstallationVersion();
            }
            return setupInstance != null;
        }

        /// <summary>
        /// True when any package of the instance passes Predicate. The direct cast throws for an
        /// instance that does not implement ISetupInstance2, so the null check covers only a null
        /// instance.
        /// </summary>
        private bool DoesTeamExplorerPackageExist(ISetupInstance setupInstance)
        {
            var asSetupInstance2 = (ISetupInstance2)setupInstance;
            return (asSetupInstance2 != null && asSetupInstance2.GetPackages().Where(Predicate).Any());
        }

        private bool Predicate(ISetupPackageReference setupPackageReference)
        {
            if (setupPackageReference == null)
            {
                return false;
            }

            // This GetType is the setup package interface's method returning the package type
            // string, not object.GetType, which is why StartsWith works on it.
            var type = setupPackageReference.GetType();
            var uniqueId = setupPackageReference.GetUniqueId();
            var branch = setupPackageReference.GetBranch();
            var chip = setupPackageReference.GetChip();
            var id = setupPackageReference.GetId();
            var version = setupPackageReference.GetVersion();

            // A package matches when either its type or its id starts with either Team Explorer
            // prefix.
            bool valueOverflow = type.StartsWith(TEId, StringComparison.InvariantCultureIgnoreCase);
            bool valueOrigin = id.StartsWith(TEId, StringComparison.InvariantCultureIgnoreCase);
            bool valueOverflowVS2019 = type.StartsWith(TEProductId, StringComparison.InvariantCultureIgnoreCase);
            bool valueOriginVS2019 = id.StartsWith(TEProductId, StringComparison.InvariantCultureIgnoreCase);
            return valueOverflow || valueOrigin || valueOverflowVS2019 || valueOriginVS2019;
        }

        /// <summary>
        /// Returns false for a missing folder and true only when the folder itself holds no files;
        /// subfolders and their contents are not counted.
        /// </summary>
        public static bool CheckFolderEmpty(string path)
        {
            DirectoryInfo td = new DirectoryInfo(path);

            if (!td.Exists)
            {
                return false;
            }

            return td.GetFiles().Length == 0 ? true : false;

        }

        /// <summary>
        /// Writes an Information entry under a source named after the product, creating that source
        /// in a log of the same name when it does not exist yet. Every failure, such as lacking
        /// rights to create the source, is swallowed.
        /// </summary>
        private void WriteEventLog(string message)
        {
            try
            {
                if (!EventLog.SourceExists(ProductName))
                {
                    EventLog.CreateEventSource(ProductName, ProductName);
                }

                EventLog.WriteEntry(ProductName, message, EventLogEntryType.Information);
            }
            catch 
            {

            }
        }

        /// <summary>
        /// Copies signed .dll files from source into destination, skipping names that already exist
        /// there. With searchInSubFolder, it also walks every subfolder. When filter is given, only
        /// names starting with one of its prefixes are copied.
        /// </summary>
        private void CopyFolderToDestination(DirectoryInfo source, DirectoryInfo destination, string[] filter = null, bool searchInSubFolder = false)
        {
            try
            {
                // An existing destination without subfolder search means nothing is copied at all.
                if (destination.Exists && !searchInSubFolder)
                {
                    return;
                }

                if (!destination.Exists)
                {
                    destination.Create();
                }

                foreach (FileInfo file in source.GetFiles())
                {
                    var fileDestination = destination.FullName + "\\" + file.Name;                   


                    // Skipping existing files keeps the first copy made and makes a repeated
                    // install cheap.
                    if (File.Exists(fileDestination))
                    {
                        // continue to next file as file already exists.
                        continue;
                    }

                    if (file.Extension.ToLower() != ".dll")
                    {
                        continue;
                    }

                    if (!VerifyFileSignature(file.FullName))
                    {
                        // Dll files with an invalid signature are not copied.
                        WriteEventLog("Invalid File Signature:" + file.FullName);

                        continue;
                    }

                    if (filter != null)
                    {
                        // StartsWith here is case-sensitive. For example,
                        // "Microsoft.TeamFoundation.Client.dll" matches the prefix "Microsoft.",
                        // but "microsoft.foo.dll" and "Newtonsoft.Json.dll" do not.
                        var doesSourceFileMatchesWithFilter = filter.Any(fn => !string.IsNullOrEmpty(fn) && file.Name.StartsWith(fn));

                        // Every filtered file is logged with its match result, whether it is
                        // copied or not.
                        WriteEventLog("File Filtered:" + file.FullName + " : " + doesSourceFileMatchesWithFilter.ToString());

                        if (doesSourceFileMatchesWithFilter)
                        {
                            try
                            {
                                WriteEventLog("File Copy:" + file.FullName + " to " + fileDestination);
                                file.CopyTo(fileDestination);

                            }
                            catch (Exception exception)
                            {
                                WriteEventLog(exception.Message);
                            }                                                        
                        }
                    }
                    else
                    {
                        try
                        {
                            WriteEventLog("File Copy:"+file.FullName + " to " + fileDestination);
                            file.CopyTo(fileDestination);
                           
                        }
                        catch (Exception exception)
                        {
                            WriteEventLog(exception.Message);
                        }
                    }
                }

                if (searchInSubFolder)
                {
                    // Each subfolder is copied into the same destination, so the tree is
                    // flattened: source\a\x.dll ends up as destination\x.dll. Where names repeat,
                    // the file copied first keeps its place.
                    foreach (var subFolderSource in source.GetDirectories())
                    {
                        // Recursion will ensure that each directory and its sub folder is traversed while copying.
                        CopyFolderToDestination(subFolderSource, destination, filter, true);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteEventLog(ex.Message);
                return;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns true when the signer certificate's chain verifies or SignLib.IsTrusted accepts
        /// the file. Unsigned files and any exception give false.
        /// </summary>
        private bool VerifyFileSignature(string filePath)
        {
            try
            {
                var signature = X509Certificate.CreateFromSignedFile(filePath);

                var signature2 = new X509Certificate2(signature);

                var verifyResult = signature2.Verify();

                if (!verifyResult)
                {
                    // Fall back to the trusted signer check when the certificate chain fails to verify
                        verifyResult = SignLib.IsTrusted(filePath);
                }

                return verifyResult;
              
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Reads the install root for the given version from the SxS VS7 registry key. It returns
        /// that root when it has Common7\IDE, otherwise the first directory found by the sibling
        /// search, otherwise its Preview subfolder when that has one. In every other case,
        /// including all exceptions, it returns an empty string.
        /// </summary>
        internal string GetVisualStudioInstallationDir( VisualStudioVersion version)
        {
            try
            {
                var versionNumber = GetVersionNumber(version);

                // On a 64-bit OS, the 32-bit registry view is read:
                // SOFTWARE\Wow6432Node\Microsoft\VisualStudio\SxS\VS7.
                var keyPath = "SOFTWARE\\" + (System.Environment.Is64BitOperatingSystem ? "Wow6432Node\\" : "") +
                              "Microsoft\\VisualStudio\\SxS\\VS7";

                var visualStudioInstallationDir = string.Empty;

                using (RegistryKey vsKey = Registry.LocalMachine.OpenSubKey(keyPath))
                {
                    if(vsKey != null)
                    {
                        // The value name is the version number, for example "16.0" for Vs2019.
                        visualStudioInstallationDir = vsKey.GetValue(versionNumber) as string;

                    }
                   
                }

                if (string.IsNullOrEmpty(visualStudioInstallationDir))
                {
                    return string.Empty;
                }

                if(Directory.Exists(System.IO.Path.Combine(visualStudioInstallationDir, CommonIDEDir)))
                {
                    return visualStudioInstallationDir;
                }

                // Looks for the first subdirectory of the path's parent that has Common7\IDE.
                var preview = Directory.GetParent(visualStudioInstallationDir).EnumerateDirectories().Where(dir => Directory.Exists(System.IO.Path.Combine(dir.FullName, CommonIDEDir))).FirstOrDefault();

                if (!string.IsNullOrEmpty(preview?.FullName))
                {
                    visualStudioInstallationDir = preview.FullName;
                    return visualStudioInstallationDir;
                }

                if (Directory.Exists(System.IO.Path.Combine(visualStudioInstallationDir, Preview, CommonIDEDir)))
                {
                    return System.IO.Path.Combine(visualStudioInstallationDir, Preview);
                }

                return string.Empty;
            }
            catch(Exception )
            {
            }
            catch
            {

            }

            return String.Empty;
        }

        /// <summary>
        /// Turns an enum value into the registry version string: Vs2019 = 160 gives 160 / 10 = 16,
        /// formatted "16.0". Integer division gives Vs2003 = 71 the string "7.0".
        /// </summary>
        private static string GetVersionNumber(VisualStudioVersion version)
        {
            // Other has no registry entry; the exception is swallowed by
            // GetVisualStudioInstallationDir, which returns an empty string.
            if(version == VisualStudioVersion.Other)
            {
                throw new Exception("Not supported version");
            }
            return ((int)version / 10).ToString("0.0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Values are the major and minor version times ten, which is why GetVersionNumber divides
        /// by ten.
        /// </summary>
        public enum VisualStudioVersion
        {
            Vs2019 = 160,
            Vs2017 = 150,
            Vs2015 = 140,
            Vs2013 = 120,
            Vs2012 = 110,
            Vs2010 = 100,
            Vs2008 = 90,
            Vs2005 = 80,
            Vs2003 = 71,
            Vs2002 = 70,
            Other = 0
        }
        #endregion

        /// <summary>
        /// Disposes the components container when disposing managed state, then lets the base class
        /// clean up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
