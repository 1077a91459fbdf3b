/*
 * Hosts the WPF WorkItemControl inside a WinForms user control through an ElementHost, with Save
 * and Close buttons beneath it. Callers bind an item through CreateNew, EditWorkItem or
 * UnSavedEditWorkItem. Each of these first opens the connection if needed and remembers it as a
 * ConnectionInfo2012. Save validates and saves the bound item, then raises Save with a fresh
 * wrapper. If the server copy changed meanwhile, it retries with a merging batch save and hands
 * the errors to onExceptionEvent. Close resets unsaved edits unless IgnoreReset is set, then
 * raises Cancel.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.WpfControls;
using EVLENO.Utility;
using DialogResult = System.Windows.Forms.DialogResult;
using MessageBox = System.Windows.Forms.MessageBox;
using VerticalAlignment = System.Windows.VerticalAlignment;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using SmartOffice.TFSLibrary;


namespace SmartOffice.TFSLibrary2012
{
    public class WorkItemForm2012UC : WorkItemFormUC
    {
        private readonly WorkItemControl _control;
        private ConnectionInfo2012 _connectionInfo;

        private System.ComponentModel.IContainer components;
        private Panel pnlBottom;
        private Button btnCancel;
        private Button btnSave;
        private Panel pnlFill;

        /// <summary>
        /// Signature for reporting the results of the merge retry that runs after a save conflict,
        /// together with the control that raised it.
        /// </summary>
        public delegate void ExceptionDelegate(BatchSaveError[] batchSaveError, UserControl userControl);
        public event ExceptionDelegate onExceptionEvent;


        public override event SaveEventHandler Save;

        public override event CancelEventHandler Cancel;

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot leave a null delegate to invoke.
        /// </summary>
        protected override void OnCancel()
        {
            var handler = Cancel;
            if (handler != null)
            {
                handler();
            }
        }

        protected override void OnSave(WorkItemWrapper workitem, ArrayList list)
        {
            var handler = Save;
            if (handler == null)
            {
                return;
            }
            handler(workitem, list);
        }

        public override void ShowHideSaveButton(bool isShow)
        {
            btnSave.Visible = isShow;
        }

        /// <summary>
        /// InitializeComponent must run first because it creates pnlFill, which receives the
        /// ElementHost. Stretch alignment plus Fill docking let the WPF form grow with the panel.
        /// </summary>
        public WorkItemForm2012UC()
        {
            InitializeComponent();
            var elementHost = new ElementHost();
            _control = new WorkItemControl {ReadOnly = false};
            _control.VerticalAlignment = VerticalAlignment.Stretch;
            _control.HorizontalAlignment = HorizontalAlignment.Stretch;
            elementHost.Child = _control;
            elementHost.Dock = DockStyle.Fill;
            pnlFill.Controls.Add(elementHost);
        }

        #region Public Members

        /// <summary>
        /// If the connection is not a ConnectionInfo2012, null is returned and the control keeps
        /// whatever item it showed before.
        /// </summary>
        public override WorkItemWrapper CreateNew(ConnectionInfo connectionInfo, string workItemType)
        {
            OpenConnection(connectionInfo);
            var connection = connectionInfo as ConnectionInfo2012;
            if (connection != null)
            {
                var item = connection.SelectedProject.WorkItemTypes[workItemType].NewWorkItem();
                _control.Item = item;
                return new WorkItemWrapper2012(item, connectionInfo.SelectedTeamProject);
            }

            return null;
        }

        /// <summary>
        /// Binds an item that already exists in memory, unsaved edits included, without reloading
        /// it from the store. The connection is opened even when the wrapper turns out to be null
        /// or of another type.
        /// </summary>
        public override WorkItemWrapper UnSavedEditWorkItem(ConnectionInfo connectionInfo, WorkItemWrapper workItemWrapper)
        {
            OpenConnection(connectionInfo);
            if (workItemWrapper == null)
            {
                return null;
            }

            WorkItemWrapper2012 workItemWrapper2012 = workItemWrapper as WorkItemWrapper2012;
            if (workItemWrapper2012 == null)
            {
                return null;
            }
            _control.Item = workItemWrapper2012.WorkItem;
            return workItemWrapper;
        }

        #endregion

        /// <summary>
        /// _connectionInfo becomes null for connection types other than ConnectionInfo2012. Open is
        /// called only in the NotConnected state, so an already open connection is reused.
        /// </summary>
        private void OpenConnection(ConnectionInfo connectionInfo)
        {
            _connectionInfo = connectionInfo as ConnectionInfo2012;
            if (connectionInfo.State == ConnectionState.NotConnected)
            {
                connectionInfo.Open(null, false, null);
            }
        }

        public override void EditWorkItem(ConnectionInfo connectionInfo, int workItemId)
        {
            OpenConnection(connectionInfo);
            _connectionInfo = connectionInfo as ConnectionInfo2012;
            if (_connectionInfo != null)
            {
                // If the store returns no item, the control and the title stay as they were.
                var item = _connectionInfo.SelectedProject.Store.GetWorkItem(workItemId);
                if (item == null)
                {
                    return;
                }
                _control.Item = item;
                // For example, a Bug with id 42 and title "Login fails" gives "Bug: 42 - Login
                // fails".
                this.Text = item.Type.Name + ": " + item.Id + " - " + item.Title;
            }
        }

        public override bool ReadOnly
        {
            get { return _control.ReadOnly; }
            set { _control.ReadOnly = value; }
        }


        #region Event

        /// <summary>
        /// Only dirty or new items are validated and saved. An unchanged item goes straight to
        /// OnSave with a null list.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            WorkItem item = _control.Item;
            if (item.IsDirty || item.IsNew)
            {
                try
                {
                    // Validate returns the fields that break their rules; an empty list means the
                    // item may be saved.
                    ArrayList validate = item.Validate();
                    if (validate.Count == 0)
                    {
                        // When IsValid is false, nothing is saved and no event is raised.
                        if (item.IsValid())
                        {
                            item.Save();

                            // The title is rebuilt after Save because a new item only gets its id
                            // from the server when it is saved.
                            this.Text = item.Type.Name + ": " + item.Id + " - " + item.Title;

                            OnSave(new WorkItemWrapper2012(item, _connectionInfo.SelectedTeamProject), validate);
                        }
                    }
                    else
                    {
                        // Only the first failing entry is passed on, and only if it is a Field.
                        // Otherwise the reference name handed to the control is null.
                        string firstFailedFieldReferenceName = (validate[0] as Field)?.ReferenceName;
                        _control.HandleFirstFieldError(firstFailedFieldReferenceName);
                    }
                }
                catch (VerbatimMessageException ex)
                {
                    // The server message is shown to the user unchanged.
                    LoggingHelper.LogException(GetType(), ex);
                    MessageBox.Show(ex.Message, "SmartWord4DevOps", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                catch (ItemAlreadyUpdatedOnServerException)
                {
                    // The item changed on the server since it was loaded. It is sent again through
                    // BatchSave with MergeAll, and the resulting errors go to onExceptionEvent.
                    // With no subscriber, those errors are dropped.
                    WorkItem[] workItems = { item };

                    BatchSaveError[] errors = item.Store.BatchSave(workItems, SaveFlags.MergeAll);
                    if (onExceptionEvent != null)
                    {
                        onExceptionEvent(errors, this);
                    }
                }
                catch (Exception ex)
                {
                    // Other failures are logged and shown to the user.
                    LoggingHelper.LogException(GetType(), ex);
                    MessageBox.Show(ex.Message, "SmartWord4DevOps", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                OnSave(new WorkItemWrapper2012(item, _connectionInfo.SelectedTeamProject), null);
            }
        }

        /// <summary>
        /// With no item bound, nothing is reset and Cancel is not raised. Reset discards the item's
        /// unsaved edits, and failures here are only logged, not shown.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                WorkItem item = _control.Item;
                if (item != null)
                {
                    if (!IgnoreReset)
                    {
                        item.Reset();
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
        /// Lets a hosting form wire Enter to Save and Escape to Close.
        /// </summary>
        public override IButtonControl AcceptButton
        {
            get { return btnSave; }
        }

        public override IButtonControl CancelButton
        {
            get { return btnCancel; }
        }

        public override bool IgnoreReset { get; set; }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// pnlFill is added before pnlBottom, so docking gives the bottom panel its 50 pixels first
        /// and the fill panel takes the remaining space.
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
            btnCancel.Click += btnCancel_Click;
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
            btnSave.Click += btnSave_Click;
            // 
            // pnlFill
            // 
            pnlFill.Dock = DockStyle.Fill;
            pnlFill.Location = new System.Drawing.Point(0, 0);
            pnlFill.Name = "pnlFill";
            pnlFill.Size = new System.Drawing.Size(1058, 596);
            pnlFill.TabIndex = 2;
            // 
            // WorkItemFormUC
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
    }
}
