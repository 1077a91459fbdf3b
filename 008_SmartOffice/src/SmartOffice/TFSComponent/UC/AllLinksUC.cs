/*
 * Shows the links of one work item in a grid and lets the user open, delete or add them. The host
 * sets TfsConnection, SelectedWorkItem and WorkitemTypes. The Load handler builds the results grid
 * from the connection and wires its events. UpdateDisplay then fills the header text, passes the
 * connection and types to the embedded create-linked control, and runs LoadGrid. Deleting links,
 * closing the link-to dialog, creating a saved linked item and saving an opened item all end by
 * rebuilding the grid through LoadGrid or UpdateDisplay. The Open and Delete buttons are enabled
 * or disabled from the grid selection after mouse clicks and arrow keys.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using SmartOffice.TFSComponent.Form;
using SmartOffice.TFSLibrary;
using EVLENO.Utility;

namespace SmartOffice.TFSComponent.UC
{
    public partial class AllLinksUC : UserControl
    {
        private const string CyclicLinksAreNotAllowed = "Cyclic links are not allowed.";
        /// <summary>
        /// Created only in AllLinksUC_Load, so it stays null until the control first loads; Dispose
        /// checks for null before unhooking its events.
        /// </summary>
        private WorkItemResultGridUC _mWiResultsGrid;
        /// <summary>
        /// Kept after the first click so later clicks reuse the same dialog instead of building a
        /// new one.
        /// </summary>
        private LinkToForm _linkToForm;

        /// <summary>
        /// The work item whose links are shown. UpdateDisplay, LoadGrid and BreakLink read it
        /// without a null check, so it must be set before they run.
        /// </summary>
        public WorkItemWrapper SelectedWorkItem { get; set; }

        public ConnectionInfo TfsConnection { get; set; }

        public List<WorkItemDefinition> WorkitemTypes{get;set;}

        /// <summary>
        /// Class constructor.
        /// </summary>
        public AllLinksUC()
        {
            // Builds the child controls only; the results grid and the event hookups are added
            // later, in the Load handler.
            InitializeComponent();
        }

        /// <summary>
        /// Open the selected work item in a form.
        /// </summary>
        /// <param name="cell">A reference to the id cell for the work item to open.</param>
        private void OpenWorkItem(DataGridViewCell cell)
        {
            int workitemID;

            // A non-numeric id cell makes the method return without opening anything or logging.
            if (!Int32.TryParse(cell.Value.ToString(), out workitemID))
            {
                return;
            }

            //Get work item object
            try
            {
                WorkItemFormUC uc = TFSObjectFactory.CreateWorkItemFormUCObject();
                uc.Dock = DockStyle.Fill;
                uc.EditWorkItem(TfsConnection, workitemID);
                // Minimum and maximum size are equal, so the host form is fixed at 1000 by 630.
                System.Windows.Forms.Form hostForm = new System.Windows.Forms.Form
                                    {
                                        ShowIcon = false,
                                        StartPosition = FormStartPosition.CenterScreen,
                                        MaximumSize = new Size(1000, 630),
                                        MinimumSize = new Size(1000, 630),
                                        Text = uc.Text,
                                        AcceptButton = uc.AcceptButton,
                                        CancelButton = uc.CancelButton,
                                        MaximizeBox = false,
                                        MinimizeBox = false
                                    };
                uc.Cancel += hostForm.Close;
                // After a save the form closes and UpdateDisplay runs, which refreshes the header
                // text and reloads the grid so the edit shows up.
                uc.Save += ((workItem, invalidFields) =>
                                {
                                    hostForm.Text = uc.Text;
                                    hostForm.Close();
                                    UpdateDisplay();
                                });

                hostForm.Controls.Add(uc);
                hostForm.AutoSize = true;
                // Modal: control returns here only after the editor form has closed.
                hostForm.ShowDialog();
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        private void BreakLink()
        {
            // Each selected row is handled on its own, and the grid is reloaded once after the
            // whole loop.
            foreach (DataGridViewRow row in _mWiResultsGrid.SelectedItems())
            {
                var idWiToDelete = Convert.ToInt32(row.GetIdCell().Value);

                // The link-type column is found by its header name. This name is compared
                // case-insensitively with the literal "Link Type" and with every localized
                // LinkType name; for example, a column named "LINK TYPE" matches.
                var LinkTypeList = new List<string> {"Link Type"};
                var linkLangList = LanguagePack.GetList(MyField.LinkType).Select(x => x.ToLower()).ToList();
                LinkTypeList.AddRange(linkLangList);

                // Takes the value of the first cell whose column name is in that list; this value
                // is the link type passed to the delete.
                var linkType = row.Cells.Cast<DataGridViewCell>().ToList().Find(c => LinkTypeList.Select(x => x.ToLower()).ToList().Contains(c.OwningColumn.Name.ToLower())).Value.ToString();

                if (idWiToDelete > 0)
                {
                    // Syncs before checking, so that IsAlreadyLinked tests the latest link
                    // collection and not a stale copy.
                    SelectedWorkItem.SyncToLatest(true);
                    if (SelectedWorkItem.IsAlreadyLinked(SelectedWorkItem.LinksCollection, idWiToDelete, linkType))
                    {
                        SelectedWorkItem.DeleteSpecificTypeLinkWith(idWiToDelete, linkType);
                    }
                }
            }
            LoadGrid();
        }

        private void LoadGrid()
        {
            try
            {
                // The project name has each single quote doubled so that it stays inside the
                // quoted WIQL literal; for example, O'Neil becomes O''Neil. The query returns link
                // rows whose source is the selected item, ordered by link type.
                string linkQuery = "SELECT [System.Id], [System.Title]," +
                   "[System.WorkItemType] , [System.Links.LinkType],[System.State] " +
                                   "FROM WorkItemLinks WHERE (Source.[System.TeamProject] = '" +
                                   TfsConnection.SelectedTeamProject.Name.Replace("'", "''") +
                                               "' and Source.[System.WorkItemType] <> '' " +
                                               "and Source.[System.Id] = " +
                                               SelectedWorkItem.Id +
                                               ") and ([System.Links.LinkType] <> '') and (Target.[System.WorkItemType] <> '')" +
                                               " ORDER BY [System.Links.LinkType] mode(MayContain)";

                var queryInfo = new QueryInfo(linkQuery);

                var fillNonColumns = new List<int>();
                // An empty list is passed, so no column indices are given to LoadFromQuery for
                // this argument.
                _mWiResultsGrid.LoadFromQuery(queryInfo, fillNonColumns.ToArray());

                var gridRows = _mWiResultsGrid.AllItems();
                if (gridRows.Count > 0)
                {
                    // Column 1 is set to fill the remaining width.
                    gridRows[0].Cells[1].OwningColumn.AutoSizeMode =
                        DataGridViewAutoSizeColumnMode.Fill;
                    // The first row is never left selected; btnOpenWorkItem_Click also refuses to
                    // open it.
                    gridRows[0].Selected = false;
                }
                // With two or more rows the second row is preselected. Otherwise no row is
                // selected and both buttons are disabled.
                if(gridRows.Count > 1)
                {
                     gridRows[1].Selected = true;
                }
                else
                {
                    btnBreakLink.Enabled = false;
                    btnOpenWorkItem.Enabled = false;
                }
            }
            catch(Exception e)
            {
                LoggingHelper.LogException(GetType(),e);
            }
        }

        /// <summary>
        /// Update the display of this user control.
        /// </summary>
        public void UpdateDisplay()
        {
            // Header text has the form type, id and title; for example, "Bug: 42 - Fix login".
            txtSelectedItem.Text = string.Format(@"{0}: {1} - {2}", SelectedWorkItem.TypeName, SelectedWorkItem.Id, SelectedWorkItem.Title);
            Visible = true;
            if (createLinkedWorkItemUC1 != null)
            {
                // The connection and types are handed over before the child's UpdateDisplay, which
                // then works with them.
                createLinkedWorkItemUC1.TfsConnection = TfsConnection;
                createLinkedWorkItemUC1.WorkitemTypes = WorkitemTypes;
                createLinkedWorkItemUC1.UpdateDisplay();
                createLinkedWorkItemUC1.SetDefaultValue();
            }
            // Buttons start disabled and are re-enabled by the selection handlers once the user
            // picks a row.
            btnBreakLink.Enabled = false;
            btnOpenWorkItem.Enabled = false;
            LoadGrid();
        }

        /// <summary>
        /// Detaches the control from its work item and connection, clears the grid and disables the
        /// whole control.
        /// </summary>
        public void EmptyDisplay()
        {
           
            if (createLinkedWorkItemUC1 != null)
            {
                createLinkedWorkItemUC1.TfsConnection = null;
                createLinkedWorkItemUC1.ClearAll();
            }
            SelectedWorkItem = null;
            TfsConnection = null;
            
            txtSelectedItem.Text = "";
            _mWiResultsGrid.ClearRows();
            Enabled =false;
        }

        /// <summary>
        /// Fires when a cell in the results grid is double-clicked.
        /// </summary>
        /// <param name="e"><see cref="DataGridViewCellMouseEventArgs"/> associated with this event.</param>
        private void MWiResultsGridCellMouseDoubleClick(DataGridViewCellMouseEventArgs e)
        {
            int rowIndex = e.RowIndex;
            // Opens the item named by the double-clicked row's id cell; a row without an id cell
            // is ignored.
            var cell = _mWiResultsGrid.GetItem(rowIndex).GetIdCell();
            if (cell != null) OpenWorkItem(cell);


        }

        private void btnBreakLink_Click(object sender, EventArgs e)
        {
            try
            {
                LoggingHelper.LogDebug(GetType(), "btnBreakLink_Click_Start");
                // Any exception from BreakLink, such as a failed conversion or delete, is logged
                // here and not shown to the user.
                BreakLink();
                LoggingHelper.LogDebug(GetType(), "btnBreakLink_Click_End");
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        private void btnOpenWorkItem_Click(object sender, EventArgs e)
        {
            try
            {
                LoggingHelper.LogDebug(GetType(), "btnOpenWorkItem_Click_Start");
                {
                    // Only the first selected row is used, even when several are selected.
                    var selectedItems = _mWiResultsGrid.SelectedItems();
                    var gridItems = _mWiResultsGrid.AllItems();
                    if (selectedItems.Count > 0)
                    {
                        var row = selectedItems[0];
                        if (row != null)
                        {
                            // The first grid row is skipped, matching LoadGrid, which never leaves
                            // it selected.
                            if (row == gridItems[0])
                                return;
                            var cell = row.GetIdCell();
                            if (cell != null) OpenWorkItem(cell);
                        }
                    }
                }
                LoggingHelper.LogDebug(GetType(), "btnOpenWorkItem_Click_End"); 
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        private void btnCreateWorkItem_Click(object sender, EventArgs e)
        {
        }

        private void CreateLinkedWorkItemUCOnCreateNew(string type, string title, string area, string iteration, string linkType)
        {
            // A null or empty type makes the method return before anything is created or logged.
            if (string.IsNullOrEmpty(type))
            {
                return;
            }
            try
            {
                LoggingHelper.LogDebug(GetType(), "CreateLinkedWorkItemUC_OnEnter_Start");

                try
                {
                  WorkItemFormUC uc = TFSObjectFactory.CreateWorkItemFormUCObject();
                  uc.Dock = DockStyle.Fill;

                  // Returns an unsaved item; its Id stays 0 until the user saves it in the dialog
                  // below.
                  WorkItemWrapper newWorkItem = uc.CreateNew(TfsConnection, type);


                  newWorkItem.Title = title;

                  string newWorkItemText;
                  try
                  {
                      newWorkItemText = string.Format(@"{0}: {1} - {2}", newWorkItem.TypeName, newWorkItem.Id,
                                                      newWorkItem.Title);
                  }catch
                  {
                      newWorkItemText = string.Empty; //Because Id number is not asigned yet
                  }
                    // Area and iteration are assigned only when given, so an empty value keeps the
                    // default set by CreateNew.
                    if (!string.IsNullOrEmpty(area))
                    {
                        newWorkItem.AreaPath = area;
                    }
                    if (!string.IsNullOrEmpty(iteration))
                    {
                        newWorkItem.IterationPath = iteration;
                    }


                  System.Windows.Forms.Form hostForm = new System.Windows.Forms.Form
                                      {
                                          ShowIcon = false,
                                          StartPosition = FormStartPosition.CenterScreen,
                                          MaximumSize = new Size(1000, 630),
                                          MinimumSize = new Size(1000, 630),
                                          Text = newWorkItemText,
                                          AcceptButton = uc.AcceptButton,
                                          CancelButton = uc.CancelButton
                                      };
                  uc.Cancel += hostForm.Close;
                  // Unlike OpenWorkItem, saving here only closes the form; linking and reloading
                  // happen after ShowDialog returns.
                  uc.Save += ((wrk, invalidFields) =>
                                  {
                                      hostForm.Text = uc.Text;
                                        hostForm.Close();
                                  });

                    hostForm.Controls.Add(uc);
                    hostForm.AutoSize = true;
                    hostForm.ShowDialog();

                    // An Id of 0 after the dialog means the item was never saved, so the child
                    // control is reset and the method returns without linking or reloading the
                    // grid.
                    if (newWorkItem.Id == 0)
                    {
                        createLinkedWorkItemUC1.SetDefaultValue();
                        return;

                    }

                    // The new item is linked to the selected one only when their ids differ, so an
                    // item is not linked to itself.
                    if (
                        !string.IsNullOrEmpty(
                            SelectedWorkItem.Id.ToString(CultureInfo.InvariantCulture)) &&
                        newWorkItem.Id !=
                        SelectedWorkItem.Id)
                    {
                        // Syncs the saved item before creating the link, so the link is added to
                        // its latest state.
                        newWorkItem.SyncToLatest(true); 
                        newWorkItem.CreateWorkItemLink(newWorkItem, SelectedWorkItem, linkType);
                    }
                }
                catch (Exception ex)
                {
                        LoggingHelper.LogException(GetType(),ex);
                }
                // Runs even when the inner block failed and logged, so the child form is reset and
                // the grid is reloaded either way.
                createLinkedWorkItemUC1.SetDefaultValue();

                LoadGrid();

                    LoggingHelper.LogDebug(GetType(), "CreateLinkedWorkItemUC_OnEnter_Start");
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(GetType(),e);
            }
        }

        private void btnLinkedTo_Click(object sender, EventArgs e)
        {
            LoggingHelper.LogDebug(GetType(), "btnLinkedTo_Click_Start");
            try
            {
                // On the first click the dialog is built and initialized. Later clicks only pass
                // it the current connection and item and refresh it.
                if (_linkToForm == null)
                {
                    _linkToForm = new LinkToForm
                                     {
                                         TfsConnection = TfsConnection,
                                         SelectedWorkitem = SelectedWorkItem

                                     };
                    _linkToForm.Init();
                }
                else
                {
                    _linkToForm.TfsConnection = TfsConnection;
                    _linkToForm.SelectedWorkitem = SelectedWorkItem;
                    _linkToForm.UpdateDisplay(SelectedWorkItem);

                }
                var result = _linkToForm.ShowDialog();
                // The dialog result is not checked: the item is synced and the grid is reloaded
                // however the dialog closed.
                SelectedWorkItem.SyncToLatest(true);
                LoadGrid();

                LoggingHelper.LogDebug(GetType(), "btnLinkedTo_Click_End");
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        private void WIResultsGrid_GridMouseClick(MouseEventArgs e, int currentMouseOverRow)
        {
                // Both buttons follow the selection: enabled if at least one row is selected,
                // disabled if none is.
                var selected = _mWiResultsGrid.SelectedItems();
            var count = selected.Count;
            if(count>0)
            {
                btnBreakLink.Enabled = true;
                btnOpenWorkItem.Enabled = true;
            }
            else
            {
                btnBreakLink.Enabled = false;
                btnOpenWorkItem.Enabled = false;
            }
        }

        /// <summary>
        /// Arrow keys re-check the selection; Delete removes the selected links at once, with no
        /// confirmation, logging any failure.
        /// </summary>
        private void KeyDown_Event(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Down:
                case Keys.Up:


                    // Uses the same enabling rule as the mouse-click handler.
                    var selected = _mWiResultsGrid.SelectedItems();
                    var count = selected.Count;
                    if (count > 0)
                    {
                        btnBreakLink.Enabled = true;
                        btnOpenWorkItem.Enabled = true;
                    }
                    else
                    {
                        btnBreakLink.Enabled = false;
                        btnOpenWorkItem.Enabled = false;
                    }
                    break;
                case Keys.Delete:
                    try
                    {
                        BreakLink();
                    }
                    catch (Exception ex)
                    {
                        LoggingHelper.LogException(GetType(), ex);
                    }
                    break;
            }

        }

        private void AllLinksUC_Load(object sender, EventArgs e)
        {
            // Unlike UpdateDisplay, this tolerates a null SelectedWorkItem and shows empty text.
            txtSelectedItem.Text = SelectedWorkItem == null ? string.Empty : string.Format(@"{0}: {1} - {2}", SelectedWorkItem.TypeName, SelectedWorkItem.Id, SelectedWorkItem.Title);

            ToolTip mytooltip = new ToolTip();
            mytooltip.SetToolTip(btnBreakLink, "De-link the selected linked Work Item");
            mytooltip.SetToolTip(btnOpenWorkItem, "Open the selected linked Work item in editable mode");
            mytooltip.SetToolTip(btnMakePrimary, "Create a link with the desired Work Item");


            // The grid is built from TfsConnection as it is at load time, so the connection should
            // be set before the control is first shown.
            _mWiResultsGrid = TFSObjectFactory.CreateWorkItemResultUCObject(TfsConnection);
            _mWiResultsGrid.Dock = DockStyle.Fill;
            _mWiResultsGrid.Location = new Point(0, 0);
            _mWiResultsGrid.AutoGenerateColumns = true;
            pnlGrid.Controls.Add(_mWiResultsGrid);
            // These handlers are removed again in Dispose.
            _mWiResultsGrid.CellMouseDoubleClick += MWiResultsGridCellMouseDoubleClick;
            _mWiResultsGrid.GridMouseClick += WIResultsGrid_GridMouseClick;
            _mWiResultsGrid.KeyDown += KeyDown_Event;
            createLinkedWorkItemUC1.TfsConnection = TfsConnection;
            createLinkedWorkItemUC1.OnCreateNew += CreateLinkedWorkItemUCOnCreateNew;
        }
    }
}
