using System.Drawing;
using System.Windows.Forms;
using SmartOffice.TFSLibrary;

namespace TalleFen.Forms
{
    /// <summary>
    /// Shows the team project the document is connected to: server, collection, project, process template and
    /// user.
    /// </summary>
    public class ProjectInformationForm : Form
    {
        private readonly ListView listInformation;

        public ProjectInformationForm(ConnectionInfo connectionInfo)
        {
            ConnectionInfo = connectionInfo;
            Text = "Project Information";
            ClientSize = new Size(460, 200);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            listInformation = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.None };
            listInformation.Columns.Add("Name", 140);
            listInformation.Columns.Add("Value", 300);
            var btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(listInformation);
            Controls.Add(btnOk);
            AcceptButton = btnOk;
            // The list is filled when the form loads, so ConnectionInfo is read at that moment,
            // not at construction.
            Load += (sender, e) => FillInformation();
        }

        public ConnectionInfo ConnectionInfo { get; }

        private void FillInformation()
        {
            // Cleared first, so filling the list again does not duplicate rows.
            listInformation.Items.Clear();
            var information = ConnectionInfo?.ProjectInformation;
            // A null connection or missing project information leaves the list empty.
            if (information == null)
                return;
            AddRow("Server", information.ServerName);
            AddRow("Project Collection", information.ProjectCollectionName);
            AddRow("Team Project", information.ProjectName);
            AddRow("Process Template", information.ProcessTemplateName);
            AddRow("User", information.CurrentUser);
            AddRow("Connection", information.State.ToString());
        }

        private void AddRow(string name, string value)
        {
            // A null value is shown as an empty cell.
            listInformation.Items.Add(new ListViewItem(new[] { name, value ?? string.Empty }));
        }
    }
}
