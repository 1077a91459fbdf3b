using System;
using System.Windows.Forms;
using Telerik.WinControls.RichTextBox;
using Telerik.WinControls.RichTextBox.Model;

namespace SmartOffice.TFSComponent.Form
{
    /// <summary>
    /// Asks for a link address and its text and inserts the link at the editor's caret.
    /// </summary>
    public class AddHyperlinkForm : System.Windows.Forms.Form
    {
        private readonly RadRichTextBox _editor;
        private readonly TextBox _txtAddress = new TextBox { Dock = DockStyle.Top };
        private readonly TextBox _txtText = new TextBox { Dock = DockStyle.Top };

        public AddHyperlinkForm(RadRichTextBox editor)
        {
            // The link goes in at this editor's caret when OK is accepted.
            _editor = editor;
            Text = "Insert Hyperlink";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            Width = 400;
            Height = 170;
            var btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            var btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            buttons.Controls.Add(btnOk);
            buttons.Controls.Add(btnCancel);
            // Top-docked controls stack in reverse order of adding. The address label therefore
            // ends up topmost, then the address box, the text label and the text box.
            Controls.Add(_txtText);
            Controls.Add(new Label { Text = "Text to display:", Dock = DockStyle.Top });
            Controls.Add(_txtAddress);
            Controls.Add(new Label { Text = "Address:", Dock = DockStyle.Top });
            Controls.Add(buttons);
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            btnOk.Click += BtnOkClick;
        }

        /// <summary>
        /// An address that is no absolute uri is not inserted.
        /// </summary>
        private void BtnOkClick(object sender, EventArgs e)
        {
            Uri uri;
            // The input is trimmed first, and a relative address such as "page.htm" is rejected.
            if (!Uri.TryCreate(_txtAddress.Text.Trim(), UriKind.Absolute, out uri))
            {
                return;
            }

            var text = string.IsNullOrWhiteSpace(_txtText.Text) ? uri.AbsoluteUri : _txtText.Text;
            _editor.InsertHyperlink(new HyperlinkInfo { NavigateUri = uri.AbsoluteUri }, text);
        }
    }
}
