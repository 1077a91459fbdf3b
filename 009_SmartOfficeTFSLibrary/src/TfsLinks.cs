/*
 * Abstract, mostly read-only views of work item relations that concrete subclasses fill in: a link
 * that gives the related item's id, link-end name and comment; a discussion entry with its editor,
 * text and time; and a typed link to a target item. Instances of the typed link are gathered in a
 * plain list subclass.
 */
using System;
using System.Collections.Generic;

namespace SmartOffice.TFSLibrary
{
    /// <summary>
    /// See Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLink class.
    /// </summary>
    public abstract class LinkWrapper
    {
        public abstract int RelatedWorkItemId { get; }

        /// <summary>
        /// See Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkTypeEnd class.
        /// </summary>
        public abstract string LinkTypeEndName { get; }

        public abstract string Comment { get; }
    }

    public abstract class DiscussionInfo
    {
        public abstract string EditedBy { get; set; }
        public abstract string Description { get; set; }
        public abstract DateTime TimeOfComment { get; set; }
    }

    public abstract class WorkItemLinkWrapper
    {
        public abstract int TargetWorkItemId { get; }
        public abstract WorkItemWrapper TargetWorkItem { get; set; }
        public abstract string LinkTypeEndName { get; }
    }

    public abstract class WorkItemLinkWrapperCollection : List<WorkItemLinkWrapper>
    {
    }
}
