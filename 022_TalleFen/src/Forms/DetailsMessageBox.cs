using System.Drawing;
using System.Windows.Forms;

namespace TalleFen.Forms
{
    /// <summary>
    /// A message with a details box below it (e.g. the work item types and fields a change concerns).
    /// </summary>
    public class DetailsMessageBox : Form
    {
        public DetailsMessageBox(string message, string details, MessageBoxButtons buttons)
        {
            Text = "SmartWord4DevOps";
            FormBorderStyle = FormBorderStyle.Sizable;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(480, 300);
            var lblMessage = new Label { Text = message, Dock = DockStyle.Top, Height = 48 };
            var txtDetails = new TextBox { Text = details, Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both };
            var buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
            // With right-to-left flow, Cancel is added first so it sits on the right and OK sits
            // to its left.
            if (buttons == MessageBoxButtons.OKCancel)
                buttonPanel.Controls.Add(new Button { Text = MessageBoxButtonCaption.Cancel, DialogResult = DialogResult.Cancel });
            var btnOk = new Button { Text = MessageBoxButtonCaption.Ok, DialogResult = DialogResult.OK };
            buttonPanel.Controls.Add(btnOk);
            // Enter answers OK.
            AcceptButton = btnOk;
            Controls.Add(txtDetails);
            Controls.Add(lblMessage);
            Controls.Add(buttonPanel);
        }
    }
}
