/*
 * Wraps the TFS WorkItemResultGrid in a WinForms user control that runs queries against a 2019
 * team project and lists the resulting work items. The constructor opens the connection and takes
 * its selected team project, then builds the grid, docks it to fill and routes its row, key and
 * mouse events to the base class's On* handlers. LoadFromQuery and LoadFlatQuery build a client
 * Query on the project's work item store, and the selection and row members read straight from the
 * grid.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Controls;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2019
{
    public class WorkItemResultGrid2019UC : WorkItemResultGridUC
    {
        private readonly WorkItemResultGrid _workItemResultGrid;

        private IContainer components;

        /// <summary>
        /// Stays null when the constructor got no connection; every load call then returns without
        /// doing anything.
        /// </summary>
        public ConnectionInfo ConnectionInfo { get; set; }

        public WorkItemResultGrid2019UC(ConnectionInfo connectionInfo = null)
        {
            InitializeComponent();

            OpenConnectionAndSetTeamProject(connectionInfo);

            // AutoGenerateColumns starts true and AutoSizeColumnsMode None, so columns are
            // generated from the bound data and keep their widths instead of resizing to their
            // content.
            _workItemResultGrid = new WorkItemResultGrid
            {
                Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right),
                Location = new System.Drawing.Point(4, 4),
                TabIndex = 0,
                Dock = DockStyle.Fill,
                AutoGenerateColumns = true,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None
            };
            _workItemResultGrid.RowStateChanged += WIResultsGrid_RowStateChanged;
            _workItemResultGrid.KeyDown += WIResultsGrid_KeyDown;
            _workItemResultGrid.CellMouseDoubleClick += WIResultsGrid_CellMouseDoubleClick;
            _workItemResultGrid.MouseClick += WIResultsGrid_GridMouseClick;
            _workItemResultGrid.CellMouseEnter += WIResultsGrid_CellMouseEnter;
            _workItemResultGrid.CellMouseLeave += WIResultsGrid_CellMouseLeave;

            Controls.Add(_workItemResultGrid);
            _workItemResultGrid.BringToFront();
        }

        private void OpenConnectionAndSetTeamProject(ConnectionInfo connectionInfo)
        {
            if (connectionInfo == null) return;

            ConnectionInfo = connectionInfo;
            // connect to tfs server
            if (connectionInfo.State == ConnectionState.None || Project == null)
            {
                connectionInfo.OpenExistingConnection(); // it doesn't hurt to make sure we are connected!
            }
            Project = connectionInfo.SelectedTeamProject;

        }

        private void WIResultsGrid_RowStateChanged(object sender, DataGridViewRowStateChangedEventArgs e)
        {
            OnRowStateChanged(e);
        }

        public override void LoadFromQuery(QueryInfo queryInfo, int[] idList)
        {
            if (ConnectionInfo == null || Project == null || queryInfo == null) return;

            string queryString = queryInfo.QueryText;

            // Only a TeamProject2019 exposes the client store; any other project type leaves the
            // grid untouched, and idList is not used here, unlike in LoadFlatQuery.
            var team2019 = Project as TeamProject2019;
            if(team2019 != null)
            {
                var query = new Query(team2019.TFSProject.Store, queryString);
                _workItemResultGrid.LoadFromQuery(query);
            }
            
        }

        public override int SelectionCount()
        {
            return _workItemResultGrid.SelectedRows.Count;
        }

        public override DataGridViewSelectedRowCollection SelectedItems()
        {
            return _workItemResultGrid.SelectedRows;
        }

        public override DataGridViewRowCollection AllItems()
        {
            return _workItemResultGrid.Rows;
        }

        public override int AllItemCount()
        {
            return _workItemResultGrid.Rows.Count;
        }

        public override DataGridViewRow GetItem(int index)
        {
            // The index must lie within 0 to AllItemCount() - 1; the row collection throws
            // otherwise.
            return _workItemResultGrid.Rows[index];
        }

        public override void Refresh()
        {
            _workItemResultGrid?.Refresh();
        }

        public override void LoadFlatQuery(QueryInfo queryInfo, int[] idList)
        {
            if (ConnectionInfo == null || Project == null || queryInfo == null) return;

            string queryString = queryInfo.QueryText;

            var team2019 = Project as TeamProject2019;
            if (team2019 == null) return;

            // This Query overload also receives idList, so the query is restricted to those work
            // item ids.
            var query = new Query(team2019.TFSProject.Store, queryString, idList);
            _workItemResultGrid.LoadFromQuery(query);
        }

        /// <summary>
        /// Holds the row under the pointer, or -1 after the pointer leaves a cell; a grid click
        /// reports this row instead of computing one from the click position.
        /// </summary>
        protected int CurrentMouseOverRow { get; set; }

        private void WIResultsGrid_KeyDown(object sender, KeyEventArgs e)
        {
            OnKeyDown(e);
        }

        private void WIResultsGrid_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            OnCellMouseLeave();
            // Reset to -1 so that a click on empty grid space after leaving a cell is not
            // attributed to the last row.
            CurrentMouseOverRow = -1;
        }

        private void WIResultsGrid_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            OnCellMouseEnter(e);
            // e.RowIndex is -1 for column header cells, so hovering a header also yields no row.
            CurrentMouseOverRow = e.RowIndex;
        }

        private void WIResultsGrid_GridMouseClick(object sender, MouseEventArgs e)
        {
            OnGridMouseClick(e, CurrentMouseOverRow);
        }

        private void WIResultsGrid_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            OnCellMouseDoubleClick(e);
        }

        public override void ClearRows()
        {
            _workItemResultGrid?.Rows.Clear();
        }

        public override bool AutoGenerateColumns
        {
            get
            {
                return _workItemResultGrid.AutoGenerateColumns;
            }
            set
            {
                _workItemResultGrid.AutoGenerateColumns = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // WorkItemResultGrid2019UC
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "WorkItemResultGrid2019UC";
            this.Size = new System.Drawing.Size(170, 157);
            this.ResumeLayout(false);
        }
    }
}
