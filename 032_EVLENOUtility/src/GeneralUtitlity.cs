/*
 * Static helpers for a Windows Forms program: highlighting tree nodes that match search text,
 * theming tree and tab controls, starting and stopping helper processes, tuning log4net levels,
 * and finding, showing or downloading a help file. The update path runs from ShowHelp to
 * DownloadHelpFile, which writes arguments with CreateArgumentDataXml and hands them to
 * InvokeAutoUpdate. That method reads the product title back through GetProductTitle to name temp
 * copies of the installer and updater. Shared static state links the calls: _isShow decides
 * whether exit and output handlers show message boxes, DataImportProcess collects started import
 * processes until StopDataImportProcess, and DataXmlGeneratorProcess holds one generator until its
 * Exited handler clears it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;
using log4net;
using log4net.Appender;
using Timer = System.Timers.Timer;

namespace EVLENO.Utility
{
    using System.Linq;
    using System.Security.Permissions;
    using System.Threading;
    using System.Threading.Tasks;

    public static class GeneralUtitlity
    {
        /// <summary>
        /// Both executables are looked up in the application base directory. Their temp copies get
        /// the product title as a prefix, so the title "Demo" yields "Demoinstaller.exe" and
        /// "Demoupdater.exe".
        /// </summary>
        private const string InstallerExe = "installer.exe";
        private const string UpdaterExe = "updater.exe";
        /// <summary>
        /// Every InvokeAutoUpdate call writes this from isShowDialog, and the Exited and output
        /// handlers read it later. With two updates in flight, the first process's handlers
        /// therefore see the second call's value.
        /// </summary>
        private static bool _isShow;
        public delegate void CheckForUpdateCompleted(bool result);
        /// <summary>
        /// Raised through OnProcessExited by the update handlers. Every raise in this class passes
        /// true, so subscribers learn that a result was reported rather than which one.
        /// </summary>
        public static event CheckForUpdateCompleted ProcessExited;

        /// <summary>
        /// Non-null while a generator is recorded. InvokeDataXmlGeneratorPorcess uses this to start
        /// at most one, and the Exited handler or a failed start sets it back to null.
        /// </summary>
        public static Process DataXmlGeneratorProcess { get; private set; }

        private static void OnProcessExited(bool result)
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot cause a NullReferenceException.
            var handler = ProcessExited;
            if (handler != null) handler(result);
        }

        /// <summary>
        /// Searches every top-level node and its descendants for the trimmed text and returns the
        /// matched nodes in visiting order. The first node that matches the whole phrase becomes
        /// the selected, focused and visible node. Nodes that match only one word are returned and
        /// colored but never selected. Colors are only set by these methods, never restored. A null
        /// text throws at Trim.
        /// </summary>
        public static List<TreeNode> Filter(this string text, TreeView treeView)
        {
            // Passed by ref through the recursion so the first whole-phrase match anywhere in the
            // tree is kept. Later matches see it as non-null and leave it unchanged.
            TreeNode selectedNode = null;
            var selectedNodes = new List<TreeNode>();
            if (treeView.Nodes.Count > 0)
            {
                foreach (var node in treeView.Nodes)
                    Filter((TreeNode)node, text.Trim(), false, ref selectedNode, treeView, selectedNodes);
            }
            if (selectedNode != null)
            {
                // Clearing the selection first makes the following assignment select the node
                // afresh, even when it was already selected.
                treeView.SelectedNode = null;
                treeView.SelectedNode = selectedNode;
                treeView.Focus();
                selectedNode.EnsureVisible();
            }
            return selectedNodes;
        }
        /// <summary>
        /// Tests parent and its children against the text, then recurses into every child. It
        /// returns true only when some descendant matched, by whole phrase or by one word; a match
        /// on parent alone does not count, which is why the result is used to expand the path down
        /// to matches. A null parentNode falls back to the tree's first root node. With empty text
        /// nothing is colored or collected, yet the whole tree is still walked.
        /// </summary>
        private static bool Filter(TreeNode parentNode, string text, bool focusSet, ref TreeNode selectedNode, TreeView treeViewSchema, List<TreeNode> selectedNodes)
        {
            if (text == null) return false;
            var parent = parentNode;
            if (parentNode == null)
                parent = treeViewSchema.Nodes[0];

            // Case is ignored by lowering both sides. For nested nodes this repeats the test
            // already made when the node was a loop child, and the Contains check keeps it from
            // being listed twice. Top-level nodes are tested only here.
            if (!string.IsNullOrEmpty(text) && parent.Text.ToLower().Contains(text.ToLower()))
            {
                if (!selectedNodes.Contains(parent))
                    selectedNodes.Add(parent);

                parent.ForeColor = SystemColors.HighlightText;
                parent.BackColor = SystemColors.Highlight;
                // focusSet is passed by value, so setting it only stops later candidates in this
                // call and the calls it makes. The null check on selectedNode is what keeps the
                // earliest match overall.
                if (!focusSet)
                {
                    focusSet = true;
                    if (selectedNode == null)
                        selectedNode = parent;
                }
            }
            bool found = false;
            foreach (TreeNode node in parent.Nodes)
            {
                // Whole-phrase matches get HighlightText on Highlight. For text "foo bar", a node
                // "Foo Bar baz" matches here, a node "bar only" falls to the word test below and
                // gets HotTrack on Highlight, and "baz" matches neither.
                if (!string.IsNullOrEmpty(text) && node.Text.ToLower().Contains(text.ToLower()))
                {
                    found = true;

                    selectedNodes.Add(node);

                    node.ForeColor = SystemColors.HighlightText;
                    node.BackColor = SystemColors.Highlight;
                    if (!focusSet)
                    {
                        focusSet = true;
                        if (selectedNode == null)
                            selectedNode = node;
                    }
                }
                else
                {
                    // Words are split on single spaces with empty entries dropped. The loop stops
                    // at the first word found, so each child is listed at most once.
                    var kw = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    var result = false;
                    foreach (var s in kw)
                    {
                        result = !string.IsNullOrEmpty(s) && node.Text.ToLower().Contains(s.ToLower());
                        if (!result) continue;
                        found = true;

                        selectedNodes.Add(node);

                        node.ForeColor = SystemColors.HotTrack;
                        node.BackColor = SystemColors.Highlight;
                        break;
                    }
                }
                // Every child is searched whether or not it matched itself. A true result means
                // something below it matched, so the child is expanded and this level reports a
                // match too.
                if (Filter(node, text, focusSet, ref selectedNode, treeViewSchema, selectedNodes))
                {
                    found = true;
                    node.Expand();
                }
            }
            return found;
        }

        /// <summary>
        /// Applies the "explorer" window theme through WinAPI.SetWindowTheme and turns on hot
        /// tracking and full-row selection. Reading Handle creates the control's window if it does
        /// not exist yet. Any exception is logged and not rethrown, and properties after the
        /// failing line stay unchanged.
        /// </summary>
        public static void ChangeTreeViewStyle(TreeView treeView)
        {
            try
            {
                WinAPI.SetWindowTheme(treeView.Handle, "explorer", null);
                treeView.HotTracking = true;
                treeView.FullRowSelect = true;
                treeView.ShowLines = false;
                treeView.Height = 14;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(GeneralUtitlity), ex);
            }
        }

        /// <summary>
        /// Applies the same theming as ChangeTreeViewStyle to a TabControl and turns on hot
        /// tracking. Failures are only logged.
        /// </summary>
        public static void ChangeTabViewStyle(TabControl tabControl)
        {
            try
            {
                WinAPI.SetWindowTheme(tabControl.Handle, "explorer", null);
                tabControl.HotTrack = true;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(GeneralUtitlity), ex);
            }
        }

        /// <summary>
        /// Inserts a space before an uppercase letter when the text built so far ends in neither an
        /// uppercase letter nor a space, so runs of capitals stay together. "helloWorld" becomes
        /// "hello World". "MyHTMLParser" becomes "My HTMLParser", because H follows y but T, M, L
        /// and P follow capitals. An empty input yields an empty string; a null input throws when
        /// the loop starts, outside the try.
        /// </summary>
        public static string NormalizeByUpperCase(this string inputString)
        {
            string normalizeString = "";
            string textTag = inputString;
            foreach (char chars in textTag)
            {
                try
                {
                    var length = normalizeString.Length;
                    // The length > 0 test keeps a leading capital from getting a space in front of
                    // it.
                    if (char.IsUpper(chars) && length > 0)
                    {
                        if (char.IsUpper(normalizeString[length - 1]))
                        {
                            normalizeString += chars.ToString();
                        }
                        else if (normalizeString.EndsWith(" "))
                        {
                            // Text that already ends in a space, as in "A B", gets no second
                            // space.
                            normalizeString += chars.ToString();
                        }
                        else
                        {
                            normalizeString += " " + chars.ToString();
                        }
                    }
                    else
                    {
                        normalizeString += chars.ToString();
                    }
                }
                catch
                {

                }
            }
            return normalizeString;
        }

        /// <summary>
        /// Reads ProductTitle from the XML file whose path is the first token of args, quoted or
        /// space-separated, as built by CreateArgumentDataXml. Any failure yields an empty title, so the temp
        /// file names below become just "installer.exe" and "updater.exe".
        /// </summary>
        private static string GetProductTitle(string args)
        {
            try
            {
                // A quoted path is read up to its closing quote; otherwise the text up to the
                // first space is used. The temp path from GetTempFileName is used here.
                var argumentFilePath = args.StartsWith("\"") ? args.Substring(1, args.IndexOf('"', 1) - 1) : args.Split(' ')[0];
                XDocument xDoc = XDocument.Load(argumentFilePath);
                var serializer = new XmlSerializer(typeof(ArgumentsData));
                var argumentsData = ((ArgumentsData)serializer.Deserialize(xDoc.CreateReader())) ?? new ArgumentsData();
                return argumentsData.ProductTitle;
            }
            catch (Exception)
            { }
            return "";
        }

        /// <summary>
        /// Compares each running process's lowercased ProcessName, which carries no ".exe"
        /// extension, with name as given. Name therefore has to be lowercase and without an
        /// extension to match. Returns the first match, or null.
        /// </summary>
        public static Process IsProcessOpen(string name)
        {
            //here we're going to get a list of all running processes on  
            //the computer  
            foreach (Process clsProcess in Process.GetProcesses())
            {
                if (clsProcess.ProcessName.ToLower() == name)
                {
                    return clsProcess;
                }
            }
            return null;
        }

        /// <summary>
        /// Starts the update check. It requires installer.exe in the base directory, copies the
        /// installer and updater into the temp folder under title-prefixed names, optionally starts
        /// the updater, then starts the installer copy with argument. With useShellExecute the
        /// installer runs elevated and no handlers are attached. Otherwise its output is
        /// redirected, isEventRegister wires the exit and output handlers, and completedFunc runs
        /// when it exits. Any exception kills the started process and removes the CheckForUpdate
        /// marker.
        /// </summary>
        public static void InvokeAutoUpdate(string argument, bool useShellExecute = false, bool isShowDialog = false, bool isEventRegister = false, Func<bool> completedFunc = null, bool useNewUpdater = false)
        {
            // Declared outside the try so the catch can kill a process that started before the
            // failure.
            Process autoUpdateProcess = null;
            try
            {
                string currentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                string installerPartPath = Path.Combine(currentDirectory, InstallerExe);
                string updaterPartPath = Path.Combine(currentDirectory, UpdaterExe);
                // Without the installer next to the application nothing happens, and nothing is
                // logged.
                if (!File.Exists(installerPartPath))
                {
                    return;
                }
                // A null title from GetProductTitle concatenates as an empty string, which leaves
                // the plain executable names.
                var tempInstallerFileName = GetProductTitle(argument) + InstallerExe;
                var tempUpdaterFileName = GetProductTitle(argument) + UpdaterExe;
                string tempInstallerPartPath = Path.Combine(Path.GetTempPath(), tempInstallerFileName);
                string tempUpdaterPartPath = Path.Combine(Path.GetTempPath(), tempUpdaterFileName);
                if (string.IsNullOrEmpty(tempInstallerPartPath)) return;
                // A temp copy that differs from the add-in folder's installer, byte for byte, is
                // replaced. Any failure, including a locked file, ends here, so a copy that is not
                // known to be the add-in's own is never started.
                if (File.Exists(tempInstallerPartPath))
                {
                    try
                    {
                        if (!File.ReadAllBytes(installerPartPath).SequenceEqual(File.ReadAllBytes(tempInstallerPartPath)))
                        {
                            var process = Process.GetProcessesByName(tempInstallerFileName);
                            if (process.Any())
                            {
                                if (process.FirstOrDefault() != null)
                                {
                                    var firstOrDefault = process.FirstOrDefault();
                                    if (firstOrDefault != null)
                                        firstOrDefault.Kill();
                                }
                            }
                            File.Delete(tempInstallerPartPath);
                        }
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
                // The copy only runs when the temp file is missing, so the comparison above is
                // what refreshes an out-of-date copy.
                if (!File.Exists(tempInstallerPartPath) && File.Exists(installerPartPath))
                {
                    File.Copy(installerPartPath, tempInstallerPartPath, true);
                }
                // The updater copy is made only when it is missing. Unlike the installer, it is
                // not compared with the source, so an existing temp updater stays as it is.
                if (!File.Exists(tempUpdaterPartPath) && File.Exists(updaterPartPath))
                {
                    File.Copy(updaterPartPath, tempUpdaterPartPath, true);
                }
                if (!File.Exists(tempInstallerPartPath))
                {
                    return;
                }
                // The temp updater is started only when useNewUpdater is set. A start failure is
                // logged and the installer is still launched below.
                if (useNewUpdater || !File.Exists(tempInstallerPartPath))
                {
                    try
                    {
                        Process.Start(tempUpdaterPartPath);
                    }
                    catch (Exception exception)
                    {
                        LoggingHelper.LogException(typeof(GeneralUtility), exception);
                    }
                    catch
                    {

                    }
                }
                if (!File.Exists(tempInstallerPartPath))
                    return;
                // argument is normally the quoted XML path and product name from
                // CreateArgumentDataXml, which the installer receives unchanged.
                var startInfoInstaller = new ProcessStartInfo { FileName = tempInstallerPartPath, Arguments = argument, UseShellExecute = false };

                if (useShellExecute)
                {
                    startInfoInstaller.UseShellExecute = true;
                    // The "runas" verb needs shell execute and asks for elevation. Shell execute
                    // cannot redirect output, which is why this branch neither redirects nor
                    // attaches the output handler.
                    startInfoInstaller.Verb = "runas";

                    _isShow = isShowDialog;
                    autoUpdateProcess = new Process { StartInfo = startInfoInstaller, EnableRaisingEvents = true };
                    autoUpdateProcess.Start();
                }
                else
                {
                    // Redirected output is consumed only when isEventRegister is set, through
                    // BeginOutputReadLine after Start.
                    startInfoInstaller.RedirectStandardOutput = true;
                    _isShow = isShowDialog;
                    autoUpdateProcess = new Process { StartInfo = startInfoInstaller };

                    if (isEventRegister)
                    {
                        autoUpdateProcess.EnableRaisingEvents = true;
                        // Both handlers read _isShow at the moment they run, not the value from
                        // this call.
                        autoUpdateProcess.Exited += AutoUpdateprocess_Exit;
                        autoUpdateProcess.OutputDataReceived += AutoUpdatOutputRecieved;
                    }
                    else
                    {
                        autoUpdateProcess.EnableRaisingEvents = false;
                    }

                    autoUpdateProcess.Start();
                    // Hooked after Start. completedFunc runs from the Exited event, on a
                    // thread-pool thread unless a SynchronizingObject is set, and its bool result
                    // is ignored.
                    if (completedFunc != null)
                    {
                        autoUpdateProcess.EnableRaisingEvents = true;
                        autoUpdateProcess.Exited += (s, e) => Process_Exited(s, e, completedFunc);
                    }
                    // BeginOutputReadLine is valid only once the process has started, so it comes
                    // last.
                    if (isEventRegister)
                        autoUpdateProcess.BeginOutputReadLine();
                }
            }
            catch (Exception)
            {
                // Kill throws if the process never started or has already exited, and that
                // exception is ignored here.
                if (autoUpdateProcess != null)
                {
                    try { autoUpdateProcess.Kill(); } catch { }
                }
                try
                {
                    // The CheckForUpdate marker in the temp folder is removed on failure.
                    // AutoUpdateprocess_Exit treats a missing marker as meaning an update is
                    // available.
                    var path = Path.Combine(Path.GetTempPath(), "CheckForUpdate");
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Runs once per line of installer output. Only the exact line "Updates are available.",
        /// received while _isShow is set, raises ProcessExited and shows a message.
        /// DefaultDesktopOnly shows the box on the active desktop without an owner form.
        /// </summary>
        private static void AutoUpdatOutputRecieved(object sender, DataReceivedEventArgs e)
        {
            if (e.Data == "Updates are available." && _isShow)
            {
                OnProcessExited(true);
                if (_isShow)
                    MessageBox.Show("Latest version is available.", "SmartOffice4DevOps", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
        }

        /// <summary>
        /// Each successful InvokeDataImportProcess appends its process here. Entries are removed
        /// only by StopDataImportProcess, so exited processes stay listed until then.
        /// </summary>
        public static List<Process> DataImportProcess { get; private set; } = new List<Process>();

        private static void DataImportprocess_Exited(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Clearing the property lets the next InvokeDataXmlGeneratorPorcess start a new generator.
        /// </summary>
        private static void DataXmlGeneratorProcess_Exited(object sender, EventArgs e)
        {
            DataXmlGeneratorProcess = null;
        }

        /// <summary>
        /// Maps the installer's exit code to a result: 100 means the newest version is installed,
        /// 101 or a missing CheckForUpdate marker means an update is available, and 102 means the
        /// server or product could not be reached. Branches are tried in order. Codes 100 and 102
        /// act only when _isShow is set, while the middle branch raises ProcessExited regardless
        /// and only its message depends on _isShow. Exceptions are swallowed.
        /// </summary>
        private static void AutoUpdateprocess_Exit(object sender, EventArgs e)
        {
            var path = Path.Combine(Path.GetTempPath(), "CheckForUpdate");
            try
            {
                var process = sender as Process;
                if (process != null && process.ExitCode == 100 && _isShow)
                {
                    OnProcessExited(true);
                    MessageBox.Show("You have the latest version installed.", "SmartOffice4DevOps", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                }
                else if ((process != null && process.ExitCode == 101) || (!string.IsNullOrEmpty(path) && !File.Exists(path)))
                {
                    //Updates are available, but ProcessExitCode returns 0. so need to check that file exist or not on certain path
                    OnProcessExited(true);
                    if (_isShow)
                        MessageBox.Show("Latest version is available.", "SmartOffice4DevOps", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                }
                else if (process != null && process.ExitCode == 102 && _isShow)
                {
                    OnProcessExited(true);
                    MessageBox.Show("Product not available on update server or Could not reach to the server."
                        , "SmartOffice4DevOps", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes the update arguments to a new temp .xml file and returns "\"path\" \"productName\"",
        /// ready to pass as process arguments. GetTempFileName leaves an empty .tmp file behind,
        /// because only the extension is changed here. On a write failure, the path is still
        /// returned.
        /// </summary>
        public static string CreateArgumentDataXml(string productName, string version, string serverUrl, string iconPath, string logoPath, DateTime helpFileDateTime, string helpUrl, string baseDirectory, string productTitle = "")
        {
            string argumentFilePath = Path.GetTempFileName();
            try
            {
                argumentFilePath = Path.ChangeExtension(argumentFilePath, "xml");
                var argumentsData = new ArgumentsData
                {
                    ProductTitle = productTitle,
                    ProductName = productName,
                    ProductVersion = version,
                    ServerUrl = serverUrl,
                    IconPath = iconPath,
                    LogoPath = logoPath,
                    HelpModified = helpFileDateTime,
                    HelpFileName = helpUrl,
                    BaseDirectory = baseDirectory
                };

                var serializer = new XmlSerializer(typeof(ArgumentsData));
                // The same XmlSerializer type is used by GetProductTitle to read this file back,
                // so both sides must keep ArgumentsData's shape in step.
                var tw = new StreamWriter(argumentFilePath);
                serializer.Serialize(tw, argumentsData);
                tw.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            // For product "Demo" the result looks like "<temp>\tmpAB12.xml" "Demo" with both parts
            // quoted. GetProductTitle later takes the path back out of the first quoted token.
            return $"\"{argumentFilePath}\" \"{productName}\"";
        }

        /// <summary>
        /// Starts the service host from the base directory in data-import mode, passing the fixed
        /// id and address as one space-separated argument string, and records the process. Several
        /// import processes may run at once, since there is no single-instance check as there is
        /// for the generator. Returns false when the executable is missing or starting fails.
        /// </summary>
        public static bool InvokeDataImportProcess(string address)
        {
            Process dataImportProcess = null;
            try
            {
                var dataXmlGeneratorId = "SmartOfficeDataImportId";
                var dataXmlGeneratorProcessPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SmartOffice.Word.ServiceHost.exe");
                if (string.IsNullOrEmpty(dataXmlGeneratorProcessPath))
                    return false;
                if (!File.Exists(dataXmlGeneratorProcessPath))
                    return false;
                var startInfoProcess = new ProcessStartInfo
                {
                    FileName = dataXmlGeneratorProcessPath,
                    Arguments = dataXmlGeneratorId + " " + address,
                    UseShellExecute = false
                };

                // EnableRaisingEvents has to be true for Exited to fire at all.
                dataImportProcess = new Process { StartInfo = startInfoProcess, EnableRaisingEvents = true };
                dataImportProcess.Exited += DataImportprocess_Exited;
                dataImportProcess.Start();

                // The process is added only after a successful Start, so the list holds started
                // processes only.
                DataImportProcess.Add(dataImportProcess);

                return true;
            }
            catch
            {
                // On failure, this kills the process this call created, if any. A Kill that
                // throws is ignored.
                if (dataImportProcess != null)
                {
                    try { dataImportProcess.Kill(); } catch { }
                }
                return false;
            }
        }

        /// <summary>
        /// Same as the overload above, except that the host receives only the import id, with no
        /// address.
        /// </summary>
        public static bool InvokeDataImportProcess()
        {
            Process dataImportProcess = null;
            try
            {
                var dataXmlGeneratorId = "SmartOfficeDataImportId";
                var dataXmlGeneratorProcessPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SmartOffice.Word.ServiceHost.exe");
                if (string.IsNullOrEmpty(dataXmlGeneratorProcessPath))
                    return false;
                if (!File.Exists(dataXmlGeneratorProcessPath))
                    return false;
                var startInfoProcess = new ProcessStartInfo
                {
                    FileName = dataXmlGeneratorProcessPath,
                    Arguments = dataXmlGeneratorId,
                    UseShellExecute = false
                };

                dataImportProcess = new Process { StartInfo = startInfoProcess, EnableRaisingEvents = true };
                dataImportProcess.Exited += DataImportprocess_Exited;
                dataImportProcess.Start();

                DataImportProcess.Add(dataImportProcess);

                return true;
            }
            catch
            {
                if (dataImportProcess != null)
                {
                    try { dataImportProcess.Kill(); } catch { }
                }
                return false;
            }
        }

        /// <summary>
        /// Starts the service host in XML-generation mode, but only when the UseWordMlOptimization
        /// setting reads true. True means a generator is recorded, whether it was already running
        /// or newly started. False covers a disabled setting, a missing executable or a failed
        /// start.
        /// </summary>
        public static bool InvokeDataXmlGeneratorPorcess()
        {
            try
            {
                if (!ResourceReaderUtility.ReadBooleanFromConfiguration(ConfigurationValues.UseWordMlOptimization))
                {
                    return false;
                }
                if (DataXmlGeneratorProcess != null)
                    return true;

                var dataXmlGeneratorId = "SmartOfficeDataXmlGenerationId";
                var dataXmlGeneratorProcessPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SmartOffice.Word.ServiceHost.exe");

                if (string.IsNullOrEmpty(dataXmlGeneratorProcessPath))
                    return false;
                if (!File.Exists(dataXmlGeneratorProcessPath))
                    return false;

                var startInfoProcess = new ProcessStartInfo
                {
                    FileName = dataXmlGeneratorProcessPath,
                    Arguments = dataXmlGeneratorId,
                    UseShellExecute = false
                };

                // Assigned before Start so the catch can kill and clear it when Start throws.
                DataXmlGeneratorProcess = new Process { StartInfo = startInfoProcess, EnableRaisingEvents = true };
                DataXmlGeneratorProcess.Exited += DataXmlGeneratorProcess_Exited;
                DataXmlGeneratorProcess.Start();

                return true;
            }
            catch
            {
                // Resetting the property to null lets a later call try again.
                if (DataXmlGeneratorProcess != null)
                {
                    try { DataXmlGeneratorProcess.Kill(); } catch { }
                    DataXmlGeneratorProcess = null;
                }
                return false;
            }
        }

        /// <summary>
        /// Kills every recorded import process and clears the list. A Kill that throws, for
        /// example on an already-exited process, is ignored and the rest are still killed.
        /// </summary>
        public static void StopDataImportProcess()
        {
            try
            {
                foreach (var process in DataImportProcess)
                {
                    try { process.Kill(); } catch { }
                }
                DataImportProcess.Clear();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Kills the recorded generator without clearing the property, which becomes null when the
        /// Exited handler runs. A Kill that throws is ignored.
        /// </summary>
        public static void StopDataXmlGeneratorProcess()
        {
            try
            {
                if (DataXmlGeneratorProcess != null)
                    DataXmlGeneratorProcess.Kill();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Loads the config file named appConfigName from the base directory and looks at the first
        /// param element under /configuration/log4net/appender/filter. It returns true only when
        /// that element's last attribute equals "debug", ignoring case, as with value="DEBUG"
        /// placed last. A missing file, element or attribute gives false, and errors are logged.
        /// </summary>
        public static bool IsDebugLevelLog(string appConfigName)
        {
            try
            {
                //Load app config document
                var doc = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, appConfigName));

                //Get Filter Param node where we can find log level value
                var filterParam = doc.XPathSelectElement("/configuration/log4net/appender/filter/param");
                if (filterParam != null)
                {
                    //Using Last Attribute because in mmore than one filter paramenter good to check last one which is "stringtomatch" level wise.
                    if (filterParam.LastAttribute.Value.ToLower() == "debug")
                        return true;
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(DocumentUtility), exception);
            }
            return false;
        }

        /// <summary>
        /// Applies a log4net level name such as "DEBUG" in three places: as the threshold of each
        /// repository, as the level of each logger already created in it, and as the root level of
        /// the default repository. A null or empty name changes nothing. A repository that is not a
        /// Hierarchy makes the cast throw, which stops the remaining work and is logged.
        /// </summary>
        public static void SetLogLevel(string logLevel)
        {
            if (string.IsNullOrEmpty(logLevel))
                return;
            try
            {
                //Set Level that needs to displayed
                foreach (var repo in log4net.LogManager.GetAllRepositories())
                {
                    //Set Threshold level for particular repository
                    repo.Threshold = repo.LevelMap[logLevel];
                    //Quering 
                    var h = (log4net.Repository.Hierarchy.Hierarchy)repo;
                    //loop through one by one logger and set level.
                    foreach (log4net.Core.ILogger logger in h.GetCurrentLoggers())
                    {
                        ((log4net.Repository.Hierarchy.Logger)logger).Level = h.LevelMap[logLevel];
                    }
                }

                //Setting level for root means for overall log-level which got configured in config file.
                log4net.Repository.Hierarchy.Hierarchy hier =
                        (log4net.Repository.Hierarchy.Hierarchy)
                        log4net.LogManager.GetRepository();
                // Loggers created after this call that have no level of their own inherit this
                // root level.
                hier.Root.Level = hier.LevelMap[logLevel];
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(GeneralUtitlity), exception);
            }
        }

        /// <summary>
        /// Looks first in the base directory, then in a fixed subfolder of the user's roaming
        /// application data folder, matched by name ignoring case. Returns true on the first hit. A
        /// missing folder, a missing file or any error gives false, and errors are logged.
        /// </summary>
        public static bool IsHelpFileExist(string smartOfficeWordHelpChm)
        {
            try
            {
                if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, smartOfficeWordHelpChm)))
                {
                    return true;
                }
                var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                var list = Directory.GetDirectories(appDataFolder).ToList();

                var smartOfficeFolder = Path.Combine(appDataFolder, "SmartOffice4TFS");

                // GetDirectories returns full paths built on appDataFolder, so comparing them with
                // the combined path works. The comparison ignores case under the current culture.
                var result = list.Find(d => string.Equals(d, smartOfficeFolder, StringComparison.CurrentCultureIgnoreCase));
                if (result != null)
                {
                    var path = Path.Combine(result, smartOfficeWordHelpChm);
                    if (File.Exists(path))
                    {
                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(DocumentUtility), exception);
            }
            return false;
        }

        /// <summary>
        /// Uses the same lookup order as IsHelpFileExist and returns the UTC last-write time of the
        /// first file found. DateTime.MinValue stands for not found or failed. DownloadHelpFile
        /// passes the result on as HelpModified.
        /// </summary>
        public static DateTime GetHelpFileLastModifiedDateTime(string helpFileName)
        {
            try
            {
                var asmPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, helpFileName);
                if (File.Exists(asmPath))
                {
                    return File.GetLastWriteTimeUtc(asmPath);
                }
                var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                var list = Directory.GetDirectories(appDataFolder).ToList();

                var smartOfficeFolder = Path.Combine(appDataFolder, "SmartOffice4TFS");

                var result = list.Find(d => string.Equals(d, smartOfficeFolder, StringComparison.CurrentCultureIgnoreCase));
                if (result != null)
                {
                    var file = Path.Combine(result, helpFileName);
                    if (File.Exists(file))
                    {
                        return File.GetLastWriteTimeUtc(file);
                    }
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(DocumentUtility), exception);
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Saves an embedded image to a temp file whose extension comes from resourceImageName, as
        /// ".png" from "logo.png", and returns that path. GetTempFileName leaves its empty .tmp
        /// file behind. When ReadResourceImage returns null, nothing is saved but the path is still
        /// returned. An empty name or any error gives an empty string.
        /// </summary>
        public static string GetFilePathFromResourceImage(Assembly assembly, string resourceImageName)
        {
            try
            {
                if (string.IsNullOrEmpty(resourceImageName))
                    return string.Empty;

                string path = Path.GetTempFileName();
                string getExtension = Path.GetExtension(resourceImageName);
                string logoFilePath = Path.ChangeExtension(path, getExtension);
                Image image = ResourceReaderUtility.ReadResourceImage(assembly, resourceImageName);
                image?.Save(logoFilePath);
                return logoFilePath;
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Strips a domain part and lowercases: "DOMAIN\User" gives "user", and a name containing
        /// '@' keeps the part before the first '@'. The backslash form is checked first, so "D\a@b"
        /// gives "a@b". A null name still throws at the final ToLower.
        /// </summary>
        public static string ExtractUserName(string userName)
        {
            try
            {
                if (userName.Contains('\\'))
                {
                    var indexAt = userName.IndexOf('\\');
                    return userName.Substring(indexAt + 1).ToLower();
                }
                if (userName.Contains('@'))
                {
                    var indexAt = userName.IndexOf('@');
                    return userName.Substring(0, indexAt).ToLower();
                }
            }
            catch
            {
            }
            return userName.ToLower();
        }

        /// <summary>
        /// Sends Trace output to a file in the temp folder named by the TraceFile app setting,
        /// emptying an existing file first. GetTempPath ends with a separator, so plain
        /// concatenation forms the path. AutoFlush writes every trace message through at once.
        /// Without the setting, nothing happens.
        /// </summary>
        public static void EnableTraceFile()
        {
            try
            {
                var traceFileName = ConfigurationManager.AppSettings.Get("TraceFile");
                if (string.IsNullOrEmpty(traceFileName)) return;
                var tempTraceFile = Path.GetTempPath() + traceFileName;
                var traceListner = new TextWriterTraceListener(File.Exists(tempTraceFile)
                    ? new FileStream(tempTraceFile, FileMode.Truncate)
                    : new FileStream(tempTraceFile, FileMode.OpenOrCreate));
                // Each call adds another listener, and the listener keeps the file stream open.
                Trace.Listeners.Add(traceListner);
                Trace.AutoFlush = true;

            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(GeneralUtitlity), exception);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Returns the fixed app-data subfolder as listed on disk, with its existing casing, or
        /// creates it. CreateDirectory also returns the folder if it already exists. Returns an
        /// empty string on failure, which is logged.
        /// </summary>
        public static string GetSmartOfficeAppDataPath()
        {
            try
            {
                var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                var list = Directory.GetDirectories(appDataFolder).ToList();

                var smartOfficeFolder = Path.Combine(appDataFolder, "SmartOffice4TFS");

                var result = list.Find(d => string.Equals(d, smartOfficeFolder, StringComparison.CurrentCultureIgnoreCase));
                if (result != null)
                {
                    return result;
                }
                return Directory.CreateDirectory(smartOfficeFolder).FullName;
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(GeneralUtitlity), exception);
            }
            return string.Empty;
        }

        /// <summary>
        /// Adapts the Exited event to completedFunc; the returned bool is ignored.
        /// </summary>
        static void Process_Exited(object sender, EventArgs e, Func<bool> completedFunc)
        {
            completedFunc();
        }

        /// <summary>
        /// Shows the help file from the app-data folder, first copying it there from the base
        /// directory when only that copy exists. When the file is available, help opens and an
        /// update check starts for it. Otherwise the user is told in a background message box,
        /// btndisabled is called, a download starts with completedFunc, and a watcher opens the
        /// file once it is created.
        /// </summary>
        public static void ShowHelp(Control control, string fileName, string assemblyProduct, string assemblyTitle, string assemblyVersion, string logoText, string iconText, string productTitle, Func<bool> completedFunc = null, Func<bool> btndisabled = null)
        {
            try
            {
                string assemblyPath = Thread.GetDomain().BaseDirectory + fileName;
                string appDataFolder = GetSmartOfficeAppDataPath();
                string appDataHelp = Path.Combine(appDataFolder, fileName);
                if (File.Exists(assemblyPath) && !File.Exists(appDataHelp))
                {
                    // The copy does not overwrite: once an app-data copy exists, a newer file in
                    // the base directory is not copied over it.
                    File.Copy(assemblyPath, appDataHelp);
                }
                if (File.Exists(appDataHelp))
                {
                    Help.ShowHelp(control, appDataHelp);
                    DownloadHelpFile(logoText, iconText, fileName, assemblyProduct, assemblyTitle, assemblyVersion);
                }
                else
                {
                    //Added show messagebox functionaility if file we dont have then ask user to wattng for some time.
                    Task.Factory.StartNew(() =>
                    {
                        // Shown on a task so the message box does not block this method; the box
                        // has no owner window.
                        MessageBox.Show("Latest Help file is downloading on backend; Please check after some time.",productTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    });
                    if (btndisabled != null)
                    {
                        btndisabled();
                    }
                    DownloadHelpFile(logoText, iconText, fileName, assemblyProduct, assemblyTitle, assemblyVersion, completedFunc);
                    // Watches the app-data folder only for a file named exactly fileName, and only
                    // Created is handled. Fw_Created disposes the watcher after the first such
                    // event.
                    var fw = new FileSystemWatcher
                    {
                        Path = appDataFolder,
                        Filter = fileName,
                        NotifyFilter = NotifyFilters.FileName
                    };
                    fw.Created += (s, e) => Fw_Created(s, e, control, appDataHelp);
                    fw.EnableRaisingEvents = true;
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(GeneralUtility), ex);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the watched file appears. It opens help, then stops
        /// and disposes the watcher so help opens once. If ShowHelp throws, the error is logged and
        /// the watcher keeps running.
        /// </summary>
        static void Fw_Created(object sender, FileSystemEventArgs e, Control control, string appDataHelp)
        {
            LoggingHelper.LogDebug(typeof(GeneralUtility), appDataHelp);
            try
            {
                Help.ShowHelp(control, appDataHelp);
                if (sender is FileSystemWatcher)
                {
                    var fileSystemWatcher = (sender as FileSystemWatcher);
                    if (fileSystemWatcher != null)
                    {
                        fileSystemWatcher.EnableRaisingEvents = false;
                        fileSystemWatcher.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(GeneralUtility), ex);
            }
        }

        /// <summary>
        /// Runs only when the UpdateServiceURL app setting is non-blank. It extracts the logo and
        /// icon resources to temp files, reads the help file's modified time, and starts the
        /// installer with those arguments, without shell execute, dialogs or event handlers,
        /// passing completedFunc for its exit. assemblyTitle becomes the XML ProductTitle, so it
        /// prefixes the temp executable names. Every error is swallowed.
        /// </summary>
        private static void DownloadHelpFile(string logoText, string iconText, string fileName, string assemblyProduct, string assemblyTitle, string assemblyVersion, Func<bool> completedFunc = null)
        {
            try
            {
                var serverUrl = ConfigurationManager.AppSettings.Get("UpdateServiceURL");
                var helpFileName = fileName;
                var currentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                if (!string.IsNullOrEmpty(serverUrl) && !string.IsNullOrWhiteSpace(serverUrl))
                {
                    // Resources are read from the assembly that contains this class, not from the
                    // caller's assembly.
                    string logoFullFileName = GetFilePathFromResourceImage(Assembly.GetExecutingAssembly(), logoText);
                    string iconFullFileName = GetFilePathFromResourceImage(Assembly.GetExecutingAssembly(), iconText);
                    var helpFileModifiedDateTime = GetHelpFileLastModifiedDateTime(helpFileName);
                    // ToString uses the current culture. This string is only logged; the DateTime
                    // itself goes into the XML.
                    var helpModifiedDateTime = helpFileModifiedDateTime.ToString();
                    LoggingHelper.Log(typeof(GeneralUtility), "Help Last Modified DateTime: " + helpModifiedDateTime);
                    InvokeAutoUpdate(CreateArgumentDataXml(assemblyProduct, assemblyVersion, serverUrl, iconFullFileName,
                        logoFullFileName, helpFileModifiedDateTime, helpFileName, currentDirectory, assemblyTitle),
                        false, false, false, completedFunc);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Keeps the text before the first comma of oldTag and replaces the rest with newXsdTag:
        /// "abc,old,x" with "new" gives "abc,new", and "abc" gives "abc,new". A null or empty
        /// oldTag gives an empty string.
        /// </summary>
        public static string UpdateControlTagWithExistingGuid(string oldTag, string newXsdTag)
        {
            if (string.IsNullOrEmpty(oldTag))
                return string.Empty;

            var xsd = oldTag.Split(',');
            return $"{xsd[0]},{newXsdTag}";
        }
    }
}
