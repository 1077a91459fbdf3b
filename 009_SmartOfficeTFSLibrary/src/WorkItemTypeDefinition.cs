/*
 * Maps a WITD document for XmlSerializer. The root element is in the typedef namespace, but its
 * WORKITEMTYPE child is matched with no namespace; that child carries the type name attribute, a
 * description element and the field definitions.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SmartOffice.TFSLibrary
{
    [XmlRoot("WITD", Namespace = "http://schemas.microsoft.com/VisualStudio/2008/workitemtracking/typedef")]
    public class WorkItemTypeDefinition
    {
        [XmlElement("WORKITEMTYPE", Namespace = "")]
        public WorkItemTypes WORKITEMTYPE;
        [XmlAttribute("application")]
        public string application;
        [XmlAttribute("version")]
        public string version;
    }

    [XmlType("WORKITEMTYPE")]
    public class WorkItemTypes
    {
        [XmlAttribute("name")]
        public string Name;
        public string DESCRIPTION;
        public List<FieldDefinitions> FIELDS;

        [XmlAttribute("AddChangedBy")]
        public bool AddChangedBy { get; set; }
    }
}
