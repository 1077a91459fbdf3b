using System.Collections.Generic;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace SmartOffice.TFSLibrary2012
{
    /// <summary>
    /// A work item taking part in a batch publish, with whether it reached the server and, after
    /// a conflict was resolved, which of its fields were taken from the document.
    /// </summary>
    public class PublishWorkItem2012
    {
        public PublishWorkItem2012(WorkItem workItem, bool isPublished)
        {
            WorkItem = workItem;
            IsPublished = isPublished;
        }

        public WorkItem WorkItem { get; private set; }

        public bool IsPublished { get; set; }

        /// <summary>
        /// Field reference names mapped to whether the document's value was kept.
        /// </summary>
        public Dictionary<string, bool> Fields { get; set; }
    }
}
