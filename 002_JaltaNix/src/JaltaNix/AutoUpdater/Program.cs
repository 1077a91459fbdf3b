/*
 * Runs the auto-update notifier under a single-instance guard picked by the first argument. An
 * existing file path takes a named mutex, using a fixed name or the second argument if given, and
 * a second copy invokes a notifier with true and returns. "downloadfiles" uses a separate mutex,
 * and a second copy exits silently. Otherwise tracing goes to a temp file and the notifier is
 * invoked with false. A message loop then keeps the process alive unless the notifier reports a
 * setup executable, and any exception ends Main quietly.
 */
using JaltaNix.AutoUpdater.Form;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace JaltaNix.AutoUpdater
{
    public static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                string singleInstanceId = string.Empty;
                string _downloadInstanceId = string.Empty;

                // Create and check the single instance of setup.exe instead of taskmanager check to get the previous bootstrapper details also.
                Mutex _setupMutex = null;

                if (args.Length > 0)
                {
                    if (File.Exists(args[0]))
                    {
                        singleInstanceId = "JaltaNixUniqueId";
                        if (args.Count() > 1)
                        {
                            singleInstanceId = args[1];
                        }

                        bool ret;
                        // ret is false when a mutex with this name already exists, which marks an
                        // earlier instance; only the creator gets initial ownership.
                        _setupMutex = new Mutex(true, singleInstanceId, out ret);

                        if (!ret)
                        {
                            JaltaNixAutoUpdateNotifier notifier = new JaltaNixAutoUpdateNotifier(args);
                            notifier.Invoke(true);
                            return;
                        }
                    }
                    else if (args[0] == "downloadfiles")
                    {
                        _downloadInstanceId = "DownloadFilesUniqueId";
                        bool ret;
                        _setupMutex = new Mutex(true, _downloadInstanceId, out ret);

                        if (!ret)
                        {
                            return;
                        }
                    }
                }

                // GetTempPath returns a path ending in a directory separator, so plain
                // concatenation gives a valid file path; AutoFlush writes each trace line at once.
                string trace = Path.GetTempPath() + "JaltaNix_Installer.txt";
                Trace.Listeners.Add(new TextWriterTraceListener(trace));
                Trace.AutoFlush = true;

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                var autoUpdate = new JaltaNixAutoUpdateNotifier(args);
                autoUpdate.Invoke(false);

                if (!autoUpdate.IsSetupExecutable)
                {
                    Application.Run();
                    // Referencing the mutex after the loop stops it from being collected, and its
                    // name released, while the loop runs.
                    if (_setupMutex != null)
                        GC.KeepAlive(_setupMutex);
                }
            }
            catch (Exception)
            {
                //Do nothing for failed exceptions
            }
        }
    }
}
