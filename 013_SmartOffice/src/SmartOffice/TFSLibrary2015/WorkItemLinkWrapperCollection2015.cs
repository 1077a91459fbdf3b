/*
 * Gives the base link collection a concrete type with no behaviour of its own.
 */
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2015
{
    public class WorkItemLinkWrapperCollection2015 : WorkItemLinkWrapperCollection
    {
        public WorkItemLinkWrapperCollection2015()
        {
        }
    }
}
