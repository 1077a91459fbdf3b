/*
 * Wraps the WorkItemResultGrid control in a WinForms user control. It forwards the grid's events
 * to the base class's On* methods and exposes the grid's rows and selection. The constructor can
 * open a connection and take its selected team project as Project. The two load methods build a
 * Query against that project's store and load it into the grid. Mouse enter and leave events track
 * the hovered row, so that a later click can report which row it landed on.
 */
using System.Windows.Forms;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Controls;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2012
{
    public class WorkItemResultGrid2012UC : WorkItemResultGridUC
    {
        /// <summary>
        /// Set only when the constructor receives a connection. Until it is set, both load methods
        /// return without doing anything.
        /// </summary>
        public ConnectionInfo ConnectionInfo { get; set; }

        readonly WorkItemResultGrid _workItemResultGrid;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// A null connection skips the connection step entirely, leaving ConnectionInfo and Project
        /// as they were.
        /// </summary>
        public WorkItemResultGrid2012UC(ConnectionInfo connectionInfo = null)
        {
            InitializeComponent();
            OpenConnectionAndSetTeamProject(connectionInfo);

            _workItemResultGrid = new WorkItemResultGrid
            {
                Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right),
                Location = new System.Drawing.Point(4, 4),
                TabIndex = 0,
                Dock = DockStyle.Fill,
                AutoGenerateColumns = true,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None
            };

            // Each handler only forwards to the matching base On* method. The cell enter and leave
            // handlers also update CurrentMouseOverRow.
            _workItemResultGrid.RowStateChanged += WIResultsGrid_RowStateChanged;
            _workItemResultGrid.KeyDown += WIResultsGrid_KeyDown;
            _workItemResultGrid.CellMouseDoubleClick += WIResultsGrid_CellMouseDoubleClick;
            _workItemResultGrid.MouseClick += WIResultsGrid_GridMouseClick;
            _workItemResultGrid.CellMouseEnter += WIResultsGrid_CellMouseEnter;
            _workItemResultGrid.CellMouseLeave += WIResultsGrid_CellMouseLeave;


            Controls.Add(_workItemResultGrid);
            // BringToFront keeps the grid above any other child controls of this user control.
            _workItemResultGrid.BringToFront();
        }

        private void OpenConnectionAndSetTeamProject(ConnectionInfo connectionInfo)
        {
            if (connectionInfo == null)
            {
                return;
            }

            ConnectionInfo = connectionInfo;
            // The connection is reopened either when it is not connected or when Project is still
            // unset, even if it is already open.
            if (connectionInfo.State == ConnectionState.NotConnected || Project == null)
            {
                connectionInfo.OpenExistingConnection();
            }
            
                
            // Project follows the connection's selected team project after opening, replacing any
            // earlier value.
            Project = connectionInfo.SelectedTeamProject;
        }

        private void WIResultsGrid_RowStateChanged(object sender, DataGridViewRowStateChangedEventArgs e)
        {
            OnRowStateChanged(e);
        }

        /// <summary>
        /// Returns without loading when the connection, project or query is missing. A project that
        /// is not a TeamProject2012 also loads nothing. The query runs on the query text alone.
        /// </summary>
        public override void LoadFromQuery(QueryInfo queryInfo, int[] idList)
        {
            if (ConnectionInfo == null || Project == null || queryInfo == null)
            {
                return;
            }

            string queryText = queryInfo.QueryText;

            TeamProject2012 project = Project as TeamProject2012;
            if (project != null)
            {
                var query = new Query(project.TFSProject.Store, queryText);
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

        /// <summary>
        /// An index outside 0 to AllItemCount() - 1 makes the row collection throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public override DataGridViewRow GetItem(int index)
        {
            return _workItemResultGrid.Rows[index];
        }

        /// <summary>
        /// The null check covers calls made before the constructor has created the grid.
        /// </summary>
        public override void Refresh()
        {
            if (_workItemResultGrid != null)
            {
                _workItemResultGrid.Refresh();
            }
        }

        /// <summary>
        /// Unlike LoadFromQuery, the id list is passed into the Query together with the text.
        /// </summary>
        public override void LoadFlatQuery(QueryInfo queryInfo, int[] idList)
        {
            if (ConnectionInfo == null || Project == null || queryInfo == null)
            {
                return;
            }

            string queryText = queryInfo.QueryText;

            TeamProject2012 project = Project as TeamProject2012;
            if (project == null)
            {
                return;
            }
            var query = new Query(project.TFSProject.Store, queryText, idList);
            _workItemResultGrid.LoadFromQuery(query);
        }

        /// <summary>
        /// Holds the row index of the last cell entered, or -1 after the pointer leaves a cell. It
        /// starts at 0 before any mouse movement.
        /// </summary>
        protected int CurrentMouseOverRow { get; set; }

        private void WIResultsGrid_KeyDown(object sender, KeyEventArgs e)
        {
            OnKeyDown(e);
        }

        private void WIResultsGrid_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            OnCellMouseLeave();
            CurrentMouseOverRow = -1;
        }

        /// <summary>
        /// Column header cells report a RowIndex of -1, so hovering a header also yields -1.
        /// </summary>
        private void WIResultsGrid_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            OnCellMouseEnter(e);
            CurrentMouseOverRow = e.RowIndex;
        }

        /// <summary>
        /// Reports the hovered row rather than computing one from the click point. For example,
        /// entering row 3 and then clicking passes 3, while clicking on empty grid space after
        /// leaving a cell passes -1.
        /// </summary>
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
            if (_workItemResultGrid != null)
            {
                _workItemResultGrid.Rows.Clear();
            }
        }

        public override bool AutoGenerateColumns
        {
            get { return _workItemResultGrid.AutoGenerateColumns; }
            set { _workItemResultGrid.AutoGenerateColumns = value; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only the size and scaling of the user control are set here; the grid itself is added in
        /// the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // WorkItemResultGrid2012UC
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = "WorkItemResultGrid2012UC";
            Size = new System.Drawing.Size(170, 157);
            ResumeLayout(false);
        }
    }
}
