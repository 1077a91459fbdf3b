using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SmartOffice.TFSLibrary;
using EVLENO.Utility;

namespace SmartOffice.TFSComponent.UC
{
    /// <summary>
    /// Editor of a feedback entry: a rating and a comment on the selected work item (or on every
    /// published item of the document). Submit saves each entry as a feedback response work item
    /// linked to the item it is about.
    /// </summary>
    public class FeedbackEditorUC : UserControl
    {
        /// <summary>
        /// Receives the ids of the items that got a feedback response.
        /// </summary>
        public delegate void SubmitEventHandler(List<int> publishedWorkitems);

        public delegate void TitleClickEventHandler(WorkItemWrapper workItemWrapper);

        /// <summary>
        /// Supplies the ids of the document's published items. Submit uses them when
        /// IsMultipleWorkitemSelected is set.
        /// </summary>
        public delegate List<int> DocumentWorkitemListEventHandler();

        public delegate void FeedbackEditorSelectedEventHandler(bool isActive);

        public event SubmitEventHandler OnSubmit;

        public event TitleClickEventHandler Title_Click;

        public event DocumentWorkitemListEventHandler GetDocumentWorkitem_List;

        public event FeedbackEditorSelectedEventHandler FeedbackEditorSelected;

        private readonly LinkLabel _lnkTitle = new LinkLabel { Dock = DockStyle.Top, Height = 22 };
        private readonly ComboBox _cmbRating = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox _txtComment = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical };
        private readonly Button _btnSubmit = new Button { Text = "Submit", Dock = DockStyle.Right };
        private List<string> _ratingAllowedValues = new List<string>();
        private List<int> _workitemIds = new List<int>();

        public FeedbackEditorUC()
        {
            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            bottom.Controls.Add(_btnSubmit);
            Controls.Add(_txtComment);
            Controls.Add(_cmbRating);
            Controls.Add(_lnkTitle);
            Controls.Add(bottom);
            _btnSubmit.Click += (s, e) => Submit();
            // Only acts while a single work item is shown.
            _lnkTitle.LinkClicked += (s, e) => { if (WorkItemWrapper != null && Title_Click != null) Title_Click(WorkItemWrapper); };
            Enter += (s, e) => FeedbackEditorSelected?.Invoke(true);
            Leave += (s, e) => FeedbackEditorSelected?.Invoke(false);
        }

        public ConnectionInfo CurrConnection { get; set; }

        public int WorkItemId { get; set; }

        public WorkItemWrapper WorkItemWrapper { get; set; }

        public bool IsMultipleWorkitemSelected { get; set; }

        public bool IsSingleWorkitemSelected { get; set; }

        public bool IsPlainDescriptionControl { get; set; }

        public bool IsRichDescriptionControl { get; set; }

        /// <summary>
        /// The ratings offered; the first is preselected.
        /// </summary>
        public List<string> RatingAllowedValues
        {
            get { return _ratingAllowedValues; }
            set
            {
                // Null becomes an empty list, so the getter never returns null.
                _ratingAllowedValues = value ?? new List<string>();
                _cmbRating.Items.Clear();
                _cmbRating.Items.AddRange(_ratingAllowedValues.Cast<object>().ToArray());
                if (_cmbRating.Items.Count > 0) _cmbRating.SelectedIndex = 0;
            }
        }

        public string Rating
        {
            get { return _cmbRating.SelectedItem as string; }
            set { _cmbRating.SelectedItem = value; }
        }

        public string Comment
        {
            get { return _txtComment.Text; }
            set { _txtComment.Text = value; }
        }

        /// <summary>
        /// Shows one work item (an id of 0 or less clears the editor).
        /// </summary>
        public void SetWorkitemProperties(ConnectionInfo connection, int workitemId)
        {
            CurrConnection = connection;
            WorkItemId = workitemId;
            // The item is looked up on the server. An id of 0 or less, or no connection, clears
            // the editor.
            WorkItemWrapper = workitemId > 0 && connection != null ? connection.SelectedTeamProject.GetWorkItemById(workitemId) : null;
            // An id not found on the server leaves no target at all.
            _workitemIds = WorkItemWrapper == null ? new List<int>() : new List<int> { workitemId };
            _lnkTitle.Text = WorkItemWrapper == null ? string.Empty : string.Format("{0} {1}: {2}", WorkItemWrapper.TypeName, WorkItemWrapper.Id, WorkItemWrapper.Title);
            Comment = string.Empty;
        }

        /// <summary>
        /// Feedback then goes to every listed work item.
        /// </summary>
        public void SetMultipleWorkitemProperties(ConnectionInfo connection, List<int> workitemIds)
        {
            CurrConnection = connection;
            // -1 marks that no single item is shown.
            WorkItemId = -1;
            WorkItemWrapper = null;
            // The caller's list itself is kept, so later changes to it change the targets.
            _workitemIds = workitemIds ?? new List<int>();
            _lnkTitle.Text = string.Format("{0} work items", _workitemIds.Count);
            Comment = string.Empty;
        }

        /// <summary>
        /// Saves one feedback response per target work item, linked to it, and reports the targets
        /// that got one through OnSubmit. Nothing is saved without a connection, target or comment.
        /// </summary>
        public List<int> Submit()
        {
            var published = new List<int>();
            // The IsMultipleWorkitemSelected flag is set by the caller, not by the two methods
            // above. With it set and a handler attached, the document's list replaces the stored
            // ids.
            var targets = IsMultipleWorkitemSelected && GetDocumentWorkitem_List != null ? GetDocumentWorkitem_List() : _workitemIds;
            // Returns before OnSubmit, so nothing is raised in this case.
            if (CurrConnection == null || targets == null || string.IsNullOrWhiteSpace(Comment))
            {
                return published;
            }

            var project = CurrConnection.SelectedTeamProject;
            var responseType = project.ProcessTemplate.GetFeedbackResponseWorkitemType();
            foreach (var id in targets)
            {
                try
                {
                    var target = project.GetWorkItemById(id);
                    // A target missing on the server gets no response and is not reported.
                    if (target == null) continue;

                    var response = project.GetNewWorkItemWrapper(responseType);
                    response.Title = "Feedback on " + target.Title;
                    if (!string.IsNullOrEmpty(Rating)) response.Rating = Rating;
                    response.Description = Comment;
                    // The response is saved before the link is added and again after it, so the
                    // link is stored on an already saved item.
                    response.Save();
                    response.CreateWorkItemRelatedLink(response, target.Id);
                    response.Save();
                    // Added only after both saves, so a target whose save or link fails is not
                    // reported.
                    published.Add(target.Id);
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(GetType(), ex);
                }
            }

            // The comment is kept when nothing was published, so the user can submit it again.
            if (published.Count > 0)
            {
                Comment = string.Empty;
            }

            // Raised even with an empty list once the checks above passed.
            OnSubmit?.Invoke(published);
            return published;
        }
    }
}
