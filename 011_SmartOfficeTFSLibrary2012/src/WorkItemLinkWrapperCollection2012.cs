/*
 * Adds no members, so it behaves exactly as the inherited link collection.
 */
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2012
{
    public class WorkItemLinkWrapperCollection2012 : WorkItemLinkWrapperCollection
    {
    }
}
