using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SmartOffice.TFSLibrary
{
    /// <summary>
    /// List of the project's teams to pick one from; the default team is selected first.
    /// </summary>
    public class TfsTeamsUc : UserControl
    {
        private readonly ListBox _teams;
        private readonly Button _btnOk;

        public TfsTeamsUc(List<TfsTeam> teams, TeamProject teamProject)
        {
            _teams = new ListBox { Dock = DockStyle.Fill, DisplayMember = "Name" };
            _btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            bottom.Controls.Add(_btnOk);
            Controls.Add(_teams);
            Controls.Add(bottom);
            // An empty list leaves nothing selected.
            _teams.Items.AddRange(teams.Cast<object>().ToArray());
            // The default team is preselected, otherwise the first one.
            _teams.SelectedItem = teams.FirstOrDefault(t => t.IsDefault) ?? teams.FirstOrDefault();
            Text = teamProject?.Name;
        }

        /// <summary>
        /// A plain property, not the form's AcceptButton. The hosting form must assign it for Enter
        /// to press OK.
        /// </summary>
        public IButtonControl AcceptButton => _btnOk;

        public TfsTeam SelectedTeam => _teams.SelectedItem as TfsTeam;
    }
}
