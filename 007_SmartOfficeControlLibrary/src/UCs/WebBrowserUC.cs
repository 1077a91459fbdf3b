/*
 * Shows a web page in a user control with a check box docked beneath it; ticking or unticking the
 * box raises EventCheckChanged with the key given at construction and the new state. LoadUrl
 * navigates to the given address or, when that is empty, to the one read through
 * Utility.ReadStringFromRegistry in the constructor, and does nothing if both are empty.
 * SetProgressBarControl adds a centred marquee bar, and the browser's DocumentCompleted event
 * takes it away through RemoveProgressBar.
 */
using System;
using System.Windows.Forms;

namespace SmartOffice.ControlLibrary.UCs
{
    /// <summary>
    /// Panel page that shows a web page, with a "Don't show on connection" check box whose changes
    /// are reported with the app-data key the page was made for, and a progress bar while loading.
    /// The page falls back on the address kept in the registry when none is given.
    /// </summary>
    public class WebBrowserUC : UserControl
    {
        private readonly string _appDataKey;
        private readonly string _defaultUrl;
        private readonly WebBrowser _browser;
        private readonly CheckBox _dontShowOnConnection;
        private ProgressBar _progressBar;

        public event Action<string, bool> EventCheckChanged;

        public WebBrowserUC(string appDataKey, string registryPath, string registryValueName)
        {
            _appDataKey = appDataKey;
            // Read only once, so a registry change after construction is not seen by LoadUrl.
            _defaultUrl = Utility.ReadStringFromRegistry(registryPath, registryValueName);

            _dontShowOnConnection = new CheckBox { Text = "Don't show on connection", Dock = DockStyle.Bottom };
            _dontShowOnConnection.CheckedChanged += (sender, e) =>
            {
                // Copying the handler first means a subscriber removed between the check and the
                // call cannot cause a null call.
                var handler = EventCheckChanged;
                if (handler != null)
                {
                    handler(_appDataKey, _dontShowOnConnection.Checked);
                }
            };
            _browser = new WebBrowser { Dock = DockStyle.Fill };
            _browser.DocumentCompleted += (sender, e) => RemoveProgressBar();
            Controls.Add(_browser);
            // Added after the Fill browser, so WinForms docks the check box first and the browser
            // fills what is left.
            Controls.Add(_dontShowOnConnection);
        }

        public bool DontShowOnConnection
        {
            get { return _dontShowOnConnection.Checked; }
            // Setting a different value from code also raises CheckedChanged, so EventCheckChanged
            // fires for it too.
            set { _dontShowOnConnection.Checked = value; }
        }

        public void LoadUrl(string url, string headers)
        {
            var address = string.IsNullOrEmpty(url) ? _defaultUrl : url;
            if (!string.IsNullOrEmpty(address))
            {
                _browser.Navigate(address, null, null, headers);
            }
        }

        public void Reload()
        {
            _browser.Refresh();
        }

        public void SetProgressBarControl()
        {
            // Keeps repeated calls from stacking several bars.
            if (_progressBar != null)
            {
                return;
            }
            _progressBar = new ProgressBar { Style = ProgressBarStyle.Marquee };
            Controls.Add(_progressBar);
            _progressBar.BringToFront();
            Utility.MoveControlToCentreOfParent(_progressBar);
        }

        public void RemoveProgressBar()
        {
            if (_progressBar == null)
            {
                return;
            }
            Controls.Remove(_progressBar);
            _progressBar.Dispose();
            // Cleared after disposal so the next SetProgressBarControl builds a fresh bar.
            _progressBar = null;
        }
    }
}
