using System.Drawing;
using System.Windows.Forms;

namespace SmartOffice.ControlLibrary.Forms
{
    /// <summary>
    /// Dialog that hosts a caller-made input control (a combo box, a text box) under a prompt, with
    /// OK and Cancel; SelectedValue is the control's text when closed with OK, else null.
    /// </summary>
    public class InputBox : Form
    {
        private readonly Control _inputControl;

        public InputBox(Control inputControl, string prompt, string fieldName)
        {
            _inputControl = inputControl;
            Text = prompt;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;

            var label = new Label { Text = fieldName, AutoSize = true, Location = new Point(12, 12) };
            inputControl.Location = new Point(12, 36);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.Location = new Point(inputControl.Right - 2 * ok.Width - 6, inputControl.Bottom + 12);
            cancel.Location = new Point(inputControl.Right - cancel.Width, ok.Top);
            Controls.AddRange(new[] { label, inputControl, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(inputControl.Right + 12, ok.Bottom + 12);
        }

        public string SelectedValue
        {
            get { return DialogResult == DialogResult.OK ? _inputControl.Text : null; }
        }
    }
}
