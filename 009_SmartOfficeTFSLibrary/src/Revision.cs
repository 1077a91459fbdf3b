/*
 * Plain data for one work item revision: its number, author, comment, date and URI, and the fields
 * it changed, with each changed field keeping its old and new values untyped as objects.
 */
using System.Collections.Generic;

namespace SmartOffice.TFSLibrary
{
    public class WorkItemRevisionWrapper
    {
        public string Comments { get; set; }
        public List<RevisionFieldWrapper> ModifiedFields { get; set; }
        public int RevId { get; set; }
        public object ModifiedDate { get; set; }
        public string ChangedBy { get; set; }
        public string TagLine { get; set; }
        public string RevWorkItemUri { get; set; }
    }
    public abstract class RevisionFieldWrapper : FieldWrapper
    {
        public virtual object NewValue { get; set; }
        public virtual object OldValue { get; set; }
    }
}
