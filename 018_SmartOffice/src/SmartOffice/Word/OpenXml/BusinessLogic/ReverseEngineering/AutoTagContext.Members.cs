namespace SmartOffice.Word.OpenXml.BusinessLogic.ReverseEngineering
{
    using EVLENO.Domain.ContentControl.Word;

    public partial class AutoTagContext
    {
        /// <summary>
        /// Repository of the document being tagged.
        /// </summary>
        public ContentControlRepository contentControlRepository;
    }
}
