using System.Linq;
using System.Windows.Forms;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2012.ConfigurationWizard
{
    /// <summary>
    /// Lists the process templates of a project collection; OK closes the hosting form with the
    /// chosen template in SelectedTemplate.
    /// </summary>
    public class ProcessTemplateLibrary2012UC : ProcessTemplateLibraryUc
    {
        private readonly ListBox _templateList;
        private readonly Button _okButton;
        private readonly Button _cancelButton;
        private TfsTeamProjectCollection _projectCollection;

        public ProcessTemplateLibrary2012UC()
        {
            _templateList = new ListBox { Dock = DockStyle.Fill, DisplayMember = "Name" };
            _okButton = new Button { Text = "OK", Dock = DockStyle.Right, Enabled = false };
            _cancelButton = new Button { Text = "Cancel", Dock = DockStyle.Right };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            buttons.Controls.Add(_okButton);
            buttons.Controls.Add(_cancelButton);
            Controls.Add(_templateList);
            Controls.Add(buttons);

            // OK is enabled only while a template is selected.
            _templateList.SelectedIndexChanged += (s, e) => _okButton.Enabled = _templateList.SelectedItem != null;
            _templateList.DoubleClick += (s, e) => Close(DialogResult.OK);
            _okButton.Click += (s, e) => Close(DialogResult.OK);
            _cancelButton.Click += (s, e) => Close(DialogResult.Cancel);
        }

        /// <summary>
        /// Setting the collection fills the list with its templates.
        /// </summary>
        public TfsTeamProjectCollection ProjectCollection
        {
            get { return _projectCollection; }
            set
            {
                _projectCollection = value;
                _templateList.Items.Clear();
                if (value == null) return;
                // Setting the property reloads the list, which drops any selection.
                var headers = value.GetService<IProcessTemplates>().TemplateHeaders();
                // Sorted by Rank, lowest first.
                _templateList.Items.AddRange(headers.OrderBy(h => h.Rank).Cast<object>().ToArray());
            }
        }

        public TemplateHeader SelectedTemplate
        {
            get { return _templateList.SelectedItem as TemplateHeader; }
        }

        private void Close(DialogResult result)
        {
            // OK without a selection is ignored, so a form closed with OK from here always has
            // SelectedTemplate set.
            if (result == DialogResult.OK && SelectedTemplate == null) return;
            var form = FindForm();
            // Outside a form nothing closes.
            if (form == null) return;
            form.DialogResult = result;
            form.Close();
        }
    }
}
