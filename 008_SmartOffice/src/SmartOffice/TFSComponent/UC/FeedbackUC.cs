/*
 * Shows the feedback-response work items linked to either one selected work item or a set of
 * published document work items, as a stack of viewer pages and a rating-count chart beneath a
 * feedback editor. Two fields choose the mode: _selectedWorkItemId names the single item, with 0
 * when none is chosen, and multiplePublishedWi holds the document's item ids; the constructors,
 * the Set... methods and the thread helpers change them. Each Populate... method gathers link
 * records, looks up every related work item, keeps those whose type name matches
 * FeedbackResponseWorkItemType ignoring case, and passes them to CreateFeedbackViewerListIntoTable
 * and PopulateChartDataPoints. The host supplies ids through the RefreshClick and
 * PublishedWorkitemList events, while the toolbar button and check box choose between all
 * responses or the latest per author, for the selected item or the whole document.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SmartOffice.TFSLibrary;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Docking;
using EVLENO.Utility;

namespace SmartOffice.TFSComponent.UC
{
    public partial class FeedbackUC : UserControl
    {
        /// <summary>
        /// Assigned only by the two constructors that take a connection;
        /// SetSingleWorkitemProperties, SetMultipleWorkitemProperties and the thread helpers pass
        /// their connection to the editor but leave this field unchanged.
        /// </summary>
        private ConnectionInfo _currentConnect;
        /// <summary>
        /// Id of the single work item whose feedback is shown; SetMultipleWorkitemProperties,
        /// ThreadProcessOnDocument and SetSelectedWorkitem with a non-positive id set it to 0.
        /// </summary>
        private int _selectedWorkItemId;
        /// <summary>
        /// The most recent thread started by SetSingleWorkitemOnEnter or SetWorkitemsOnDocument;
        /// each of them aborts this thread if it is still alive before replacing it.
        /// </summary>
        private Thread feedbackUcThread;
        /// <summary>
        /// Default rating labels; their order is the order of the chart's counts, because
        /// PopulateChartDataPoints counts matches for each entry in turn.
        /// GetFeedbackRatingServerValues replaces the list when the server supplies a non-empty
        /// one.
        /// </summary>
        private List<string> rating = new List<string> { "1 - Poor", "2 - Fair", "3 - Good", "4 - Very Good", "5 - Excellent" };
        /// <summary>
        /// Starts empty rather than null; the single-item paths set it to null, so readers check
        /// for both, as IsMultipleWorkitems does.
        /// </summary>
        private List<int> multiplePublishedWi = new List<int>();

        /// <summary>
        /// delegate method
        /// </summary>
        /// <returns></returns>
        public delegate List<int> CompleteDocument_ClickEventHandle();

        /// <summary>
        /// Raised to get the list of published document workitems
        /// </summary>
        public event CompleteDocument_ClickEventHandle PublishedWorkitemList;
        /// <summary>
        /// The host's handler returns a work item id: a positive id selects that item, a negative
        /// id resets the control, and 0 keeps the current selection and only repopulates (see
        /// toolStripBtnRefresh_Click).
        /// </summary>
        public delegate int Refresh_ClickEventHandle();
        public event Refresh_ClickEventHandle RefreshClick;

        /// <summary>
        /// Returns -1 when nothing is subscribed, so a refresh without a host handler resets the
        /// control. Copying the event to a local first means an unsubscribe between the check and
        /// the call cannot leave a null delegate to invoke.
        /// </summary>
        protected virtual int OnRefreshClick()
        {
            var handler = RefreshClick;
            return handler != null ? handler() : -1;
        }

        /// <summary>
        /// Returns null when nothing is subscribed; both document-wide Populate... methods return
        /// without changing the display when given null.
        /// </summary>
        protected virtual List<int> OnPublishedWorkitemList()
        {
            var handler = PublishedWorkitemList;
            return handler != null ? handler() : null;
        }

        /// <summary>
        /// Instantiates a FeedbackUC class object
        /// </summary>
        public FeedbackUC()
        {
            InitializeComponent();
            // The designer does not hide the page view header, so every constructor hides it after
            // InitializeComponent.
            radPageView1.ViewElement.Header.Visibility = Telerik.WinControls.ElementVisibility.Hidden;
        }

        /// <summary>
        /// Instantiates a FeedbackUC class object using the supplied parameter and document
        /// </summary>
        /// <param name="cn"></param>
        public FeedbackUC(ConnectionInfo cn, int id)
        {
            // Unlike the parameterless constructor, this one wires the editor events and fills the
            // list and chart straight away.
            InitializeComponent();
            radPageView1.ViewElement.Header.Visibility = Telerik.WinControls.ElementVisibility.Hidden;
            // The connection and id must be assigned before GetFeedbackRatingServerValues and
            // PopulateFeedbackList, because both read CurrentConnection and SelectedWorkItem.
            _currentConnect = cn;
            _selectedWorkItemId = id;
            feedbackEditorUC1.OnSubmit += feedbackEditorUC1_OnSubmit;
            feedbackEditorUC1.Title_Click += feedbackEditorUC1_Title_Click;
            feedbackEditorUC1.GetDocumentWorkitem_List += feedbackEditorUC1_GetDocumentWorkitem_List;
            feedbackEditorUC1.FeedbackEditorSelected += feedbackEditorUC1_FeedbackEditorSelected;
            // An unchecked button marks single-item mode.
            tsBtnCompleteDocument.Checked = false;
            // Loads the server rating labels before populating, so the chart counts responses
            // against the labels the server uses.
            GetFeedbackRatingServerValues();
            PopulateFeedbackList();
        }

        /// <summary>
        /// Instantiates a FeedbackUC class object using the supplied parameter and multiple published document workitems
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="ids"></param>
        public FeedbackUC(ConnectionInfo cn, List<int> ids)
        {
            InitializeComponent();
            radPageView1.ViewElement.Header.Visibility = Telerik.WinControls.ElementVisibility.Hidden;
            _currentConnect = cn;
            // Stores the caller's list itself, not a copy; _selectedWorkItemId keeps its default
            // of 0.
            multiplePublishedWi = ids;
            feedbackEditorUC1.OnSubmit += feedbackEditorUC1_OnSubmit;
            feedbackEditorUC1.Title_Click += feedbackEditorUC1_Title_Click;
            feedbackEditorUC1.GetDocumentWorkitem_List += feedbackEditorUC1_GetDocumentWorkitem_List;
            feedbackEditorUC1.FeedbackEditorSelected += feedbackEditorUC1_FeedbackEditorSelected;
            // A checked button marks whole-document mode.
            tsBtnCompleteDocument.Checked = true;
            GetFeedbackRatingServerValues();
            PopulateFeedbackList();
        }

        /// <summary>
        /// Gets the current connection
        /// </summary>
        public ConnectionInfo CurrentConnection
        {
            get { return _currentConnect; }
        }

        /// <summary>
        /// Gets the selected feedbackResponse workitem
        /// </summary>
        public WorkItemWrapper SelectedWorkItem
        {
            get
            {
                if (CurrentConnection != null)
                {
                    // Performs a fresh lookup on every read; PopulateFeedbackList reads this
                    // property up to three times, so each read repeats the lookup.
                    var workItem = CurrentConnection.SelectedTeamProject.GetWorkItemById(_selectedWorkItemId);
                    if (workItem != null)
                    {
                        return workItem;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the selected multiple workItemId as List
        /// </summary>
        public List<int> PublishWorkitemList
        {
            get
            {
                // Returns the stored list itself, which can be null after
                // SetSingleWorkitemProperties or ThreadProcessOnEnter.
                return multiplePublishedWi;
            }
        }

        /// <summary>
        /// Gets the flag when single workitem is selected
        /// </summary>
        public bool IsSelectedWorkitem { get; set; }

        /// <summary>
        /// Gets the mutliple selected workitems flag
        /// </summary>
        public bool IsMultipleWorkitems
        {
            // True only for a non-null list with at least one id; an empty list counts the same as
            // null.
            get { return multiplePublishedWi != null && multiplePublishedWi.Count > 0; }
        }

        /// <summary>
        /// Gets the selected feedback workitemId
        /// </summary>
        public int SelectedWorkItemID
        {
            get { return _selectedWorkItemId; }
        }

        /// <summary>
        /// Overridden the create params to disable flickering
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                // Starts from the base parameters and ORs one flag into the extended style, so
                // style bits already set by the base class are kept.
                var cp = base.CreateParams;
                cp.ExStyle |= 0x02000000;
                return cp;
            }
        }

        /// <summary>
        /// Gets the workitem type from server which is set in the process template
        /// </summary>
        public string FeedbackResponseWorkItemType
        {
            get
            {
                // Every missing link in the chain yields string.Empty instead of throwing, and the
                // property never returns null, so callers can call ToLower on the result.
                if (CurrentConnection == null || CurrentConnection.SelectedTeamProject == null ||
                    CurrentConnection.SelectedTeamProject.ProcessTemplate == null)
                {
                    return string.Empty;
                }
                var workitemType =
                    CurrentConnection.SelectedTeamProject.ProcessTemplate.GetFeedbackResponseWorkitemType();
                if (!string.IsNullOrEmpty(workitemType))
                {
                    return workitemType;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets if feedback editor is active or not
        /// </summary>
        public bool FeedbackEditorIsActive { get; set; }

        /// <summary>
        /// Gets the rating from server workitem/default WI rating
        /// </summary>
        public List<string> Rating
        {
            get { return rating; }
            set { rating = value; }
        }

        /// <summary>
        /// Populates list of feedbacks created against the selected workitem
        /// </summary>
        public void PopulateFeedbackList()
        {
            // An empty published list passes this check; linksCollection then stays empty and
            // ShowFeedbackResponseIntoTable clears both the pages and the chart.
            if (SelectedWorkItem == null && PublishWorkitemList == null)
            {
                return;
            }

            var linksCollection = new List<LinkWrapper>();
            if (SelectedWorkItem != null)
            {
                // A selected item takes precedence over the published list, even when both are
                // set.
                linksCollection = SelectedWorkItem.LinksCollection;
            }
            else if (PublishWorkitemList != null && PublishWorkitemList.Count > 0)
            {
                // Links from every published item are merged into one list; an id whose lookup
                // returns null is skipped.
                foreach (var id in PublishWorkitemList)
                {
                    try
                    {
                        var pubWorkitem = CurrentConnection.SelectedTeamProject.GetWorkItemById(id);
                        if (pubWorkitem == null)
                            continue;
                        linksCollection.AddRange(pubWorkitem.LinksCollection);
                    }
                    catch (Exception)
                    {
                        // Any failed lookup ends the whole call without updating the list or
                        // chart.
                        return;
                    }
                }
            }
            ShowFeedbackResponseIntoTable(linksCollection);
        }

        /// <summary>
        /// Populates list of feedbacks created using document publish workitem list
        /// </summary>
        /// <param name="publishedWorkitemList"></param>
        private void PopulateCompleteDocumentFeedbackList(List<int> publishedWorkitemList)
        {
            // Ignores the selected item and always reads the ids it is given, which come from the
            // host's PublishedWorkitemList handler.
            if (publishedWorkitemList == null)
            {
                return;
            }
            var linksCollection = new List<LinkWrapper>();
            if (publishedWorkitemList.Count > 0)
            {
                foreach (var id in publishedWorkitemList)
                {
                    try
                    {
                        var pubWorkitem = CurrentConnection.SelectedTeamProject.GetWorkItemById(id);
                        if (pubWorkitem == null)
                            continue;
                        linksCollection.AddRange(pubWorkitem.LinksCollection);
                    }
                    catch
                    {
                        // Any failed lookup ends the call with the display left unchanged.
                        return;
                    }
                }
            }
            ShowFeedbackResponseIntoTable(linksCollection);
        }

        /// <summary>
        /// Populates list of feedbacks created using document publish workitem list
        /// </summary>
        /// <param name="publishedWorkitemList"></param>
        private void PopulateCompletDocumentDistinctFeedbackList(List<int> publishedWorkitemList)
        {
            // The document-wide counterpart of PopulateDistinctFeedbackList: same
            // latest-per-author selection, built from the ids passed in. Every exception is
            // swallowed, leaving whatever state the display had reached.
            try
            {
                if (publishedWorkitemList == null)
                {
                    return;
                }
                var linksCollection = new List<LinkWrapper>();
                if (publishedWorkitemList.Count > 0)
                {
                    foreach (var id in publishedWorkitemList)
                    {
                        var pubWorkitem = CurrentConnection.SelectedTeamProject.GetWorkItemById(id);
                        if (pubWorkitem != null)
                            linksCollection.AddRange(pubWorkitem.LinksCollection);
                    }
                }
                var feedbackWorkitemType = new List<WorkItemWrapper>();
                var feedbackResponseWi = new List<WorkItemWrapper>();
                foreach (var item in linksCollection)
                {
                    var wi = CurrentConnection.SelectedTeamProject.GetWorkItemById(item.RelatedWorkItemId);
                    // The comparison lowercases both sides, so type names that differ only in case
                    // still match.
                    if (wi != null && wi.TypeName.ToLower() == FeedbackResponseWorkItemType.ToLower())
                    {
                        feedbackWorkitemType.Add(wi);
                    }
                }
                // GroupBy keeps groups in the order each author first appears among the links, and
                // a response linked from several published items falls into its author's group
                // more than once.
                var groupByCreatedBy = feedbackWorkitemType.GroupBy(wi => wi.CreatedBy);
                foreach (var groupItem in groupByCreatedBy)
                {
                    var groupList = groupItem.ToList();
                    // Sorting each author's group by ChangedDate ascending makes LastOrDefault the
                    // most recently changed response; an author with responses changed on day 1
                    // and day 3 keeps only the day-3 one.
                    groupList.Sort((x, y) => DateTime.Compare(x.ChangedDate, y.ChangedDate));
                    feedbackResponseWi.Add(groupList.LastOrDefault());
                }
                CreateFeedbackViewerListIntoTable(feedbackResponseWi);
                PopulateChartDataPoints(feedbackResponseWi);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Shows list of feedbacks created against the selected document workitem
        /// </summary>
        /// <param name="linksCollection"></param>
        private void ShowFeedbackResponseIntoTable(List<LinkWrapper> linksCollection)
        {
            // Three lists have separate roles: feedbackWorkitems holds ids already taken,
            // feedbackResponseWi keeps link order for the chart, and feedbackResponseWiList is the
            // one sorted for the page list.
            var feedbackResponseWiList = new List<WorkItemWrapper>();
            var feedbackResponseWi = new List<WorkItemWrapper>();
            var feedbackWorkitems = new List<int>();
            foreach (var item in linksCollection)
            {
                int id = item.RelatedWorkItemId;
                var wi = CurrentConnection.SelectedTeamProject.GetWorkItemById(id);
                if (wi != null && wi.TypeName.ToLower() == FeedbackResponseWorkItemType.ToLower())
                {

                    // A response linked from two published items is charted and listed only once,
                    // because of the id check below.
                    if (!feedbackWorkitems.Contains(id))
                    {
                        feedbackWorkitems.Add(id);
                        feedbackResponseWi.Add(wi);
                        feedbackResponseWiList.Add(wi);
                    }
                }
            }
            // Sorting ascending and then reversing puts the newest first;
            // CreateFeedbackViewerListIntoTable walks from the last index down, so pages end up
            // added oldest first. Example: dates 1, 3, 2 sort to 1, 2, 3, reverse to 3, 2, 1, and
            // are added as 1, 2, 3. List.Sort is not stable, so equal dates may come out in any
            // order.
            feedbackResponseWiList.Sort((x, y) => DateTime.Compare(x.ChangedDate, y.ChangedDate));
            feedbackResponseWiList.Reverse();
            CreateFeedbackViewerListIntoTable(feedbackResponseWiList);
            PopulateChartDataPoints(feedbackResponseWi);
        }

        /// <summary>
        /// Populates the chart on the screen
        /// </summary>
        /// <param name="feedbackResponseWi"></param>
        private void PopulateChartDataPoints(List<WorkItemWrapper> feedbackResponseWi)
        {
            // A null list leaves the chart as it was; an empty list clears it and then still sets
            // one zero count per rating label.
            if (feedbackResponseWi == null)
            {
                return;
            }
            if (feedbackResponseWi.Count == 0)
            {
                ratingVotesUC1.ClearChartDataPoints();
            }
            // Counts responses whose Rating equals each label exactly, matching case. With the
            // default labels and ratings "3 - Good", "3 - Good", "5 - Excellent" the counts are
            // [0, 0, 2, 0, 1]; a rating not found among the labels is counted nowhere.
            var dataList = Rating.Select(rate => feedbackResponseWi.FindAll(wi => wi.Rating == rate).Count).ToList();
            ratingVotesUC1.SetDataPoints(dataList);
        }

        /// <summary>
        /// Creating multiple FeedbackViewer's UserControls and add into Table's rows
        /// </summary>
        /// <param name="feedbackResponseWi"></param>
        private void CreateFeedbackViewerListIntoTable(List<WorkItemWrapper> feedbackResponseWi)
        {
            // Disposes the page view's current child controls before clearing its pages, so the
            // old viewer controls are released as well as detached.
            ControlDispose(radPageView1);
            radPageView1.Pages.Clear();
            // A hidden placeholder page is added before the real pages and removed after them, so
            // the page view holds at least one page while the list is rebuilt.
            var pageView = new RadPageViewPage("empty") { Visible = false };
            radPageView1.Pages.Add(pageView);
            if (feedbackResponseWi.Count > 0)
            {
                // Walks the list from its last element to its first, so page order is the reverse
                // of list order.
                for (int i = feedbackResponseWi.Count - 1; i >= 0; i--)
                {
                    var wi = feedbackResponseWi[i];
                    var uc = new FeedbackViewerUC(wi, CurrentConnection);
                    // Clicking a viewer's id opens that work item in the edit dialog through
                    // FeedbackViewerIdClick.
                    uc.Id_Click += FeedbackViewerIdClick;
                    // The page title is the author followed by the rating label.
                    var page = new RadPageViewPage(wi.CreatedBy + "         Rating: " + wi.Rating);
                    page.Controls.Add(uc);
                    uc.Dock = DockStyle.Fill;
                    radPageView1.Pages.Add(page);
                }
            }
            radPageView1.Pages.Remove(pageView);
        }

        /// <summary>
        /// Create single feedback viewer
        /// </summary>
        /// <param name="feedbackResponseWi"></param>
        private void CreateSingleFeedbackViewer(WorkItemWrapper feedbackResponseWi)
        {
            // Appends one viewer page without clearing existing pages; failures are logged through
            // LoggingHelper rather than thrown.
            try
            {
                if (feedbackResponseWi == null)
                {
                    return;
                }
                var wi = feedbackResponseWi;
                var uc = new FeedbackViewerUC(wi, CurrentConnection);
                uc.Id_Click += FeedbackViewerIdClick;
                var page = new RadPageViewPage(wi.CreatedBy + "         Rating: " + wi.Rating);
                page.Controls.Add(uc);
                uc.Dock = DockStyle.Fill;
                radPageView1.Pages.Add(page);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        /// <summary>
        /// Adding new row into tableLayoutPanel
        /// </summary>
        /// <returns></returns>
        private int AddTableRow()
        {
            return 0;
        }

        /// <summary>
        /// Populates feedbacks on which all changes/feedbacks grouped with feedback creator
        /// Show last feedbackResponse against the creator
        /// </summary>
        private void PopulateDistinctFeedbackList()
        {
            // Shows only each author's most recently changed response, for the selected item or
            // else for the published list. Unlike PopulateFeedbackList, a failed lookup does not
            // stop the merge, and every exception in any step is swallowed.
            try
            {
                if (SelectedWorkItem == null && PublishWorkitemList == null)
                {
                    return;
                }
                var linksCollection = new List<LinkWrapper>();
                if (SelectedWorkItem != null)
                {
                    linksCollection = SelectedWorkItem.LinksCollection;
                }
                else if (PublishWorkitemList != null && PublishWorkitemList.Count > 0)
                {
                    foreach (var id in PublishWorkitemList)
                    {
                        var pubWorkitem = CurrentConnection.SelectedTeamProject.GetWorkItemById(id);
                        if (pubWorkitem != null)
                            linksCollection.AddRange(pubWorkitem.LinksCollection);
                    }
                }
                var feedbackWorkitemType = new List<WorkItemWrapper>();
                var feedbackResponseWi = new List<WorkItemWrapper>();
                foreach (var item in linksCollection)
                {
                    var wi = CurrentConnection.SelectedTeamProject.GetWorkItemById(item.RelatedWorkItemId);
                    if (wi != null && wi.TypeName.ToLower() == FeedbackResponseWorkItemType.ToLower())
                    {
                        feedbackWorkitemType.Add(wi);
                    }
                }
                // Same latest-per-author rule as in PopulateCompletDocumentDistinctFeedbackList:
                // group by CreatedBy, sort each group by ChangedDate ascending, and keep its last
                // entry.
                var groupByCreatedBy = feedbackWorkitemType.GroupBy(wi => wi.CreatedBy);
                foreach (var groupItem in groupByCreatedBy)
                {
                    var groupList = groupItem.ToList();
                    groupList.Sort((x, y) => DateTime.Compare(x.ChangedDate, y.ChangedDate));
                    feedbackResponseWi.Add(groupList.LastOrDefault());
                }
                CreateFeedbackViewerListIntoTable(feedbackResponseWi);
                PopulateChartDataPoints(feedbackResponseWi);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Open a new window of workitem editing screen
        /// </summary>
        private void EditWorkItemProcess(int workitemId)
        {
            var currentConnection = CurrentConnection;
            // Opens nothing unless a connection exists and its state is Ok; an id of 0 is also
            // ignored.
            if (currentConnection != null && currentConnection.State == ConnectionState.Ok)
            {
                int id = workitemId;
                if (id == 0) return;

                var workItemFormUc = TFSObjectFactory.CreateWorkItemFormUCObject();
                workItemFormUc.Dock = DockStyle.Fill;
                workItemFormUc.EditWorkItem(currentConnection, id);
                // The host window is fixed at 1000 by 630, because its minimum and maximum sizes
                // are the same, and it borrows the form control's title and accept and cancel
                // buttons.
                var hostForm = new System.Windows.Forms.Form
                {
                    ShowIcon = false,
                    StartPosition = FormStartPosition.CenterScreen,
                    MaximumSize = new Size(1000, 630),
                    MinimumSize = new Size(1000, 630),
                    Text = workItemFormUc.Text,
                    AcceptButton = workItemFormUc.AcceptButton,
                    CancelButton = workItemFormUc.CancelButton,
                    MaximizeBox = false,
                    MinimizeBox = false
                };
                workItemFormUc.Cancel += hostForm.Close;
                // On save the window takes the form's updated title and then closes; the feedback
                // list is not repopulated afterwards.
                workItemFormUc.Save += delegate
                {
                    hostForm.Text = workItemFormUc.Text;
                    hostForm.Close();
                };
                hostForm.Controls.Add(workItemFormUc);
                hostForm.AutoSize = true;
                // ShowDialog blocks the calling UI event until the dialog closes.
                hostForm.ShowDialog();
            }
        }

        /// <summary>
        /// Remove all childs from panel or usercontrol 
        /// </summary>
        /// <param name="control"></param>
        private void ControlDispose(Control control)
        {
            if (control == null)
            {
                return;
            }
            // The children are copied to a list first, because disposing a WinForms control
            // removes it from its parent's Controls collection, which would change the collection
            // while it was being enumerated.
            var controlList = control.Controls.Cast<Control>().ToList();
            try
            {
                // An exception from any Dispose ends the loop silently, leaving the remaining
                // children undisposed.
                foreach (Control item in controlList)
                {
                    item.Dispose();
                }
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Changes the selected linklabel's font when item is selected
        /// </summary>
        /// <param name="selectedLinkLabel"></param>
        public void SelectedLabelFontStyle(LinkLabel selectedLinkLabel)
        {
            selectedLinkLabel.LinkBehavior = LinkBehavior.SystemDefault;
            // Each call creates a new Font object.
            selectedLinkLabel.Font = new Font("Microsoft Sans Serif", 8, FontStyle.Bold);
        }

        /// <summary>
        /// Changes the de-selected linklabel's font when another item is selected
        /// </summary>
        /// <param name="selectedLinkLabel"></param>
        public void UnSelectedLabelFontStyle(LinkLabel selectedLinkLabel)
        {
            selectedLinkLabel.LinkBehavior = LinkBehavior.NeverUnderline;
            selectedLinkLabel.Font = new Font("Microsoft Sans Serif", 8, FontStyle.Regular);
        }

        /// <summary>
        /// Sets the document workitem feedbackResponse's properties passed by parameters
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="ids"></param>
        public void SetMultipleWorkitemProperties(ConnectionInfo connection, List<int> ids)
        {
            // Switches to document mode and updates the editor, but does not repopulate; callers
            // must trigger a refresh.
            _selectedWorkItemId = 0;
            multiplePublishedWi = ids;
            feedbackEditorUC1.SetMultipleWorkitemProperties(connection, ids);
        }

        /// <summary>
        /// Sets the selected workitem feedbackResponse's properties passed by parameters
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="workitemId"></param>
        public void SetSingleWorkitemProperties(ConnectionInfo connection, int workitemId)
        {
            // Switches to single-item mode by clearing the published list; like the multiple-item
            // variant, it does not repopulate.
            multiplePublishedWi = null;
            _selectedWorkItemId = workitemId;
            feedbackEditorUC1.SetWorkitemProperties(connection, workitemId);
        }

        /// <summary>
        /// Sets the feedback reponse properties to default values
        /// </summary>
        public void ResetFeedbackUc()
        {
            // Clears the chart, the editor's item and the pages, but leaves _selectedWorkItemId
            // and multiplePublishedWi as they were.
            ratingVotesUC1.ClearChartDataPoints();
            feedbackEditorUC1.SetWorkitemProperties(_currentConnect, 0);
            radPageView1.Pages.Clear();
        }

        /// <summary>
        /// Assigns single workitemId against which FR and List to be created
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="workitemId"></param>
        public void SetSingleWorkitemOnEnter(ConnectionInfo connection, int workitemId)
        {
            // Entering the item already selected starts no new work.
            if (_selectedWorkItemId == workitemId) return;
            if (feedbackUcThread != null)
            {
                // Any previous thread that is still alive is aborted before a new one is started.
                if (feedbackUcThread.IsAlive || feedbackUcThread.ThreadState == ThreadState.Running || feedbackUcThread.ThreadState == ThreadState.WaitSleepJoin)
                    feedbackUcThread.Abort();
            }
            // The new thread only queues work back onto the UI thread; the lookups and control
            // updates themselves run there.
            feedbackUcThread = new Thread(() => { ThreadProcessOnEnter(connection, workitemId); });
            feedbackUcThread.Start();
        }

        private void ThreadProcessOnEnter(ConnectionInfo connection, int workitemId)
        {
            try
            {
                // The two BeginInvoke calls run in the order queued, so the mode and editor are
                // set before PopulateFeedbackList reads them. An exception from BeginInvoke, such
                // as one raised when the control has no window handle yet, is swallowed.
                this.BeginInvoke((MethodInvoker)delegate
                {
                    // The published list is cleared first so that PopulateFeedbackList takes the
                    // single-item path.
                    multiplePublishedWi = null;
                    SetSelectedWorkitem(workitemId);
                    feedbackEditorUC1.SetWorkitemProperties(connection, workitemId);
                    SetControlDefaultState(true);
                });
                this.BeginInvoke((MethodInvoker)delegate { PopulateFeedbackList(); });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Assigns multiple workitemIds against which FR and list to be populated
        /// </summary>
        /// <param name="connection"></param>
        public void SetWorkitemsOnDocument(ConnectionInfo connection)
        {
            if (feedbackUcThread != null)
            {
                if (feedbackUcThread.IsAlive || feedbackUcThread.ThreadState == ThreadState.Running || feedbackUcThread.ThreadState == ThreadState.WaitSleepJoin)
                    feedbackUcThread.Abort();
            }
            feedbackUcThread = new Thread(() => { ThreadProcessOnDocument(connection); });
            feedbackUcThread.Start();
        }

        private void ThreadProcessOnDocument(ConnectionInfo connection)
        {
            try
            {
                this.BeginInvoke((MethodInvoker)delegate
                {
                    // Clears the selection but keeps whatever published list is stored, so
                    // PopulateFeedbackList works from that list.
                    _selectedWorkItemId = 0;
                    SetSelectedWorkitem(0);
                    SetControlDefaultState(false);
                });
                this.BeginInvoke((MethodInvoker)delegate { PopulateFeedbackList(); });
            }
            catch { }
        }

        /// <summary>
        /// Sets the docking properties programmatically
        /// </summary>
        private void SetDockingProperties()
        {
        }

        /// <summary>
        /// ContextMenuDisplaying for DockingService
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuService_ContextMenuDisplaying(object sender, Telerik.WinControls.UI.Docking.ContextMenuDisplayingEventArgs e)
        {
            // Only window menus of document tab strips are changed; the three close commands are
            // found by their exact text and disabled.
            if (e.MenuType == ContextMenuType.DockWindow &&
                e.DockWindow.DockTabStrip is DocumentTabStrip)
            {
                for (int i = 0; i < e.MenuItems.Count; i++)
                {
                    Telerik.WinControls.UI.RadMenuItemBase currentItem = e.MenuItems[i];

                    switch (currentItem.Text)
                    {
                        case "Close":
                            currentItem.Enabled = false;
                            break;
                        case "Close All":
                            currentItem.Enabled = false;
                            break;
                        case "Close All But This":
                            currentItem.Enabled = false;
                            break;
                    }
                }
            }
        }

        private List<int> feedbackEditorUC1_GetDocumentWorkitem_List()
        {
            // Forwards the editor's request to the host's PublishedWorkitemList handler, yielding
            // null when no handler is attached.
            return OnPublishedWorkitemList();
        }

        /// <summary>
        /// Sets the default state of show-feedback and show-document-feedback
        /// </summary>
        /// <param name="isTrue"></param>
        public void SetControlDefaultState(bool isTrue)
        {
            // Both branches clear the show-only box; the argument only selects single-item mode
            // (button unchecked) or document mode (button checked). Setting Checked in code raises
            // CheckedChanged rather than Click, so no repopulation follows.
            if (isTrue)
            {
                tsBtnCompleteDocument.Checked = false;
                chkBoxShowOnly.Checked = false;
            }
            else
            {
                tsBtnCompleteDocument.Checked = true;
                chkBoxShowOnly.Checked = false;
            }
        }

        private void toolStripBtnRefresh_Click(object sender, EventArgs e)
        {
            try
            {
                // Example: a host that returns 42 selects item 42, updates the editor and leaves
                // document mode; -1, or no handler at all, resets the control; 0 skips both
                // branches and repopulates with the current state.
                var id = OnRefreshClick();
                if (id > 0)
                {
                    SetSelectedWorkitem(id);
                    feedbackEditorUC1.SetWorkitemProperties(CurrentConnection, id);
                    tsBtnCompleteDocument.Checked = false;
                }
                if (id < 0)
                {
                    ResetFeedbackUc();
                    return;
                }
                // Control disposal and repopulation run for positive ids as well as 0.
                ControlDispose(radPageView1);
                // The show-only box picks the latest-per-author view or the full list; the
                // complete-document button is not consulted here.
                if (chkBoxShowOnly.Checked)
                {
                    PopulateDistinctFeedbackList();
                }
                else if (!chkBoxShowOnly.Checked)
                {
                    PopulateFeedbackList();
                }
            }
            catch
            {
            }
        }

        private void SetSelectedWorkitem(int workitemId)
        {
            try
            {
                // A positive id puts the editor in single mode; 0 or a negative id puts it in
                // multiple mode with no work item.
                if (workitemId > 0)
                {
                    // The id is stored before the lookup, so if the lookup throws, the field holds
                    // the new id while the editor keeps its previous work item.
                    _selectedWorkItemId = workitemId;
                    var wi = CurrentConnection.SelectedTeamProject.GetWorkItemById(workitemId);
                    feedbackEditorUC1.WorkItemWrapper = wi;
                    feedbackEditorUC1.IsMultipleWorkitemSelected = false;
                    feedbackEditorUC1.IsSingleWorkitemSelected = true;
                }
                else
                {
                    _selectedWorkItemId = 0;
                    feedbackEditorUC1.WorkItemWrapper = null;
                    feedbackEditorUC1.IsMultipleWorkitemSelected = true;
                    feedbackEditorUC1.IsSingleWorkitemSelected = false;
                }
            }
            catch
            {

            }
        }

        private void chkBoxCompleteDocument_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void feedbackEditorUC1_Title_Click(WorkItemWrapper workItemWrapper)
        {
            try
            {
                // Any exception, including one from a null wrapper, is swallowed.
                EditWorkItemProcess(workItemWrapper.Id);
            }
            catch
            {
            }
        }

        private void feedbackEditorUC1_OnSubmit(List<int> publishedWorkitems)
        {
            try
            {
                ControlDispose(radPageView1);
                // The stored published list is replaced only by a non-empty list; null or empty
                // keeps the current one.
                if (publishedWorkitems != null && publishedWorkitems.Count > 0)
                {
                    multiplePublishedWi = publishedWorkitems;
                }
                // PopulateFeedbackList and PopulateDistinctFeedbackList both prefer the selected
                // item over the published list.
                if (chkBoxShowOnly.Checked)
                {
                    PopulateDistinctFeedbackList();
                }
                else if (!chkBoxShowOnly.Checked)
                {
                    PopulateFeedbackList();
                }
            }
            catch
            {
            }
        }

        private void chkBoxShowOnly_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void FeedbackViewerIdClick(WorkItemWrapper workItemWrapper)
        {
            try
            {
                // Same path as the editor's title click: opens the edit dialog for the clicked
                // response.
                EditWorkItemProcess(workItemWrapper.Id);
            }
            catch
            {
            }
        }

        private void FeedbackUC_Load(object sender, EventArgs e)
        {
            SetDockingProperties();
        }

        private void menuService_ContextMenuItemClicked(object sender, ContextMenuItemClickEventArgs e)
        {
            if (e.Item.Text == "Close")
            {
                // Marks clicks on the Close item as handled.
                e.Handled = true;
            }
        }

        private void tsBtnCompleteDocument_Click(object sender, EventArgs e)
        {
            // The button has CheckOnClick set, so Checked has already toggled when this runs. With
            // no selected item the button is forced back to checked, keeping document mode, and
            // nothing is repopulated.
            if (SelectedWorkItem == null)
            {
                tsBtnCompleteDocument.Checked = true;
                return;
            }
            ControlDispose(radPageView1);
            // Four outcomes: document plus full list, document plus latest per author, selected
            // item plus full list, or selected item plus latest per author.
            if (!chkBoxShowOnly.Checked)
            {
                if (tsBtnCompleteDocument.Checked)
                {
                    var idList = OnPublishedWorkitemList();
                    PopulateCompleteDocumentFeedbackList(idList);
                }
                else
                {
                    PopulateFeedbackList();
                }
            }
            else if (chkBoxShowOnly.Checked)
            {
                if (tsBtnCompleteDocument.Checked)
                {
                    var idList = OnPublishedWorkitemList();
                    PopulateCompletDocumentDistinctFeedbackList(idList);
                }
                else
                {
                    PopulateDistinctFeedbackList();
                }
            }
        }

        private void chkBoxShowOnly_Click(object sender, EventArgs e)
        {
            try
            {
                // A CheckBox toggles Checked before raising Click, so the branches below see the
                // new state.
                ControlDispose(radPageView1);
                // In document mode the host's published list is requested afresh on every click.
                if (tsBtnCompleteDocument.Checked)
                {
                    var idList = OnPublishedWorkitemList();
                    if (chkBoxShowOnly.Checked)
                    {
                        PopulateCompletDocumentDistinctFeedbackList(idList);
                    }
                    else if (!chkBoxShowOnly.Checked)
                    {
                        PopulateCompleteDocumentFeedbackList(idList);
                    }
                }
                else
                {
                    if (chkBoxShowOnly.Checked)
                    {
                        PopulateDistinctFeedbackList();
                    }
                    else if (!chkBoxShowOnly.Checked)
                    {
                        PopulateFeedbackList();
                    }
                }
            }
            catch
            {

            }
        }

        private void tsbtnFeedbackList_Click(object sender, EventArgs e)
        {
        }

        private void tsbtnSummary_Click(object sender, EventArgs e)
        {
        }

        private void feedbackEditorUC1_FeedbackEditorSelected(bool isActive)
        {
            // Records whether the editor reported itself active; nothing shown here reads the
            // value except through the property.
            FeedbackEditorIsActive = isActive;
        }

        private void GetFeedbackRatingServerValues()
        {
            try
            {
                var project = CurrentConnection.SelectedTeamProject;

                if (CurrentConnection == null || project == null || project.ProcessTemplate == null) return;

                // The feedback type name comes from the process template and is then looked up
                // among the project's work item type names.
                var feedbackType = project.ProcessTemplate.GetFeedbackResponseWorkitemType();
                var workTypeList = project.GetWorkItemTypes();

                if (feedbackType == null || workTypeList == null || workTypeList.Count == 0) return;

                // Takes the first server type whose name contains the template's type name,
                // ignoring case.
                var serverWorkitemType = workTypeList.Find(type => type.ToLower().Contains(feedbackType.ToLower()));
                // A new, unsaved work item of that type is created only to read its allowed rating
                // values.
                var wi = project.GetNewWorkItemWrapper(serverWorkitemType);

                if (wi == null) return;

                var serverRating = wi.RatingAllowedValues;
                if (serverRating != null && serverRating.Count > 0)
                {
                    // The editor, the chart and this control are given the same list instance, so
                    // all three share one set of labels; if anything fails earlier, the defaults
                    // stay in place.
                    feedbackEditorUC1.RatingAllowedValues = ratingVotesUC1.Rating = Rating = serverRating;
                }
            }
            catch
            {

            }
        }
    }
}
