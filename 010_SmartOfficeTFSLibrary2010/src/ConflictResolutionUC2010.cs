/*
 * Shows the work items that failed a batch save and lets the user resolve them before
 * republishing. PopulateConflictDataGrid turns each failed BatchSaveError into a
 * ServerWorkitemFields row in the master grid. Moving to a row fills the detail grid of
 * ConflictField entries for a server-update conflict, or shows the message for a validation
 * failure. The user either picks local or server values per field and publishes, or opens the work
 * item in an editing form; a work item that then validates is added to PublishedWorkItems and its
 * row is removed. Once the master list is empty, DialogClose is raised, and most handlers log
 * exceptions through LoggingHelper instead of rethrowing them.
 */
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using EVLENO.Utility;

namespace SmartOffice.TFSLibrary2010
{
    public class ConflictResolutionUC2010 : ConflictResolutionUC
    {
        /// <summary>
        /// This is the last list passed to PopulateConflictDataGrid. ConflictResolution_Load reads
        /// its count, so if it is still null then, the header stays unset and the exception is
        /// logged.
        /// </summary>
        private List<BatchSaveError> _batchSaveErrors;
        /// <summary>
        /// Keyed by work item id as invariant-culture text; each entry holds the conflict field
        /// list created when that item's row last became current.
        /// </summary>
        private Dictionary<string, List<ConflictField>> _existingConflictList;
        /// <summary>
        /// Filled by Publish and Btn_LocalWorkItem_Click with each work item that passed validation
        /// after resolution.
        /// </summary>
        private List<WorkItem> _publishedWorkItems;
        private IContainer components;

        #region Delegates and Events
        public delegate void CloseDialog();

        public event CloseDialog DialogClose;

        /// <summary>
        /// The null check avoids a NullReferenceException when no handler is attached.
        /// </summary>
        protected virtual void OnDialogClose()
        {
            if (DialogClose != null)
            {
                DialogClose();
            }
        }

        #endregion Delegates and Events

        #region Properties

        public List<BatchSaveError> BatchSaveErrors
        {
            get
            {
                return _batchSaveErrors;
            }
            set
            {
                _batchSaveErrors = value;
            }
        }

        /// <summary>
        /// Created lazily on first access, so callers never get null.
        /// </summary>
        public Dictionary<string, List<ConflictField>> ExistingConflictList
        {
            get
            {
                if (_existingConflictList == null)
                {
                    _existingConflictList = new Dictionary<string, List<ConflictField>>();
                }
                return _existingConflictList;
            }
        }

        public List<WorkItem> PublishedWorkItems
        {
            get
            {
                // Uses the same lazy creation through ??, assigning the new list so later calls
                // return the same instance.
                return _publishedWorkItems ?? (_publishedWorkItems = new List<WorkItem>());
            }
        }

        #endregion Properties

        #region Public Methods
        /// <summary>
        /// Stores the list so Load and the later handlers see it, then builds the master grid rows
        /// from it.
        /// </summary>
        public void PopulateConflictDataGrid(List<BatchSaveError> batchSaveErrors)
        {
            try
            {   
                _batchSaveErrors = batchSaveErrors;
                BindDataGridWithWorkItems(_batchSaveErrors);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(),ex);
            }
        }

        #endregion Public Methods

        #region Private Methods

