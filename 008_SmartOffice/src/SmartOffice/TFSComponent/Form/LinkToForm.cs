using System;
using System.Linq;
using System.Windows.Forms;
using SmartOffice.TFSLibrary;
using EVLENO.Utility;

namespace SmartOffice.TFSComponent.Form
{
    /// <summary>
    /// Dialog linking the selected work item to other work items, given by id, with a chosen link type.
    /// </summary>
    public class LinkToForm : System.Windows.Forms.Form
    {
        private readonly Label _lblSelected = new Label { Dock = DockStyle.Top, Height = 24 };
        private readonly ComboBox _cmbLinkType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };
        private readonly TextBox _txtIds = new TextBox { Dock = DockStyle.Top };
        private readonly Button _btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
        private readonly Button _btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };

        /// <summary>
        /// Set this and SelectedWorkitem before Init, which shows the item and reads the link types
        /// through them.
        /// </summary>
        public ConnectionInfo TfsConnection { get; set; }

        public WorkItemWrapper SelectedWorkitem { get; set; }

        /// <summary>
        /// Builds the dialog and shows the selected work item.
        /// </summary>
        public void Init()
        {
            Text = "Link to";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            Width = 420;
            Height = 180;
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            buttons.Controls.Add(_btnOk);
            buttons.Controls.Add(_btnCancel);
            Controls.Add(_txtIds);
            Controls.Add(new Label { Text = "Work item ids (comma separated):", Dock = DockStyle.Top });
            Controls.Add(_cmbLinkType);
            Controls.Add(new Label { Text = "Link type:", Dock = DockStyle.Top });
            Controls.Add(_lblSelected);
            Controls.Add(buttons);
            AcceptButton = _btnOk;
            CancelButton = _btnCancel;
            _btnOk.Click += BtnOkClick;
            UpdateDisplay(SelectedWorkitem);
        }

        /// <summary>
        /// Also empties the typed ids. Without a connection or project the link type list stays
        /// empty and OK does nothing.
        /// </summary>
        public void UpdateDisplay(WorkItemWrapper workItem)
        {
            _txtIds.Text = string.Empty;
            _lblSelected.Text = workItem == null ? string.Empty : string.Format("{0} {1}: {2}", workItem.TypeName, workItem.Id, workItem.Title);
            _cmbLinkType.Items.Clear();
            if (TfsConnection != null && TfsConnection.SelectedTeamProject != null)
            {
                _cmbLinkType.Items.AddRange(TfsConnection.SelectedTeamProject.GetAllLinkTypes().Cast<object>().ToArray());
                if (_cmbLinkType.Items.Count > 0) _cmbLinkType.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Links each listed work item; an id that is no work item is skipped.
        /// </summary>
        private void BtnOkClick(object sender, EventArgs e)
        {
            var linkType = _cmbLinkType.SelectedItem as string;
            if (SelectedWorkitem == null || TfsConnection == null || string.IsNullOrEmpty(linkType))
            {
                return;
            }

            // Ids may be separated by commas, semicolons or spaces, so "12, 15;20" gives 12, 15
            // and 20.
            foreach (var text in _txtIds.Text.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int id;
                // Text that is not a number is skipped, and so is the selected item's own id, so
                // it is never linked to itself.
                if (!int.TryParse(text, out id) || id == SelectedWorkitem.Id) continue;
                // A failing id is logged, and the remaining ids are still processed.
                try
                {
                    var target = TfsConnection.SelectedTeamProject.GetWorkItemById(id);
                    if (target != null)
                    {
                        SelectedWorkitem.CreateWorkItemLink(SelectedWorkitem, target, linkType);
                    }
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(GetType(), ex);
                }
            }
        }
    }
}
