/*
 * Holds a single discussion comment as author, text and time. The constructor fills all three
 * values, and the overridden DiscussionInfo properties read or replace them later.
 */
using System;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2013
{
    public class DiscussionInfo2013 : DiscussionInfo
    {
        string editedBy = String.Empty;
        string description = string.Empty;
        private DateTime timeOfComment;

        public override string EditedBy
        {
            get
            {
                return this.editedBy;
            }
            set
            {
                this.editedBy = value;
            }
        }

        public override string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.description = value;
            }
        }

        public override DateTime TimeOfComment
        {
            get
            {
                return this.timeOfComment;
            }
            set
            {
                this.timeOfComment = value;
            }
        }

        /// <summary>
        /// Stores the arguments exactly as given. A null author or text therefore replaces the
        /// empty-string field defaults with null.
        /// </summary>
        public DiscussionInfo2013(string author, string desc, DateTime time)
        {
            this.editedBy = author;
            this.description = desc;
            this.timeOfComment = time;
        }
    }
}
