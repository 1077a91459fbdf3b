/*
 * XmlSerializer shapes for LISTITEM, DEFAULT, AllowedValues and ProhibitedValues XML, with each
 * member bound to an attribute or element by its Xml attribute.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace SmartOffice.TFSLibrary
{
    [Serializable]
    [XmlType("ProhibitedValues")]
    public class ValuesCollections
    {
        /// <summary>
        /// XmlElement on a list makes each item a repeated LISTITEM child with no wrapper element.
        /// </summary>
        [XmlElement("LISTITEM")]
        public List<LISTITEM> ListItem { get; set; }
    }

    [Serializable]
    [XmlType("DEFAULT")]
    public class DEFAULT
    {
        [XmlAttribute("from")]
        public string from { get; set; }
        [XmlAttribute("value")]
        public string value { get; set; }
    }

    [Serializable]
    [XmlType("LISTITEM")]
    public class LISTITEM
    {
        [XmlAttribute("value")]
        public string value { get; set; }
    }

    /// <summary>
    /// Has no members, so only whether a GLOBALLIST element exists is kept.
    /// </summary>
    public class GLOBALLIST
    { }

    [Serializable]
    [XmlType("AllowedValues")]
    public class AllowedValues
    {
        /// <summary>
        /// Parsed as an xs:boolean, so the attribute must hold a value such as true, false, 1 or 0.
        /// </summary>
        [XmlAttribute("expanditems")]
        public bool expanditems { get; set; }

        [XmlElement("LISTITEM")]
        public List<LISTITEM> ListItem { get; set; }

        [XmlElement("GLOBALLIST")]
        public GLOBALLIST Globallist { get; set; }
    }
}
