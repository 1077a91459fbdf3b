/*
 * Adapts a TFS Field to FieldWrapper by passing value, name and reference name straight through.
 * Field type comes from the field definition when a real field exists; otherwise it is the type
 * stored through the protected constructor, which DummyField2013 uses. RevisionFieldWrapper2013
 * exposes a field's current and original values for revision history.
 */
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;
namespace SmartOffice.TFSLibrary2013
{
    internal class Field2013 : FieldWrapper
    {
        private readonly Field _field;
        private readonly WorkItemWrapper _workItemWrapper2013;
        private WorkItemFieldType _fieldType;

        public Field2013(Field field, WorkItemWrapper workItemWrapper2013)
            : base(workItemWrapper2013)
        {
            _field = field;
            _workItemWrapper2013 = workItemWrapper2013;
        }

        /// <summary>
        /// Leaves the field and the wrapper null. Subclasses must override Value, Name,
        /// ReferenceName and IsEnumTypeField, because these read the field and would throw
        /// otherwise.
        /// </summary>
        protected Field2013(WorkItemFieldType fieldType)
        {
            FieldType = fieldType;
        }

        public override object Value
        {
            get
            {
                return _field.Value;
            }
            set
            {
                _field.Value = value;
            }
        }

        public override string Name
        {
            get
            {
                return _field.Name;
            }
        }

        public override string ReferenceName
        {
            get
            {
                return _field.ReferenceName;
            }
        }

        public override WorkItemFieldType FieldType
        {
            get
            {
                if (_field != null)
                {
                    // Casts the TFS field type by its numeric value, so both enums must match
                    // member for member.
                    return (WorkItemFieldType)_field.FieldDefinition.FieldType;
                }
                return _fieldType;
            }
            set
            {
                // The stored type only takes effect when there is no real field; otherwise the
                // getter ignores it.
                _fieldType = value;
            }
        }

        public override bool IsEnumTypeField
        {
            get
            {
                // A field counts as an enum when its definition lists at least one allowed value.
                // A null or empty list means free entry.
                if ((_field.FieldDefinition.AllowedValues != null) &&
                    ((_field.FieldDefinition.AllowedValues).Count > 0))
                {
                    return true;
                }
                return false;
            }
        }

        public WorkItemWrapper WorkItemWrapper
        {
            get
            {
                return _workItemWrapper2013;
            }
        }
    }

    public class RevisionFieldWrapper2013 : RevisionFieldWrapper
    {
        private readonly Field _field;
        private string _name;

        public RevisionFieldWrapper2013(Field field)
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
                // Reports the current value as a string while the old value keeps its original
                // type; a null current value is returned as null.
                return _field.Value?.ToString();
            }
        }

        public override object OldValue
        {
            get
            {
                // Returns the original value in its own type, unlike NewValue.
                return _field.OriginalValue;
            }
        }
    }
}
