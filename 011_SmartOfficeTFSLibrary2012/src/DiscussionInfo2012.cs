/*
 * Holds one discussion entry of a work item as plain in-memory state. The constructor sets the
 * author, the text and the time together, and each can later be overwritten through the overridden
 * properties without touching anything else.
 */
using SmartOffice.TFSLibrary;
namespace SmartOffice.TFSLibrary2012
{
    using System;
    using TFSLibrary;

    /// <summary>
    /// Represents a comment that is attached to the workitem.
    /// </summary>
    public class DiscussionInfo2012 : DiscussionInfo
    {
        private string editedBy = string.Empty;

        private string description = string.Empty;

        private DateTime timeOfComment;

        /// <summary>
        /// Both string fields start empty, but the constructor overwrites them with whatever it
        /// receives, so a null author or text stays null.
        /// </summary>
        public DiscussionInfo2012(string author, string desc, DateTime time)
        {
            this.editedBy = author;
            this.description = desc;
            this.timeOfComment = time;
        }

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
    }
}
