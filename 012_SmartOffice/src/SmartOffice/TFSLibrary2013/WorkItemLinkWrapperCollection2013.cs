/*
 * Provides the 2013 form of WorkItemLinkWrapperCollection, adding only a public parameterless
 * constructor.
 */
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2013
{
    public class WorkItemLinkWrapperCollection2013 : WorkItemLinkWrapperCollection
    {
        public WorkItemLinkWrapperCollection2013()
        {
        }

    }
}
