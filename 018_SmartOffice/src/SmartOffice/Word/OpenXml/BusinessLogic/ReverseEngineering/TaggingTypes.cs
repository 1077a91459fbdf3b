namespace SmartOffice.Word.OpenXml.BusinessLogic.ReverseEngineering
{
    /// <summary>
    /// How a selection is tagged: as forms, as tables, or both together.
    /// </summary>
    public enum TaggingTypes
    {
        Form,
        Table,
        Advanced
    }
}
