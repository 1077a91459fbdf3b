using Microsoft.TeamFoundation.Server;

namespace SmartOffice.TFSLibrary2017
{
    /// <summary>
    /// A project user, from a server identity or an allowed-values display name.
    /// </summary>
    public class UserIdentity2017 : TFSLibrary2012.UserIdentity2012
    {
        internal UserIdentity2017(Identity identity)
            : base(identity)
        {
        }

        public UserIdentity2017(string allowedValueDisplayName)
            : base(allowedValueDisplayName)
        {
        }
    }
}
