using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace SmartOffice.TFSLibrary2010
{
    /// <summary>
    /// One link of a 2010 work item.
    /// </summary>
    public class LinkWrapper2010 : TFSLibrary2012.LinkWrapper2012
    {
        public LinkWrapper2010(Link link)
            : base(link)
        {
        }
    }
}
