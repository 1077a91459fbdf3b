using SmartOffice.TFSLibrary;
namespace SmartOffice.TFSLibrary2012
{
    using System.Linq;
    using Microsoft.TeamFoundation.WorkItemTracking.Client;
    using TFSLibrary;

    /// <summary>
    /// This class extends from the Field wrapper and is meant for the 2012 version of the API
    /// </summary>
    internal class Field2012 : FieldWrapper
    {
        /// <summary>
        /// Reference to the fields on the work item.
        /// </summary>
        private readonly Field _field;

        /// <summary>
        /// Kept alongside the base constructor argument so the WorkItemWrapper property can return
        /// it; the protected constructor leaves it null.
        /// </summary>
        private readonly WorkItemWrapper _workItemWrapper2012;

        private WorkItemFieldType _fieldType;

        /// <summary>
        /// Initializes a new instance of the <see cref="Field2012"/> class.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="workItemWrapper2012">The work item wrapper</param>
        public Field2012(Field field, WorkItemWrapper workItemWrapper2012)
            : base(workItemWrapper2012)
        {
            _field = field;
            _workItemWrapper2012 = workItemWrapper2012;
        }

        /// <summary>
        /// Used by synthetic fields that have no underlying Field; _field stays null, so only
        /// FieldType is backed by stored state and members that read _field directly throw on such
        /// instances.
        /// </summary>
        protected Field2012(WorkItemFieldType fieldType)
        {
            FieldType = fieldType;
        }

        /// <summary>
        /// Gets or sets the value of the field.
        /// </summary>
        /// <value>The value of the field.</value>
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

        /// <summary>
        /// Gets the name of the field.
        /// </summary>
        /// <value>The name of the field.</value>
        public override string Name
        {
            get
            {
                return _field.Name;
            }
        }

        /// <summary>
        /// Gets the reference name of the field.
        /// </summary>
        /// <value>The reference name of the field.</value>
        public override string ReferenceName
        {
            get
            {
                return _field.ReferenceName;
            }
        }

        /// <summary>
        /// Gets or sets the type of the work item field.
        /// </summary>
        /// <value>The type of the work item field.</value>
        public override WorkItemFieldType FieldType
        {
            get
            {
                // A real field always reports its definition's type, so a value set through the
                // setter is ignored whenever _field is present.
                if (_field != null)
                {
                    return (WorkItemFieldType)_field.FieldDefinition.FieldType;
                }

                // Reached only for synthetic fields built through the protected constructor.
                return _fieldType;
            }

            set
            {
                _fieldType = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is enum type field.
        /// </summary>
        /// <value><c>true</c> if this instance is enum type field; otherwise, <c>false</c>.</value>
        public override bool IsEnumTypeField
        {
            get
            {
                // A field counts as an enum field only when its definition lists at least one
                // allowed value; an empty or null list yields false.
                var allowedValuesList = _field.FieldDefinition.AllowedValues;
                if (allowedValuesList != null && allowedValuesList.Count > 0)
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
                return _workItemWrapper2012;
            }
        }
    }
}
