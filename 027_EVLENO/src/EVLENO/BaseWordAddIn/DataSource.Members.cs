using EVLENO.Domain.ContentControl.Word;

namespace EVLENO.BaseWordAddIn
{
    public partial class DataSource
    {
        /// <summary>
        /// The document's controls the leaf mappings are checked against; null for a source
        /// built without a repository.
        /// </summary>
        private readonly ContentControlRepository _repository;
    }
}
