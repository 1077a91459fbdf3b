using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.ProcessConfiguration.Client;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2012
{
    /// <summary>
    /// A team of the selected project; its current iteration and team field values come from the
    /// team's settings on the server.
    /// </summary>
    public class TeamFoundationTeam2012 : TfsTeam
    {
        private readonly TeamFoundationTeam _team;
        private readonly ITfsConnection2012 _connectionInfo;
        private TeamSettings _settings;

        public TeamFoundationTeam2012(TeamFoundationTeam team, ITfsConnection2012 connectionInfo, bool isDefault)
            : base(isDefault)
        {
            _team = team;
            _connectionInfo = connectionInfo;
        }

        public override string Name
        {
            get { return _team.Name; }
        }

        public override string Description
        {
            get { return _team.Description; }
        }

        public override Guid Id
        {
            // Also the key used to look up the team's settings.
            get { return _team.Identity.TeamFoundationId; }
        }

        /// <summary>
        /// Read once from the server and kept.
        /// </summary>
        private TeamSettings Settings
        {
            get
            {
                // A missing configuration leaves null, which is not remembered, so each later
                // access queries the server again.
                if (_settings == null)
                {
                    var service = _connectionInfo.TfsTeamProjectCollection.GetService<TeamSettingsConfigurationService>();
                    // Only the first configuration returned is used.
                    var configuration = service.GetTeamConfigurations(new[] { Id }).FirstOrDefault();
                    _settings = configuration == null ? null : configuration.TeamSettings;
                }
                return _settings;
            }
        }

        public override string CurrentIteration
        {
            get { return Settings == null ? null : Settings.CurrentIterationPath; }
        }

        public override string TeamField
        {
            get { return Settings == null ? null : Settings.TeamField; }
        }

        /// <summary>
        /// The first of the team's field values, the one new items get.
        /// </summary>
        public override string TeamFieldValue
        {
            get
            {
                // Only the first value is used, and the other team field values are ignored.
                var value = Settings == null ? null : Settings.TeamFieldValues.FirstOrDefault();
                return value == null ? null : value.Value;
            }
        }

        public override Dictionary<string, string> GetDefaultFieldValues()
        {
            var values = new Dictionary<string, string>();
            // The team field entry is added only when both its name and value are known, and the
            // iteration only when set. The result may be empty, e.g. when the team has no
            // settings.
            if (!string.IsNullOrEmpty(TeamField) && TeamFieldValue != null)
            {
                values[TeamField] = TeamFieldValue;
            }
            if (!string.IsNullOrEmpty(CurrentIteration))
            {
                values[SystemIterationPath] = CurrentIteration;
            }
            return values;
        }
    }
}
