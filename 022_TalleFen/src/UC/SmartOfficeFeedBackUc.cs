using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace TalleFen.UC
{
    /// <summary>
    /// The smile/frown feedback box: the user's comment is sent, with the product and system details, as a
    /// feedback work item through the Submit handler.
    /// </summary>
    public class SmartOfficeFeedBackUc : UserControl
    {
        private const string UpdaterFileName = "JaltaNix.AutoUpdater.exe";

        private readonly Label lblMessage;
        private readonly TextBox txtComment;
        private readonly Button btnSubmit;

        public delegate bool ReadyToSubmit(Dictionary<string, string> dictionary, string path);

        public delegate long TelemeteryOperationStart();

        public delegate void TelemeteryOperationEnd(long start, object operation, Dictionary<string, string> properties, Dictionary<string, double> metrics);

        public event ReadyToSubmit Submit;

        public event TelemeteryOperationStart TelemeteryStarts;

        public event TelemeteryOperationEnd TelemeteryEnds;

        public SmartOfficeFeedBackUc()
        {
            Size = new Size(420, 260);
            lblMessage = new Label { Dock = DockStyle.Top, Height = 40 };
            txtComment = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical };
            btnSubmit = new Button { Dock = DockStyle.Bottom, Text = "Submit" };
            btnSubmit.Click += (sender, e) => SubmitFeedback();
            Controls.Add(txtComment);
            Controls.Add(lblMessage);
            Controls.Add(btnSubmit);
        }

        public string LabelMessage { get { return lblMessage.Text; } set { lblMessage.Text = value; } }
        public string SubmitButtonText { get { return btnSubmit.Text; } set { btnSubmit.Text = value; } }
        /// <summary>
        /// "new" hides Control.ProductName. Code holding this control as a Control reads the base
        /// value instead.
        /// </summary>
        public new string ProductName { get; set; }
        public string Title { get; set; }
        public string Rating { get; set; }
        public string OfficeName { get; set; }
        public string OfficeArchitecture { get; set; }
        public string OsArchitecture { get; set; }
        public string OsVersion { get; set; }
        public string SmartOfficeProductVersion { get; set; }
        public string SmartOfficeBuildVersion { get; set; }
        public string MessageTitle { get; set; }
        public string TfsVersion { get; set; }
        public string TeVersion { get; set; }
        public string ServerLanguage { get; set; }
        public bool IsSendSmile { get; set; }

        private void SubmitFeedback()
        {
            // An empty or whitespace comment stops here, before any telemetry starts.
            if (string.IsNullOrWhiteSpace(txtComment.Text))
            {
                MessageBox.Show("Please enter your feedback.", MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // With no telemetry subscriber, the start value is 0.
            var start = TelemeteryStarts?.Invoke() ?? 0;
            // The keys are work item field reference names. Null properties concatenate as empty
            // text in the description.
            var fields = new Dictionary<string, string>
            {
                { "System.Title", Title },
                { "Microsoft.VSTS.Common.Rating", Rating },
                {
                    "System.Description",
                    txtComment.Text + Environment.NewLine + Environment.NewLine +
                    "Product: " + ProductName + " " + SmartOfficeProductVersion + " (" + SmartOfficeBuildVersion + ")" + Environment.NewLine +
                    "Office: " + OfficeName + " " + OfficeArchitecture + Environment.NewLine +
                    "Operating system: " + OsVersion + " " + OsArchitecture + Environment.NewLine +
                    "Server: " + TfsVersion + " " + TeVersion + " " + ServerLanguage
                }
            };
            // GetDirectoryName can return null, and then the path is the bare file name.
            var updaterPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, UpdaterFileName);
            // With no Submit handler, the feedback counts as not sent.
            var submitted = Submit != null && Submit(fields, updaterPath);
            // Telemetry is recorded whether or not the feedback was sent, with "Submitted" set to
            // True or False.
            TelemeteryEnds?.Invoke(start, IsSendSmile ? "SendSmile" : "SendFrown", new Dictionary<string, string> { { "Submitted", submitted.ToString() } }, new Dictionary<string, double>());
            MessageBox.Show(submitted ? "Thank you for your feedback." : "Your feedback could not be sent.", MessageTitle, MessageBoxButtons.OK,
                submitted ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
            // The box closes only on success, so the user's comment stays for another try.
            if (submitted)
                FindForm()?.Close();
        }
    }
}
