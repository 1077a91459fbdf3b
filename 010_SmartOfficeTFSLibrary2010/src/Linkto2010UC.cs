/*
 * Supplies a link dialog control for the connection's selected team project, reopening the
 * connection first when it is closed. When the project is a TeamProject2010, a
 * LinkDialogRelatedLinkControl is docked into the pnlFill panel and the project's work item store
 * and the connection are kept in fields; for any other project the panel stays empty.
 */
#region Using Directives

using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.TeamFoundation.WorkItemTracking.Controls;
using EVLENO.Utility;
using SmartOffice.TFSLibrary;

#endregion

namespace SmartOffice.TFSLibrary2010
{
    public class Linkto2010UC : LinktoUC
    {
        #region Vaiiables

        private Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemStore _workItemStore;
        private LinkDialogRelatedLinkControl _linkControl;

        private ConnectionInfo _connectionInfo;


        #endregion

        #region Constructors

        public Linkto2010UC(ConnectionInfo connectionInfo)
        {
            // Reopens the stored connection when it is closed or when no project is held yet,
            // before the selected project is read from it.
            if (connectionInfo.State == ConnectionState.Closed || Project == null)
            {
                connectionInfo.OpenExistingConnection();
            }
          
            Project = connectionInfo.SelectedTeamProject;

            InitializeComponent();
            if (Project != null)
            {
                var project2010 = Project as TeamProject2010;
                if (project2010 != null)
                {
                    _workItemStore = project2010.Project.Store;
                    // Dock fill makes the control take the whole panel, whatever the anchor and
                    // location say.
                    _linkControl = new LinkDialogRelatedLinkControl
                    {
                        Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right,
                        Location = new System.Drawing.Point(4, 4),
                        TabIndex = 0,
                        Dock = DockStyle.Fill
                    };

                    this.pnlFill.Controls.Add(_linkControl);
                    _connectionInfo = connectionInfo;
                }
            }
        }
        #endregion

        #region Properties

        public override TeamProject Project { get; set; }

        #endregion

        private IContainer components = null;

        /// <summary>
        /// Releases the components container when disposing explicitly, then lets the base class
        /// release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets font-based scaling and the control's default size; the docked link control is added
        /// by the constructor after this runs.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Linkto2010UC
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "Linkto2010UC";
            this.Size = new System.Drawing.Size(96, 102);
            this.ResumeLayout(false);
        }
    }
}
