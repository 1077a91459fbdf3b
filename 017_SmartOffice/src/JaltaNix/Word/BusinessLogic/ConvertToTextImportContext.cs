/*
 * Carries an untyped progress status form on the conversion context object.
 */
using EVLENO.Domain.ContentControl.Word;

namespace JaltaNix.Word.BusinessLogic
{
    public partial class ConvertToTextImportContext
    {
        public object ProgressStatusForm
        {
            get;
            set;
        }
    }
}
