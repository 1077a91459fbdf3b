/*
 * Hosts the Team Foundation work item results grid in a Windows Forms user control and adapts it
 * to the shared grid base class. The constructor records and opens the connection and takes its
 * project, then builds a grid that fills the control. The grid's row, key and mouse events are
 * routed to the base class's On methods. The two load methods turn a query's text into a Query on
 * the project's store and load it into the grid; the other members pass straight through to the
 * grid's rows, selection and columns.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Controls;
using SmartOffice.TFSLibrary;
using SmartOffice.TFSLibrary2015;
using Microsoft.TeamFoundation.Client;

namespace SmartOffice.TFSLibrary2015
{
    public class WorkItemResultGrid2015UC : WorkItemResultGridUC
    {
        private readonly WorkItemResultGrid _workItemResultGrid;

        public ConnectionInfo ConnectionInfo { get; set; }

        /// <summary>
        /// With no connection given, ConnectionInfo stays unset, so both load methods return early
        /// until a caller sets it.
        /// </summary>
        public WorkItemResultGrid2015UC(ConnectionInfo connectionInfo = null)
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            OpenConnectionAndSetTeamProject(connectionInfo);

            // Create the TFS work item results control
            _workItemResultGrid = new WorkItemResultGrid
            {
                Anchor =
                    ((((AnchorStyles.Top | AnchorStyles.Bottom)
                    | AnchorStyles.Left)
                    | AnchorStyles.Right)),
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

            // The connection is reopened when it is closed or when no project has been set yet; in
            // either case, Project is then taken from its selected team project.
            if (connectionInfo.State == ConnectionState.Closed || Project == null)
            {
                connectionInfo.OpenExistingConnection();
            }

            Project = connectionInfo.SelectedTeamProject;
        }

        private void WIResultsGrid_RowStateChanged(object sender, DataGridViewRowStateChangedEventArgs e)
        {
            OnRowStateChanged(e);
        }

        /// <summary>
        /// Runs the query text against the project's store; idList is not used here, while
        /// LoadFlatQuery passes it into the Query. Nothing loads when the connection, project or
        /// query is missing or the project is not the 2015 kind.
        /// </summary>
        public override void LoadFromQuery(QueryInfo queryInfo, int[] idList)
        {
            if (ConnectionInfo == null || Project == null || queryInfo == null) return;

            string queryText = queryInfo.QueryText;

            var project = Project as TeamProject2015;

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

        public override DataGridViewRow GetItem(int index)
        {
            return _workItemResultGrid.Rows[index];
        }

        /// <summary>
        /// Guards against Refresh being called before the constructor has assigned the grid.
        /// </summary>
        public override void Refresh()
        {
            if (_workItemResultGrid != null)
            {
                _workItemResultGrid.Refresh();
            }
        }

        public override void LoadFlatQuery(QueryInfo queryInfo, int[] idList)
        {
            if (ConnectionInfo == null || Project == null || queryInfo == null) return;
            string queryText = queryInfo.QueryText;
            var project = Project as TeamProject2015;
            if (project == null) return;
            // The id list is passed to the Query together with the query text.
            var query = new Query(project.TFSProject.Store, queryText, idList);
            _workItemResultGrid.LoadFromQuery(query);
        }

        /// <summary>
        /// Holds the row under the pointer, or -1 after the pointer leaves a cell. A click over row
        /// 3 reports 3, while a click in empty grid space after leaving the cells reports -1.
        /// </summary>
        protected int CurrentMouseOverRow { set; get; }

        private void WIResultsGrid_KeyDown(object sender, KeyEventArgs e)
        {
            OnKeyDown(e);
        }

        private void WIResultsGrid_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            OnCellMouseLeave();
            // Reset only after the base handler runs, so OnCellMouseLeave still sees the row being
            // left.
            CurrentMouseOverRow = -1;
        }

        private void WIResultsGrid_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            OnCellMouseEnter(e);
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
            if (_workItemResultGrid != null)
            {
                _workItemResultGrid.Rows.Clear();
            }
        }

        public override bool AutoGenerateColumns
        {
            set
            {
                _workItemResultGrid.AutoGenerateColumns = value;
            }
            get
            {
                return _workItemResultGrid.AutoGenerateColumns;
            }
        }

        #region Component Designer generated code

        private IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // WorkItemResultGrid2015UC
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = "WorkItemResultGrid2015UC";
            Size = new System.Drawing.Size(170, 157);
            ResumeLayout(false);

        }
        #endregion



        #endregion Component Designer generated code
    }
}
