/*
 * Maps one work item field to a FIELD element for XmlSerializer: name, refname, type and
 * reportable are read from attributes, while help text, default, required marker, allowed values
 * and valid-user marker come from child elements. Every XmlIgnore property holds field metadata
 * set in code and is never written to or read from XML.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using OM = EVLENO.XSD;

namespace SmartOffice.TFSLibrary
{
    /// <summary>
    /// Has no members, so only the presence of a VALIDUSER element is captured; its content is
    /// ignored.
    /// </summary>
    public class ValidUser
    { }

    [Serializable]
    [XmlType("FIELD")]
    public class FieldDefinitions
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("refname")]
        public string ReferenceName { get; set; }

        [XmlAttribute("type")]
        public WrapperFieldType FieldType { get; set; }

        [XmlElement("HELPTEXT")]
        public string HelpText { get; set; }

        [XmlElement("DEFAULT")]
        public DEFAULT Default { get; set; }

        /// <summary>
        /// Holds the REQUIRED element's text and is null when that element is absent.
        /// </summary>
        [XmlElement("REQUIRED")]
        public string Required { get; set; }

        /// <summary>
        /// A public field rather than a property, but XmlSerializer still maps it to ALLOWEDVALUES.
        /// </summary>
        [XmlElement("ALLOWEDVALUES")]
        public AllowedValues allowedValuesField;

        /// <summary>
        /// Skipped by serialization even though ValuesCollections declares its own XmlType.
        /// </summary>
        [XmlIgnore]
        public ValuesCollections ProhibitedValues { get; set; }

        [XmlIgnore]
        public int Id { get; set; }

        [XmlIgnore]
        public bool CanSortBy { get; set; }

        [XmlIgnore]
        public bool IsCloneable { get; set; }

        [XmlIgnore]
        public bool IsComputed { get; set; }

        [XmlIgnore]
        public bool IsCoreField { get; set; }

        [XmlIgnore]
        public bool IsEditable { get; set; }

        [XmlIgnore]
        public bool IsIdentity { get; set; }

        [XmlIgnore]
        public bool IsIndexed { get; set; }

        [XmlIgnore]
        public bool IsInternal { get; set; }

        [XmlIgnore]
        public bool IsLongText { get; set; }

        [XmlIgnore]
        public bool IsQueryable { get; set; }

        [XmlIgnore]
        public bool IsReportable { get; set; }

        [XmlIgnore]
        public bool IsUsedInGlobalWorkflow { get; set; }

        [XmlIgnore]
        public bool IsUsedInWorkItemType { get; set; }

        [XmlIgnore]
        public bool IsUserNameField { get; set; }

        [XmlIgnore]
        public int? PsReportingType { get; set; }

        [XmlAttribute("reportable")]
        public string ReportingName { get; set; }

        [XmlIgnore]
        public string ReportingReferenceName { get; set; }

        [XmlIgnore]
        public bool? SupportsTextQuery { get; set; }

        [XmlIgnore]
        public Type SystemType { get; set; }

        [XmlElement("VALIDUSER")]
        public ValidUser ValidUser { get; set; }
    }
}
