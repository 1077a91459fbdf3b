/*
 * Hosts the TFS WPF work item editor inside a WinForms user control and drives loading, saving and
 * closing of one work item. CreateNew, EditWorkItem and UnSavedEditWorkItem first make sure the
 * connection is open, then place a work item into the hosted control. The Save and Close buttons
 * act on whatever item the control currently holds. Saving validates the item, stores it and
 * raises Save, while a server-side update conflict is retried as a merged batch save and reported
 * through onExceptionEvent. Close discards pending edits unless IgnoreReset is set, then raises
 * Cancel.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;
using EVLENO.Utility;
using BatchSaveError = Microsoft.TeamFoundation.WorkItemTracking.Client.BatchSaveError;
using SaveFlags = Microsoft.TeamFoundation.WorkItemTracking.Client.SaveFlags;
using VerbatimMessageException = Microsoft.TeamFoundation.WorkItemTracking.Client.VerbatimMessageException;
using WorkItemControl = Microsoft.TeamFoundation.WorkItemTracking.WpfControls.WorkItemControl;

namespace SmartOffice.TFSLibrary2019
{
    public class WorkItemForm2019UC : WorkItemFormUC
    {
        public override event SaveEventHandler Save;
        public override event CancelEventHandler Cancel;

        /// <summary>
        /// Receives the per-item errors from the merged batch save together with this control, so
        /// the handler can show or resolve them.
        /// </summary>
        public delegate void ExceptionDelegate(BatchSaveError[] batchSaveError, UserControl userControl);

        public event ExceptionDelegate onExceptionEvent;

        /// <summary>
        /// The WPF editor whose Item the Save and Close handlers act on; the load methods set that
        /// Item.
        /// </summary>
        private readonly WorkItemControl _control;

        /// <summary>
        /// Set by OpenConnection; the Save handler reads its SelectedTeamProject to build the
        /// wrapper it reports.
        /// </summary>
        private ConnectionInfo2019 _connectionInfo;

        protected override void OnCancel()
        {
            // Reading the event into a local once means the null check and the call use the same
            // delegate, even if a handler unsubscribes in between.
            var myEvent = Cancel;
            myEvent?.Invoke();
        }

        protected override void OnSave(WorkItemWrapper workitem, ArrayList list)
        {
            var myEvent = Save;
            myEvent?.Invoke(workitem, list);
        }

        public override void ShowHideSaveButton(bool isShow)
        {
            btnSave.Visible = isShow;
        }

        public WorkItemForm2019UC()
        {
            InitializeComponent();

            // ElementHost lets the WPF WorkItemControl live in this WinForms panel; stretch
            // alignment plus Fill docking make the editor take the whole area above the button
            // bar.
            var host = new ElementHost();
            _control = new WorkItemControl { ReadOnly = false };

            _control.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            _control.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            host.Child = _control;

            host.Dock = DockStyle.Fill;
            pnlFill.Controls.Add(host);
        }

        public override WorkItemWrapper CreateNew(ConnectionInfo connectionInfo, string workItemType)
        {
            OpenConnection(connectionInfo);
            _connectionInfo = connectionInfo as ConnectionInfo2019;
            if (_connectionInfo != null)
            {
                // The type name indexes the project's WorkItemTypes, and NewWorkItem yields an
                // unsaved item, so the first Save takes the IsNew path; a connection that is not a
                // ConnectionInfo2019 gives null instead.
                var workitem = _connectionInfo.SelectedProject.WorkItemTypes[workItemType].NewWorkItem();
                _control.Item = workitem;
                return new WorkItemWrapper2019(workitem, connectionInfo.SelectedTeamProject);
            }
            return null;
        }

        public override WorkItemWrapper UnSavedEditWorkItem(ConnectionInfo connectionInfo, WorkItemWrapper workItemWrapper)
        {
            OpenConnection(connectionInfo);

            // The connection is opened even when nothing is returned; only a WorkItemWrapper2019
            // carries a client WorkItem the control can show, and the same wrapper instance comes
            // back.
            if (workItemWrapper == null) return null;
            var workitemWrapper2019 = workItemWrapper as WorkItemWrapper2019;
            if (workitemWrapper2019 == null) return null;

            _control.Item = workitemWrapper2019.WorkItem;
            return workItemWrapper;
        }

        private void OpenConnection(ConnectionInfo connectionInfo)
        {
            _connectionInfo = connectionInfo as ConnectionInfo2019;
            // Only a connection still in state None is opened; one that is already open is reused
            // as it is.
            if (connectionInfo.State == ConnectionState.None)
            {
                connectionInfo.Open(null, false, null);
            }
        }

        public override void EditWorkItem(ConnectionInfo connectionInfo, int workItemId)
        {
            OpenConnection(connectionInfo);
            var openedConnection2019 = connectionInfo as ConnectionInfo2019;
            if (openedConnection2019 != null)
            {
                var workitem = openedConnection2019.SelectedProject.Store.GetWorkItem(workItemId);
                // If no item comes back, the control keeps its previous item and the title is left
                // unchanged.
                if (workitem == null) return;
                
                _control.Item = workitem;
                // The title has the form type, id, title, e.g. "Bug: 42 - Fix login".
                Text = workitem.Type.Name + ": " + workitem.Id + " - " + workitem.Title;
            }
        }

        #region IWorkItemFormUC Members

        public override bool ReadOnly
        {
            get { return _control.ReadOnly; }
            set { _control.ReadOnly = value; }
        }

        public override IButtonControl AcceptButton => btnSave;
        public override IButtonControl CancelButton => btnCancel;

        public override bool IgnoreReset { get; set; }
        #endregion

        private void btnSave_Click(object sender, EventArgs e)
        {

            _control.FocusFirstControl();

            var workitem = _control.Item;

            // Unchanged existing items skip validation and saving but still raise Save, with a
            // null list instead of the empty list a real save passes.
            if (workitem.IsDirty || workitem.IsNew)
            {
                try
                {
                    // Validate returns the invalid fields; the item is checked with IsValid and
                    // saved only when that list is empty.
                    var invalids = workitem.Validate();
                    if (invalids.Count == 0)
                    {
                        if (workitem.IsValid())
                        {
                            workitem.Save();
                            // The title is refreshed after Save so that a new item shows the id it
                            // was given; subscribers then get the empty invalid list.
                            Text = workitem.Type.Name + ": " + workitem.Id + " - " + workitem.Title;
                            OnSave(new WorkItemWrapper2019(workitem, _connectionInfo.SelectedTeamProject), invalids);
                        }
                    }
                    else
                    {
                        // Only the first invalid entry is reported, and no event fires; its
                        // reference name, or null if it is not a Field, tells the editor which
                        // field to flag.
                        var errorMsg = (invalids[0] as Field)?.ReferenceName;
                        _control.HandleFirstFieldError(errorMsg);
                    }
                }
                catch (VerbatimMessageException vex)
                {
                    LoggingHelper.LogException(GetType(), vex);
                    MessageBox.Show(vex.Message, "SmartWord4DevOps", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                catch (ItemAlreadyUpdatedOnServerException)
                {
                    // On this conflict the item is saved again as a one-item batch with MergeAll,
                    // and the resulting errors go to onExceptionEvent subscribers instead of a
                    // message box.
                    var workitems = new[] { workitem };
                    var batchSaveErrors = workitem.Store.BatchSave(workitems, SaveFlags.MergeAll);
                    onExceptionEvent?.Invoke(batchSaveErrors, this);
                }
                catch (Exception ex)
                {
                    // Other failures are logged and shown to the user; the form stays open and no event fires.
                    LoggingHelper.LogException(GetType(), ex);
                    MessageBox.Show(ex.Message, "SmartWord4DevOps", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                OnSave(new WorkItemWrapper2019(workitem, _connectionInfo.SelectedTeamProject), null);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                var workitem = _control.Item;

                // With no item loaded, Close does nothing and Cancel is not raised.
                if (workitem != null)
                {
                    // Setting IgnoreReset keeps the edits in the item when closing; otherwise
                    // Reset discards unsaved changes before Cancel is raised.
                    if (!IgnoreReset)
                    {
                        workitem.Reset();
                    }
                    OnCancel();
                }
            }
            catch (Exception ex)
            {
                // Any failure here, including one from Reset or a Cancel handler, is only logged,
                // so Cancel may not have been raised.
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel pnlBottom;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Panel pnlFill;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.pnlFill = new System.Windows.Forms.Panel();
            this.pnlBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlBottom
            // 
            this.pnlBottom.Controls.Add(this.btnCancel);
            this.pnlBottom.Controls.Add(this.btnSave);
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottom.Location = new System.Drawing.Point(0, 596);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(1058, 50);
            this.pnlBottom.TabIndex = 1;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.btnCancel.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btnCancel.Location = new System.Drawing.Point(970, 12);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "&Close";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnSave
            // 
            this.btnSave.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.btnSave.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btnSave.Location = new System.Drawing.Point(889, 12);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 0;
            this.btnSave.Text = "&Save";
            this.btnSave.UseVisualStyleBackColor = false;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // pnlFill
            // 
            this.pnlFill.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlFill.Location = new System.Drawing.Point(0, 0);
            this.pnlFill.Name = "pnlFill";
            this.pnlFill.Size = new System.Drawing.Size(1058, 596);
            this.pnlFill.TabIndex = 2;
            // 
            // WorkItemFormUC
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlFill);
            this.Controls.Add(this.pnlBottom);
            this.Name = "WorkItemFormUC";
            this.Size = new System.Drawing.Size(1058, 646);
            this.pnlBottom.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
