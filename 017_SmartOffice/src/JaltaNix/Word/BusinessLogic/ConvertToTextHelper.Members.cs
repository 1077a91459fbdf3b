using EVLENO.BaseWordAddIn;

namespace JaltaNix.Word.BusinessLogic
{
    public partial class ConvertToTextHelper
    {
        /// <summary>
        /// Readonly, so it can only be assigned at construction and stays the same for this
        /// helper's lifetime.
        /// </summary>
        private readonly BaseSmartWordAddin _smartWordAddin;
    }
}
