/*
 * Hosts the WPF work item form control inside a WinForms user control, with Save and Close buttons
 * below it. CreateNew, UnSavedEditWorkItem and EditWorkItem each open the connection if it is
 * closed and then load a work item into the hosted control. The Save and Close buttons act on
 * whatever item the control holds at that moment. Saving validates the item, stores it and raises
 * Save. A server-side update conflict is saved again as a last-writer-wins batch, and its errors
 * go to onExceptionEvent. Closing resets unsaved edits unless IgnoreReset is set, then raises
 * Cancel.
 */
using System;
using System.Collections;
using System.Windows.Forms.Integration;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.WpfControls;
using SmartOffice.TFSLibrary;
using EVLENO.Utility;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace SmartOffice.TFSLibrary2013
{
	public class WorkItemForm2013UC : WorkItemFormUC
	{
		/// <summary>
		/// Handler for onExceptionEvent; it receives the errors from the conflict batch save in
		/// btnSave_Click plus this form, so the listener can tell which form failed.
		/// </summary>
		public delegate void ExceptionDelegate(BatchSaveError[] batchSaveError, System.Windows.Forms.UserControl userControl);
		
		public event ExceptionDelegate onExceptionEvent;
		/// <summary>
		/// Hosted WPF form; its Item is the work item that every Save and Close click acts on.
		/// </summary>
		private readonly WorkItemControl _control;
		/// <summary>
		/// Assigned on each load and read by btnSave_Click for the team project of the wrapper it
		/// hands to Save; it is null when the connection given is not a ConnectionInfo2013.
		/// </summary>
		private ConnectionInfo2013 _connectionInfo;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel pnlBottom;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.Panel pnlFill;

		public override event SaveEventHandler Save;
		public override event CancelEventHandler Cancel;

		protected override void OnCancel()
		{
			if (Cancel != null)
			{
				Cancel();
			}
		}

		protected override void OnSave(WorkItemWrapper workitem, ArrayList list)
		{
			if (Save != null)
			{
				Save(workitem, list);
			}
		}
		public override void ShowHideSaveButton(bool isShow)
		{
			btnSave.Visible = isShow;
		}

		public WorkItemForm2013UC()
		{
			InitializeComponent();
			// ElementHost lets the WPF control live in WinForms; docking it to fill pnlFill gives
			// the form all the space above the button panel.
			var elementHost = new ElementHost();
			_control = new WorkItemControl
			{
				ReadOnly = false,
				VerticalAlignment = VerticalAlignment.Stretch,
				HorizontalAlignment = HorizontalAlignment.Stretch
			};

			elementHost.Child = _control;
			elementHost.Dock = System.Windows.Forms.DockStyle.Fill;
			pnlFill.Controls.Add(elementHost);
		}

		public override WorkItemWrapper CreateNew(ConnectionInfo connectionInfo, string workItemType)
		{
			OpenConnection(connectionInfo);
			_connectionInfo = connectionInfo as ConnectionInfo2013;
			if (_connectionInfo != null)
			{
				// Looks up the type by name in the selected project; the new item is unsaved, so
				// its IsNew flag makes the Save button validate and store it.
				var tfsWorkItem = _connectionInfo.SelectedProject.WorkItemTypes[workItemType].NewWorkItem();
				_control.Item = tfsWorkItem;
				return new WorkItemWrapper2013(tfsWorkItem, connectionInfo.SelectedTeamProject);
			}

			return null;
		}

		public override WorkItemWrapper UnSavedEditWorkItem(ConnectionInfo connectionInfo, WorkItemWrapper workItemWrapper)
		{
			OpenConnection(connectionInfo);
			if (workItemWrapper == null)
			{
				return null;
			}

			// Only a WorkItemWrapper2013 can be shown; the item is loaded as it stands, pending
			// edits included, and any other wrapper type gives null.
			var workItemWrapper2013 = workItemWrapper as WorkItemWrapper2013;
			if (workItemWrapper2013 == null)
			{
				return null;
			}
				_control.Item = workItemWrapper2013.WorkItem;
			return workItemWrapper;
		}

		private void OpenConnection(ConnectionInfo connectionInfo)
		{
			_connectionInfo = connectionInfo as ConnectionInfo2013;
			// The connection is opened only when Closed, so repeated loads on one connection don't
			// reopen it.
			if (connectionInfo.State == ConnectionState.Closed)
			{
				connectionInfo.Open(null, false, null);
			}
		}


		public override void EditWorkItem(ConnectionInfo connectionInfo, int workItemId)
		{
			OpenConnection(connectionInfo);

			var connection2013 = connectionInfo as ConnectionInfo2013;
            if (connection2013 != null)
            {
				var item = connection2013.SelectedProject.Store.GetWorkItem(workItemId);
				// A missing item leaves the form and its caption as they were.
				if (item == null)
				{
					return;
				}

				_control.Item = item;
				// Caption built from type name, id and title, e.g. "Bug: 42 - Login fails".
				Text = (item.Type.Name + ": " + item.Id + " - " + item.Title);
			}
		}

		public override bool ReadOnly
		{
			get { return _control.ReadOnly; }
			set
			{
				_control.ReadOnly = value;
			}
		}

        public override System.Windows.Forms.IButtonControl AcceptButton
		{
			get { return btnSave; }
		}

        public override System.Windows.Forms.IButtonControl CancelButton
		{
			get { return btnCancel; }
		}

		/// <summary>
		/// When true, Close keeps the item's unsaved edits instead of resetting them.
		/// </summary>
		public override bool IgnoreReset { get; set; }

		private void btnSave_Click(object sender, EventArgs e)
		{
			_control.FocusFirstControl();

			var item = _control.Item;
			// An unchanged, already stored item is not saved again; it goes straight to Save with
			// a null list.
			if (item.IsDirty || item.IsNew)
			{
				try
				{
					var valid = item.Validate();
					// Validate returns the invalid fields; only an empty list leads to saving, and
					// that same empty list is what Save listeners receive.
					if (valid.Count == 0)
					{
						if (item.IsValid())
						{
							item.Save();
							Text = (item.Type.Name + ": " + item.Id + " - " + item.Title);
							OnSave(new WorkItemWrapper2013(item, _connectionInfo.SelectedTeamProject), valid);
						}
					}
					else
					{
						// Only the first invalid field is reported; its reference name lets the
						// control point at it.
						var field = valid[0] as Field;
						var message = field != null ? field.ReferenceName : null;
						_control.HandleFirstFieldError(message);
					}
				}
				catch (VerbatimMessageException ex)
				{
					LoggingHelper.LogException(GetType(), ex);
					System.Windows.Forms.MessageBox.Show(ex.Message,
							"SmartWord4DevOps",
							System.Windows.Forms.MessageBoxButtons.OK,
							System.Windows.Forms.MessageBoxIcon.Warning);
				}
				catch (ItemAlreadyUpdatedOnServerException)
				{
					var errors = new WorkItem[1];
					errors[0] = item;
					// The item changed on the server after it was loaded, so it is saved again as
					// a one-item batch with MergeLastWriterWins; the resulting errors go to
					// onExceptionEvent rather than to a message box.
					var error = item.Store.BatchSave(errors, SaveFlags.MergeLastWriterWins);
					if (onExceptionEvent != null)
					{
						onExceptionEvent(error, this);
					}
				}
				catch (Exception ex)
				{
					LoggingHelper.LogException(GetType(), ex);
					System.Windows.Forms.MessageBox.Show(ex.Message,
							"SmartWord4DevOps",
							System.Windows.Forms.MessageBoxButtons.OK,
							System.Windows.Forms.MessageBoxIcon.Warning);
				}
			}
			else
			{
				OnSave(new WorkItemWrapper2013(item, _connectionInfo.SelectedTeamProject), null);
			}
		}

		#region Methods
		private void btnCancel_Click(object sender, EventArgs e)
		{
			try
			{
				var item = _control.Item;

				// Without an item there is nothing to reset, and Cancel is not raised.
				if (item!=null)
				{
					if (IgnoreReset == false)
					{
                    item.Reset();
                }
                OnCancel();
				}
			}
			catch (Exception ex)
			{
				// Errors from Reset or from a Cancel handler are only logged, so the click never
				// throws.
				LoggingHelper.LogException(GetType(),ex);
			}
		}
		#endregion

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
			pnlBottom = new System.Windows.Forms.Panel();
			btnCancel = new System.Windows.Forms.Button();
			btnSave = new System.Windows.Forms.Button();
			pnlFill = new System.Windows.Forms.Panel();
			pnlBottom.SuspendLayout();
			SuspendLayout();
			// 
			// pnlBottom
			// 
			pnlBottom.Controls.Add(btnCancel);
			pnlBottom.Controls.Add(btnSave);
			pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			pnlBottom.Location = new System.Drawing.Point(0, 596);
			pnlBottom.Name = "pnlBottom";
			pnlBottom.Size = new System.Drawing.Size(1058, 50);
			pnlBottom.TabIndex = 1;
			// 
			// btnCancel
			// 
			btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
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
			btnSave.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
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
			pnlFill.Dock = System.Windows.Forms.DockStyle.Fill;
			pnlFill.Location = new System.Drawing.Point(0, 0);
			pnlFill.Name = "pnlFill";
			pnlFill.Size = new System.Drawing.Size(1058, 596);
			pnlFill.TabIndex = 2;
			// 
			// WorkItemFormUC
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			Controls.Add(pnlFill);
			Controls.Add(pnlBottom);
			Name = "WorkItemFormUC";
			Size = new System.Drawing.Size(1058, 646);
			pnlBottom.ResumeLayout(false);
			ResumeLayout(false);
		}
	}
}
