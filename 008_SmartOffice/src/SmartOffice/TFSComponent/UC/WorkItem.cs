/*
 * Adapts a WorkItemWrapper into a flat object for data binding: each property reads the wrapper
 * afresh on every get, DisplayName sets column captions, and Browsable(false) hides the wrapper
 * itself.
 */
using SmartOffice.TFSLibrary;
using System.ComponentModel;

namespace SmartOffice.TFSComponent.UC
{
    class WorkItem
    {
        public WorkItem(WorkItemWrapper wrapper)
        {
            this.WrappedWorkItem = wrapper;
        }

        public int ID { get => WrappedWorkItem.Id; }
        public string Title { get => WrappedWorkItem.Title; }
        public string State { get => WrappedWorkItem.State; }

        [DisplayName("Assigned To")]
        public string AssignedTo
        {
            get
            {
                // A missing field gives an empty string instead of null; a present field's Value
                // is cast to string.
                FieldWrapper fw = WrappedWorkItem.GetField("Assigned To");
                return null == fw ? string.Empty : (string)fw.Value;
            }
        }
        [DisplayName("Workitem Type")]
        public string WorkitemType
        {
            get
            {
                FieldWrapper fw = WrappedWorkItem.GetField("Work Item Type");
                return null == fw ? string.Empty : (string)fw.Value;
            }
        }

        /// <summary>
        /// Selected is held only here and never written back to the wrapped item.
        /// </summary>
        public bool Selected { get; set; }

        [Browsable(false)]
        public WorkItemWrapper WrappedWorkItem { get; private set; }

    }
}
