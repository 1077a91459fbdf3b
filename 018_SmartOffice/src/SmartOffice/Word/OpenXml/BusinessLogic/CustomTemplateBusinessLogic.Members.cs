namespace SmartOffice.Word.OpenXml.BusinessLogic
{
    using SmartWordInterface;
    using EVLENO.Domain.ContentControl.Word;

    public partial class CustomTemplateBusinessLogic
    {
        /// <summary>
        /// Readonly, so every call on this instance uses the same repository.
        /// </summary>
        private readonly ContentControlRepository _repository;

        private readonly IWordApplication _iWordApplication;
    }
}
