/*
 * Base user control for resolving work item conflicts. Designer-wired private handlers each
 * forward to a protected virtual hook that does nothing here, so a subclass supplies all behaviour
 * by overriding those hooks. Each binding source routes both its DataSourceChanged and
 * CurrentChanged events to one hook, so rebinding a source looks to the subclass like a selection
 * change. GetEnumDescription turns enum members into display text from their DescriptionAttribute.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace SmartOffice.TFSLibrary
{
    public partial class ConflictResolutionUC : UserControl
    {
        public ConflictResolutionUC()
        {
            // Creates the controls, binding sources and event wiring; the properties below return
            // null before this runs.
            InitializeComponent();
        }

        public virtual Label HeaderLabel
        {
            get
            {
                return this.lblHeader;
            }
        }

        /// <summary>
        /// Setting DataSource on this source raises DataSourceChanged, which reaches
        /// CurrentChanged.
        /// </summary>
        public virtual BindingSource ServerWorkitemsBindingSource
        {
            get
            {
                return this.serverWorkItemsBindingSource;
            }
        }

        public virtual BindingSource ConflictFieldsBindingSource
        {
            get
            {
                return this.conflictFieldsBindingSource;
            }
        }

        /// <summary>
        /// Nothing in this class reads it.
        /// </summary>
        public ConnectionInfo ConnectionInfo { get; set; }

        /// <summary>
        /// Called from both DataSourceChanged and CurrentChanged of the server work item source.
        /// </summary>
        protected virtual void CurrentChanged(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Reached from the Publish button, which the designer creates disabled, so it fires only
        /// after other code enables that button.
        /// </summary>
        protected virtual void Publish(object sender, EventArgs e)
        {
        }

        protected virtual void ConflictResolution_Load(object sender, EventArgs e)
        {
        }

        protected virtual void CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {

        }

        protected virtual void ConflictFieldDataGridCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {

        }

        /// <summary>
        /// Wired directly to the grid event rather than through a private forwarder, so an override
        /// replaces the handler itself.
        /// </summary>
        protected virtual void dgConflictFields_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {

        }

        /// <summary>
        /// Called from both CurrentChanged and DataSourceChanged of the conflict fields source.
        /// </summary>
        protected virtual void ConflictFieldsCurrentChanged(object sender, System.EventArgs e)
        {

        }

        protected virtual void Btn_LocalWorkItem_Click(object sender, EventArgs e)
        {

        }

        protected virtual void Btn_ServerWorkItem_Click(object sender, EventArgs e)
        {

        }

        protected virtual void Btn_LocalVersionWorkItem_Click(object sender, EventArgs e)
        {

        }

        private void serverWorkItemsBindingSource_DataSourceChanged(object sender, EventArgs e)
        {
            this.CurrentChanged(sender, e);
        }

        private void serverWorkItemsBindingSource_CurrentChanged(object sender, EventArgs e)
        {
            this.CurrentChanged(sender, e);
        }

        private void dgServerWorkitems_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            this.CellFormatting(sender, e);
        }

        private void dgConflictFields_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {

        }

        protected virtual void dgConflictFields_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        private void btnPublish_Click(object sender, EventArgs e)
        {
            this.Publish(sender, e);
        }

        private void ConflictResolutionUC_Load(object sender, EventArgs e)
        {
            this.ConflictResolution_Load(sender, e);
        }

        /// <summary>
        /// The value must be a named member of its enum type, since GetField looks it up by
        /// ToString(); a member marked [Description("Not Started")] yields "Not Started", one
        /// without the attribute yields its own name.
        /// </summary>
        public string GetEnumDescription(Enum value)
        {
            var enumType = value.GetType();
            var valueString = value.ToString();

            var enumFieldInfo = enumType.GetField(valueString);
            // False skips inherited attributes; the result is empty, not null, when the member has
            // none.
            var descriptionAttributes = enumFieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];

            if (descriptionAttributes.Length == 0)
            {
                return valueString;
            }
            else
            {
                // Only the first attribute's text is used.
                return descriptionAttributes[0].Description;
            }
        }

        private void conflictFieldsBindingSource_CurrentChanged(object sender, EventArgs e)
        {
            this.ConflictFieldsCurrentChanged(sender, e);
        }

        private void conflictFieldsBindingSource_DataSourceChanged(object sender, EventArgs e)
        {
            this.ConflictFieldsCurrentChanged(sender, e);
        }

        private void btnLocalWorkItem_Click(object sender, EventArgs e)
        {
            this.Btn_LocalWorkItem_Click(sender, e);
        }

        private void btnServerWorkItem_Click(object sender, EventArgs e)
        {
            this.Btn_ServerWorkItem_Click(sender, e);
        }

        private void btnLocalVersion_Click(object sender, EventArgs e)
        {
            this.Btn_LocalVersionWorkItem_Click(sender, e);
        }
    }
}
