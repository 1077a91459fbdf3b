using SmartOffice.TFSLibrary;
namespace SmartOffice.TFSLibrary2012
{
    using Microsoft.TeamFoundation.WorkItemTracking.Client;
    using TFSLibrary;

    /// <summary>
    /// Wrapper around the revision fields in the 2012 version of the API
    /// </summary>
    public class RevisionFieldWrapper2012 : RevisionFieldWrapper
    {
        /// <summary>
        /// Reference to the field object underlying this wrapper.
        /// </summary>
        private readonly Field _field;

        private string _name;

        /// <summary>
        /// The field is read as a change record: Value is the new state and OriginalValue the prior
        /// one.
        /// </summary>
        public RevisionFieldWrapper2012(Field field)
        {
            _field = field;
        }

        /// <summary>
        /// Gets the name of the field, in a human readable style.
        /// </summary>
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
                // Converted to a string, with a null current value returned as null, while
                // OldValue returns the raw object unconverted.
                return _field.Value == null ? null : _field.Value.ToString();
            }
        }

        public override object OldValue
        {
            get
            {
                return _field.OriginalValue;
            }
        }
    }
}
