/*
 * Lets the user choose user-based, offline or floating licensing and keeps the activation key and
 * server URL text in properties the parent reads. Each radio change raises IsOfflineLicense.
 * Floating swaps the activation-key row for the server-URL row, and the other choices swap back
 * and clear the URL. The username row is filled only through SetUserName.
 */
using System;
using LMLib.Helpers;
using System.Diagnostics;
using System.Windows.Forms;

namespace LMLib.UC
{
    public partial class OnlineActivationUc : UserControl
    {
        /// <summary>
        /// Both are updated on every TextChanged and stay null until the matching box is first
        /// edited.
        /// </summary>
        protected internal string ActivationKey { get; set; }
        protected internal string FloatingServiceUrl { get; set; }
        public bool IsOnlineLicenseSelected => rdbtnOnlineLicense.Checked;
        public bool IsOfflineLicenseSelected => rdBtnOfflineLicense.Checked;
        public bool IsFloatingLicenseSelected => rdBtnFloatingLicense.Checked;

        public delegate void OfflineLicense(bool isOffline);
        public event OfflineLicense IsOfflineLicense;

        public OnlineActivationUc()
        {
            InitializeComponent();
        }

        protected internal string UserId
        {
            get { return txtBoxUser.Text; }
        }

        private void txtActivationKey_TextChanged(object sender, EventArgs e)
        {
            ActivationKey = txtActivationKey.Text;
        }

        /// <summary>
        /// A null or empty name, or showUsername false, changes nothing, so the box keeps its
        /// earlier text.
        /// </summary>
        public void SetUserName(string userName, bool showUsername)
        {
            try
            {
                if (string.IsNullOrEmpty(userName) || !showUsername)
                {
                    return;
                }
                txtBoxUser.Text = userName;
                txtBoxUser.Visible = true;
                lblUsername.Visible = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Both rows sit at the same position, so only one of them shows at a time. Clearing the
        /// URL raises txtServerUrl_TextChanged, which sets FloatingServiceUrl to empty.
        /// </summary>
        private void ShowHideServerUrl(bool isShow)
        {
            lblServerUrl.Visible = isShow;
            txtServerUrl.Visible = isShow;
            lblActivationKey.Visible = !isShow;
            txtActivationKey.Visible = !isShow;

            if (!isShow)
            {
                txtServerUrl.Text = string.Empty;
            }
        }

        public virtual void OnIsOfflineLicense(bool isoffline)
        {
            var handler = IsOfflineLicense;
            handler?.Invoke(isoffline);
        }

        /// <summary>
        /// CheckedChanged fires when a button is unchecked as well as checked, so one switch
        /// between options runs two of these handlers.
        /// </summary>
        private void rdBtnOffliceLicense_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                OnIsOfflineLicense(true);
                ShowHideServerUrl(false);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
        }

        private void rdbtnOnlineLicense_CheckedChanged(object sender, EventArgs e)
        {
            OnIsOfflineLicense(true);
            ShowHideServerUrl(false);
        }

        /// <summary>
        /// Raises false and shows the URL row in place of the activation key.
        /// </summary>
        private void rdBtnFloatingLicense_CheckedChanged(object sender, EventArgs e)
        {
            OnIsOfflineLicense(false);
            ShowHideServerUrl(true);
        }

        private void txtServerUrl_TextChanged(object sender, EventArgs e)
        {
            FloatingServiceUrl = txtServerUrl.Text;
        }
    }
}
