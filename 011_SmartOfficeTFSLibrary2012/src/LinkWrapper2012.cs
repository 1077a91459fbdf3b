/*
 * Adapts a work item tracking Link to the LinkWrapper base, exposing related-link details only
 * when the link is a RelatedLink; other link kinds give -1 or empty strings.
 */
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2012
{
    public class LinkWrapper2012 : LinkWrapper
    {
        private readonly Link link;
        private readonly RelatedLink rl;

        public LinkWrapper2012(Link link)
        {
            this.link = link;
            // Cast once here; null when the link is not a RelatedLink, and every getter checks it
            // before reading.
            rl = this.link as RelatedLink;
        }

        public override int RelatedWorkItemId
        {
            get
            {
                return rl != null ? rl.RelatedWorkItemId : -1;
            }
        }

        public override string LinkTypeEndName
        {
            get
            {
                return rl != null ? rl.LinkTypeEnd.Name : string.Empty;
            }
        }

        public override string Comment
        {
            get
            {
                return rl != null ? rl.Comment : string.Empty;
            }
        }
    }
}
