using EVLENO.Domain.ContentControl.Word;

namespace SmartOffice.Word.OpenXml.BusinessLogic.ReverseEngineering
{
    partial class AbstractTemplate
    {
        /// <summary>
        /// Repository of the document being tagged.
        /// </summary>
        public ContentControlRepository ContentControlRepository { get; set; }
    }
}
