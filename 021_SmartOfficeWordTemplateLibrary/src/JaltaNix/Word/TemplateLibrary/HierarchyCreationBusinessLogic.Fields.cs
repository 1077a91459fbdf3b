namespace JaltaNix.Word.TemplateLibrary
{
    using SmartWordInterface;
    using EVLENO.Domain.ContentControl.Word;

    public partial class HierarchyCreationBusinessLogic
    {
        /// <summary>
        /// The document's content controls whose group and parent ids are changed.
        /// </summary>
        private readonly ContentControlRepository _repository;

        /// <summary>
        /// The Word application whose selection is indented or outdented; may be null.
        /// </summary>
        private readonly IWordApplication _wordApplication;
    }
}
