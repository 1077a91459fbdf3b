/*
 * Adapts a team foundation client Field to the FieldWrapper abstraction by forwarding value, name
 * and reference name to the wrapped field, and keeps the owning work item wrapper for callers.
 */
using SmartOffice.TFSLibrary;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace SmartOffice.TFSLibrary2017
{
    class Field2017 : FieldWrapper
    {
        #region Member Variables

        private Field _field;
        private WorkItemWrapper _workItemWrapper2017;
        /// <summary>
        /// Read only as a fallback when no client field is wrapped.
        /// </summary>
        private WorkItemFieldType _fieldType;
        #endregion

        public Field2017(Field field, WorkItemWrapper workItemWrapper2017)
            :base(workItemWrapper2017)
        {
            _field = field;
            _workItemWrapper2017 = workItemWrapper2017;
        }

        #region Properties

        public override object Value
        {
            get
            {
                return _field.Value;
            }
            set
            {
                // Assigning writes straight to the wrapped client field.
                _field.Value = value;
            }
        }

        public override string Name
        {
            get { return _field.Name; }
        }

        public override string ReferenceName
        {
            get { return _field.ReferenceName; }
        }

        public sealed override WorkItemFieldType FieldType
        {
            get
            {
                // With a field present, the client's field type is cast to WorkItemFieldType by
                // its numeric value, and the stored _fieldType is ignored, so the setter only
                // matters when _field is null.
                return _field != null ? (WorkItemFieldType)_field.FieldDefinition.FieldType : _fieldType;
            }
            set
            {
                _fieldType = value;
            }
        }
        public override bool IsEnumTypeField
        {
            get
            {
                // A field counts as enum-typed when its definition lists at least one allowed
                // value, such as a list of two states; a null or empty list gives false.
                if (_field.FieldDefinition.AllowedValues != null
                    && _field.FieldDefinition.AllowedValues.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        public WorkItemWrapper WorkItemWrapper
        {
            get { return _workItemWrapper2017; }
        }
        #endregion
    }
}
