using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SmartOffice.Word.OpenXml.BusinessLogic.ReverseEngineering;

namespace TalleFen.UC
{
    /// <summary>
    /// The table page of the auto-tag dialog: each table of the selection with the work item type its rows
    /// become, and for the chosen table the field each column goes to.
    /// </summary>
    public class AutoTagTableUc : UserControl
    {
        internal const string SelectWorkItemType = "<Select Work Item Type>";
        internal const string SelectField = "<Select Field>";

        private readonly AutoTagContext _autoTagContext;
        private readonly DataGridView gridTables;
        private readonly DataGridView gridColumns;
        private readonly string[] _fields;
        private int _shownTable = -1;

        public AutoTagTableUc(ref AutoTagContext autoTagContext)
        {
            _autoTagContext = autoTagContext;
            var definitions = autoTagContext.ProcessTemplate?.GetWorkItemDefinitions() ?? new List<SmartOffice.TFSLibrary.WorkItemDefinition>();
            var workItems = new[] { SelectWorkItemType }.Concat(definitions.Select(definition => definition.Name)).ToArray();
            _fields = new[] { SelectField }.Concat(definitions.SelectMany(definition => definition.Fields.Select(field => field.Name)).Distinct().OrderBy(name => name)).ToArray();

            gridTables = NewGrid(DockStyle.Top);
            gridTables.Height = 140;
            gridTables.Columns.Add(new DataGridViewTextBoxColumn { Name = "Table", HeaderText = "Table", ReadOnly = true });
            var workItemColumn = new DataGridViewComboBoxColumn { Name = "WorkItem", HeaderText = "Work Item Type" };
            workItemColumn.Items.AddRange(workItems);
            gridTables.Columns.Add(workItemColumn);
            gridTables.Columns.Add(new DataGridViewCheckBoxColumn { Name = "TagHeaderRow", HeaderText = "Tag Header Row" });

            gridColumns = NewGrid(DockStyle.Fill);
            gridColumns.Columns.Add(new DataGridViewTextBoxColumn { Name = "Column", HeaderText = "Column", ReadOnly = true });
            var fieldColumn = new DataGridViewComboBoxColumn { Name = "Field", HeaderText = "Field" };
            fieldColumn.Items.AddRange(_fields);
            gridColumns.Columns.Add(fieldColumn);

            for (var index = 0; index < autoTagContext.TableList.Count; index++)
            {
                var stored = autoTagContext.TableMappingList.FirstOrDefault(mapping => mapping.TableIndex == index);
                var workItem = stored != null && workItems.Contains(stored.Workitem) ? stored.Workitem : SelectWorkItemType;
                var table = autoTagContext.TableList[index];
                // A table's header row (its look's first row) is left out unless asked for.
                gridTables.Rows.Add(string.IsNullOrEmpty(table.TableName) ? "Table " + (index + 1) : table.TableName, workItem, stored?.TagHeaderRow ?? !table.HasHeaderRow);
            }
            gridTables.SelectionChanged += (sender, e) =>
            {
                // The grid clears its selection when the page is disposed; nothing is shown then.
                if (!Disposing)
                    ShowColumns(TableRowIndex);
            };
            Controls.Add(gridColumns);
            Controls.Add(gridTables);
            ShowColumns(TableRowIndex);
        }

        /// <summary>
        /// The index of the table chosen in the list, or -1.
        /// </summary>
        public int TableRowIndex => gridTables.CurrentRow?.Index ?? (gridTables.Rows.Count > 0 ? 0 : -1);

        private static DataGridView NewGrid(DockStyle dock)
        {
            return new DataGridView
            {
                Dock = dock,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                MultiSelect = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
        }

        /// <summary>
        /// Shows the columns of the table with their fields, after keeping those of the table shown before.
        /// </summary>
        private void ShowColumns(int rowIndex)
        {
            if (_shownTable >= 0 && _shownTable != rowIndex)
                createMappingObj(_shownTable, false);
            gridColumns.Rows.Clear();
            _shownTable = rowIndex;
            if (rowIndex < 0 || rowIndex >= _autoTagContext.TableList.Count)
                return;
            var table = _autoTagContext.TableList[rowIndex];
            var columns = table.Columns ?? new List<string>();
            var stored = _autoTagContext.TableMappingList.FirstOrDefault(mapping => mapping.TableIndex == rowIndex);
            for (var column = 0; column < columns.Count; column++)
            {
                var field = stored?.ColumnFields != null && column < stored.ColumnFields.Count && _fields.Contains(stored.ColumnFields[column])
                    ? stored.ColumnFields[column]
                    : SelectField;
                gridColumns.Rows.Add(columns[column], field);
            }
        }

        /// <summary>
        /// Puts the table's work item type, header row choice and column fields into the context's table
        /// mappings; false when the row is not a table of the selection or, when asked, has no work item type.
        /// </summary>
        public bool createMappingObj(int rowIndex, bool requireWorkItem)
        {
            gridTables.EndEdit();
            gridColumns.EndEdit();
            if (rowIndex < 0 || rowIndex >= _autoTagContext.TableList.Count)
                return false;
            var row = gridTables.Rows[rowIndex];
            var workItem = row.Cells["WorkItem"].Value as string;
            if (requireWorkItem && (string.IsNullOrEmpty(workItem) || workItem == SelectWorkItemType))
            {
                MessageBox.Show(@"Atleast one workitem type is required for every table.", @"Auto Tag", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }
            var mapping = _autoTagContext.TableMappingList.FirstOrDefault(m => m.TableIndex == rowIndex);
            if (mapping == null)
            {
                mapping = new AutoTagTableMappingWrapper { TableIndex = rowIndex };
                _autoTagContext.TableMappingList.Add(mapping);
            }
            mapping.Table = _autoTagContext.TableList[rowIndex];
            mapping.Workitem = workItem;
            mapping.TagHeaderRow = row.Cells["TagHeaderRow"].Value is bool tagHeaderRow && tagHeaderRow;
            if (_shownTable == rowIndex)
                mapping.ColumnFields = gridColumns.Rows.Cast<DataGridViewRow>().Select(column => column.Cells["Field"].Value as string).ToList();
            return true;
        }
    }
}
