/*
 * Adapts a work item tracking Field to the library's FieldWrapper, passing value, name and
 * reference name straight through. It derives the field type and enum flag from the field's
 * definition. The protected constructor leaves the server field null for subclasses, and FieldType
 * then falls back to the stored type.
 */
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2010
{
    class Field2010:FieldWrapper
    {
        private readonly Field _field;
        private readonly WorkItemWrapper _workItemWrapper2010;
        private WorkItemFieldType _fieldType;
        public Field2010(Field field, WorkItemWrapper workItemWrapper2010)
            : base(workItemWrapper2010)
        {
            _field = field;
            _workItemWrapper2010 = workItemWrapper2010;
        }
        /// <summary>
        /// With this constructor, _field stays null, so subclasses must override Value, Name,
        /// ReferenceName and IsEnumTypeField, as DummyField2010 does.
        /// </summary>
        protected Field2010(WorkItemFieldType fieldType)
        {
            this.FieldType = fieldType;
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
            get { return _field.ReferenceName; }
        }


        public override WorkItemFieldType FieldType
        {
            get
            {
                if (_field != null)
                {
                    // Converts by numeric value, so the members of the server enum and
                    // WorkItemFieldType must line up.
                    return (WorkItemFieldType)_field.FieldDefinition.FieldType;  
                }
                return _fieldType;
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
                // True only when the definition lists at least one allowed value; a null or empty
                // list gives false.
                if (_field.FieldDefinition.AllowedValues != null && _field.FieldDefinition.AllowedValues.Count > 0)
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
                return _workItemWrapper2010;
            }
        }
    }
}
