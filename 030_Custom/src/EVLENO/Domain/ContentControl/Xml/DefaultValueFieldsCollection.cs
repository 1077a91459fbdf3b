namespace EVLENO.Domain.ContentControl.Xml
{
  using System.Collections.Generic;
  using System.Xml.Serialization;

  /// <summary>
  /// The field values filled into new work items of the document: the team's defaults (system
  /// defined, replaced when the team changes) and the user's own.
  /// </summary>
  [System.SerializableAttribute()]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = EVLENOProperties.Schema)]
  public class DefaultValueFieldsCollection
  {
    public DefaultValueFieldsCollection()
    {
      Fields = new List<DefaultValueField>();
    }

    [XmlElement("Field")]
    public List<DefaultValueField> Fields { get; set; }
  }

  /// <summary>One default value: the work item field's reference name and its value.</summary>
  [System.SerializableAttribute()]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = EVLENOProperties.Schema)]
  public class DefaultValueField
  {
    [XmlAttribute("ReferenceName")]
    public string ReferenceName { get; set; }

    [XmlAttribute("Value")]
    public string Value { get; set; }

    [XmlAttribute("IsSystemDefined")]
    public bool IsSystemDefined { get; set; }
  }
}
