/*
 * Reports one field of a work item revision as its name, its original value and its current value,
 * all read from the wrapped client Field.
 */
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2017
{
    public class RevisionFieldWrapper2017 : RevisionFieldWrapper
    {
        #region Member Variables

        private Field _field;
        private string _name;

        #endregion

        public RevisionFieldWrapper2017(Field field)
        {
            _field = field;
        }

        #region Properties

        public override string Name
        {
            get { return _field.Name; }
        }

        public override object NewValue
        {
            // The new value is turned into a string, and a null value stays null, while OldValue
            // returns OriginalValue unconverted, so a date field gives a DateTime old value beside
            // a string new one.
            get { return _field.Value?.ToString(); }
        }

        public override object OldValue
        {
            get { return _field.OriginalValue; }
        }

        #endregion
    }
}
