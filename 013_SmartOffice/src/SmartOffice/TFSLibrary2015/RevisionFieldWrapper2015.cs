/*
 * Exposes one client Field as a revision change by pairing its current value with its original
 * value.
 */
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2015
{
    public class RevisionFieldWrapper2015 : RevisionFieldWrapper
    {
        readonly Microsoft.TeamFoundation.WorkItemTracking.Client.Field _field;
        string _name;
        public RevisionFieldWrapper2015(Microsoft.TeamFoundation.WorkItemTracking.Client.Field field)
        {
            _field = field;
        }

        public override string Name => _field.Name;

        /// <summary>
        /// The new value is returned as a string, or null when unset, while OldValue keeps the
        /// original object type.
        /// </summary>
        public override object NewValue => _field.Value?.ToString();

        public override object OldValue => _field.OriginalValue;
    }
}
