namespace EVLENO.Domain.ContentControl.Xml
{
  using System;
  using System.Collections.Generic;
  using System.Xml.Serialization;

  /// <summary>
  /// The properties a smart document keeps in its custom XML part: its identity, its connection,
  /// its content-control records, quick parts and hidden fields. Serialized in the
  /// <see cref="Schema"/> namespace.
  /// </summary>
  [System.SerializableAttribute()]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = Schema)]
  [System.Xml.Serialization.XmlRootAttribute(Namespace = Schema, IsNullable = false)]
  public class EVLENOProperties
  {
    public const string Schema = "http://www.fenretor.com/iGSmartDoc";

    public EVLENOProperties()
    {
      ContentControls = new List<ContentControl>();
      QuickParts = new List<QuickPart>();
      HiddenFieldsCollection = new List<HiddenFields>();
      SysRef = new List<SysRef>();
    }

    public EVLENOProperties(string documentGuid)
      : this()
    {
      DocumentGuid = documentGuid;
    }

    public string DocumentGuid { get; set; }

    public string DocumentVersion { get; set; }

    public string OfficeVersion { get; set; }

    public string TemplateVersion { get; set; }

    public string ConnectionString { get; set; }

    public string TeamGuid { get; set; }

    public string XsdUri { get; set; }

    public string XPath { get; set; }

    public string DocumentProperties { get; set; }

    public string CompresedDataXml { get; set; }

    public int LastUniqueMax { get; set; }

    [XmlElement("ContentControl")]
    public List<ContentControl> ContentControls { get; set; }

    [XmlElement("QuickPart")]
    public List<QuickPart> QuickParts { get; set; }

    [XmlElement("HiddenFields")]
    public List<HiddenFields> HiddenFieldsCollection { get; set; }

    [XmlElement("SysRef")]
    public List<SysRef> SysRef { get; set; }
  }
}
