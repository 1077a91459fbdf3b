// Stands in for the work item controls (Microsoft.TeamFoundation.WorkItemTracking.Controls and
// .WpfControls): the result grid and the links list as plain WinForms grids filled from the local
// store; the WPF work item form is a plain declaration (WPF does not run here).
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation.WorkItemTracking.Controls
{
    /// <summary>
    /// A grid of the items a query returns, one column per field of its select list; rows carry
    /// their work item in Tag.
    /// </summary>
    public class WorkItemResultGrid : DataGridView
    {
        public WorkItemResultGrid()
        {
            AllowUserToAddRows = false;
            ReadOnly = true;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            RowHeadersVisible = false;
        }

        public Query Query { get; private set; }

        public void LoadFromQuery(Query query)
        {
            Query = query;
            Rows.Clear();
            Columns.Clear();
            var fields = query.DisplayFieldList.Cast<FieldDefinition>().ToList();
            foreach (var field in fields)
            {
                Columns.Add(field.ReferenceName, field.Name);
            }

            var rows = query.IsLinkQuery
                ? query.RunLinkQuery().Select(l => Tuple.Create(query.WorkItemStore.GetWorkItem(l.TargetId), query.WorkItemStore.WorkItemLinkTypes.LinkTypeEnds.GetById(l.LinkTypeId)))
                : query.RunQuery().Cast<WorkItem>().Select(w => Tuple.Create(w, (WorkItemLinkTypeEnd)null));
            foreach (var row in rows)
            {
                var item = row.Item1;
                // A link row's link type is the row's link type end, not a field of the linked item.
                var index = Rows.Add(fields.Select(f => f.ReferenceName == "System.Links.LinkType" ? row.Item2?.Name : item.Fields.Contains(f.ReferenceName) ? item[f.ReferenceName] : null).ToArray());
                Rows[index].Tag = item;
            }
        }
    }

    /// <summary>
    /// The links of one work item as a list: link type, id and title of the other item, comment.
    /// </summary>
    public class LinksControl : DataGridView
    {
        private WorkItem _workItem;

        public LinksControl()
        {
            AllowUserToAddRows = false;
            ReadOnly = true;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            RowHeadersVisible = false;
            Columns.Add("LinkType", "Link Type");
            Columns.Add("ID", "ID");
            Columns.Add("Title", "Title");
            Columns.Add("Comment", "Comment");
        }

        public WorkItem WorkItemDatasource
        {
            get { return _workItem; }
            set
            {
                _workItem = value;
                Refresh();
            }
        }

        public override void Refresh()
        {
            if (_workItem != null && Columns.Count > 0)
            {
                Rows.Clear();
                foreach (Link link in _workItem.Links)
                {
                    var related = link as RelatedLink;
                    if (related != null)
                    {
                        var other = _workItem.Store.GetWorkItem(related.RelatedWorkItemId);
                        Rows.Add(related.LinkTypeEnd?.Name, related.RelatedWorkItemId, other.Title, link.Comment);
                    }
                    else
                    {
                        Rows.Add(link.BaseType.ToString(), null, (link as Hyperlink)?.Location ?? (link as ExternalLink)?.LinkedArtifactUri, link.Comment);
                    }
                }
            }

            base.Refresh();
        }
    }
}

namespace Microsoft.TeamFoundation.WorkItemTracking.Controls
{
    /// <summary>
    /// The related-link part of the link dialog: a field for the id of the work item to link to and
    /// one for the link's comment.
    /// </summary>
    public class LinkDialogRelatedLinkControl : UserControl
    {
        private readonly TextBox _workItemId = new TextBox { Dock = DockStyle.Top };
        private readonly TextBox _comment = new TextBox { Dock = DockStyle.Top };

        public LinkDialogRelatedLinkControl()
        {
            Controls.Add(_comment);
            Controls.Add(new Label { Text = "Comment", Dock = DockStyle.Top });
            Controls.Add(_workItemId);
            Controls.Add(new Label { Text = "Work item ID", Dock = DockStyle.Top });
        }

        public int[] WorkItemIds => _workItemId.Text.Split(new[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();

        public string Comment => _comment.Text;
    }
}

namespace Microsoft.TeamFoundation.WorkItemTracking.WpfControls
{
    /// <summary>
    /// The WPF work item form: a declaration only, compiled from the reference assemblies.
    /// </summary>
    public class WorkItemControl : System.Windows.Controls.UserControl
    {
        public WorkItem Item { get; set; }

        public bool ReadOnly { get; set; }

        public void FocusFirstControl()
        {
        }

        public void HandleFirstFieldError(string fieldReferenceName)
        {
        }
    }
}
