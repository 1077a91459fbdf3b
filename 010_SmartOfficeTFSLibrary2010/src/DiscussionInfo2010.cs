/*
 * Holds one discussion comment as a plain record of author, comment text and timestamp. The
 * constructor sets all three, and the overridden properties read or replace them. The constructor
 * overwrites the empty-string defaults with whatever is passed, including null.
 */
using System;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2010
{
    public class DiscussionInfo2010 : DiscussionInfo
    {
        private string editedBy = string.Empty;
        private string description = string.Empty;
        private DateTime timeOfComment;

        public override string EditedBy
        {
            get { return editedBy; }
            set { editedBy = value; }
        }

        public override string Description
        {
            get { return description; }
            set { description = value; }
        }

        public override DateTime TimeOfComment
        {
            get { return timeOfComment; }
            set { timeOfComment = value; }
        }
        public DiscussionInfo2010(string author, string desc, DateTime time)
        {
            editedBy = author;
            description = desc;
            timeOfComment = time;
        }
    }
}
