using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SmartOffice.TFSLibrary;
using EVLENO.Utility;

namespace SmartOffice.TFSComponent.UC
{
    /// <summary>
    /// Panel for creating a work item linked to the selected one: link type, work item type, title,
    /// area and iteration; Create hands the choice to OnCreateNew.
    /// </summary>
    public class CreateLinkedWorkItemUC : UserControl
    {
        /// <summary>
        /// Argument order differs from the on-screen order: link type comes last. Handlers must
        /// follow this order.
        /// </summary>
        public delegate void OnEnterEventHandler(string type, string title, string area, string iteration, string linkType);

        public event OnEnterEventHandler OnCreateNew;

        private readonly ComboBox _cmbLinkType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
        private readonly ComboBox _cmbType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
        private readonly TextBox _txtTitle = new TextBox { Dock = DockStyle.Fill };
        private readonly ComboBox _cmbArea = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
        private readonly ComboBox _cmbIteration = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
        private readonly Button _btnCreate = new Button { Text = "Create", Dock = DockStyle.Right };

        public CreateLinkedWorkItemUC()
        {
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 6 };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 90));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            AddRow(layout, "Link type:", _cmbLinkType);
            AddRow(layout, "Work item type:", _cmbType);
            AddRow(layout, "Title:", _txtTitle);
            AddRow(layout, "Area:", _cmbArea);
            AddRow(layout, "Iteration:", _cmbIteration);
            // The button sits in the field column of the last row, under the five fields.
            layout.Controls.Add(_btnCreate, 1, 5);
            Controls.Add(layout);
            _btnCreate.Click += BtnCreateClick;
        }

        public ConnectionInfo TfsConnection { get; set; }

        public List<WorkItemDefinition> WorkitemTypes { get; set; }

        private static void AddRow(TableLayoutPanel layout, string label, Control control)
        {
            // Each row holds two controls, so the third call sees 4 controls and fills row 2. This
            // holds only while rows are added through here before the button.
            var row = layout.Controls.Count / 2;
            layout.Controls.Add(new Label { Text = label, Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleLeft }, 0, row);
            layout.Controls.Add(control, 1, row);
        }

        /// <summary>
        /// Fills the lists from the connection's project and the known work item types.
        /// </summary>
        public void UpdateDisplay()
        {
            // Clearing first keeps a refresh from doubling the entries. Nothing is selected
            // afterwards, and SetDefaultValue does that.
            ClearAll();
            if (TfsConnection == null || TfsConnection.SelectedTeamProject == null)
            {
                return;
            }

            try
            {
                var project = TfsConnection.SelectedTeamProject;
                Fill(_cmbLinkType, project.GetAllLinkTypes());
                // When WorkitemTypes is set, it replaces the project's own work item types.
                Fill(_cmbType, WorkitemTypes != null ? WorkitemTypes.Select(w => w.Name) : project.GetWorkItemTypes());
                Fill(_cmbArea, project.GetProjectAreaPaths(TfsConnection));
                Fill(_cmbIteration, project.GetProjectIterations(TfsConnection));
            }
            catch (Exception ex)
            {
                // After a failure, the lists filled before the failing call keep their entries.
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        private static void Fill(ComboBox comboBox, IEnumerable<string> values)
        {
            // A null sequence leaves the box empty, and null or empty names are dropped.
            if (values == null) return;
            comboBox.Items.AddRange(values.Where(v => !string.IsNullOrEmpty(v)).Cast<object>().ToArray());
        }

        /// <summary>
        /// Empties the title and selects the first entry of each list.
        /// </summary>
        public void SetDefaultValue()
        {
            _txtTitle.Text = string.Empty;
            foreach (var comboBox in new[] { _cmbLinkType, _cmbType, _cmbArea, _cmbIteration })
            {
                // -1 clears the selection when a list is empty.
                comboBox.SelectedIndex = comboBox.Items.Count > 0 ? 0 : -1;
            }
        }

        public void ClearAll()
        {
            _txtTitle.Text = string.Empty;
            foreach (var comboBox in new[] { _cmbLinkType, _cmbType, _cmbArea, _cmbIteration })
            {
                comboBox.Items.Clear();
            }
        }

        private void BtnCreateClick(object sender, EventArgs e)
        {
            var handler = OnCreateNew;
            if (handler != null)
            {
                // A list with no selection passes null for its argument. The title goes as typed
                // and may be empty.
                handler(_cmbType.SelectedItem as string, _txtTitle.Text, _cmbArea.SelectedItem as string,
                    _cmbIteration.SelectedItem as string, _cmbLinkType.SelectedItem as string);
            }
        }
    }
}
