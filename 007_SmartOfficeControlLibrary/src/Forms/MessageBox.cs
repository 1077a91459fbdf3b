using System.Drawing;
using System.Windows.Forms;

namespace SmartOffice.ControlLibrary.Forms
{
    /// <summary>
    /// Question dialog with the given buttons and, when asked for, a check box under the message
    /// (such as "Keep Default Values"); IsChecked tells its state once the dialog is closed.
    /// </summary>
    public class MessageBox : Form
    {
        private readonly CheckBox _checkBox;

        public MessageBox(string message, MessageBoxButtons buttons, bool showCheckBox, string checkBoxText)
        {
            Text = Application.ProductName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;

            var label = new Label { Text = message, AutoSize = true, MaximumSize = new Size(400, 0), Location = new Point(12, 12) };
            Controls.Add(label);
            // top is the next free row. The buttons go under the check box only when it is shown,
            // otherwise straight under the message.
            var top = label.Bottom + 12;
            // The check box is created even when hidden, so IsChecked always works; a hidden box
            // stays unchecked.
            _checkBox = new CheckBox { Text = checkBoxText, AutoSize = true, Visible = showCheckBox, Location = new Point(12, top) };
            Controls.Add(_checkBox);
            if (showCheckBox)
            {
                top = _checkBox.Bottom + 12;
            }

            var left = 12;
            foreach (var result in Results(buttons))
            {
                var button = new Button { Text = result.ToString(), DialogResult = result, Location = new Point(left, top) };
                Controls.Add(button);
                left = button.Right + 6;
                // Escape closes with this result. With YesNoCancel both No and Cancel match, and
                // Cancel, coming last, wins.
                if (result == DialogResult.Cancel || result == DialogResult.No)
                {
                    CancelButton = button;
                }
            }
            // Width fits the wider of message and button row plus a 12 px margin. For example,
            // label right 300 and left 260 give 312.
            ClientSize = new Size(System.Math.Max(label.Right, left) + 12, top + 36);
        }

        public bool IsChecked
        {
            get { return _checkBox.Checked; }
        }

        /// <summary>
        /// Shows the dialog modally and returns the button that closed it.
        /// </summary>
        public new DialogResult Show()
        {
            return ShowDialog();
        }

        private static DialogResult[] Results(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel:
                    return new[] { DialogResult.OK, DialogResult.Cancel };
                case MessageBoxButtons.AbortRetryIgnore:
                    return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                case MessageBoxButtons.YesNoCancel:
                    return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                case MessageBoxButtons.YesNo:
                    return new[] { DialogResult.Yes, DialogResult.No };
                case MessageBoxButtons.RetryCancel:
                    return new[] { DialogResult.Retry, DialogResult.Cancel };
                // Any other value, OK included, gives a single OK button.
                default:
                    return new[] { DialogResult.OK };
            }
        }
    }
}
