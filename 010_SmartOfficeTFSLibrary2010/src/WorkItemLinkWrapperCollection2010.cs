/*
 * Declares a link collection that inherits all behavior from its base unchanged.
 */
using SmartOffice.TFSLibrary;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace SmartOffice.TFSLibrary2010
{
    public class WorkItemLinkWrapperCollection2010 : WorkItemLinkWrapperCollection
    {
    }
}
