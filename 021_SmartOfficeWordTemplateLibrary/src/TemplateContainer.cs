/*
 * Pairs a template with the data context it is applied to. Both are fixed in the constructor and
 * exposed through read-only properties, which TemplateUtility.ApplyTemplate reads.
 */
using EVLENO.Domain.ContentControl.Word;
using NTemplate;

namespace SmartOffice.Word.TemplateLibrary
{
    /// <summary>
    /// TemplateContainer
    /// </summary>
    public partial class TemplateContainer
    {
        /// <summary>
        /// A null template is accepted here. TemplateUtility.ApplyTemplate then returns without
        /// applying anything, after its content-control check.
        /// </summary>
        public TemplateContainer(ITemplate<DataContextTag, string> template,
            DataContextTag dataContextTag)
        {
            _template = template;
            _dataContext = dataContextTag;
        }

        /// <summary>
        /// Gets the Template
        /// </summary>
        public ITemplate<DataContextTag, string> Template
        {
            get
            {
                return _template;
            }
        }

        /// <summary>
        /// Gets the Datacontext
        /// </summary>
        public DataContextTag DataContext
        {
            get
            {
                return _dataContext;
            }
        }
    }
}
