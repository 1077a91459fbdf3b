/*
 * Defines abstract views of a Team Foundation Server user identity and team; subclasses supply
 * names, ids, the team's current iteration, team field and default field values, while the base
 * team only records whether it is the project default, fixed at construction.
 */
using System;
using System.Collections.Generic;

namespace SmartOffice.TFSLibrary
{
    /// <summary>
    /// Represents a user information/identity in Team Foundation Server
    /// </summary>
    public abstract class UserIdentity
    {
        public abstract string DisplayName { get; }

        public abstract string AccountName { get; }
    }

    public abstract class TfsTeam
    {
        public abstract string Name { get; }

        public abstract string Description { get; }

        public abstract Guid Id { get; }

        public TfsTeam(bool isDefault)
        {
            this.IsDefault = isDefault;
        }

        public bool IsDefault { get; private set; }

        #region For EzQuery

        public abstract string CurrentIteration { get; }

        public abstract string TeamField { get; }

        public abstract string TeamFieldValue { get; }

        public abstract Dictionary<string, string> GetDefaultFieldValues();

        protected const string SystemIterationPath = "System.IterationPath";

        #endregion
    }
}
