using System.Drawing;
using System.Windows.Forms;
using SmartOffice.TFSLibrary;

namespace TalleFen.Forms
{
    /// <summary>
    /// A question box with buttons set by the caller, an optional check box ("Do not ask again") and a comment
    /// that goes with the publish to the team project.
    /// </summary>
    public class MsgBox : Form
    {
        private readonly FlowLayoutPanel buttonPanel;
        private readonly CheckBox chkOption;
        private readonly TextBox txtComments;

        public MsgBox(string message, string title, MessageBoxIcon icon, ConnectionInfo connection)
        {
            Connection = connection;
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(420, 200);
            var lblMessage = new Label { Text = message, Dock = DockStyle.Top, Height = 40 };
            var projectName = connection?.ProjectInformation?.ProjectName;
            var lblComments = new Label { Text = string.IsNullOrEmpty(projectName) ? "Comment:" : "Comment (" + projectName + "):", Dock = DockStyle.Top, Height = 20 };
            txtComments = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical };
            chkOption = new CheckBox { Dock = DockStyle.Bottom, Visible = false };
            buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
            Controls.Add(txtComments);
            Controls.Add(lblComments);
            Controls.Add(lblMessage);
            Controls.Add(chkOption);
            Controls.Add(buttonPanel);
        }

        public ConnectionInfo Connection { get; }

        /// <summary>
        /// The comment the user entered.
        /// </summary>
        public string CommentsDiscription => txtComments.Text;

        public bool CheckboxChecked => chkOption.Checked;

        /// <summary>
        /// Sets the buttons and their results; the button at defaultButton (1-based) is the default.
        /// </summary>
        public void SetButtons(string[] captions, DialogResult[] results, int defaultButton)
        {
            buttonPanel.Controls.Clear();
            for (var index = captions.Length - 1; index >= 0; index--)
            {
                var button = new Button { Text = captions[index], DialogResult = results[index] };
                buttonPanel.Controls.Add(button);
                if (index + 1 == defaultButton)
                    AcceptButton = button;
            }
        }

        public void SetCheckbox(string text)
        {
            chkOption.Text = text;
            chkOption.Visible = true;
        }
    }
}
