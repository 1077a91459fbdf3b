using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;
using System;

namespace SmartOffice.TFSLibrary2012
{
    /// <summary>
    /// Holds the field values for the Server_Workitem Query. This is a temporary holder for field intended
    /// to be imported for publishing.
    /// </summary>
    public class ServerWorkitemFields
    {
        /// <summary>
        /// Holds the id for the ID Column in the search results.
        /// </summary>
        private string _id;

        /// <summary>
        /// Holds the title for the Title Column in the search results.
        /// </summary>
        private string _title;

        /// <summary>
        /// Holds the issue for the Issue Column in the search results.
        /// </summary>
        private string _issue;

        /// <summary>
        /// Holds the status for the Status Column in the search results.
        /// </summary>
        private string _status;

        /// <summary>
        /// Passed through the constructor unchecked, so it may be null when the batch save reported
        /// no error for this item.
        /// </summary>
        private BatchSaveError _batchSaveError;


        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="id">Value of the ID field</param>
        /// <param name="title">Value of the Title field</param>
        /// <param name="issue">Value of the Issue field</param>
        /// <param name="status">Value of the Status field</param>
        /// <param name="batchSaveError">Error from the batch save, if any</param>
        public ServerWorkitemFields(string id, string title, string issue, string status, BatchSaveError batchSaveError)
        {
            _id = id;
            _title = title;
            _issue = issue;
            _status = status;
            BatchSaveError = batchSaveError;
        }

        /// <summary>
        /// Identifier for the server work item.
        /// </summary>
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }
        /// <summary>
        /// Title or Topic field for the server work item.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }
        /// <summary>
        /// SmartOffice Issue field value for the server work item.
        /// </summary>
        public string Issue
        {
            get { return _issue; }
            set { _issue = value; }
        }
        /// <summary>
        /// SmartOffice Status field value for the server work item.
        /// </summary>
        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        /// <summary>
        /// True only when Status holds exactly the description text of
        /// PublishingErrorStatusType.ReadyToPublish. The comparison is case-sensitive, so any other
        /// text means not ready.
        /// </summary>
        public bool ReadyToPublish
        {
            get 
            {
                if (!string.IsNullOrEmpty(Status) && Status == GetEnumDescription(PublishingErrorStatusType.ReadyToPublish))
                {
                    return true;
                }

                return false;
            }            
        }

        /// <summary>
        /// Property for the BatchSaveError. Only applicable for whilst in current batch publishing session.
        /// </summary>
        public BatchSaveError BatchSaveError
        {
            get { return _batchSaveError; }
            set { _batchSaveError = value; }
        }

        /// <summary>
        /// Returns the DescriptionAttribute text of an enum member, or the member name when it has
        /// none.
        /// </summary>
        public string GetEnumDescription(Enum value)
        {
            // The value must be a single defined member, because GetField looks up the name given
            // by ToString, and a combined or undefined value names no field.
            System.ComponentModel.DescriptionAttribute[] attributes =
            (System.ComponentModel.DescriptionAttribute[])value.GetType().GetField(value.ToString())
            .GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);

            if (attributes.Length == 0)
                return value.ToString();
            else
                return attributes[0].Description;
        }
    }
}
