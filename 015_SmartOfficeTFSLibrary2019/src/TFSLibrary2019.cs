using System;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;
using Field = Microsoft.TeamFoundation.WorkItemTracking.Client.Field;

namespace SmartOffice.TFSLibrary2019
{
  /// <summary>
  /// Wraps a client object model field so it can be read and written through FieldWrapper; the
  /// wrapped field and its work item wrapper are fixed at construction.
  /// </summary>
  internal class Field2019 : FieldWrapper
  {

    #region Fields
    private readonly Field _field;
    private readonly WorkItemWrapper _workItemWrapper2019;
    #endregion

    #region Constructor

    /// <summary>
    /// Creates a Field
    /// </summary>
    /// <param name="field">Field which holds the field info</param>
    /// <param name="workItemWrapper2019">The work item wrapper the field belongs to.</param>
    public Field2019(Field field, WorkItemWrapper workItemWrapper2019)
      : base(workItemWrapper2019)
    {
      this._field = field;
      this._workItemWrapper2019 = workItemWrapper2019;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the value of the field.
    /// </summary>
    public override object Value
    {
      get { return this._field.Value; }
      // Writes straight through to the client field, so the change lives on the underlying work
      // item until that item is saved or reverted.
      set { this._field.Value = value; }
    }

    /// <summary>
    /// Gets the name of the field.
    /// </summary>
    public override string Name
    {
      get { return this._field.Name; }
    }

    /// <summary>
    /// Gets the reference name of the field.
    /// </summary>
    public override string ReferenceName
    {
      get { return _field.ReferenceName; }
    }

    /// <summary>
    /// Backing value used only when no client field is wrapped; once a field is present, the setter
    /// has no effect on what the getter returns.
    /// </summary>
    WorkItemFieldType _fieldType;

    /// <summary>
    /// Gets or sets the type of the field.
    /// </summary>
    public sealed override WorkItemFieldType FieldType
    {
      get
      {
        if (this._field != null)
          return (WorkItemFieldType)this._field.FieldDefinition.FieldType;
        return _fieldType;
      }
      set { _fieldType = value; }
    }

    /// <summary>
    /// Returns if the field is an enumerated type field.
    /// </summary>
    public override bool IsEnumTypeField
    {
      get
      {
        // A field counts as enumerated only when it has at least one allowed value; a null or
        // empty list gives false.
        if ((this._field.FieldDefinition.AllowedValues) != null
            && ((this._field.FieldDefinition.AllowedValues).Count > 0))
          return true;

        return false;
      }
    }

    /// <summary>
    /// Gets the work item wrapper
    /// </summary>
    public WorkItemWrapper WorkItemWrapper
    {
      get { return this._workItemWrapper2019; }
    }

    #endregion

  }


  /// <summary>
  /// The class RevisionFieldWrapper2019 represents the RevisionField of a WorkItem.
  /// </summary>
  public class RevisionFieldWrapper2019 : RevisionFieldWrapper
  {
    #region Fields
    /// <summary>
    /// Unlike Field2019, this wrapper reads the field's current and original values to describe one
    /// change.
    /// </summary>
    private readonly Field _field;
    private string _name;
    #endregion

    #region Constructors

    /// <summary>
    /// Creates the object for the specified Team Foundation Field.
    /// </summary>
    /// <param name="field">The TFS Workitem Field object.</param>
    public RevisionFieldWrapper2019(Field field)
    {
      _field = field;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the current value of the field as a string.
    /// </summary>
    public override object NewValue
    {
      // Converts to string; a field whose current value is null gives null.
      get { return _field.Value == null ? null : _field.Value.ToString(); }
    }

    /// <summary>
    /// Gets the original value of the field. This would come handy when the field has been modified.
    /// The property can be used to access the field value at the time when it was loaded.
    /// </summary>
    public override object OldValue
    {
      // Returns the value as loaded, with its own type and not converted to string, so it can
      // differ in type from NewValue.
      get { return _field.OriginalValue; }
    }

    public override string Name
    {
      get
      {
        return _field.Name;
      }
    }
    #endregion
  }

  /// <summary>
  /// Represents the data of a discussion comment.
  /// </summary>
  public class DiscussionInfo2019 : DiscussionInfo
  {
    #region Fields

    string editedBy = string.Empty;
    string description = string.Empty;
    DateTime timeOfComment;

    #endregion

    #region Constructors

    /// <summary>
    /// Initialize a new instance.
    /// </summary>
    /// <param name="author">The author of the comment.</param>
    /// <param name="desc">The text of the comment.</param>
    /// <param name="time">The time of the comment.</param>
    public DiscussionInfo2019(string author, string desc, DateTime time)
    {
      editedBy = author;
      description = desc;
      timeOfComment = time;
    }

    #endregion

    #region Properties

    public override string EditedBy
    {
      get { return editedBy; }
      set { editedBy = value; }
    }

    public override string Description
    {
      get { return description; }
      set { description = value; }
    }

    public override DateTime TimeOfComment
    {
      get { return timeOfComment; }
      set { timeOfComment = value; }
    }
    #endregion
  }
}
