/*
 * One row of the master grid of failed work items: display strings for id, title, issue and
 * status, plus the BatchSaveError the row came from. ConflictResolutionUC2010 builds these rows
 * from failed saves and updates Status as conflict selections change. It follows BatchSaveError
 * back to the work item when the row is published or edited.
 */
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace SmartOffice.TFSLibrary2010
{
    public class ServerWorkitemFields
    {
        private string _id;
        private string _title;
        private string _issue;
        private string _status;
        private BatchSaveError _batchSaveError;

        /// <summary>
        /// Every value is stored as given, with no null checks; Status starts as the text passed
        /// in, which the conflict control sets to the Error description.
        /// </summary>
        public ServerWorkitemFields(string id, string title, string issue, string status, BatchSaveError batchSaveError)
        {
            _id = id;
            _title = title;
            _issue = issue;
            _status = status;
            BatchSaveError = batchSaveError;
        }

        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
            }
        }

        public string Issue
        {
            get
            {
                return _issue;
            }
            set
            {
                _issue = value;
            }
        }

        /// <summary>
        /// The conflict control compares this text case-insensitively and refreshes the grid after
        /// changing it.
        /// </summary>
        public string Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
            }
        }

        /// <summary>
        /// This links the row back to its work item and exception; the conflict control reads it
        /// without a null check, so it should not be null.
        /// </summary>
        public BatchSaveError BatchSaveError
        {
            get
            {
                return _batchSaveError;
            }
            set
            {
                _batchSaveError = value;
            }
        }
    }
}
