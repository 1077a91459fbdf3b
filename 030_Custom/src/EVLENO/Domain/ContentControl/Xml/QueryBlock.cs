namespace EVLENO.Domain.ContentControl.Xml
{
  using System.Xml.Serialization;

  /// <summary>
  /// A stored query placed in the document: the building-block gallery control that holds its
  /// results carries the same <see cref="Id"/>. Kept in <see cref="EVLENOProperties.QueryBlocks"/>.
  /// </summary>
  [System.SerializableAttribute()]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = EVLENOProperties.Schema)]
  public class QueryBlock
  {
    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlAttribute("Name")]
    public string Name { get; set; }

    [XmlElement("Query")]
    public string Query { get; set; }

    [XmlAttribute("QueryHierarchy")]
    public string QueryHierarchy { get; set; }

    [XmlAttribute("QueryType")]
    public string QueryType { get; set; }

    [XmlAttribute("Path")]
    public string Path { get; set; }

    [XmlAttribute("IsReadOnlyProcess")]
    public bool IsReadOnlyProcess { get; set; }

    [XmlAttribute("FilterTeamDefaultValues")]
    public bool FilterTeamDefaultValues { get; set; }
  }
}
