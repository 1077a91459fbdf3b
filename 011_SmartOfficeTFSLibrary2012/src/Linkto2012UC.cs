using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Controls;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2012
{
    /// <summary>
    /// Defines a custom UserControl for allowing the users to select Existing work items and provides the
    /// control for adding an existing work item as a related link in the Link Requirements dialog.
    /// </summary>
    public class Linkto2012UC : LinktoUC
    {
        /// <summary>
        /// Variable to hold the work item store object
        /// </summary>
        private WorkItemStore _workItemStore;

        /// <summary>
        /// Variable to hold the LinkDialogRelatedLinkControl Object
        /// </summary>
        private LinkDialogRelatedLinkControl _linkControl;

        /// <summary>
        /// Variable to hold the ConnectionInfo Object
        /// </summary>
        private ConnectionInfo _connectionInfo;

        /// <summary>
        /// Variable to hold the Container Object
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Creates an instance of the Linkto2012UC class. This is the constructor of this class.
        /// </summary>
        /// <param name="connectionInfo">ConnectionInfo instance.</param>
        public Linkto2012UC(ConnectionInfo connectionInfo)
        {
            // Project is read here before this constructor assigns it, so the check sees whatever
            // value the base class already holds. An inactive connection is reopened before its
            // selected project is used.
            if (connectionInfo.State == ConnectionState.Inactive || Project == null)
            {
                connectionInfo.OpenExistingConnection();
            }

            // The project is taken from the connection after any reopen, so a newly chosen project
            // is picked up here.
            Project = connectionInfo.SelectedTeamProject;
            // Designer setup runs before the link control is added, so the fill panel already
            // exists when the control is placed in it.
            this.InitializeComponent();
            if (this.Project != null)
            {
                TeamProject2012 prj2012 = this.Project as TeamProject2012;

                // Only a 2012 project wrapper carries the client object model Project whose Store
                // is needed. For any other wrapper the store, the link control and the connection
                // stay null.
                if (prj2012 != null)
                {
                    this._workItemStore = prj2012.Project.Store;
                    // The control is docked to fill the panel, so the anchor and location values
                    // have no visible effect while Dock is Fill.
                    this._linkControl = new LinkDialogRelatedLinkControl
                    {
                        Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                                                   | AnchorStyles.Left)
                                                  | AnchorStyles.Right))),
                        Location = new System.Drawing.Point(4, 4),
                        TabIndex = 0,
                        Dock = DockStyle.Fill,
                    };
                    
                    this.pnlFill.Controls.Add(this._linkControl);

                    this._connectionInfo = connectionInfo;
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The control added to pnlFill is disposed through the Controls collection, not
            // through components.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // Linkto2012UC
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "Linkto2012UC";
            this.Size = new System.Drawing.Size(155, 111);
            this.ResumeLayout(false);
        }
    }
}
