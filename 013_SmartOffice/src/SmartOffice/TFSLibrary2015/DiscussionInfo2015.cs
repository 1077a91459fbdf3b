/*
 * Holds one discussion comment's author, text and time for the DiscussionInfo base type. The
 * constructor sets each value, and the overriding properties read or replace it.
 */
using SmartOffice.TFSLibrary;
using System;

namespace SmartOffice.TFSLibrary2015
{
    public class DiscussionInfo2015 : DiscussionInfo
    {
        string editedBy = string.Empty;
        string description = string.Empty;
        DateTime timeOfComment;

        /// <summary>
        /// Arguments are stored as given, so a null author or text replaces the empty-string
        /// defaults.
        /// </summary>
        public DiscussionInfo2015(string author, string desc, DateTime time)
        {
            editedBy = author;
            description = desc;
            timeOfComment = time;
        }

        public override DateTime TimeOfComment { get => timeOfComment; set => timeOfComment = value; }
        public override string EditedBy { get => editedBy; set => editedBy = value; }
        public override string Description { get => description; set => description = value; }
    }
}
