/*
 * Hosts the WPF work item editor in a Windows Forms user control, with Save and Close buttons
 * docked beneath it. A caller first loads an item through CreateNew, UnSavedEditWorkItem or
 * EditWorkItem. Each of these opens the connection if it is closed and places the item in the one
 * shared editor. The buttons then act on whatever item the editor holds: Save validates and writes
 * it, retries with a merge on a server conflict, and raises Save with a wrapper; Close can reset
 * unsaved edits before raising Cancel.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.WpfControls;
using SmartOffice.TFSLibrary;
using EVLENO.Utility;
using BatchSaveError = Microsoft.TeamFoundation.WorkItemTracking.Client.BatchSaveError;
using SaveFlags = Microsoft.TeamFoundation.WorkItemTracking.Client.SaveFlags;

namespace SmartOffice.TFSLibrary2015
{
    /// <summary>
    /// Summary description for WorkItemFormUC.
    /// </summary>
    public class WorkItemForm2015UC : WorkItemFormUC
    {
        /// <summary>
        /// Created once in the constructor; the load methods only swap its Item, so both buttons
        /// act on the item most recently loaded.
        /// </summary>
        private readonly WorkItemControl _control;
        /// <summary>
        /// Set by OpenConnection on every load, and null when the connection is not the 2015 kind.
        /// The save handler reads its SelectedTeamProject to build the wrapper, so an item must be
        /// loaded before Save is clicked.
        /// </summary>
        private ConnectionInfo2015 _connectionInfo;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        private Panel pnlBottom;
        private Button btnCancel;
        private Button btnSave;
        private Panel pnlFill;

        public override event SaveEventHandler Save;
        public override event CancelEventHandler Cancel;
        /// <summary>
        /// Raised only when a save meets a server-side update conflict.
        /// </summary>
        public event ExceptionDelegate onExceptionEvent;

        protected override void OnCancel()
        {
            // The delegate is copied before the null check, so a handler removed between the check
            // and the call cannot cause a null invocation.
            CancelEventHandler handler = Cancel;
            if (handler != null)
            {
                handler();
            }
        }

        protected override void OnSave(WorkItemWrapper workitem, ArrayList list)
        {
            SaveEventHandler handler = Save;
            if (handler != null)
            {
                handler(workitem, list);
            }
        }

        public override void ShowHideSaveButton(bool isShow)
        {
            btnSave.Visible = isShow;
        }

        /// <summary>
        /// The designer panels are built first so that pnlFill exists; the editable WPF editor then
        /// sits in an ElementHost that fills pnlFill and stretches with it.
        /// </summary>
        public WorkItemForm2015UC()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Create an ElementHost control for hosting the WpfWorkItemControl.
            var e = new ElementHost();

            _control = new WorkItemControl { ReadOnly = false };
            _control.VerticalAlignment = VerticalAlignment.Stretch;
            _control.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            e.Child = _control;
            e.Dock = DockStyle.Fill;
            pnlFill.Controls.Add(e);
        }

        /// <summary>
        /// workItemType must name a type defined in the selected project. Returns null and shows
        /// nothing when the connection is not the 2015 kind, but the connection has still been
        /// opened.
        /// </summary>
        public override SmartOffice.TFSLibrary.WorkItemWrapper CreateNew(ConnectionInfo connectionInfo, string workItemType)
        {
            OpenConnection(connectionInfo);
            _connectionInfo = connectionInfo as ConnectionInfo2015;

            if (_connectionInfo != null)
            {
                WorkItem workItem = _connectionInfo.SelectedProject.WorkItemTypes[workItemType].NewWorkItem();
                _control.Item = workItem;
                return new SmartOffice.TFSLibrary2015.WorkItemWrapper2015(workItem, connectionInfo.SelectedTeamProject);
            }
            return null;
        }

        /// <summary>
        /// Shows an item already held in memory, such as a new unsaved one, without fetching it.
        /// Returns null for a null or non-2015 wrapper, and the editor then keeps its previous
        /// item.
        /// </summary>
        public override SmartOffice.TFSLibrary.WorkItemWrapper UnSavedEditWorkItem(ConnectionInfo connectionInfo, SmartOffice.TFSLibrary.WorkItemWrapper workItemWrapper)
        {
            OpenConnection(connectionInfo);
            if (workItemWrapper == null)  return null;

            WorkItemWrapper2015 wrapper2015 = workItemWrapper as WorkItemWrapper2015;
            if (wrapper2015 == null) return null;
            _control.Item = wrapper2015.WorkItem;
            return workItemWrapper;
        }

        private void OpenConnection(ConnectionInfo connectionInfo)
        {
            _connectionInfo = connectionInfo as ConnectionInfo2015;

            if (connectionInfo.State == ConnectionState.Closed)
            {
                connectionInfo.Open(null, false, null);
            }
        }

        /// <summary>
        /// Fetches the item by id from the selected project's store and titles the control with its
        /// type, id and title, for example "Bug: 42 - Login fails". If the store returns null,
        /// nothing changes.
        /// </summary>
        public override void EditWorkItem(ConnectionInfo connectionInfo, int workItemId)
        {
            OpenConnection(connectionInfo);
            var info = connectionInfo as ConnectionInfo2015;

            if (info != null)
            {
                WorkItem workItem = info.SelectedProject.Store.GetWorkItem(workItemId);
                if (workItem == null) return;
                _control.Item = workItem;
                Text = String.Format("{0}: {1} - {2}", workItem.Type.Name, workItem.Id, workItem.Title);
            }
        }

        public override bool ReadOnly
        {
            set
            {
                _control.ReadOnly = value;
            }
            get
            {
                return _control.ReadOnly;
            }
        }

        public override IButtonControl AcceptButton
        {
            get { return btnSave; }
        }

        public override IButtonControl CancelButton
        {
            get { return btnCancel; }
        }

        /// <summary>
        /// When true, Close keeps the item's unsaved edits instead of resetting them.
        /// </summary>
        public override bool IgnoreReset { get; set; }

        /// <summary>
        /// An unchanged, already saved item skips validation and the server and raises Save with a
        /// null list. A successful save raises it with the empty validation list, so handlers can
        /// tell the two cases apart by null versus empty.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            _control.FocusFirstControl();
            WorkItem workItem = _control.Item;
            if (workItem.IsDirty || workItem.IsNew)
            {
                try
                {
                    // Only an empty Validate result goes on to IsValid and Save; when IsValid is
                    // false, nothing is saved and no event is raised.
                    ArrayList validationFailedList = workItem.Validate();
                    if (validationFailedList.Count == 0)
                    {
                        if (workItem.IsValid())
                        {
                            workItem.Save();
                            // The title is rebuilt after saving because a new item gets its id
                            // from the save.
                            Text = String.Format("{0}: {1} - {2}", workItem.Type.Name, workItem.Id, workItem.Title);
                            OnSave(new SmartOffice.TFSLibrary2015.WorkItemWrapper2015(workItem, _connectionInfo.SelectedTeamProject), validationFailedList);
                        }
                    }
                    else
                    {
                        // Only the first entry is shown to the user, and it is passed on as a
                        // string: a field gives its reference name; any other entry type arrives as null.
                        var failedField = validationFailedList[0] as Field;
                        var failedList = failedField != null ? failedField.ReferenceName : validationFailedList[0] as string;
                        _control.HandleFirstFieldError(failedList);
                    }
                    return;
                }
                catch (VerbatimMessageException ex)
                {
                    LoggingHelper.LogException(GetType(), ex);
                    System.Windows.Forms.MessageBox.Show(ex.Message, "SmartWord4DevOps", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                catch (Microsoft.TeamFoundation.WorkItemTracking.Client.ItemAlreadyUpdatedOnServerException)
                {
                    // The server copy changed after the item was loaded. The item is saved again
                    // with MergeAll, and the resulting errors go to onExceptionEvent subscribers;
                    // with no subscriber, they are dropped.
                    var workItems = new WorkItem[] { workItem };
                    BatchSaveError[] errors = workItem.Store.BatchSave(workItems, SaveFlags.MergeAll);
                    if (onExceptionEvent != null)
                    {
                        onExceptionEvent(errors, this);
                    }
                }
                catch (Exception ex)
                {
                    // Other failures are logged and shown to the user, and the form
                    // stays open.
                    LoggingHelper.LogException(GetType(), ex);
                    System.Windows.Forms.MessageBox.Show(ex.Message, "SmartWord4DevOps", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                OnSave(new SmartOffice.TFSLibrary2015.WorkItemWrapper2015(workItem, _connectionInfo.SelectedTeamProject), null);
            }
        }

        /// <summary>
        /// With no item loaded, nothing happens. Any exception, including one from Reset, is only
        /// logged, and Cancel is then not raised.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                WorkItem workItem = _control.Item;

                if (workItem != null)
                {
                    if (!IgnoreReset)
                    {
                        workItem.Reset();
                    }

                    OnCancel();
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            pnlBottom = new Panel();
            btnCancel = new Button();
            btnSave = new Button();
            pnlFill = new Panel();
            pnlBottom.SuspendLayout();
            SuspendLayout();
            // 
            // pnlBottom
            // 
            pnlBottom.Controls.Add(btnCancel);
            pnlBottom.Controls.Add(btnSave);
            pnlBottom.Dock = DockStyle.Bottom;
            pnlBottom.Location = new System.Drawing.Point(0, 596);
            pnlBottom.Name = "pnlBottom";
            pnlBottom.Size = new System.Drawing.Size(1058, 50);
            pnlBottom.TabIndex = 1;
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnCancel.BackColor = System.Drawing.SystemColors.ButtonFace;
            btnCancel.Location = new System.Drawing.Point(970, 12);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(75, 23);
            btnCancel.TabIndex = 1;
            btnCancel.Text = "&Close";
            btnCancel.UseVisualStyleBackColor = false;
            btnCancel.Click += new System.EventHandler(btnCancel_Click);
            // 
            // btnSave
            // 
            btnSave.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnSave.BackColor = System.Drawing.SystemColors.ButtonFace;
            btnSave.Location = new System.Drawing.Point(889, 12);
            btnSave.Name = "btnSave";
            btnSave.Size = new System.Drawing.Size(75, 23);
            btnSave.TabIndex = 0;
            btnSave.Text = "&Save";
            btnSave.UseVisualStyleBackColor = false;
            btnSave.Click += new System.EventHandler(btnSave_Click);
            // 
            // pnlFill
            // 
            pnlFill.Dock = DockStyle.Fill;
            pnlFill.Location = new System.Drawing.Point(0, 0);
            pnlFill.Name = "pnlFill";
            pnlFill.Size = new System.Drawing.Size(1058, 596);
            pnlFill.TabIndex = 2;
            // 
            // WorkItemForm2015UC
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(pnlFill);
            Controls.Add(pnlBottom);
            Name = "WorkItemFormUC";
            Size = new System.Drawing.Size(1058, 646);
            pnlBottom.ResumeLayout(false);
            ResumeLayout(false);

        }
        #endregion Component Designer generated code

        /// <summary>
        /// Carries the errors from the merge-all batch save and the control that raised them.
        /// </summary>
        public delegate void ExceptionDelegate(BatchSaveError[] batchSaveError , UserControl userControl);
    }
}
