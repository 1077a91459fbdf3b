/*
 * Collects an activation key and license type through the embedded online activation control, asks
 * the license invoker to validate it, and records the outcome in ProductValidated, closing the
 * form only on success. Checking the offline box disables Activate, shows the request-file button,
 * grows the form and hosts the offline details control in the steps panel. The request-file button
 * writes a .bin file through the invoker, and the details control can close the form through its
 * event. The invoker must not be null, because the constructor reads its HostId directly.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;

namespace LMLib
{
    public partial class ActivationForm : Form
    {
        /// <summary>
        /// Supplies the product name and host id, and performs both key validation and request-file
        /// generation.
        /// </summary>
        private SmartOfficeLicenseInvoker _licenseInvoker;
        /// <summary>
        /// Callers read this after the form closes; each Activate click resets it to false and then
        /// sets it only from the invoker's result.
        /// </summary>
        public bool ProductValidated;
        /// <summary>
        /// Rebuilt from scratch each time SetOfflineActivationDescription runs, so calling it again
        /// does not append a second copy of the steps.
        /// </summary>
        private StringBuilder offlineActivationSteps;
        /// <summary>
        /// Passed through unchanged to OfficeProductValidationActivateKey.
        /// </summary>
        private bool WithFeatures { get; set; }
        /// <summary>
        /// With no invoker this yields an empty string, so the window title becomes just "
        /// Activation".
        /// </summary>
        public string SmartProductName
        {
            get
            {
                if (_licenseInvoker != null)
                {
                    return _licenseInvoker.ProductName;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Created once and reused: added to stepsPnl each time the offline box is checked and
        /// detached again by Controls.Clear when it is unchecked.
        /// </summary>
        private LMLib.UC.OfflineActivationDetailsUc detailsUC;

        public ActivationForm(SmartOfficeLicenseInvoker licenseInvoker, bool withFeatures = false)
        {
            this._licenseInvoker = licenseInvoker;
            ProductValidated = false;
            WithFeatures = withFeatures;

            // Must come before the title and event wiring below, because the designer method
            // creates onlineActivationUc1 and the other controls.
            InitializeComponent();

            // For example, a product name "X" gives the title "X Activation".
            this.Text = SmartProductName + " Activation";

            SetOfflineActivationDescription();

            detailsUC = new LMLib.UC.OfflineActivationDetailsUc();
            detailsUC.ShowHideOfflinePanel += new LMLib.UC.OfflineActivationDetailsUc.OfflinePanel(detailsUC_ShowHideOfflinePanel);
            detailsUC.SetOfflineActivationDetails(SmartProductName, _licenseInvoker);

            onlineActivationUc1.IsOfflineLicense += new LMLib.UC.OnlineActivationUc.OfflineLicense(onlineActivationUc1_IsOfflineLicense);
            // Prefills the user name only when HostId has text; a null or empty host id leaves the
            // field as the control set it.
            if (!string.IsNullOrEmpty(_licenseInvoker.HostId))
            {
                onlineActivationUc1.SetUserName(_licenseInvoker.HostId, true);
            }
        }

        /// <summary>
        /// Tests online, then offline, then floating, so the first selected flag wins; a null
        /// control, no selection, or an exception all fall back to OnlineLicense.
        /// </summary>
        private SmartOfficeLicenseType GetLicenseType(LMLib.UC.OnlineActivationUc onlineActivationUc)
        {
            try
            {
                if (onlineActivationUc != null && (onlineActivationUc.IsOnlineLicenseSelected))
                {
                    return SmartOfficeLicenseType.OnlineLicense;
                }
                else if (onlineActivationUc != null && (onlineActivationUc.IsOfflineLicenseSelected))
                {
                    return SmartOfficeLicenseType.OfflineLicense;
                }
                else if (onlineActivationUc != null && (onlineActivationUc.IsFloatingLicenseSelected))
                {
                    return SmartOfficeLicenseType.FloatingLicense;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }

            return SmartOfficeLicenseType.OnlineLicense;
        }
        private void onlineActivationUc1_IsOfflineLicense(bool isOffline)
        {
            try
            {
                // Unchecking before hiding raises CheckStateChanged, which restores the collapsed
                // layout, so the form never stays expanded behind a hidden checkbox.
                if (!isOffline)
                {
                    chkbxActivateOffline.CheckState = CheckState.Unchecked;
                }

                chkbxActivateOffline.Visible = isOffline;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
        }
        private void detailsUC_ShowHideOfflinePanel(bool isClose)
        {
            // Only a true argument closes the form; false is ignored.
            if (isClose)
            {
                this.Close();
            }
        }
        private void SetOfflineActivationDescription()
        {
            // Each numbered step is followed by an extra Append(NewLine), giving one blank line
            // between steps.
            offlineActivationSteps = new StringBuilder();
            offlineActivationSteps.Append(Environment.NewLine);
            offlineActivationSteps.AppendLine("Offline Activation Steps:");
            offlineActivationSteps.Append(Environment.NewLine);
            offlineActivationSteps.AppendLine(@"1) Go to the installation folder of SmartVisio ""YourDrive\Program Files\torraRix Technologies\SmartVisio4TFS"".");
            offlineActivationSteps.Append(Environment.NewLine);
            offlineActivationSteps.AppendLine(@"2) Run ""SystemInfoUtility.exe"" and send the generated system key and the activation key that was shared" + Environment.NewLine + @"      with you at the time of purchase to support@licensing.example");
            offlineActivationSteps.Append(Environment.NewLine);
            offlineActivationSteps.AppendLine(@"3) You will receive the offline activation key from support@licensing.example in next 24 hours.");
            offlineActivationSteps.Append(Environment.NewLine);
            offlineActivationSteps.AppendLine(@"4) Once you get the offline activation key click SmartVisio4TFS Tab > About > Activate > check offline" + Environment.NewLine + @"     checkbox and enter the offline activation key.");
            offlineActivationSteps.Append(Environment.NewLine);
            offlineActivationSteps.AppendLine(@"5) Product Activation message will appear and product will get activated.");
        }
        private void chkbxActivateOffline_CheckStateChanged(object sender, EventArgs e)
        {

            // Checked grows the form by 178 pixels and docks the steps panel at the top; unchecked
            // restores a fixed height and docks it at the bottom.
            if (chkbxActivateOffline.CheckState == CheckState.Checked)
            {
                //get steps for offline activation
                btn_Next.Enabled = false;
                btn_GenerateRequestFile.Visible = true;
                this.Height += 178;

                stepsPnl.Controls.Add(detailsUC);
                stepsPnl.Dock = DockStyle.Top;
                // Controls[0] is detailsUC, the only child ever added to stepsPnl.
                stepsPnl.Controls[0].BringToFront();
                stepsPnl.Controls[0].Show();
                stepsPnl.BringToFront();
                stepsPnl.Show();
            }
            else
            {
                btn_Next.Enabled = true;
                btn_GenerateRequestFile.Visible = false;
                // Resetting to a fixed 257 instead of subtracting 178 keeps the height from
                // drifting over repeated toggles.
                this.Height = 257;
                stepsPnl.Dock = DockStyle.Bottom;
                stepsPnl.SendToBack();
                // Clear removes detailsUC from the panel without disposing it, so the same
                // instance can be added again on the next check.
                stepsPnl.Controls.Clear();
            }
        }
        private void btn_GenerateRequestFile_Click(object sender, EventArgs e)
        {
            try
            {
                string actvaitonKey = this.onlineActivationUc1.ActivationKey;
                string emailId = this.onlineActivationUc1.UserId;
                // Read before the input check, so the serial lookup runs even when the request is
                // then rejected.
                string systemSerial = Utility.GetMotherBoardSerial();

                // The same key prompt is shown whether the key or the user id is blank or
                // whitespace.
                if (string.IsNullOrEmpty(actvaitonKey) || string.IsNullOrEmpty(emailId) || string.IsNullOrWhiteSpace(actvaitonKey) || string.IsNullOrWhiteSpace(emailId))
                {
                    MessageBox.Show("Please provide an activation key.", this.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                else
                {
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    // The default file name is the user id with a .bin extension.
                    saveFileDialog.FileName = emailId + ".bin";
                    saveFileDialog.Filter = "Binary files (*.bin)|";
                    // Cancelling the dialog or ending with an empty name writes nothing.
                    if ((saveFileDialog.ShowDialog() == DialogResult.OK) && (!string.IsNullOrEmpty(saveFileDialog.FileName)))
                    {
                        _licenseInvoker.GenerateOfflineActivationKey(actvaitonKey, emailId, true, true, systemSerial, saveFileDialog.FileName);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        private void btn_Next_Click(object sender, EventArgs e)
        {
            try
            {
                // Reset first, so a failed or thrown attempt never leaves an earlier success
                // standing.
                ProductValidated = false;
                string actvaitonKey = this.onlineActivationUc1.ActivationKey;
                bool isFloatinglicense = this.onlineActivationUc1.IsFloatingLicenseSelected;
                string floatingServerUrl = this.onlineActivationUc1.FloatingServiceUrl;

                // An empty key is accepted only for a floating license; for floating, the URL
                // checks below decide instead.
                if (string.IsNullOrEmpty(actvaitonKey) && !isFloatinglicense)
                {
                    MessageBox.Show("Please provide an activation key.", this.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                if (isFloatinglicense)
                {
                    if (string.IsNullOrEmpty(floatingServerUrl) || string.IsNullOrWhiteSpace(floatingServerUrl))
                    {
                        MessageBox.Show("Please provide server url.", this.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    else if (!Uri.IsWellFormedUriString(floatingServerUrl, UriKind.Absolute))
                    {
                        MessageBox.Show("Please provide valid server url.", this.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    else if (!string.IsNullOrEmpty(floatingServerUrl))
                    {
                        // The server URL is handed to the invoker before validation, so a later
                        // failed validation still leaves this URL set.
                        _licenseInvoker.SetFloatingServerUrl(new Uri(floatingServerUrl));
                    }
                }

                // invocation Of Productvalidation
                //adding rules for type of license offline, floting and online
                SmartOfficeLicenseType licenseType = GetLicenseType(onlineActivationUc1);
                string systemSerial = Utility.GetMotherBoardSerial();
                // Uses HostId when it is non-null and otherwise the motherboard serial; an empty
                // HostId is still used, because ?? tests only for null.
                string emailID = _licenseInvoker.HostId ?? systemSerial;
                ProductValidated = _licenseInvoker.OfficeProductValidationActivateKey(actvaitonKey, emailID, licenseType, WithFeatures, systemSerial, false);

                // A failed validation leaves the form open, so the user can correct the input and
                // try again.
                if (ProductValidated)
                {
                    this.btn_Next.DialogResult = DialogResult.OK;
                    this.Close();
                }
            }
            catch
            {
            }
        }
    }
}
