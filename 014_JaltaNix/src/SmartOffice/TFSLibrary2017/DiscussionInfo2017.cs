/*
 * Holds one discussion comment's author, text and time in private fields and exposes them through
 * the DiscussionInfo property overrides, with no validation on either the constructor or the
 * setters.
 */
using System;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2017
{
    public class DiscussionInfo2017 : DiscussionInfo
    {
        /// <summary>
        /// Both strings start empty, but the constructor overwrites them, so a null argument leaves
        /// the property null.
        /// </summary>
        private string editedBy = string.Empty;
        private string description = string.Empty;
        private DateTime timeOfComment;

        #region Properties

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
        #endregion

        /// <summary>
        /// Stores the arguments as given.
        /// </summary>
        public DiscussionInfo2017(string author, string desc, DateTime time)
        {
            this.editedBy = author;
            this.description = desc;
            this.timeOfComment = time;
        }
    }
}
