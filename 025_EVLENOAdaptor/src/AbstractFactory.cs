/*
 * Subclasses supply adaptors through NewAdaptor, and the public CreateAdaptor simply forwards to
 * it.
 */
namespace EVLENO.Adaptor
{
    public abstract class AbstractFactory
    {
        protected abstract IAdaptor NewAdaptor(ISmartApplication smartApplication);

        public IAdaptor CreateAdaptor(ISmartApplication smartApplication)
        {
            return NewAdaptor(smartApplication);
        }

        /// <summary>
        /// Overridable; defaults to a fresh GenericDataFilter with every property unset.
        /// </summary>
        public virtual IDataFilter CreateFilter()
        {
            return new GenericDataFilter();
        }
    }
}
