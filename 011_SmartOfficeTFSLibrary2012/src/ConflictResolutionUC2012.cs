/*
 * Lists the work items whose batch save failed and lets the user settle each one, then saves them
 * again. PopulateConflictDataGrid binds one row per failed save into ServerWorkitemsBindingSource,
 * with every row starting as Unresolved. When the current row changes, SetDataConflictDataSource
 * builds that row's ConflictField list for a write conflict, or shows the exception message for a
 * validation error. It caches the list in ExistingConflictList by work item id, so the user's
 * checkbox choices survive moving between rows. Publish and the work item buttons write the
 * choices or edits to the server and mark the matching PublishWorkItem2012 as published. They also
 * raise PublishedWorkitemsCount, which HeaderUpdate shows against TotalWorkItems, and remove the
 * row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;
using EVLENO.Utility;

namespace SmartOffice.TFSLibrary2012
{
    public partial class ConflictResolutionUC2012 : ConflictResolutionUC
    {

        #region Events and Event Propertise
        /// <summary>
        /// Represents the method that will handle to close dialog.
        /// </summary>
        public delegate void CloseDialog();
        /// <summary>
        /// Closes the dialog when all work-items have been published successfully.
        /// </summary>
        public event CloseDialog DialogClose;

        /// <summary>
        /// Raises the DialogClose event.
        /// </summary>
        protected virtual void OnDialogClose()
        {
            // Copying the delegate to a local first means a handler removed by another thread
            // between the null check and the call cannot make the call hit null.
            CloseDialog handler = DialogClose;
            if (handler != null)
            {
                handler();
            }
        }
        #endregion for Events and Event Propertise

        #region Private Variables
        /// <summary>
        /// Holds the list last passed to PopulateConflictDataGrid or set through BatchSaveErrors.
        /// Its items are also reachable through each grid row's BatchSaveError.
        /// </summary>
        private List<BatchSaveError> _batchSaveErrors = null;
        /// <summary>
        /// Keyed by the server work item id, formatted with the invariant culture. Each value is
        /// the ConflictField list shown for that row, so the SelectedLocal and SelectedServer flags
        /// persist when the user returns to a row. PublishSelectedData relies on an entry existing
        /// for every row it publishes.
        /// </summary>
        private Dictionary<string, List<ConflictField>> _existingConflictList = null;
        private List<WorkItem> _publishedWorkItems = null;
        #endregion for Private Variables

        #region Properties
        /// <summary>
        /// Contains all the batch save errors of selected workitems.
        /// </summary>
        public List<BatchSaveError> BatchSaveErrors
        {
            set
            {
                _batchSaveErrors = value;
            }
            get
            {
                return _batchSaveErrors;
            }
        }
        /// <summary>
        /// Gets the existing conflict list.
        /// </summary>
        /// <value>The existing conflict list.</value>
        public Dictionary<string, List<ConflictField>> ExistingConflictList
        {
            // Created on first use, so callers never see null and do not need to initialise it.
            get
            {
                if (_existingConflictList == null)
                    _existingConflictList = new Dictionary<string, List<ConflictField>>();
                return _existingConflictList;
            }
        }
        /// <summary>
        /// Total WorkItems for publishing, Published and Unpublished
        /// </summary>
        public int TotalWorkItems
        {
            // Only read by HeaderUpdate as the denominator of the header text. It is never changed
            // here, so the owner must set it before the control loads.
            get;
            set;
        }
        /// <summary>
        /// Total Published WorkItems
        /// </summary>
        public int PublishedWorkitemsCount
        {
            // Raised by one each time a work item is saved from this control, whether by Publish
            // or by either edit button. HeaderUpdate runs right after each increment.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the publish work item list.
        /// </summary>
        /// <value>The publish work item list.</value>
        public List<PublishWorkItem2012> PublishWorkItemList
        {
            // Gives the local, as-published version of each work item, matched by id.
            // SetDataConflictDataSource uses it to build the local copy for a conflict, and
            // UpdatePublishProperty uses it to flag items as published.
            get;
            set;
        }
        #endregion

        #region Constructor


        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Populates the conflict data grid.
        /// </summary>
        /// <param name="batchSaveErrors">The batch save errors.</param>
        public void PopulateConflictDataGrid(List<BatchSaveError> batchSaveErrors)
        {
            // Errors from binding are logged and swallowed, so a failed load leaves the grid with
            // its previous data rather than throwing to the caller.
            try
            {
                // We Save these workitems for later
                _batchSaveErrors = batchSaveErrors;

                // The stored field and the bound grid stay in step because both come from the same
                // list reference.
                BindDataGridWithWorkItems(_batchSaveErrors);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        #endregion

        #region Helper Methods
        /// <summary>
        /// Binds the data grid with work items.
        /// </summary>
        /// <param name="batchSaveErrors">The batch save errors.</param>
        private void BindDataGridWithWorkItems(List<BatchSaveError> batchSaveErrors)
        {
            try
            {
                // A null or empty list returns without touching the data source, so the grid keeps
                // whatever rows it showed before.
                if (batchSaveErrors != null && batchSaveErrors.Count > 0)
                {
                    // The list is built completely and then assigned in one step, which replaces
                    // all existing rows at once.
                    List<ServerWorkitemFields> serverWorkItemFieldsList = new List<ServerWorkitemFields>();

                    if (ServerWorkitemsBindingSource != null)
                    {
                        foreach (BatchSaveError saveError in batchSaveErrors)
                        {
                            WorkItem workItem = saveError.WorkItem;
                            // Errors without an exception get no row. For example, three errors of
                            // which one has a null Exception produce two rows.
                            if (saveError.Exception != null)
                            {
                                // Every new row starts with status Unresolved. It carries its
                                // BatchSaveError, so later handlers can reach the server work item
                                // and the exception from the row alone.
                                string issueValue = GetIssueValue(saveError);
                                serverWorkItemFieldsList.Add(new ServerWorkitemFields(
                                    workItem.Id.ToString(CultureInfo.InvariantCulture), workItem.Title, 
                                    issueValue, GetEnumDescription(PublishingErrorStatusType.Unresolved), saveError));
                            }
                        }
                        ServerWorkitemsBindingSource.DataSource = serverWorkItemFieldsList;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        #endregion for Helper Methods

        #region Event Methods

        /// <summary>
        /// Currents the changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        protected override void CurrentChanged(object sender, EventArgs e)
        {
            try
            {
                // Runs on every change of the selected row, which rebuilds the conflict grid for
                // the newly selected work item.
                SetDataConflictDataSource();
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        /// <summary>
        /// Sets the data conflict data source.
        /// </summary>
        private void SetDataConflictDataSource()
        {
            // No current row, such as an empty grid, clears the conflict grid.
            ServerWorkitemFields serverWorkitemFields = ServerWorkitemsBindingSource.Current as ServerWorkitemFields;
            if (serverWorkitemFields == null)
            {
                ConflictFieldsBindingSource.DataSource = null;
                return;
            }
            if (serverWorkitemFields.BatchSaveError != null)
            {
                Exception exception = serverWorkitemFields.BatchSaveError.Exception;
                WorkItem serverWorkItem = serverWorkitemFields.BatchSaveError.WorkItem;
                // A row whose exception is neither kind handled below falls through with an empty
                // conflictFields list. The conflict grid is emptied, and the panel visibility
                // stays as it was.
                bool hasValue = exception != null;
                string serverWorkItemId = serverWorkItem.Id.ToString(CultureInfo.InvariantCulture);
                List<ConflictField> conflictFields = new List<ConflictField>();
                if (hasValue && exception is ItemAlreadyUpdatedOnServerException)
                {
                    ItemAlreadyUpdatedOnServerException itemAlreadyUpdatedException = exception as ItemAlreadyUpdatedOnServerException;
                    // With no field conflicts the method returns before the conflict data source
                    // is assigned, so the conflict grid keeps the previous row's fields.
                    if (itemAlreadyUpdatedException.FieldConflicts == null || itemAlreadyUpdatedException.FieldConflicts.Count <= 0)
                    {
                        return;
                    }
                    WorkItem localWorkItem = null;
                    // Finds the locally published version of the same work item by comparing id
                    // strings. If none is found, localWorkItem stays null for all conflict fields
                    // of this row.
                    if (PublishWorkItemList != null && PublishWorkItemList.Count > 0)
                    {
                        PublishWorkItem2012 wItem = PublishWorkItemList.Find(wi =>
                        {
                            return wi.WorkItem.Id.ToString() == serverWorkItemId;
                        });
                        if (wItem != null)
                        {
                            WorkItem tempMaster = wItem.WorkItem;
                            // Copy the workitem
                            localWorkItem = tempMaster.Copy(tempMaster.Type);
                            try
                            {
                                if (!string.IsNullOrEmpty(serverWorkItem.History))
                                    localWorkItem.History = serverWorkItem.History;
                            }
                            catch
                            {
                            }
                        }
                    }

                    foreach (FieldConflict fieldConflict in itemAlreadyUpdatedException.FieldConflicts)
                    {
                        // Once a row has a cache entry, each incoming conflict reuses the cached
                        // selections of the entry with the same reference name, compared
                        // case-insensitively. A conflict with no cached match is not added in that
                        // case. Cached entries keep their original ServerWorkItem but take the
                        // fresh localWorkItem.
                        if (ExistingConflictList.ContainsKey(serverWorkItemId))
                        {
                            foreach (ConflictField existingCField in ExistingConflictList[serverWorkItemId])
                            {
                                if (existingCField.FieldConflict.FieldReferenceName.ToLower() == fieldConflict.FieldReferenceName.ToLower())
                                {
                                    conflictFields.Add(new ConflictField(existingCField.ServerWorkItem, existingCField.FieldConflict,
                                                                              existingCField.SelectedLocal, existingCField.SelectedServer, localWorkItem));
                                }
                            }
                        }
                        else
                        {
                            // A first visit creates each conflict with neither the local nor the
                            // server side selected, which is what makes the row count as
                            // unresolved.
                            conflictFields.Add(new ConflictField(serverWorkItem, fieldConflict, false, false, localWorkItem));
                        }

                    }
                    // Conflict Fields
                    if (ExistingConflictList.ContainsKey(serverWorkItemId))
                    {
                        // Remove then Add replaces the cached list for this id. This gives the
                        // same result as assigning through the indexer.
                        ExistingConflictList.Remove(serverWorkItemId);
                        ExistingConflictList.Add(serverWorkItemId, conflictFields);
                    }
                    else
                    {
                        ExistingConflictList.Add(serverWorkItemId, conflictFields);
                    }
                    // Only write conflicts show the field grid. Validation errors instead show the
                    // panel holding the exception message.
                    pnlDetailsGrid.Visible = true;
                    pnlDetailsValidation.Visible = false;
                }
                else if (hasValue && exception is ValidationException)
                {
                    pnlDetailsValidation.Visible = true;
                    pnlDetailsGrid.Visible = false;
                    lblExceptionMessage.Text = exception.Message;
                }
                ConflictFieldsBindingSource.DataSource = conflictFields;
            }
        }

        /// <summary>
        /// Handles the <see cref="E:Publish" /> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        protected override void Publish(object sender, EventArgs e)
        {
            // Only rows whose ReadyToPublish is true take part. With no such rows, nothing is
            // saved and the button state is left unchanged.
            List<ServerWorkitemFields> serverWorkitemFields = ServerWorkitemsBindingSource.DataSource as List<ServerWorkitemFields>;
            if (serverWorkitemFields != null && serverWorkitemFields.Count > 0)
            {
                List<ServerWorkitemFields> readyWIs = serverWorkitemFields.FindAll(li => li.ReadyToPublish);
                if (readyWIs.Count <= 0)
                {
                    // if no rows selected to publish, there's no need to proceed.
                    return;
                }
                PublishSelectedData(readyWIs);
            }
        }


        /// <summary>
        /// Publishes the selected data.
        /// </summary>
        private void PublishSelectedData(List<ServerWorkitemFields> readyWIs)
        {
            try
            {
                foreach (ServerWorkitemFields serverWorkitemFields in readyWIs)
                {
                    WorkItem serverWorkItem = null;
                    // The cache entry exists only if the row was shown at least once through
                    // SetDataConflictDataSource. Otherwise the lookup throws, and the outer catch
                    // logs it and skips all remaining rows.
                    var conflictFields = ExistingConflictList[serverWorkitemFields.Id];
                    // Maps a column key to whether the local value (true) or the server value
                    // (false) was kept. It is handed to PublishWorkItem2012.Fields after a
                    // successful save.
                    Dictionary<string, bool> changedFields = new Dictionary<string, bool>();
                    foreach (var item in conflictFields)
                    {
                        if (item != null)
                        {
                            // All conflict fields of one row carry the same server work item, so
                            // after the loop serverWorkItem is the item that gets saved.
                            serverWorkItem = item.ServerWorkItem;
                            if (serverWorkItem != null)
                            {
                                var title = item.FieldTitle;
                                var field = serverWorkItem.Fields[title];

                                if (field != null)
                                {
                                    var syncToolColumn = field.Name;
                                    if (item.SelectedLocal)
                                    {
                                        // When both flags are set, the local choice wins, because
                                        // the server branch is only an else.
                                        serverWorkItem[syncToolColumn] = item.LocalVersion;

                                        // Area and iteration id fields are keyed by their display
                                        // title instead of the field name. In both cases spaces
                                        // are removed, so a field named "Remaining Work" becomes
                                        // the key "RemainingWork".
                                        if (field.ReferenceName.ToLower() == ConflictField.SystemAreaId || field.ReferenceName.ToLower() == ConflictField.SystemIterationId)
                                        {
                                            syncToolColumn = item.FieldTitleDisplay.Replace(" ", string.Empty);
                                        }
                                        if (syncToolColumn.Contains(" "))
                                        {
                                            syncToolColumn = syncToolColumn.Replace(" ", string.Empty);
                                        }

                                        // Two conflict fields that produce the same key make Add
                                        // throw. The outer catch then logs it and stops processing
                                        // the remaining rows.
                                        changedFields.Add(syncToolColumn, true);

                                    }
                                    else if (item.SelectedServer)
                                    {
                                        // Choosing the server side for History writes null instead
                                        // of the server text and records nothing in changedFields.
                                        if (field.ReferenceName.ToLower() == ConflictField.SystemHistory) // When History, WIT does not accept value so updating null.
                                        {
                                            serverWorkItem[syncToolColumn] = null;
                                        }
                                        else
                                        {
                                            serverWorkItem[syncToolColumn] = item.ServerVersion;
                                            if (field.ReferenceName.ToLower() == ConflictField.SystemAreaId || field.ReferenceName.ToLower() == ConflictField.SystemIterationId)
                                            {
                                                syncToolColumn = item.FieldTitleDisplay.Replace(" ", string.Empty);
                                            }
                                            if (syncToolColumn.Contains(" "))
                                            {
                                                syncToolColumn = syncToolColumn.Replace(" ", string.Empty);
                                            }
                                            changedFields.Add(syncToolColumn, false);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (serverWorkItem != null)
                    {
                        // Both branches save the same way. In the valid branch a save failure
                        // reaches the outer catch and ends the loop. In the other branch the
                        // failure is caught for this row alone, logged and shown to the user, and
                        // the row stays in the grid.
                        if (serverWorkItem.IsValid())
                        {
                            serverWorkItem.Save(SaveFlags.MergeLinks);
                            UpdatePublishProperty(serverWorkItem, changedFields);
                            PublishedWorkitemsCount++;
                            HeaderUpdate();
                            // Removing the row from the binding source removes it from the bound
                            // list too, so a later Publish will not save it again.
                            ServerWorkitemsBindingSource.Remove(serverWorkitemFields);
                        }
                        else
                        {
                            try
                            {
                                serverWorkItem.Save(SaveFlags.MergeLinks);
                                UpdatePublishProperty(serverWorkItem, changedFields);
                                PublishedWorkitemsCount++;
                                HeaderUpdate();
                                ServerWorkitemsBindingSource.Remove(serverWorkitemFields);
                            }
                            catch(Exception ex)
                            {
                                LoggingHelper.LogException(GetType(), ex);
                                MessageBox.Show("This Workitem contains unsupported field values. Choose a supported value", "SmartWord4DevOps", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                        }

                        // if there are no rows, there are no rows to publish set this as disabled
                        if (ServerWorkitemsBindingSource.DataSource == null || ServerWorkitemsBindingSource.Count <= 0)
                        {
                            // With nothing left to publish, the details panel is hidden and Cancel
                            // is relabelled Close. Otherwise the publish button is re-evaluated
                            // against the remaining rows.
                            btnPublish.Enabled = false;
                            pnlDetails.Visible = false;
                            btnCancel.Text = "Close";
                        }
                        else
                        {
                            PublishButtonState();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        /// <summary>
        /// Updates the publish property.
        /// </summary>
        /// <param name="workItem">The work item.</param>
        private void UpdatePublishProperty(WorkItem workItem, Dictionary<string, bool> fields = null)
        {
            // Stops at the first matching id, so with duplicate ids only the first entry is
            // flagged. A null fields argument, as passed by the edit buttons, leaves the entry's
            // existing Fields unchanged.
            foreach (PublishWorkItem2012 publishItem in PublishWorkItemList)
            {
                if ((publishItem.WorkItem != null) && publishItem.WorkItem.Id == workItem.Id)
                {
                    publishItem.IsPublished = true;
                    if (fields != null)
                    {
                        publishItem.Fields = fields;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Handles the Load event of the ConflictResolution control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void ConflictResolution_Load(object sender, EventArgs e)
        {
            try
            {
                // Shows the starting counts, for example "0 of 5 work items were published
                // successfully." when TotalWorkItems is 5.
                HeaderUpdate();
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        /// <summary>
        /// Headers the update.
        /// </summary>
        private void HeaderUpdate()
        {
            // Reads both counters at call time, so it must run after every change to
            // PublishedWorkitemsCount to keep the header in step.
            int wiCount = TotalWorkItems;
            int publishCount = PublishedWorkitemsCount;

            string label = string.Format("{0} of {1} {2}", publishCount, wiCount, "work items were published successfully.");
            HeaderLabel.Text = label;
        }

        /// <summary>
        /// Cells the formatting.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.DataGridViewCellFormattingEventArgs"/> instance containing the event data.</param>
        protected override void CellFormatting(Object sender, DataGridViewCellFormattingEventArgs e)
        {
        }

        /// <summary>
        /// Conflicts the field data grid cell formatting.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.DataGridViewCellFormattingEventArgs"/> instance containing the event data.</param>
        protected override void ConflictFieldDataGridCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
        }

        #region dgConflictFields_CellContentClick

        /// <summary>
        /// Handles the CellEndEdit event of the dgConflictFields control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.DataGridViewCellEventArgs"/> instance containing the event data.</param>
        protected override void dgConflictFields_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // A row turns Ready only when every conflict row has at least one box checked.
            // Removing a check sends it back to Unresolved.
            if (CheckAllValidFieldsSelected())
            {
                ServerWorkitemFields serverWorkitemFields = ServerWorkitemsBindingSource.Current as ServerWorkitemFields;
                // Status is compared case-insensitively and only written when it differs, which
                // avoids needless refreshes of the server grid.
                if (serverWorkitemFields != null && (serverWorkitemFields.Status.ToLower() != GetEnumDescription(PublishingErrorStatusType.Ready).ToLower()))
                {
                    serverWorkitemFields.Status = GetEnumDescription(PublishingErrorStatusType.Ready);
                    dgServerWorkitems.Refresh();
                }
            }
            else
            {
                ServerWorkitemFields serverWorkitemFields = ServerWorkitemsBindingSource.Current as ServerWorkitemFields;
                if (serverWorkitemFields != null && (serverWorkitemFields.Status.ToLower() != GetEnumDescription(PublishingErrorStatusType.Unresolved).ToLower()))
                {
                    serverWorkitemFields.Status = GetEnumDescription(PublishingErrorStatusType.Unresolved);
                    dgServerWorkitems.Refresh();
                }
            }
            // Runs after every status change so the publish button follows the ready rows.
            PublishButtonState();
        }

        /// <summary>
        /// Enables the publish button when any work item is ready to publish.
        /// </summary>
        private void PublishButtonState()
        {
            // if there are no rows, there are no rows to publish set this as disabled
            List<ServerWorkitemFields> serverWorkitemFields = ServerWorkitemsBindingSource.DataSource as List<ServerWorkitemFields>;
            // A missing or empty list disables the button. Otherwise it is enabled when at least
            // one row is ReadyToPublish.
            if (serverWorkitemFields != null && serverWorkitemFields.Count > 0)
            {
                List<ServerWorkitemFields> readyWIs = serverWorkitemFields.FindAll(li => li.ReadyToPublish);
                btnPublish.Enabled = readyWIs.Count > 0;
            }
            else
            {
                btnPublish.Enabled = false;
            }
        }
        #endregion

        /// <summary>
        /// Handles the <see cref="E:CurrentChanged" /> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        protected override void ConflictFieldsCurrentChanged(object sender, EventArgs e)
        {
            // With no current conflict field, the fifth column's header falls back to the fixed
            // text "Server Version" and the publish button is re-evaluated.
            ConflictField conflictField = ConflictFieldsBindingSource.Current as ConflictField;
            if (conflictField == null)
            {
                PublishButtonState();
                if (dgConflictFields != null)
                {
                    string serverHeader = string.Format("{0}", "Server Version");
                    dgConflictFields.Columns[4].HeaderText = serverHeader;
                }
                return;
            }
            if (dgConflictFields != null)
            {
                // Otherwise the fifth column's header takes the selected field's
                // ServerVersionHeader.
                dgConflictFields.Columns[4].HeaderText = conflictField.ServerVersionHeader;
            }
        }


        /// <summary>
        /// Handles the Click event of the btnLocalWorkItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void Btn_LocalWorkItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Both checks return quietly when no row is selected, or when the selected item is
                // not a ServerWorkitemFields.
                if (ServerWorkitemsBindingSource.Current == null)
                {
                    return;
                }
                ServerWorkitemFields serverWorkitemFields = ServerWorkitemsBindingSource.Current as ServerWorkitemFields;
                if (serverWorkitemFields == null)
                {
                    return;
                }
                WorkItem serverWorkItem = serverWorkitemFields.BatchSaveError.WorkItem;
                if (serverWorkItem != null)
                {
                    // Copies the row's title onto the server work item before editing, so the form
                    // opens with it.
                    if (!string.IsNullOrEmpty(serverWorkitemFields.Title))
                    {
                        serverWorkItem.Title = serverWorkitemFields.Title;
                    }
                    // Opens the work item as it is, with save allowed. A null result means the
                    // dialog was cancelled, was closed by a save error, or failed.
                    WorkItemWrapper editedWorkitem = EditWorkItemProcess(serverWorkItem, saveButtonEnable: true);
                    if (editedWorkitem == null)
                    {
                        return;
                    }
                    // Only a valid edited work item is saved. It is then marked published without
                    // a field map, counted, and its row removed.
                    if (editedWorkitem.IsValid())
                    {
                        serverWorkItem.Save(SaveFlags.MergeLinks);

                        UpdatePublishProperty(serverWorkItem);
                        PublishedWorkitemsCount++;
                        HeaderUpdate();
                        ServerWorkitemsBindingSource.RemoveCurrent();
                    }
                }
                // if there are no rows, there are no rows to publish set this as disabled
                if (ServerWorkitemsBindingSource.DataSource == null || ServerWorkitemsBindingSource.Count <= 0)
                {
                    // When the last row is gone, the details panel is hidden, publishing is
                    // disabled, and Cancel becomes Close.
                    btnPublish.Enabled = false;
                    pnlDetails.Visible = false;
                    btnCancel.Text = "Close";
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        /// <summary>
        /// Opens the latest copy of the work item from the server by id, without the form's save
        /// button. If the dialog returns a valid item, the row's own server work item is saved,
        /// marked published, and removed from the grid.
        /// </summary>
        protected override void Btn_ServerWorkItem_Click(object sender, EventArgs e)
        {
            if (ServerWorkitemsBindingSource.Current == null)
            {
                return;
            }
            ServerWorkitemFields serverWorkitemFields = ServerWorkitemsBindingSource.Current as ServerWorkitemFields;
            if (serverWorkitemFields == null)
            {
                return;
            }

            WorkItem serverWorkItem = serverWorkitemFields.BatchSaveError.WorkItem;
            if (serverWorkItem != null)
            {
                WorkItemWrapper editedWorkitem = EditWorkItemProcess(serverWorkItem, true);
                if (editedWorkitem == null)
                {
                    return;
                }
                // Validity is checked on the item returned from the dialog, while the save below
                // goes to the row's BatchSaveError work item.
                if (editedWorkitem.IsValid())
                {
                    serverWorkItem.Save(SaveFlags.MergeLinks);

                    UpdatePublishProperty(serverWorkItem);
                    PublishedWorkitemsCount++;
                    HeaderUpdate();
                    ServerWorkitemsBindingSource.RemoveCurrent();
                }
            }
            // if there are no rows, there are no rows to publish set this as disabled
            if (ServerWorkitemsBindingSource.DataSource == null || ServerWorkitemsBindingSource.Count <= 0)
            {
                btnPublish.Enabled = false;
                pnlDetails.Visible = false;
                btnCancel.Text = "Close";
            }
        }

        /// <summary>
        /// Shows the local version of the selected conflict field's work item as a copy, without a
        /// save button. The result of the dialog is not used.
        /// </summary>
        protected override void Btn_LocalVersionWorkItem_Click(object sender, EventArgs e)
        {
            if (ConflictFieldsBindingSource.Current  == null)
            {
                return;
            }
            ConflictField conflictField = ConflictFieldsBindingSource.Current as ConflictField;
            if (conflictField == null)
            {
                return;
            }

            // LocalWorkItem is null when no matching PublishWorkItem2012 was found, and in that
            // case nothing opens.
            WorkItem localWorkItem = conflictField.LocalWorkItem;
            if (localWorkItem != null)
            {
                EditWorkItemProcess(localWorkItem, false, false, true);
            }

        }

        /// <summary>
        /// Handles the CellContentClick event of the dgConflictFields control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.DataGridViewCellEventArgs"/> instance containing the event data.</param>
        protected override void dgConflictFields_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            DataGridView dataGridView = sender as DataGridView;
            if (dataGridView != null)
            {
                if (dataGridView.CurrentCell != null && dataGridView.CurrentCell is DataGridViewCheckBoxCell)
                {
                    // Columns 1 and 3 are checkboxes where only one may be checked. Checking one
                    // clears the other, while unchecking leaves the other alone.
                    if (e.ColumnIndex == 1)
                    {
                        // A value that does not parse counts as unchecked, because TryParse leaves
                        // the result false. Example: column 1 false and column 3 true, then a
                        // click on column 1 sets column 3 false and column 1 true.
                        bool bChk; bool.TryParse(dataGridView[e.ColumnIndex, e.RowIndex].Value.ToString(), out bChk);
                        if (!bChk)
                        {
                            bool isSelected; bool.TryParse(dataGridView[3, e.RowIndex].Value.ToString(), out isSelected);
                            if (isSelected)
                            {
                                dataGridView[3, e.RowIndex].Value = false;
                            }
                        }
                        dataGridView[e.ColumnIndex, e.RowIndex].Value = !bChk;
                        // Ends the edit right away so the toggled value is committed instead of
                        // waiting for the cell to lose focus.
                        dataGridView.EndEdit();
                    }
                    else if (e.ColumnIndex == 3)
                    {
                        bool bChk; bool.TryParse(dataGridView[e.ColumnIndex, e.RowIndex].Value.ToString(), out bChk);
                        if (!bChk)
                        {
                            DataGridViewCell serverVersion = dataGridView[1, e.RowIndex];
                            bool isSelected; bool.TryParse(serverVersion.Value.ToString(), out isSelected);
                            if (isSelected)
                            {
                                serverVersion.Value = false;
                            }
                        }
                        dataGridView[e.ColumnIndex, e.RowIndex].Value = !bChk;
                        dataGridView.EndEdit();
                    }
                }
            }
        }
        #endregion for Event Methods

        /// <summary>
        /// Checks if all valid Clinet or Server fields are selected.
        /// </summary>
        /// <returns></returns>
        private bool CheckAllValidFieldsSelected()
        {
            try
            {
                bool chkSelected = false;
                // Returns true only if every row has at least one checked checkbox cell. It stops
                // at the first row with none, and with zero rows it returns false because
                // chkSelected starts false.
                foreach (DataGridViewRow dr in dgConflictFields.Rows)
                {
                    bool drSelected = false;
                    var cells = dr.Cells.OfType<DataGridViewCheckBoxCell>().ToList();
                    foreach (var item in cells)
                    {
                        // Any checked box in the row is enough. For example, a row whose two boxes
                        // are false and true counts as selected.
                        bool currentChecked; bool.TryParse(item.Value.ToString(), out currentChecked);
                        if (currentChecked)
                        {
                            drSelected = true;
                        }
                    }
                    chkSelected = drSelected;
                    if (!chkSelected)
                    {
                        break;
                    }
                }
                return chkSelected;
            }
            catch (Exception ex)
            {
                // Any error while reading cells is logged and treated as not all selected, which
                // keeps the row Unresolved.
                LoggingHelper.LogException(GetType(), ex);
                return false;
            }
        }

        /// <summary>
        /// Gets the name of the field.
        /// </summary>
        /// <param name="serverWorkItem">The server work item.</param>
        /// <param name="fieldReferenceName">Name of the field reference.</param>
        /// <returns></returns>
        private string GetFieldName(WorkItem serverWorkItem, string fieldReferenceName)
        {
            try
            {
                if (serverWorkItem != null)
                {
                    // Matches the reference name case-insensitively and returns the display name.
                    // An empty string is returned for a null work item, for no match, or for any
                    // error.
                    Field serverField = serverWorkItem.Fields.Cast<Field>().ToList()
                                                       .Find(f => f.ReferenceName.ToLower() == fieldReferenceName.ToLower());
                    return serverField != null ? serverField.Name : string.Empty;
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the issue value.
        /// </summary>
        /// <param name="saveError">The save error.</param>
        /// <returns></returns>
        private string GetIssueValue(BatchSaveError saveError)
        {
            if (saveError == null)
            {
                return "Unknown";
            }
            // A write conflict with zero field conflicts falls through to "Unknown". The same
            // happens for any exception that is neither of the two handled kinds.
            if (saveError.Exception is ItemAlreadyUpdatedOnServerException)
            {
                if ((saveError.Exception as ItemAlreadyUpdatedOnServerException).FieldConflicts.Count > 0)
                {
                    return GetEnumDescription(PublishingErrorIssueType.WriteConflict);
                }
            }
            else if (saveError.Exception is ValidationException)
            {
                return GetEnumDescription(PublishingErrorIssueType.ValidationError);
            }
            return "Unknown";
        }

        /// <summary>
        /// Viewing or Editing a WorkItem in the WIT
        /// </summary>
        /// <param name="workItem">WorkItem from AdminForm</param>
        /// <param name="isServerVersion">A flag if the WorkItem is for Server Version or Local Version</param>
        /// <param name="saveButtonEnable">A flag if the WorkItem Form event OnSave is allowed so that it could be re-publised at here</param>
        /// <returns></returns>
        private WorkItemWrapper EditWorkItemProcess(WorkItem workItem, bool isServerVersion = false, bool saveButtonEnable = false, bool isLocalVersion = false)
        {
            try
            {
                WorkItemWrapper aWorkItem;
                // Three modes: a server version fetched fresh by id, a local version shown as a
                // copy that carries the History of the given item, or the given work item itself.
                if (isServerVersion)
                {
                    aWorkItem = ConnectionInfo.SelectedTeamProject.GetWorkItemById(workItem.Id);
                }
                else if (isLocalVersion)
                {
                    WorkItemType type = workItem.Type;
                    WorkItem templateWorkItem = (WorkItem)workItem.Copy(type);
                    templateWorkItem.History = workItem.History;
                    aWorkItem = new WorkItemWrapper2012(templateWorkItem, ConnectionInfo.SelectedTeamProject);
                }
                else
                {
                    aWorkItem = new WorkItemWrapper2012(workItem, ConnectionInfo.SelectedTeamProject);
                }

                WorkItemFormUC workItemFormUC = TFSObjectFactory.CreateWorkItemFormUCObject();
                workItemFormUC.Dock = DockStyle.Fill;

                // The wrapper is returned as it stood when the form was set up, once the dialog
                // ends with anything other than Cancel.
                WorkItemWrapper savedWorkItem = workItemFormUC.UnSavedEditWorkItem(ConnectionInfo, aWorkItem);
                // The host window has a fixed 1000 by 630 size with no maximise, minimise or
                // resize, and it takes its accept and cancel buttons from the form control.
                Form hostForm = new Form
                {
                    ShowIcon = false,
                    StartPosition = FormStartPosition.CenterScreen,
                    MaximumSize = new Size(1000, 630),
                    MinimumSize = new Size(1000, 630),
                    Text = workItemFormUC.Text,
                    AcceptButton = workItemFormUC.AcceptButton,
                    CancelButton = workItemFormUC.CancelButton,
                    FormBorderStyle = FormBorderStyle.FixedDialog,
                    MaximizeBox = false,
                    MinimizeBox = false
                };
                workItemFormUC.ShowHideSaveButton(saveButtonEnable);
                // IgnoreReset follows saveButtonEnable, so it is set only for the edit that allows
                // saving.
                workItemFormUC.IgnoreReset = saveButtonEnable;
                WorkItemForm2012UC workItemForm2013UC = workItemFormUC as WorkItemForm2012UC;
                if (workItemForm2013UC != null)
                {
                    // Only the form type that raises onExceptionEvent is subscribed, so its save
                    // errors can be shown back in this control.
                    workItemForm2013UC.onExceptionEvent += workItemFormUc_onExceptionEvent;
                }
                workItemFormUC.Cancel += hostForm.Close;
                // Save is the only path that sets DialogResult to OK. Cancel, or any other close
                // of the modal form, makes ShowDialog return Cancel, and then the method returns
                // null.
                workItemFormUC.Save += (WorkItemWrapper tempWorkItem, ArrayList tempFormsToUpdate) =>
                {
                    hostForm.Text = workItemFormUC.Text;
                    hostForm.DialogResult = DialogResult.OK;
                    hostForm.Close();
                };
                hostForm.Controls.Add(workItemFormUC);
                hostForm.AutoSize = true;

                if (hostForm.ShowDialog() == DialogResult.Cancel)
                {
                    return null;
                }
                return savedWorkItem;
            }
            catch
            {
            }
            // Any exception while building or showing the dialog is swallowed and reported as
            // null, which callers treat the same as a cancel.
            return null;
        }

        private void workItemFormUc_onExceptionEvent(BatchSaveError[] batchSaveErrors, UserControl userControl)
        {
            try
            {
                // Closes the dialog that hosts the failing form, which makes EditWorkItemProcess
                // return null. It then rebinds the server grid with the new errors, replacing the
                // rows it showed before.
                List<BatchSaveError> tBatchSaveErrors = batchSaveErrors.ToList();
                Form f = userControl.Parent as Form;
                if (f != null)
                {
                    f.Close();
                }
                PopulateConflictDataGrid(tBatchSaveErrors);
            }
            catch (Exception)
            {

            }
        }
    }
}
