using System;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Controls;
using SmartOffice.TFSLibrary;

using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace SmartOffice.TFSLibrary2017
{
    /// <summary>
    /// Link panel that hosts the TFS LinksControl for a single work item.
    /// </summary>
    public class Linkto2017UC : LinktoUC
    {
        private WorkItemStore _workItemStore;
        private LinksControl _linkControl;
        private ConnectionInfo _connectionInfo;
        private IContainer components;
        public override WorkItemWrapper SelectedWorkItem { get; set; }

        public Linkto2017UC(ConnectionInfo connectionInfo)
        {
            // Project is still unset at this point, so an existing connection is always reopened
            // before the project is read.
            if (connectionInfo.State == ConnectionState.Failed || Project == null)
            {
                connectionInfo.OpenExistingConnection();
            }

            Project = connectionInfo.SelectedTeamProject;

            InitializeComponent();

            if (Project != null)
            {

                var project = Project as TeamProject2017;

                if (project != null)
                {
                    this._workItemStore = project.Project.Store;
                    this._linkControl = new LinksControl
                    {
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        Location = new Point(4, 4),
                        TabIndex = 0,
                        Dock = DockStyle.Fill
                    };
                }

                // Runs even when the project is not a TeamProject2017, in which case a null
                // control is added and link loading later fails.
                this.pnlFill.Controls.Add(this._linkControl);
                this._connectionInfo = connectionInfo;

            }

        }

        private void Linkto2017UC_Load(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Syncs the item and its links to the latest server state before binding, then binds the
        /// same item to the first inner grid only.
        /// </summary>
        public override void LoadWorkItemLinks(WorkItemWrapper workItem)
        {
            var wrapper = workItem as WorkItemWrapper2017;
            if (wrapper != null)
            {
                var tfsWorkitem = wrapper.WorkItem;

                tfsWorkitem.SyncToLatest();
                tfsWorkitem.WorkItemLinks.Refresh();
                tfsWorkitem.Links.Refresh();
                this._linkControl.WorkItemDatasource = tfsWorkitem;
                this._linkControl.Refresh();
                foreach (var control in _linkControl.Controls)
                {
                    DataGridView dataGridView = control as DataGridView;
                    if (dataGridView != null)
                    {
                        dataGridView.DataSource = new[] { tfsWorkitem };
                        return;
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.pnlFill.Size = new Size(145, 147);

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "Linkto2017UC";
            
            this.Size = new Size(145, 147);
            this.Load += this.Linkto2017UC_Load;

            this.ResumeLayout(false);
        }
    }
}
