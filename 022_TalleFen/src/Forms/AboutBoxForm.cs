using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using EVLENO.BaseWordAddIn;

namespace TalleFen.Forms
{
    /// <summary>
    /// The about box: product, version and the user; "Check registration" asks the ribbon for the user and
    /// whether that user holds a licence.
    /// </summary>
    public class AboutBoxForm : Form
    {
        private readonly Label lblUser;
        private readonly Label lblRegistration;

        /// <summary>
        /// The handler returns the user name and reports registration through the ref flag.
        /// </summary>
        public delegate string UserValidation(ref bool isUserRegistered);

        /// <summary>
        /// Raised by "Check registration": returns the user name and sets whether the user is registered.
        /// </summary>
        public event UserValidation UserCredentialValidation;

        public AboutBoxForm(BaseSmartWordAddin smartWordAddin, string userName)
        {
            // This is the version of the assembly holding this form.
            var assembly = Assembly.GetExecutingAssembly().GetName();
            Text = "About " + smartWordAddin.MessageTitle;
            ClientSize = new Size(380, 170);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            var layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(10) };
            layout.Controls.Add(new Label { AutoSize = true, Text = smartWordAddin.MessageTitle, Font = new Font(Font, FontStyle.Bold) });
            layout.Controls.Add(new Label { AutoSize = true, Text = "Version " + assembly.Version });
            lblUser = new Label { AutoSize = true, Text = "User: " + userName };
            lblRegistration = new Label { AutoSize = true };
            layout.Controls.Add(lblUser);
            layout.Controls.Add(lblRegistration);
            var btnCheck = new Button { Text = "Check registration", AutoSize = true };
            btnCheck.Click += (sender, e) => CheckRegistration();
            layout.Controls.Add(btnCheck);
            var btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(layout);
            Controls.Add(btnOk);
            AcceptButton = btnOk;
        }

        private void CheckRegistration()
        {
            // With no subscriber, the button does nothing and both labels keep their text.
            if (UserCredentialValidation == null)
                return;
            // Starts false, so a handler that never sets the flag reads as not registered.
            var isUserRegistered = false;
            var userName = UserCredentialValidation(ref isUserRegistered);
            lblUser.Text = "User: " + userName;
            // An empty user name wins over the flag and shows "No user found."
            lblRegistration.Text = string.IsNullOrEmpty(userName) ? "No user found." : isUserRegistered ? "Registered." : "Not registered.";
        }
    }
}
