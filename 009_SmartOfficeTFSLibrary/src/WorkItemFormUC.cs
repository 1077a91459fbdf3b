using System.Collections;
using System.Windows.Forms;

namespace SmartOffice.TFSLibrary
{
    /// <summary>
    /// Form for creating or editing one work item; each version library supplies the form itself
    /// and raises Save with the saved item and its invalid fields, or Cancel.
    /// </summary>
    public abstract class WorkItemFormUC : UserControl
    {
        public delegate void SaveEventHandler(WorkItemWrapper workitem, ArrayList list);

        public delegate void CancelEventHandler();

        public abstract event SaveEventHandler Save;

        public abstract event CancelEventHandler Cancel;

        protected abstract void OnSave(WorkItemWrapper workitem, ArrayList list);

        protected abstract void OnCancel();

        public abstract WorkItemWrapper CreateNew(ConnectionInfo connectionInfo, string workItemType);

        public abstract WorkItemWrapper UnSavedEditWorkItem(ConnectionInfo connectionInfo, WorkItemWrapper workItemWrapper);

        public abstract void EditWorkItem(ConnectionInfo connectionInfo, int workItemId);

        public abstract void ShowHideSaveButton(bool isShow);

        public abstract bool ReadOnly { get; set; }

        public abstract IButtonControl AcceptButton { get; }

        public abstract IButtonControl CancelButton { get; }

        /// <summary>
        /// When set, closing the form keeps the item's unsaved changes.
        /// </summary>
        public abstract bool IgnoreReset { get; set; }
    }
}
