using SmartWordInterface;

namespace EVLENO.BaseBusinessLogic
{
    public partial class BaseBusinessLogic
    {
        /// <summary>
        /// The Word host the business logic works on.
        /// </summary>
        protected IWordApplication _wordSmartApplication;

        public IWordApplication WordSmartApplication { get; set; }
    }
}
