/*
 * Drives offline activation once SetOfflineActivationDetails has stored the license invoker and
 * filled the read-only user ID. That ID is the invoker's host ID or, without one, the motherboard
 * serial. The request-file button passes the activation key, that user ID and a freshly read
 * motherboard serial to the invoker, which writes the file picked in a save dialog. The browse
 * button fills the read-only path box, and the apply button hands that path to the invoker. On
 * success it checks the license type and features, records the user value through LicenseUtility
 * and raises ShowHideOfflinePanel(true). Failures are traced or shown in message boxes.
 */
using Torrarix.LM;
using LMLib.Helpers;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace LMLib.UC
{
    public partial class OfflineActivationDetailsUc : UserControl
    {
        /// <summary>
        /// Gets the license invoker.
        /// </summary>
        /// <value>
        /// The license invoker.
        /// </value>
        public SmartOfficeLicenseInvoker LicenseInvoker { get; private set; }

        /// <summary>
        /// Handlers get true when the panel should close; the only raise in this control passes
        /// true, after a successful apply.
        /// </summary>
        public delegate void OfflinePanel(bool isClose);
        public event OfflinePanel ShowHideOfflinePanel;

        protected virtual void OnShowHideOfflinePanel(bool isclose)
        {
            // Copying the delegate first means a handler removed after the check cannot turn the
            // call into a null dereference.
            var handler = ShowHideOfflinePanel;
            handler?.Invoke(isclose);
        }

        public OfflineActivationDetailsUc()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both button handlers call LicenseInvoker, so this runs first; with a null invoker
        /// LicenseInvoker keeps its earlier value.
        /// </summary>
        public void SetOfflineActivationDetails(string productName, SmartOfficeLicenseInvoker invoker)
        {
            string hostId = null;
            if (invoker != null)
            {
                LicenseInvoker = invoker;
                hostId = invoker.HostId;
            }
            // Example: HostId "H1" is shown as is, while a null HostId falls back to the
            // motherboard serial.
            string userId = hostId ?? Utility.GetMotherBoardSerial();
            txtUserId.Text = userId;
            // The mailto text is detected as a link by the rich text box, and clicking it reaches
            // richTextBox1_LinkClicked.
            richTextBox1.Text = "2. Send Generated Request File to mailto:support@product-support.example" +
                Environment.NewLine + Environment.NewLine;
        }

        private void richTextBox1_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(e.LinkText))
                {
                    return;
                }

                // The shell opens the link, so a mailto link starts the default mail client;
                // failures are only traced.
                Process.Start(e.LinkText);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
        }

        private void btnGenerateRequestFile_Click(object sender, EventArgs e)
        {
            try
            {
                // The whitespace checks also cover the empty ones; e.g. an activation ID of "  "
                // stops here with the message.
                if (string.IsNullOrEmpty(txtActivationId.Text) || string.IsNullOrEmpty(txtUserId.Text) ||
                string.IsNullOrWhiteSpace(txtActivationId.Text) || string.IsNullOrWhiteSpace(txtUserId.Text))
                {
                    MessageBox.Show("Please provide an activation key.", ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                var activationKey = txtActivationId.Text;
                var userId = txtUserId.Text;
                // The serial is read again here rather than taken from the user ID box, so the two
                // values differ when the invoker supplied a HostId.
                var hostId = Utility.GetMotherBoardSerial();


                // The default name is the user ID plus ".bin", e.g. "H1.bin"; nothing is written
                // unless the dialog is confirmed with a name.
                var sf = new SaveFileDialog() { FileName = userId + ".bin", Filter = @"Binary files (*.bin)|" };
                if (sf.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(sf.FileName))
                {
                    LicenseInvoker.GenerateOfflineActivationKey(activationKey, userId, true, true, hostId, sf.FileName);
                }
            }
            catch (Exception)
            {
            }
        }

        private void btnLocation_Click(object sender, EventArgs e)
        {
            try
            {
                var openFile = new OpenFileDialog()
                {
                    Title = @"Open Binary File",
                    Filter = @"Binary files|*.bin",
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
                };
                // Cancelling keeps the previous path; the box is read-only, so only this button
                // sets it.
                if (openFile.ShowDialog() == DialogResult.OK)
                {
                    txtOfflineFileLocation.Text = openFile.FileName;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
        }

        private void btnApplyLicense_Click(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(txtOfflineFileLocation.Text) || string.IsNullOrWhiteSpace(txtOfflineFileLocation.Text))
                {
                    MessageBox.Show("Please provide offline file location.", ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // OperationStatus picks the path: success goes on to validate the license,
                // anything else shows result.Message or a fallback text.
                var result = LicenseInvoker.OfflineFileSaveLocation(txtOfflineFileLocation.Text);
                if (result.OperationStatus == OperationStatusTypes.Success)
                {
                    // Its return value is unused; it runs before the features and LicenseType are
                    // read.
                    LicenseInvoker.IsLicenseAlreadyRegistered();
                    var flexFeatures = LicenseInvoker.GetFlexFeatures();
                    // A valid file needs LicenseType equal to the OfflineLicense enum name and at
                    // least one feature; otherwise the invalid-file message shows and the panel
                    // stays open.
                    if (LicenseInvoker.LicenseType == LicenseTypes.OfflineLicense.ToString() && flexFeatures != null && flexFeatures.Count() > 0)
                    {
                        bool isbranchLicense = false;
                        if (flexFeatures != null && flexFeatures.Count() > 0)
                        {
                            // Features are lowercased before comparing, so ["F21", "x"] sets the
                            // flag true.
                            if (flexFeatures.ToList().Exists(fl => fl.ToLower() == "f21"))
                            {
                                isbranchLicense = true;
                            }
                        }
                        // Stores product name, host ID and the flag, then asks for a restart and
                        // signals the panel to close.
                        LicenseUtility.SetSmartOfficeLicenseUserValue(LicenseInvoker.ProductName, LicenseInvoker.HostId, isbranchLicense);
                        MessageBox.Show("Offline license activated successfully." + Environment.NewLine + "Please restart the application for the changes to take effect.", ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        OnShowHideOfflinePanel(true);
                    }
                    else
                    {
                        MessageBox.Show("The provided license file is not valid.", ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                else
                {
                    string message = result.Message;
                    if (string.IsNullOrEmpty(message) || string.IsNullOrWhiteSpace(message))
                    {
                        message = "Please provide the offline file path correctly.";
                    }
                    MessageBox.Show(message, ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
        }
    }
}
