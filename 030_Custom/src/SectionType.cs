/// <summary>
/// The layout a template section is written in; Page, the first, is the default.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="smartword4TFS_template_config")]
public enum SectionType {
  
  Page,
  
  Form,
  
  Table,
  
  Bullet,
  
  VerticalTable,
}
