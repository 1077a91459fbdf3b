/*
 * Adapts one work item tracking client Field to the FieldWrapper contract. Value reads and writes
 * go straight to that field, which is paired with the wrapper of the work item that owns it.
 */
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2015
{
    class Field2015 : FieldWrapper
    {
        readonly Microsoft.TeamFoundation.WorkItemTracking.Client.Field _field;
        private readonly WorkItemWrapper _workItemWrapper2015;
        private WorkItemFieldType _fieldType;

        public Field2015(Microsoft.TeamFoundation.WorkItemTracking.Client.Field field,WorkItemWrapper workItemWrapper2015) : base(workItemWrapper2015)
        {
            _field = field;
            _workItemWrapper2015 = workItemWrapper2015;
        }

        public override object Value
        {
            get => _field.Value;
            set => _field.Value = value;
        }

        public override string Name => _field.Name;

        public override string ReferenceName => _field.ReferenceName;

        public override sealed WorkItemFieldType FieldType
        {
            // With a field present, the type comes from its definition through a direct numeric
            // cast, so both enums must share member values; the stored setter value is returned
            // only when _field is null.
            get => _field != null ? (WorkItemFieldType)_field.FieldDefinition.FieldType : _fieldType;
            set => _fieldType = value;
        }

        /// <summary>
        /// A field counts as enumerated only when its definition lists at least one allowed value;
        /// a null or empty list gives false.
        /// </summary>
        public override bool IsEnumTypeField => _field.FieldDefinition.AllowedValues != null && _field.FieldDefinition.AllowedValues.Count > 0 ? true : false;

        public WorkItemWrapper WorkItemWrapper => _workItemWrapper2015;
    }
}
