/*
 * Serializable settings object handed to GenericControlRepository for an import. The repository
 * reads ExistingControlIds and RangeOfControlIDs to decide how GetNewControlId picks ids; the
 * other flags and values travel with it as data contract members.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SmartWordInterface
{
    [DataContract]
    public class DataImportContext
    {
        [DataMember]
        public IEnumerable<long> ExistingControlIds { get; set; }

        [DataMember]
        public int GroupCounter { get; set; }

        [DataMember]
        public bool IsList { get; set; }

        [DataMember]
        public bool IsQuery { get; set; }

        [DataMember]
        public bool IsNormalTemplateDocument { get; set; }

        [DataMember]
        public bool IsTemplate { get; set; }

        [DataMember]
        public bool ReadTemplatesExplicitly { get; set; }

        [DataMember]
        public string GeneratedData { get; set; }

        [DataMember]
        public float PageWidth { get; set; }

        [DataMember]
        public string HyperlinkUri { get; set; }

        /// <summary>
        /// Consumed from the front: each id taken from the range is removed from this same list.
        /// </summary>
        [DataMember]
        public List<int> RangeOfControlIDs { get; set; }
    }
}
