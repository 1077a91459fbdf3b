using System.Windows.Forms;

namespace SmartOffice.TFSLibrary
{
    /// <summary>
    /// Panel showing the links of one work item; the version library fills it in LoadWorkItemLinks.
    /// </summary>
    public abstract class LinktoUC : UserControl
    {
        /// <summary>
        /// Fills the control; the version libraries add their link control to it.
        /// </summary>
        protected Panel pnlFill;

        protected LinktoUC()
        {
            pnlFill = new Panel { Dock = DockStyle.Fill, Name = "pnlFill" };
            Controls.Add(pnlFill);
        }

        public virtual TeamProject Project { get; set; }

        public virtual WorkItemWrapper SelectedWorkItem { get; set; }

        /// <summary>
        /// Fills the panel for the item; libraries that load links when SelectedWorkItem is set
        /// leave this as it is.
        /// </summary>
        public virtual void LoadWorkItemLinks(WorkItemWrapper workItem)
        {
        }
    }
}
