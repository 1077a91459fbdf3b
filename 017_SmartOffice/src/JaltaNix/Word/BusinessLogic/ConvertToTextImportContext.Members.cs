using EVLENO.Domain.ContentControl.Word;

namespace JaltaNix.Word.BusinessLogic
{
    public partial class ConvertToTextImportContext
    {
        /// <summary>
        /// The repository of the document whose selection is converted.
        /// </summary>
        public ContentControlRepository Repository
        {
            get;
            set;
        }
    }
}
