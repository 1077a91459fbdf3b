// Stands in for Microsoft.TeamFoundation.ProcessConfiguration.Client: each team's settings (current
// iteration, team field and its values) as the local store's team elements hold them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Client;

namespace Microsoft.TeamFoundation.ProcessConfiguration.Client
{
    public class TeamFieldValue
    {
        public string Value { get; set; }

        public bool IncludeChildren { get; set; }
    }

    public class TeamSettings
    {
        public string CurrentIterationPath { get; set; }

        /// <summary>
        /// Reference name of the field that tells the team's items apart (e.g. System.AreaPath).
        /// </summary>
        public string TeamField { get; set; }

        public TeamFieldValue[] TeamFieldValues { get; set; }
    }

    public class TeamConfiguration
    {
        public Guid TeamId { get; set; }

        public string TeamName { get; set; }

        public TeamSettings TeamSettings { get; set; }
    }

    public class TeamSettingsConfigurationService
    {
        private readonly TfsTeamProjectCollection _collection;

        public TeamSettingsConfigurationService(TfsTeamProjectCollection collection)
        {
            _collection = collection;
        }

        public IEnumerable<TeamConfiguration> GetTeamConfigurations(IEnumerable<Guid> teamIds)
        {
            var ids = teamIds.ToList();
            return _collection.Data.Projects.Elements("team")
                .Where(t => ids.Contains(Guid.Parse((string)t.Attribute("id"))))
                .Select(t => new TeamConfiguration
                {
                    TeamId = Guid.Parse((string)t.Attribute("id")),
                    TeamName = (string)t.Attribute("name"),
                    TeamSettings = new TeamSettings
                    {
                        CurrentIterationPath = (string)t.Attribute("currentIteration"),
                        TeamField = (string)t.Element("teamField")?.Attribute("field") ?? "System.AreaPath",
                        TeamFieldValues = t.Elements("teamField").Select(f => new TeamFieldValue
                        {
                            Value = (string)f.Attribute("value"),
                            IncludeChildren = (bool?)f.Attribute("includeChildren") ?? false
                        }).ToArray()
                    }
                }).ToList();
        }
    }
}