        private void BindDataGridWithWorkItems(List<BatchSaveError> batchSaveErrors)
        {
            try
            {
                // Null or empty input leaves the master binding source untouched, so it keeps any
                // rows it already had.
                if (batchSaveErrors != null && batchSaveErrors.Count > 0)
                {
                    var serversWorkItemFields = new List<ServerWorkitemFields>();
                    if (ServerWorkitemsBindingSource != null)
                    {
                        foreach (var batchSaveError in batchSaveErrors)
                        {
                            WorkItem workItem = batchSaveError.WorkItem;
                            // Only errors that carry an exception get a row, and each new row
                            // starts with the Error status text.
                            if (batchSaveError.Exception != null)
                            {
                                string issue = GetIssueValue(batchSaveError);
                                // Example: work item 42 with a ValidationException gives the row
                                // ("42", its title, the InvalidFile description, the Error
                                // description, the error). The invariant-culture id text matches
                                // the key format used by ExistingConflictList.
                                serversWorkItemFields.Add(new ServerWorkitemFields(workItem.Id.ToString(CultureInfo.InvariantCulture), workItem.Title, issue, GetEnumDescription(PublishingErrorStatusType.Error), batchSaveError));
                            }
                        }

                        // Assigning a new list replaces all master rows at once.
                        ServerWorkitemsBindingSource.DataSource = serversWorkItemFields;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(),ex); 
            }
        }

        /// <summary>
        /// Runs when the master row changes and refreshes the detail view; exceptions are logged.
        /// </summary>
        protected override void CurrentChanged(object sender, EventArgs e)
        {
            try
            {
                SetDataConflictDataSource();
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(),ex); 
            }
        }

        /// <summary>
        /// Set the data source for Local version and Server version of the field values from the textbox
        /// </summary>
        private void SetDataConflictDataSource()
        {
            // A null Current, such as on an empty master list, clears the detail grid.
            var workItemField = ServerWorkitemsBindingSource.Current as ServerWorkitemFields;
            if (workItemField == null)
            {
                ConflictFieldsBindingSource.DataSource = null;
                return;
            }

            if (workItemField.BatchSaveError != null)
            {
                Exception exception = workItemField.BatchSaveError.Exception;
                var workItem = workItemField.BatchSaveError.WorkItem;
                bool hasError = exception != null;
                string id = workItem.Id.ToString(CultureInfo.InvariantCulture);

                //setting the visibility of panel and grid based on the exception type.
                var conflictFieldData = new List<ConflictField>();
                // For a server conflict, the id is registered again with the newly created list,
                // replacing any earlier entry. Revisiting a row therefore starts from a new list.
                if (hasError && exception is ItemAlreadyUpdatedOnServerException)
                {
                    //check for conflict list and then add workitem - exception pair to the existing list.
                    if (ExistingConflictList.ContainsKey(id))
                    {
                        ExistingConflictList.Remove(id);
                        ExistingConflictList.Add(id, conflictFieldData);
                    }
                    else
                    {
                        ExistingConflictList.Add(id, conflictFieldData);
                    }
                    pnlDetailsGrid.Visible = true;
                    pnlDetailsValidation.Visible = false;
                }
                else if (hasError && exception is ValidationException)
                {
                    // For a validation failure, the message panel replaces the field grid.
                    pnlDetailsValidation.Visible = true;
                    pnlDetailsGrid.Visible = false;
                    lblExceptionMessage.Text = exception.Message;
                }

                // This is bound in every branch. A validation row leaves the detail grid empty,
                // and for any other exception type the panels keep whatever visibility the
                // previous row set.
                ConflictFieldsBindingSource.DataSource = conflictFieldData;
            }
        }

