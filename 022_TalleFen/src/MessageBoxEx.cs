using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalleFen
{
    /// <summary>
    /// A message box that closes itself after a time, for results the user need not confirm.
    /// </summary>
    public static class MessageBoxEx
    {
        public static DialogResult Show(string text, string caption, int timeout)
        {
            // Shows an OK button only, with no icon.
            return Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.None, timeout);
        }

        /// <summary>
        /// Shows the message until a button is pressed or the timeout (milliseconds) has passed; the timeout
        /// answers None.
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, int timeout)
        {
            // TopMost keeps the box above Word's window while it waits.
            using (var form = new Form
            {
                Text = caption,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterScreen,
                MinimizeBox = false,
                MaximizeBox = false,
                ShowInTaskbar = false,
                TopMost = true,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Padding = new Padding(12)
            })
            using (var timer = new Timer { Interval = Math.Max(1, timeout) })
            {
                var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
                layout.Controls.Add(new Label { Text = text, AutoSize = true, MaximumSize = new Size(400, 0) });
                var buttonRow = new FlowLayoutPanel { AutoSize = true };
                foreach (var result in Results(buttons))
                    buttonRow.Controls.Add(new Button { Text = result.ToString(), DialogResult = result });
                layout.Controls.Add(buttonRow);
                form.Controls.Add(layout);
                timer.Tick += (sender, e) =>
                {
                    // Stopped first so the tick cannot fire again while the form closes.
                    timer.Stop();
                    form.DialogResult = DialogResult.None;
                    form.Close();
                };
                // Started on Shown, so the timeout counts from when the box appears rather than
                // from when it was built.
                form.Shown += (sender, e) => timer.Start();
                return form.ShowDialog();
            }
        }

        private static DialogResult[] Results(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel:
                    return new[] { DialogResult.OK, DialogResult.Cancel };
                case MessageBoxButtons.YesNo:
                    return new[] { DialogResult.Yes, DialogResult.No };
                case MessageBoxButtons.YesNoCancel:
                    return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                case MessageBoxButtons.RetryCancel:
                    return new[] { DialogResult.Retry, DialogResult.Cancel };
                case MessageBoxButtons.AbortRetryIgnore:
                    return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                // Any button set not listed falls back to a single OK button.
                default:
                    return new[] { DialogResult.OK };
            }
        }
    }
}
