/*
 * Only adds a parameterless constructor calling the base one; all behaviour comes from
 * WorkItemLinkWrapperCollection.
 */
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2017
{
    public class WorkItemLinkWrapperCollection2017 : WorkItemLinkWrapperCollection
    {
        #region Constructors

        public WorkItemLinkWrapperCollection2017()
            : base()
        {

        }

        #endregion
    }
}
