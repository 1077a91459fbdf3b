using System.Linq;
using System.Windows.Forms;

namespace EVLENO.UI.UC
{
    /// <summary>
    /// Index helpers for the selected rows of a DataGridView.
    /// </summary>
    public static class DataGrid
    {
        /// <summary>
        /// The smallest row index among the rows, or -1 when there are none.
        /// </summary>
        public static int MinIndex(DataGridViewSelectedRowCollection rows)
        {
            return rows.Count == 0 ? -1 : rows.Cast<DataGridViewRow>().Min(row => row.Index);
        }

        /// <summary>
        /// The largest row index among the rows, or -1 when there are none.
        /// </summary>
        public static int MaxIndex(DataGridViewSelectedRowCollection rows)
        {
            return rows.Count == 0 ? -1 : rows.Cast<DataGridViewRow>().Max(row => row.Index);
        }

        /// <summary>
        /// True when at least one row is given and the rows form one unbroken block, e.g. rows 2, 3
        /// and 4 but not 2 and 4.
        /// </summary>
        public static bool AllRowsAreContiguous(DataGridViewSelectedRowCollection rows)
        {
            return rows.Count > 0 && MaxIndex(rows) - MinIndex(rows) + 1 == rows.Count;
        }
    }
}
