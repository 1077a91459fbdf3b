using System.Linq;
using System.Windows.Forms;

namespace SmartOffice.TFSComponent.UC
{
    internal static class DataGridViewRowExtensions
    {
        /// <summary>
        /// The cell of the row's work item id column (System.Id, or a column titled ID); null when
        /// the grid shows no id.
        /// </summary>
        public static DataGridViewCell GetIdCell(this DataGridViewRow row)
        {
            return row.Cells.Cast<DataGridViewCell>().FirstOrDefault(c =>
                c.OwningColumn != null && (c.OwningColumn.Name == "System.Id" || c.OwningColumn.HeaderText == "ID"));
        }
    }
}
