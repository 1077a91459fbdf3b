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
      QueryBlocks = new List<QueryBlock>();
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

    public byte[] CompresedDataXml { get; set; }

    public int LastUniqueMax { get; set; }

    [XmlElement("ContentControl")]
    public List<ContentControl> ContentControls { get; set; }

    [XmlElement("QuickPart")]
    public List<QuickPart> QuickParts { get; set; }

    [XmlElement("HiddenFields")]
    public List<HiddenFields> HiddenFieldsCollection { get; set; }

    [XmlElement("SysRef")]
    public List<SysRef> SysRef { get; set; }

    [XmlElement("AutoTagMapping")]
    public List<AutoTagMapping> AutoTagMapping { get; set; }

    [XmlElement("AutoTagTableMapping")]
    public List<AutoTagTableMapping> AutoTagTableMapping { get; set; }

    [XmlElement("QueryBlock")]
    public List<QueryBlock> QueryBlocks { get; set; }

    /// <summary>Never null: a reset (set to null) starts an empty collection on the next read.</summary>
    public DefaultValueFieldsCollection DefaultValueFields
    {
      get { return _defaultValueFields ?? (_defaultValueFields = new DefaultValueFieldsCollection()); }
      set { _defaultValueFields = value; }
    }

    private DefaultValueFieldsCollection _defaultValueFields;

    /// <summary>The content-control record with this Word control ID, or null.</summary>
    public ContentControl this[string id]
    {
      get { return ContentControls?.Find(c => c.Id == id); }
    }

    /// <summary>Flags a control's record as deleted; the record stays, so the deletion is saved.</summary>
    public void MarkControlAsDeleted(ContentControl contentControl)
    {
      if (contentControl == null) return;
      contentControl.Deleted = true;
      var saved = this[contentControl.Id];
      if (saved != null) saved.Deleted = true;
    }
  }

  /// <summary>
  /// One heading level of a reverse-engineered document mapped to the work item type it becomes
  /// and the rich-text field that takes the text under the heading.
  /// </summary>
  public class AutoTagMapping
  {
    public int Level { get; set; }

    public string WorkItemType { get; set; }

    public string RichTextField { get; set; }

    public bool SameAsAbove { get; set; }
  }

  /// <summary>
  /// A table of a reverse-engineered document mapped to the work item type its rows become, the
  /// field each column fills, and whether the header row is tagged too.
  /// </summary>
  public class AutoTagTableMapping
  {
    public int TableIndex { get; set; }

    public string workitem { get; set; }

    public List<string> ColumnFields { get; set; }

    public bool TagHeaderRow { get; set; }
  }
}
