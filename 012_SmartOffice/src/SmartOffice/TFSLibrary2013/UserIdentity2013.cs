using Microsoft.TeamFoundation.Server;

namespace SmartOffice.TFSLibrary2013
{
    /// <summary>
    /// A project user, from a server identity or an allowed-values display name.
    /// </summary>
    public class UserIdentity2013 : TFSLibrary2012.UserIdentity2012
    {
        internal UserIdentity2013(Identity identity)
            : base(identity)
        {
        }

        public UserIdentity2013(string allowedValueDisplayName)
            : base(allowedValueDisplayName)
        {
        }
    }
}
