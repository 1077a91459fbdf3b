using System.Drawing;
using System.Windows.Forms;
using SmartOffice.TFSLibrary;

namespace TalleFen.Forms
{
    /// <summary>
    /// Asked before a query's work items are placed in the document: where they go, whether the block is only
    /// reserved (empty), read-only, and whether the team's default values filter the items.
    /// </summary>
    public class PreQueryDialog : Form
    {
        private readonly CheckBox chkCursorPosition;
        private readonly CheckBox chkEmptyBlock;
        private readonly CheckBox chkReadOnly;
        private readonly CheckBox chkFilterTeamDefaults;

        public PreQueryDialog(QueryInfo queryInfo, int totalWiCount)
        {
            Text = "Get Work Items";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(380, 200);
            var layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(8) };
            // A null query shows only "Query: " with no name.
            layout.Controls.Add(new Label { AutoSize = true, Text = "Query: " + queryInfo?.QueryName });
            layout.Controls.Add(new Label { AutoSize = true, Text = "Work items: " + totalWiCount });
            // Insertion at the cursor is the only option checked by default.
            chkCursorPosition = new CheckBox { AutoSize = true, Text = "Insert at the cursor position", Checked = true };
            chkEmptyBlock = new CheckBox { AutoSize = true, Text = "Insert an empty query block" };
            chkReadOnly = new CheckBox { AutoSize = true, Text = "Read-only (report)" };
            chkFilterTeamDefaults = new CheckBox { AutoSize = true, Text = "Filter by the team's default values" };
            layout.Controls.Add(chkCursorPosition);
            layout.Controls.Add(chkEmptyBlock);
            layout.Controls.Add(chkReadOnly);
            layout.Controls.Add(chkFilterTeamDefaults);
            var buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
            var btnCancel = new Button { Text = MessageBoxButtonCaption.Cancel, DialogResult = DialogResult.Cancel };
            var btnOk = new Button { Text = MessageBoxButtonCaption.Ok, DialogResult = DialogResult.OK };
            // With right-to-left flow, Cancel is added first so it sits rightmost.
            buttonPanel.Controls.Add(btnCancel);
            buttonPanel.Controls.Add(btnOk);
            AcceptButton = btnOk;
            // Esc answers Cancel.
            CancelButton = btnCancel;
            Controls.Add(layout);
            Controls.Add(buttonPanel);
        }

        /// <summary>
        /// Read these properties after ShowDialog returns. The check boxes keep their state until
        /// the form is disposed.
        /// </summary>
        public bool CursorPosition => chkCursorPosition.Checked;

        public bool EmptyBlock => chkEmptyBlock.Checked;

        public bool IsReadOnly => chkReadOnly.Checked;

        public bool FilterTeamDefaultValues => chkFilterTeamDefaults.Checked;
    }
}
