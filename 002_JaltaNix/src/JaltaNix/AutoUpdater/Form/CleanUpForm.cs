using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace JaltaNix.AutoUpdater.Form
{
    /// <summary>
    /// Removes the installer download the auto-updater left on the machine: the folder named in
    /// tempFolder.xml, and that file.
    /// </summary>
    public class CleanUpForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Folder under the user's roaming application data that holds tempFolder.xml.
        /// </summary>
        private const string SmartOffice4Tfs = "SmartOffice4TFS";
        private readonly Label lblCleanUp;

        public CleanUpForm()
        {
            lblCleanUp = new Label { Dock = DockStyle.Fill, Text = "Removing downloaded files...", TextAlign = System.Drawing.ContentAlignment.MiddleCenter };
            Controls.Add(lblCleanUp);
            ClientSize = new System.Drawing.Size(300, 60);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Auto-updater";
            Shown += CleanUpForm_Shown;
        }

        /// <summary>
        /// The work runs on Shown so the label is already on screen while files are removed. The
        /// form closes itself whether or not removal succeeded.
        /// </summary>
        private void CleanUpForm_Shown(object sender, EventArgs e)
        {
            try
            {
                var appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), SmartOffice4Tfs);
                var tempFile = Path.Combine(appDataFolder, "tempFolder.xml");
                if (File.Exists(tempFile))
                {
                    // Only the first tempPath element counts. When it is missing or empty, no
                    // folder is removed, but tempFolder.xml is still deleted.
                    var tempPath = XDocument.Load(tempFile).Descendants("tempPath").Select(p => p.Value).FirstOrDefault();
                    if (!string.IsNullOrEmpty(tempPath) && Directory.Exists(tempPath))
                    {
                        // Recursive: the folder goes with everything in it.
                        Directory.Delete(tempPath, true);
                    }
                    File.Delete(tempFile);
                }
            }
            catch (Exception ex)
            {
                // Any failure is only written to the console, and tempFolder.xml may then stay for
                // the next run.
                Console.WriteLine(ex);
            }
            Close();
        }
    }
}