        /// <summary>
        /// Writes the user's per-field choice onto the server copy of the work item, then
        /// republishes that item if it validates.
        /// </summary>
        protected override void Publish(Object sender, EventArgs e)
        {
            try
            {
                // If no list is bound, there is nothing to apply.
                var conflictSource = ConflictFieldsBindingSource.DataSource as List<ConflictField>;
                if (conflictSource == null)
                {
                    return;
                }
                WorkItem saveWorkItem = null;
                // saveWorkItem is reassigned on every row, so the validation below looks only at
                // the last row's work item.
                foreach (var conflictData in conflictSource)
                {
                    saveWorkItem = conflictData.ServerWorkItem;
                    if (saveWorkItem != null)
                    {
                        string fieldName = conflictData.FieldTitle; 
                        Field itemField = saveWorkItem.Fields[fieldName];
                        FieldDefinition fDefinition = saveWorkItem.Store.FieldDefinitions[fieldName];
                        // Fields of type Double are left unchanged, because the version values are
                        // strings.
                        if (fDefinition != null && fDefinition.FieldType != FieldType.Double)
                        {
                            // Local wins when both flags are set; with neither set, the field
                            // keeps its server value.
                            if (conflictData.SelectedLocal)
                            {
                                saveWorkItem[itemField.Name] = conflictData.LocalVersion;
                            }
                            else if (conflictData.SelectedServer)
                            {
                                saveWorkItem[itemField.Name] = conflictData.ServerVersion;
                            }
                        }
                    }
                }

                // RemoveCurrent drops the published row, and the binding source moves Current to a
                // remaining row.
                if (saveWorkItem != null && saveWorkItem.IsValid())
                {
                    PublishedWorkItems.Add(saveWorkItem);
                    ServerWorkitemsBindingSource.RemoveCurrent();
                }
                //close dialog if all workitemsare published.
                if (ServerWorkitemsBindingSource.DataSource == null || ServerWorkitemsBindingSource.Count <= 0)
                {
                    // This is raised only once the master list is empty or unbound, so the dialog
                    // stays open while any failed item remains.
                    OnDialogClose();
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(),ex);
            }
        }

