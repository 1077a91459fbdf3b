/*
 * Bundles the inputs of a get-work-item run as plain settable properties with no logic: the work
 * items to fetch, the parameter container, a progress form and flags for hierarchy, linked items,
 * cursor position, reporting and external invocation.
 */
using SmartOffice.TFSLibrary;
using System.Collections.Generic;

namespace TalleFen
{
    public class GetWorkItemContext
    {
        public TalleFen.Forms.ProgressStatusForm ProgressStatusForm { get; set; }
        public List<WorkItemWrapper> WIsToGet { get; set; }
        public SmartOffice.TFSLibrary.GetWorkItemParametersContainer GetWorkItemParametersContainer { get; set; }
        public bool AllowGetHierarchy { get; set; }
        public bool AllowGetLinkedWorkItems { get; set; }
        public bool CheckedGetLinkedWIs { get; set; }
        public bool PreferCursorPosition { get; set; }

        public bool IsReportingProcess { get; set; }

        public bool IsExternalGet { get; set; }

        public bool IsExplicitHierarchy { get; set; }
    }
}
