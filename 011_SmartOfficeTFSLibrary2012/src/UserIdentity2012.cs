/*
 * Adapts one of three identity sources to the UserIdentity base: a server Identity, a
 * TeamFoundationIdentity, or a bare display string taken from an allowed-values list. Each
 * constructor fills exactly one source. DisplayName and AccountName check the sources in the same
 * fixed order: Identity, then Tfsidentity, then the allowed-value string. If none is set, both
 * return an empty string.
 */
using System;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Server;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2012
{
    public class UserIdentity2012 : UserIdentity
    {
        internal Identity Identity { get; set; }

        public string AllowedValueDisplayName { get; set; }

        internal UserIdentity2012(Identity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }
            Identity = identity;
        }

        internal UserIdentity2012(TeamFoundationIdentity teamFoundationIdentity)
        {
            if (teamFoundationIdentity == null)
            {
                throw new ArgumentNullException("teamFoundationTeam");
            }
            Tfsidentity = teamFoundationIdentity;
        }

        /// <summary>
        /// No null check here. A null string leaves all three sources unset, so both names come
        /// back as string.Empty.
        /// </summary>
        public UserIdentity2012(string allowedValueDisplayName)
        {
            AllowedValueDisplayName = allowedValueDisplayName;
        }

        /// <summary>
        /// <see cref="Microsoft.TeamFoundation.Framework.Client.TeamFoundationIdentity"/>
        /// </summary>
        internal TeamFoundationIdentity Tfsidentity { get; set; }

        public override string DisplayName
        {
            get
            {
                if (Identity != null)
                {
                    return Identity.DisplayName;
                }
                if (Tfsidentity != null)
                {
                    return Tfsidentity.DisplayName;
                }
                if (AllowedValueDisplayName != null)
                {
                    return AllowedValueDisplayName;
                }
                return string.Empty;
            }
        }

        public override string AccountName
        {
            get
            {
                if (Identity != null)
                {
                    return Identity.AccountName;
                }
                if (Tfsidentity != null)
                {
                    // For a TeamFoundationIdentity, the account name is its UniqueName rather than
                    // a separate account field.
                    return Tfsidentity.UniqueName;
                }
                if (AllowedValueDisplayName != null)
                {
                    // With only an allowed-value string, the account name is the same text as the
                    // display name.
                    return AllowedValueDisplayName;
                }
                return string.Empty;
            }
        }
    }
}
