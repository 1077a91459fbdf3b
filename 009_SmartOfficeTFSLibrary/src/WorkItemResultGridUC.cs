using System.Windows.Forms;

namespace SmartOffice.TFSLibrary
{
    /// <summary>
    /// Grid of the work items a query returns; each version library fills it from its server and
    /// passes the grid's row, key and mouse events on through the On methods here.
    /// </summary>
    public abstract class WorkItemResultGridUC : UserControl
    {
        public delegate void RowStateChangedEventHandler(DataGridViewRowStateChangedEventArgs e);

        public delegate void KeyDownEventHandler(KeyEventArgs e);

        public delegate void CellMouseDoubleClickEventHandler(DataGridViewCellMouseEventArgs e);

        /// <summary>
        /// currentMouseOverRow is the row under the mouse, or -1 outside any row.
        /// </summary>
        public delegate void GridMouseClickEventHandler(MouseEventArgs e, int currentMouseOverRow);

        public delegate void CellMouseEnterEventHandler(DataGridViewCellEventArgs e);

        public delegate void CellMouseLeaveEventHandler();

        public event RowStateChangedEventHandler RowStateChanged;

        public new event KeyDownEventHandler KeyDown;

        public event CellMouseDoubleClickEventHandler CellMouseDoubleClick;

        public event GridMouseClickEventHandler GridMouseClick;

        public event CellMouseEnterEventHandler CellMouseEnter;

        public event CellMouseLeaveEventHandler CellMouseLeave;

        /// <summary>
        /// The team project the grid queries; null until a connection gives one.
        /// </summary>
        public TeamProject Project { get; set; }

        public abstract void LoadFromQuery(QueryInfo queryInfo, int[] idList);

        public abstract void LoadFlatQuery(QueryInfo queryInfo, int[] idList);

        public abstract int SelectionCount();

        public abstract DataGridViewSelectedRowCollection SelectedItems();

        public abstract DataGridViewRowCollection AllItems();

        public abstract int AllItemCount();

        public abstract DataGridViewRow GetItem(int index);

        public abstract void ClearRows();

        public abstract bool AutoGenerateColumns { get; set; }

        protected virtual void OnRowStateChanged(DataGridViewRowStateChangedEventArgs e)
        {
            RowStateChanged?.Invoke(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            KeyDown?.Invoke(e);
        }

        protected virtual void OnCellMouseDoubleClick(DataGridViewCellMouseEventArgs e)
        {
            CellMouseDoubleClick?.Invoke(e);
        }

        protected virtual void OnGridMouseClick(MouseEventArgs e, int currentMouseOverRow)
        {
            GridMouseClick?.Invoke(e, currentMouseOverRow);
        }

        protected virtual void OnCellMouseEnter(DataGridViewCellEventArgs e)
        {
            CellMouseEnter?.Invoke(e);
        }

        protected virtual void OnCellMouseLeave()
        {
            CellMouseLeave?.Invoke();
        }
    }
}
