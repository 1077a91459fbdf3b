/*
 * A WinForms control that shows a work item's links in the team foundation LinksControl, docked
 * into the fill panel. The constructor makes sure the connection is open, takes its selected team
 * project and, when that project is a TeamProject2013, keeps its work item store and builds the
 * LinksControl. LoadWorkItemLinks must come after construction, because it uses the links control
 * built there.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Controls;
using SmartOffice.TFSLibrary;

#endregion

namespace SmartOffice.TFSLibrary2013
{
    /// <summary>
    /// VSTS specific implementation of LinktoUC.
    /// </summary>
    public partial class Linkto2013UC : LinktoUC
    {
        #region Data Fields

        private WorkItemStore _workItemStore;
            
        #endregion

        private LinksControl _linkControl;
        private ConnectionInfo _connectionInfo;
        private IContainer components;

        #region Properties

        /// <summary>
        /// Work-item instance selected.
        /// </summary>
        public override WorkItemWrapper SelectedWorkItem { get; set; }
        #endregion
        #region Constructors
        ///<summary>
        /// Linkto UC constructor.
        ///</summary>
        ///<param name="connectionInfo">Connection from which LinkTo UC can get team project.</param>
        public Linkto2013UC(ConnectionInfo connectionInfo)
        {
            // Reopens the stored connection when it is closed or when no project has been taken
            // from it yet, so SelectedTeamProject can be read next.
            if (connectionInfo.State == ConnectionState.Closed || Project == null)
            {
                connectionInfo.OpenExistingConnection();
            }

            Project = connectionInfo.SelectedTeamProject;

            // Sizes the fill panel and wires the Load handler before the links control is added to
            // that panel.
            InitializeComponent();

            if (Project != null)
            {
                var teamProject2013 = Project as TeamProject2013;
                if (teamProject2013 != null)
                {
                    _workItemStore = teamProject2013.Project.Store;

                    // Docked to fill, so the links control takes the whole panel.
                    _linkControl = new LinksControl
                    {
                        // See http://msdn.microsoft.com/en-us/library/dd175779.aspx
                        Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right),
                        Location = new System.Drawing.Point(4, 4),
                        TabIndex = 0,
                        Dock = DockStyle.Fill
                    };
                }

                pnlFill.Controls.Add(_linkControl);

                _connectionInfo = connectionInfo;
            }
        }
        #endregion

        #region Methods

        private void Linkto2013UC_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Load provided bug/task in the work item tab re-sheet.
        /// </summary>
        /// <param name="workItem"></param>
        public override void LoadWorkItemLinks(WorkItemWrapper workItem)
        {
            var workItem2013 = workItem as WorkItemWrapper2013;
            if (workItem2013 != null)
            {
                var wi = workItem2013.WorkItem;
                // Syncs the item and reloads both link collections so the control shows current
                // server links.
                wi.SyncToLatest();
                wi.WorkItemLinks.Refresh();
                wi.Links.Refresh();

                _linkControl.WorkItemDatasource = wi;
                _linkControl.Refresh();

                // Binds a one-element array holding the item to the first DataGridView among the
                // control's direct children, then stops; items of other wrapper types are ignored.
                foreach (var ctrl in _linkControl.Controls)
                {
                    var grid = ctrl as DataGridView;
                    if (grid != null)
                    {
                        grid.DataSource = new[] { wi };
                        return;
                    }
                }
            }                                    
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            // Designer components are released only on an explicit dispose, never from a
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
