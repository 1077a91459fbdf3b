using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2010
{
    /// <summary>
    /// Exposes one field of a work item revision as a before/after pair.
    /// </summary>
    public class RevisionFieldWrapper2010 : RevisionFieldWrapper
    {
        private readonly Field _field;
        private string _name;
        public RevisionFieldWrapper2010(Field field)
        {
            _field = field;
        }

        public override string Name
        {
            get
            {
                return _field.Name;
            }
        }

        public override object NewValue
        {
            get
            {
                // Unlike OldValue, the new value is returned as a string (null stays null), so
                // callers compare differently typed values.
                return _field.Value?.ToString();
            }
        }

        public override object OldValue
        {
            get
            { 
                // OriginalValue is the value before unsaved edits, not the previous revision's
                // value.
                return _field.OriginalValue;
            }
        }
    }
}
