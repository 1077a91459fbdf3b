/*
 * Embeds the TFS WorkItemResultGrid in a WinForms user control and exposes it through the
 * WorkItemResultGridUC members. The constructor records the connection, opens it when needed and
 * takes its selected team project. It then builds the grid and wires its row, key and mouse events
 * to the base class's On* methods. LoadFromQuery and LoadFlatQuery run a QueryInfo's text against
 * the project's store and fill the grid. They do nothing until a connection, a project and a query
 * are all present. Selection and row accessors read the grid's rows directly.
 */
using System.Windows.Forms;
using Microsoft.TeamFoundation.WorkItemTracking.Controls;
using SmartOffice.TFSLibrary;
using EVLENO.Utility;
using Query = Microsoft.TeamFoundation.WorkItemTracking.Client.Query;

namespace SmartOffice.TFSLibrary2013
{
	public class WorkItemResultGrid2013UC : WorkItemResultGridUC
	{
		private readonly WorkItemResultGrid _workItemResultGrid;
		private System.ComponentModel.IContainer components;

		public ConnectionInfo ConnectionInfo { get; set; }

		public WorkItemResultGrid2013UC(ConnectionInfo connectionInfo = null)
		{
			InitializeComponent();

			// This runs before the grid exists; with a null connection, ConnectionInfo stays unset
			// and both load methods return early.
			OpenConnectionAndSetTeamProject(connectionInfo);
		   _workItemResultGrid = new WorkItemResultGrid
			{
				Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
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

			base.Controls.Add(_workItemResultGrid);
			// Puts the grid in front of any other child controls so it is drawn on top.
			_workItemResultGrid.BringToFront();
		}

		private void OpenConnectionAndSetTeamProject(ConnectionInfo connectionInfo)
		{
			if (connectionInfo == null)
			{
				return;
			}

			ConnectionInfo = connectionInfo;
			// Reopens the existing connection when it is closed or when no project has been taken
			// yet.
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

		public override void LoadFromQuery(QueryInfo queryInfo, int[] idList)
		{
			if (ConnectionInfo == null || Project == null || queryInfo == null)
			{
				return;
			}
            // idList is not used here; the grid runs the query text as written.
            string queryText = queryInfo.QueryText;
            var teamProject = Project as TeamProject2013;
			if (teamProject != null)
			{
				var query = new Query(teamProject.TFSProject.Store, queryText);
				{
					_workItemResultGrid.LoadFromQuery(query);
				}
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
			// index must lie between 0 and AllItemCount() - 1, or the grid's row collection
			// throws.
			return _workItemResultGrid.Rows[index];
		}

		public override void Refresh()
		{
			if (_workItemResultGrid != null)
			{
				_workItemResultGrid.Refresh();
			}
		}

		public override void LoadFlatQuery(QueryInfo queryInfo, int[] idList)
		{
			if (ConnectionInfo == null || Project == null || queryInfo == null)
			{
				return;
			}
			string queryText = queryInfo.QueryText;
			var teamProject = Project as TeamProject2013;
			if(teamProject != null)
			{
				// Unlike LoadFromQuery, this passes idList to the Query along with the text.
				var query = new Query(teamProject.TFSProject.Store, queryText, idList);
				_workItemResultGrid.LoadFromQuery(query);
			}		
		}

        /// <summary>
        /// Row under the pointer: it is set to the entered cell's row index and reset to -1 when
        /// the pointer leaves a cell, so a click outside any cell reports -1.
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

		private void WIResultsGrid_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
		{
			OnCellMouseEnter(e);
            CurrentMouseOverRow = e.RowIndex;
		}

		private void WIResultsGrid_GridMouseClick(object sender, MouseEventArgs e)
		{
            // MouseClick arguments carry no row, so the row last recorded by CellMouseEnter is
            // passed along.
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
			SuspendLayout();
			// 
			// WorkItemResultGrid2013UC
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			Name = "WorkItemResultGrid2013UC";
			Size = new System.Drawing.Size(170, 157);
			ResumeLayout(false);
		}
	}
}
