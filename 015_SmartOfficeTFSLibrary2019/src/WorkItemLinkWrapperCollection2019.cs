/*
 * Gives the 2019 library a concrete link collection that adds nothing to its base class.
 */
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2019
{
    public class WorkItemLinkWrapperCollection2019 : WorkItemLinkWrapperCollection
    {
        public WorkItemLinkWrapperCollection2019()
        {
        }
    }

}
