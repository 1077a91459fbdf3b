/*
 * Holds one row of the conflict detail grid: the server copy of a work item, the user's choice
 * between local and server values, and the texts shown for them. ConflictResolutionUC2010 reads
 * the selection flags and version values when publishing, and reads ServerVersionHeader to caption
 * the server column.
 */
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace SmartOffice.TFSLibrary2010
{
    public class ConflictField
    {
        public WorkItem ServerWorkItem { get; set; }

        public bool SelectedLocal { get; set; }

        public bool SelectedServer { get; set; }

        public string FieldTitle
        {
            get
            {
                var fields = ServerWorkItem.Fields;
                return null;
            }
        }

        public string ServerVersionHeader
        {
            get
            {
                // ServerWorkItem must be set before this is read. The result looks like "Server
                // Version (<ChangedDate> by <ChangedBy>)".
                string header = string.Format("{0} ({1} {2} {3})", "Server Version", ServerWorkItem.ChangedDate, "by", ServerWorkItem.ChangedBy);
                if (!string.IsNullOrEmpty(header))
                {
                    return header;
                }
                return "ServerVersion";
            }
        }

        public string LocalVersion
        {
            get
            { return null; }
        }

        public string ServerVersion
        {
            get
            { return null; }
        }
    }
}
