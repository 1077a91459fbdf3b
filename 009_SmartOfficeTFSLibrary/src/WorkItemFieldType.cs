using System.Xml.Serialization;

namespace SmartOffice.TFSLibrary
{
    /// <summary>
    /// Kind of a work item field. The first ten follow the server's field types in the same order,
    /// so a server field type converts by cast; the rest mark the pseudo fields the document adds.
    /// </summary>
    public enum WorkItemFieldType
    {
        String,
        Integer,
        DateTime,
        PlainText,
        Html,
        TreePath,
        History,
        Double,
        Guid,
        Boolean,
        Attachment,
        Attachments,
        Links,
        Outcome,
        SingleLineTextBox
    }

    /// <summary>
    /// Field type as the "type" attribute of a FIELD element of a work item type definition spells it.
    /// </summary>
    public enum WrapperFieldType
    {
        [XmlEnum("String")]
        String,
        [XmlEnum("Integer")]
        Integer,
        [XmlEnum("DateTime")]
        DateTime,
        [XmlEnum("PlainText")]
        PlainText,
        [XmlEnum("HTML")]
        Html,
        [XmlEnum("TreePath")]
        TreePath,
        [XmlEnum("History")]
        History,
        [XmlEnum("Double")]
        Double,
        [XmlEnum("GUID")]
        Guid,
        [XmlEnum("Boolean")]
        Boolean
    }
}
