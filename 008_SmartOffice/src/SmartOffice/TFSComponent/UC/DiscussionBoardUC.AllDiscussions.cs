using System;
using System.Linq;
using System.Net;
using System.Text;
using Telerik.WinControls.RichTextBox.FileFormats.Html;

namespace SmartOffice.TFSComponent.UC
{
    public partial class DiscussionBoardUC
    {
        /// <summary>
        /// Handle of the Word window the board belongs to.
        /// </summary>
        public int AssociatedhWinHandle { get; set; }

        /// <summary>
        /// Shows every discussion entry of the work item, newest first, each headed by its author
        /// and time.
        /// </summary>
        private void LoadWIAllDiscussionInfo()
        {
            var wi = CurrConnection.SelectedTeamProject.GetWorkItemById(WorkItemId);
            if (wi == null)
            {
                return;
            }

            var sb = new StringBuilder();
            foreach (var entry in wi.GetAllDicussionsInfo(uri => uri.AbsoluteUri).OrderByDescending(d => d.TimeOfComment))
            {
                sb.AppendFormat("<p><b>{0}</b></p>", WebUtility.HtmlEncode(entry.EditedBy));
                sb.Append(entry.Description);
            }

            var formatProvider = new HtmlFormatProvider();
            rchtxtAllComments.Document = formatProvider.Import(sb.ToString().Replace("<title>Untitled</title>", ""));
        }
    }
}
