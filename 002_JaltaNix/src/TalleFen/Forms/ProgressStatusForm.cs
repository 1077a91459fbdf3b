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
    }
}
