using EVLENO.Domain.ContentControl.Word;
using NTemplate;

namespace SmartOffice.Word.TemplateLibrary
{
    public partial class TemplateContainer
    {
        /// <summary>
        /// Readonly: the template and its data context are fixed at construction.
        /// </summary>
        private readonly ITemplate<DataContextTag, string> _template;
        private readonly DataContextTag _dataContext;
    }
}