        /// <summary>
        /// Example: with 3 errors the header reads "0 of 3 work items were published successfully."
        /// </summary>
        protected override void ConflictResolution_Load(object sender, EventArgs e)
        {
            try
            {
                int totalItems = BatchSaveErrors.Count;
                int failedItem = 0;
                string headerLabelText = string.Format("{0} of {1} {2}", failedItem, totalItems, "work items were published successfully.");
                HeaderLabel.Text = headerLabelText;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(),ex);
            }
        }

        protected override void CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            //do nothing.
        }

        protected override void ConflictFieldDataGridCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            //do nothing
        }

        /// <summary>
        /// Runs after a detail cell edit and keeps the master row's status and the Publish button
        /// in step with whether every detail row has a checked box.
        /// </summary>
        protected override void dgConflictFields_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            //enable publish button when all fields are selected to resolve the conflict.
            bool isAllValidConflictFieldsSelected = CheckAllValidFieldsSelected();
            if (isAllValidConflictFieldsSelected)
            {
                var currentItem = ServerWorkitemsBindingSource.Current as ServerWorkitemFields;
                // The case-insensitive comparison skips the status change and grid refresh when
                // the text already matches.
                if (currentItem != null && currentItem.Status.ToLower() != GetEnumDescription(PublishingErrorStatusType.Pending).ToLower())
                {
                    currentItem.Status = GetEnumDescription(PublishingErrorStatusType.Pending);//Pending
                    dgServerWorkitems.Refresh();
                }
            }
            else
            {
                var currentItem = ServerWorkitemsBindingSource.Current as ServerWorkitemFields;
                if (currentItem != null && currentItem.Status.ToLower() != GetEnumDescription(PublishingErrorStatusType.Error).ToLower())
                {
                    currentItem.Status = GetEnumDescription(PublishingErrorStatusType.Error);;//Error
                    dgServerWorkitems.Refresh();
                }
            }
            // The button state follows the check result in both branches.
            btnPublish.Enabled = isAllValidConflictFieldsSelected;
        }

        /// <summary>
        /// Occurs when current row is changed in the top master grid to display conflicts fields in 
        /// master-details view.
        /// </summary>
        protected override void ConflictFieldsCurrentChanged(object sender, EventArgs e)
        {
            var currentItem = ConflictFieldsBindingSource.Current as ConflictField;
            if (currentItem == null)
            {
                // With no conflict row current, there is nothing to publish.
                btnPublish.Enabled = false;
                if (dgConflictFields != null)
                {
                    string header = string.Format("{0}", "Server Version");
                    // Column 4 is the column captioned as the server version; the generic caption
                    // is restored when no row is current.
                    dgConflictFields.Columns[4].HeaderText = header;
                }
            }
            else
            {
                if (dgConflictFields != null)
                {
                    // When a row is current, the caption shows who last changed the server copy
                    // and when.
                    dgConflictFields.Columns[4].HeaderText = currentItem.ServerVersionHeader;
                }
            }
        }

        /// <summary>
        /// The alternative resolution path: instead of picking values field by field, the user
        /// edits the failed work item in a full form.
        /// </summary>
        protected override void Btn_LocalWorkItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (ServerWorkitemsBindingSource.Current == null)
                    return;

                var currentRow = ServerWorkitemsBindingSource.Current as ServerWorkitemFields;
                if (currentRow == null)
                    return;

                var workItem = currentRow.BatchSaveError.WorkItem;
                if (workItem != null)
                {
                    
                    // The grid's title is copied onto the work item before editing; an empty title
                    // keeps the work item's own title.
                    if (!string.IsNullOrEmpty(currentRow.Title))
                    {
                        workItem.Title = currentRow.Title;
                    }
                   
                    // A null result means building or showing the form threw, and the row is left
                    // in place.
                    var dr = this.EditWorkItemProcess(workItem);
                    if (dr == null)
                    {
                        return ;
                    }
                    // The returned wrapper decides validity, but the raw WorkItem is what gets
                    // recorded as published.
                    if (dr.IsValid())
                    {
                        PublishedWorkItems.Add(workItem);
                        ServerWorkitemsBindingSource.RemoveCurrent();
                    }
                    
                }
                //close dialog if all workitemsare published.
                if (ServerWorkitemsBindingSource.DataSource == null || ServerWorkitemsBindingSource.Count <= 0)
                {
                    OnDialogClose();
                }
              
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(),ex);
            }
        }

       
        /// <summary>
        /// Makes the Local (column 1) and Server (column 3) checkboxes in a row mutually exclusive.
        /// Example: if Server is checked and the user clicks Local, Local reads false, so Server is
        /// cleared and Local becomes true; clicking an already checked box just unchecks it.
        /// </summary>
        protected override void dgConflictFields_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            var grd = sender as DataGridView;
            if (grd != null && grd.CurrentCell is DataGridViewCheckBoxCell)
            {
                if (e.ColumnIndex == 1)//1 - Local cell
                {
                    bool value;
                    // TryParse leaves value false on unparsable text, so such a cell is treated as
                    // unchecked and then becomes checked.
                    Boolean.TryParse(grd[e.ColumnIndex, e.RowIndex].Value.ToString(), out value);
                    if (!value)
                    {
                        bool val;
                        Boolean.TryParse(grd[3, e.RowIndex].Value.ToString(), out val);
                        if (val)
                        {
                            grd[3, e.RowIndex].Value = false;
                        }
                    }
                    grd[e.ColumnIndex, e.RowIndex].Value = !value;
                    // EndEdit commits the toggled value to the grid.
                    grd.EndEdit();
                }
                else if (e.ColumnIndex == 3)//Server cell
                {
                    bool value;
                    Boolean.TryParse(grd[e.ColumnIndex, e.RowIndex].Value.ToString(), out value);
                    if (!value)
                    {
                        bool val;
                        var grdCell = grd[1, e.RowIndex];
                        Boolean.TryParse(grdCell.Value.ToString(), out val);
                        if (val)
                        {
                            grdCell.Value = false;
                        }
                    }
                    grd[e.ColumnIndex, e.RowIndex].Value = !value;
                    grd.EndEdit();
                }
            }
        }

        #endregion Private Methods
        /// <summary>
        /// Returns true only if every row has at least one checked checkbox cell, and stops at the
        /// first row without one. With no rows it returns false, so Publish stays disabled.
        /// </summary>
        private bool CheckAllValidFieldsSelected()
        {
            try
            {
                bool isAllValid = false;
                foreach (DataGridViewRow row in dgConflictFields.Rows)
                {
                    var isRowValid = false;
                    foreach (var cell in row.Cells.OfType<DataGridViewCheckBoxCell>().ToList())
                    {
                        bool val;
                        Boolean.TryParse(cell.Value.ToString(), out val);
                        if (val)
                        {
                            isRowValid = true;
                        }
                    }
                    // The flag is overwritten per row rather than combined; the early break below
                    // is what makes it mean "every row".
                    isAllValid = isRowValid;
                    
                    if (!isAllValid) //Break at last of loop if not valid
                    {
                        break;
                    }
                }

                return isAllValid;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(),ex); 
            }
            return false;
        }

        /// <summary>
        /// Finds a field's display name by reference name, ignoring case. It returns an empty
        /// string for a null work item, no match, or an exception.
        /// </summary>
        private string GetFieldName(WorkItem serverWorkItem, string fieldReferenceName)
        {
            try
            {
                if (serverWorkItem == null)
                {
                    return string.Empty;
                }
                var field = serverWorkItem.Fields.Cast<Field>().ToList().Find(f => f.ReferenceName.ToLower() == fieldReferenceName.ToLower());
                return field != null ? field.Name : string.Empty;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(),ex); 
            }
            return string.Empty;
        }

        /// <summary>
        /// Maps the exception type to the Issue column text; null and unrecognised types give
        /// "Unknown".
        /// </summary>
        private string GetIssueValue(BatchSaveError saveError)
        {
            if (saveError == null)
                return "Unknown";

            if (saveError.Exception is ItemAlreadyUpdatedOnServerException)
            {
                return GetEnumDescription(PublishingErrorIssueType.Conflict);
            }
            else if (saveError.Exception is ValidationException)
            {
                return GetEnumDescription(PublishingErrorIssueType.InvalidFile);
            }
            else 
                return "Unknown";
        }

        /// <summary>
        /// Builds a work item form for the item, wraps the item for the 2010 layer, and shows the
        /// form modally in a fixed 1000x630 dialog. The wrapper from UnSavedEditWorkItem is
        /// obtained before the dialog opens and returned after it closes. Any exception yields
        /// null.
        /// </summary>
        private WorkItemWrapper EditWorkItemProcess(WorkItem workItem)
        {
            try
            {
                WorkItemFormUC workItemFormUc = TFSObjectFactory.CreateWorkItemFormUCObject();
                workItemFormUc.Dock = DockStyle.Fill;
                var tempWorkItem = new WorkItemWrapper2010(workItem, ConnectionInfo.SelectedTeamProject);
                WorkItemWrapper dr = workItemFormUc.UnSavedEditWorkItem(this.ConnectionInfo, tempWorkItem);

                Form hostForm = new Form
                {
                    ShowIcon = false,
                    StartPosition = FormStartPosition.CenterScreen,
                    MaximumSize = new Size(1000, 630),
                    MinimumSize = new Size(1000, 630),
                    Text = workItemFormUc.Text,
                    AcceptButton = workItemFormUc.AcceptButton,
                    CancelButton = workItemFormUc.CancelButton,
                    FormBorderStyle = FormBorderStyle.FixedDialog,
                    MaximizeBox = false,
                    MinimizeBox = false
                };
                // Cancel and Save both close the host form, which ends ShowDialog; Save first
                // copies the form's title text to the host.
                workItemFormUc.Cancel += hostForm.Close;
                workItemFormUc.Save += (w, s) =>
                {
                    hostForm.Text = workItemFormUc.Text;
                    hostForm.Close();
                };
                hostForm.Controls.Add(workItemFormUc);
                hostForm.AutoSize = true;
                hostForm.ShowDialog();
                return dr;
            }
            catch
            { }
            return null;
        }
        #region dispose controls

        /// <summary>
        /// Disposes the designer container only when called from Dispose, not from a finalizer,
        /// then lets the base release its own controls.
        /// </summary>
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
            this.SuspendLayout();
            // 
            // ConflictResolutionUC2013
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ConflictResolutionUC2013";
            this.Size = new System.Drawing.Size(384, 473);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
