using System.Windows.Forms;

namespace TalleFen.Forms
{
    /// <summary>
    /// A small status window: a line of text over a progress bar that runs as a marquee or in blocks.
    /// </summary>
    public class ProgressStatusForm : Form
    {
        private readonly Label lblStatus;
        private readonly ProgressBar progressBar;

        public ProgressStatusForm()
        {
            lblStatus = new Label { Dock = DockStyle.Top, Height = 24 };
            progressBar = new ProgressBar { Dock = DockStyle.Top, Height = 20 };
            Controls.Add(progressBar);
            Controls.Add(lblStatus);
            ClientSize = new System.Drawing.Size(360, 56);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
        }

        public void UpdateProgress(string status)
        {
            lblStatus.Text = status;
            lblStatus.Refresh();
        }

        public void SetProgressBarToMarquee()
        {
            progressBar.Style = ProgressBarStyle.Marquee;
        }

        public void SetProgressBarToBlock(int maximum)
        {
            progressBar.Style = ProgressBarStyle.Blocks;
            progressBar.Maximum = maximum;
        }

        public void SetProgressBarValue(int value)
        {
            progressBar.Value = value;
        }

        /// <summary>
        /// True when the form is closed by the code that opened it, false when the user closes it.
        /// </summary>
        public bool NormalCloseCall { get; set; }

        /// <summary>
        /// The team-server connection a worker reads while this form is shown (the add-in's ConnectionInfo).
        /// </summary>
        public dynamic CurrentConnection { get; set; }

        /// <summary>
        /// The process template schema a worker builds while this form is shown (the add-in's ProcessTemplateSchema).
        /// </summary>
        public dynamic ProcessTemplateSchema { get; set; }

        /// <summary>
        /// Shows or hides the progress bar.
        /// </summary>
        public void ShowHide(bool isShow)
        {
            progressBar.Visible = isShow;
        }
    }
}
