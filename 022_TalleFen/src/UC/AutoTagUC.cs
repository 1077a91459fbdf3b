using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SmartOffice.Word.OpenXml.BusinessLogic.ReverseEngineering;

namespace TalleFen.UC
{
    /// <summary>
    /// The heading page of the auto-tag dialog: one row per selected heading level with the work item type it
    /// becomes and the rich text field that takes the text under the heading.
    /// </summary>
    public class AutoTagUC : UserControl
    {
        internal const string SameAsAbove = "Same as above";

        private readonly AutoTagContext _autoTagContext;
        private readonly DataGridView gridLevels;

        public AutoTagUC(ref AutoTagContext autoTagContext)
        {
            _autoTagContext = autoTagContext;
            gridLevels = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            // Without a process template, both lists hold only "Same as above".
            var definitions = autoTagContext.ProcessTemplate?.GetWorkItemDefinitions() ?? new List<SmartOffice.TFSLibrary.WorkItemDefinition>();
            var workItems = new[] { SameAsAbove }.Concat(definitions.Select(definition => definition.Name)).ToArray();
            // Field names are pooled across all work item types, de-duplicated and sorted, after
            // the "Same as above" entry.
            var fields = new[] { SameAsAbove }.Concat(definitions.SelectMany(definition => definition.Fields.Select(field => field.Name)).Distinct().OrderBy(name => name)).ToArray();
            gridLevels.Columns.Add(new DataGridViewTextBoxColumn { Name = "Level", HeaderText = "Heading Level", ReadOnly = true });
            var workItemColumn = new DataGridViewComboBoxColumn { Name = "WorkItem", HeaderText = "Work Item Type" };
            workItemColumn.Items.AddRange(workItems);
            gridLevels.Columns.Add(workItemColumn);
            var fieldColumn = new DataGridViewComboBoxColumn { Name = "RichTextField", HeaderText = "Rich Text Field" };
            fieldColumn.Items.AddRange(fields);
            gridLevels.Columns.Add(fieldColumn);

            // A null level list gives an empty grid.
            foreach (var level in autoTagContext.AllSelectedLevels ?? new List<int>())
            {
                var stored = autoTagContext.FormMappingList.FirstOrDefault(mapping => mapping.level == level);
                // A combo cell's value must be one of its items. A stored mapping whose type or
                // field is no longer offered therefore starts empty.
                var workItem = stored != null && workItems.Contains(stored.workItem) ? stored.workItem : null;
                var richTextField = stored != null && fields.Contains(stored.richTextField) ? stored.richTextField : null;
                gridLevels.Rows.Add(level, workItem, richTextField);
            }
            Controls.Add(gridLevels);
        }

        /// <summary>
        /// Puts the rows into the context's form mappings; false, with a message, when a level has no work item
        /// type or the first level is "Same as above".
        /// </summary>
        public bool CreateMappingList()
        {
            // Commits the cell being edited, so its value is read below.
            gridLevels.EndEdit();
            var mappings = new List<AutoTagMappingsWrapper>();
            foreach (DataGridViewRow row in gridLevels.Rows)
            {
                var workItem = row.Cells["WorkItem"].Value as string;
                // The first row has nothing above it, so "Same as above" is rejected there. For
                // example, with levels 1 and 2, a row for level 1 set to "Same as above" fails.
                if (string.IsNullOrEmpty(workItem) || (mappings.Count == 0 && workItem == SameAsAbove))
                {
                    MessageBox.Show(@"Select a work item type for every heading level.", @"Auto Tag", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }
                mappings.Add(new AutoTagMappingsWrapper
                {
                    level = (int)row.Cells["Level"].Value,
                    workItem = workItem,
                    richTextField = row.Cells["RichTextField"].Value as string,
                    sameasabove = workItem == SameAsAbove
                });
            }
            // The context is replaced only after every row passes. A failed check leaves the
            // earlier mappings untouched.
            _autoTagContext.FormMappingList.Clear();
            _autoTagContext.FormMappingList.AddRange(mappings);
            return true;
        }
    }
}
