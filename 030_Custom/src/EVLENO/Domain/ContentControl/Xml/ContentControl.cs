namespace EVLENO.Domain.ContentControl.Xml
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.Xml.Schema;
  using System.Xml.Serialization;

  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
  [System.SerializableAttribute()]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.fenretor.com/iGSmartDoc")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  public class ContentControl
  {
    private string _groupIdField;

    private string _idField;

    private string _parentIdField;

    private int _sequenceField;

    private bool _sequenceFieldSpecified;

    private List<SysRef> _sysRefField;

    private string _xsdTagField;

    private string _xPath;

    private string _elementName;

    private long _maxoccur;

    private long _minoccur;

    private string _elementType;

    private bool _deleted;

    private bool _isdirty;

    private DateTime _lastModifiedTime;

    private bool _isfalsedirty;

    private string _controlType;

    private System.Xml.Serialization.XmlSerializerNamespaces _namespaces;

    private bool _isNew;

    private bool _isXmlGenerated;

    private bool _isTabular;
    
    private bool _isHiddenField;

    private string _defaultValue;

    private string _xsdGroupTagField;

    public ContentControl()
    {
      this._namespaces = new System.Xml.Serialization.XmlSerializerNamespaces(new System.Xml.XmlQualifiedName[] {
              new System.Xml.XmlQualifiedName(string.Empty, "http://www.fenretor.com/iGSmartDoc")});
    }

    [System.Xml.Serialization.XmlElementAttribute("sysRef", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public List<SysRef> SysRef
    {
      get
      {
        return this._sysRefField ?? (this._sysRefField = new List<SysRef>());
      }
      set
      {
        this._sysRefField = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("xsdTag")]
    public string XsdTag
    {
      get
      {
        return this._xsdTagField;
      }
      set
      {
        this._xsdTagField = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("xPath")]
    public string XPath
    {
      get
      {
        return this._xPath;
      }
      set
      {
        this._xPath = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("parentId")]
    public string ParentId
    {
      get
      {
        return this._parentIdField;
      }
      set
      {
        this._parentIdField = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("id")]
    public string Id
    {
      get
      {
        return this._idField;
      }
      set
      {
        this._idField = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("groupId")]
    public string GroupId
    {
      get
      {
        return this._groupIdField;
      }
      set
      {
        this._groupIdField = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("sequence")]
    public int Sequence
    {
      get
      {
        return this._sequenceField;
      }
      set
      {
        this._sequenceField = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("deleted")]
    public bool Deleted
    {
      get
      {
        return this._deleted;
      }
      set
      {
        this._deleted = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("isdirty")]
    public bool IsDirty
    {
      get
      {
        return this._isdirty;
      }
      set
      {
        this._isdirty = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("isfalsedirty")]
    public bool IsFalseDirty
    {
      get
      {
        return this._isfalsedirty;
      }
      set
      {
        this._isfalsedirty = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("isnew")]
    public bool IsNew
    {
      get
      {
        return _isNew;
      }
      set
      {
        _isNew = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("xmlgenerated")]
    public bool IsXmlGenerated
    {
      get
      {
        return _isXmlGenerated;
      }
      set
      {
        _isXmlGenerated = value;
      }
    }

    [System.Xml.Serialization.XmlIgnore()]
    public bool sequenceSpecified
    {
      get
      {
        return this._sequenceFieldSpecified;
      }
      set
      {
        this._sequenceFieldSpecified = value;
      }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public string ElementName
    {
      get
      {
        return this._elementName;
      }
      set
      {
        this._elementName = value;
      }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public long Maxoccur
    {
      get
      {
        return this._maxoccur;
      }
      set
      {
        this._maxoccur = value;
      }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public long Minoccur
    {
      get
      {
        return this._minoccur;
      }
      set
      {
        this._minoccur = value;
      }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public string ElementType
    {
      get
      {
        return this._elementType;
      }
      set
      {
        this._elementType = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("controltype")]
    public string ControlType
    {
      get
      {
        return this._controlType;
      }
      set
      {
        this._controlType = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("lastModifiedTime")]
    public DateTime LastModifiedTime
    {
      get
      {
        return this._lastModifiedTime;
      }
      set
      {
        this._lastModifiedTime = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("IsTabular")]
    public bool IsTabular
    {
      get
      {
        return _isTabular;
      }
      set
      {
        _isTabular = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("HiddenField")]
    public bool IsHiddenField
    {
      get
      {
        return _isHiddenField;
      }
      set
      {
        _isHiddenField = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("defaultValue")]
    public string DefaultValue
    {
      get
      {
        return this._defaultValue;
      }
      set
      {
        this._defaultValue = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("xsdGroupTag")]
    public string XsdGroupTag
    {
      get
      {
        return this._xsdGroupTagField;
      }
      set
      {
        this._xsdGroupTagField = value;
      }
    }
  }

  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.fenretor.com/iGSmartDoc")]
  public class QuickPart
  {
    private string _idField;

    private string _xsdTagField;

    private System.Xml.Serialization.XmlSerializerNamespaces _namespaces;

    public QuickPart()
    {
      this._namespaces = new System.Xml.Serialization.XmlSerializerNamespaces(new System.Xml.XmlQualifiedName[] {
              new System.Xml.XmlQualifiedName(string.Empty, "http://www.fenretor.com/iGSmartDoc")});
    }

    [System.Xml.Serialization.XmlAttributeAttribute("id")]
    public string Id
    {
      get
      {
        return this._idField;
      }
      set
      {
        this._idField = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("xsdTag")]
    public string XsdTag
    {
      get
      {
        return this._xsdTagField;
      }
      set
      {
        this._xsdTagField = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("Name")]
    public string Name { get; set; }
    [System.Xml.Serialization.XmlAttributeAttribute("Repeatable")]
    public bool Repeatable { get; set; }

    [System.Xml.Serialization.XmlTextAttribute()]
    public string WordMl { get; set; }

    [System.Xml.Serialization.XmlAttributeAttribute("KeepDefaultValues")]
    public bool KeepDefaultValues { get; set; }
  }

  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.fenretor.com/iGSmartDoc")]
  public class HiddenFields
  {
    private string _idField;

    private string _xsdTagField;

    private System.Xml.Serialization.XmlSerializerNamespaces _namespaces;

    private List<ContentControl> _hiddenFieldsCollection;
    public HiddenFields()
    {
      this._namespaces = new System.Xml.Serialization.XmlSerializerNamespaces(new System.Xml.XmlQualifiedName[] {
              new System.Xml.XmlQualifiedName(string.Empty, "http://www.fenretor.com/iGSmartDoc")});
    }

    [System.Xml.Serialization.XmlAttributeAttribute("id")]
    public string Id
    {
      get
      {
        return this._idField;
      }
      set
      {
        this._idField = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("xsdTag")]
    public string XsdTag
    {
      get
      {
        return this._xsdTagField;
      }
      set
      {
        this._xsdTagField = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("Name")]
    public string Name { get; set; }

    [System.Xml.Serialization.XmlElementAttribute("Fields")]
    public List<ContentControl> HiddenFieldsCollection
    {
      get
      {
        return _hiddenFieldsCollection ?? (_hiddenFieldsCollection = new List<ContentControl>());
      }
      set
      {
        _hiddenFieldsCollection = value;
      }
    }
  }

  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.fenretor.com/iGSmartDoc")]
  public class SysRef
  {
    private string _datatypeField;

    private string _guidField;

    private string _idField;

    private string _nameField;

    private string _systemNameField;

    private string _projectPathField;

    private string _objectPathField;

    private string _xPath;

    private DateTime _lastModifiedTime;

    private string _referenceType;

    private string _recordtypeField;

    private string _sequenceNum;

    [System.Xml.Serialization.XmlElementAttribute("datatype", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Namespace = "http://www.fenretor.com/iGSmartDoc")]
    public string Datatype
    {
      get
      {
        return this._datatypeField;
      }
      set
      {
        this._datatypeField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute("recordtype", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Namespace = "http://www.fenretor.com/iGSmartDoc")]
    public string Recordtype
    {
      get
      {
        return this._recordtypeField;
      }
      set
      {
        this._recordtypeField = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("name", Namespace = "http://www.fenretor.com/iGSmartDoc")]
    public string Name
    {
      get
      {
        return this._nameField;
      }
      set
      {
        this._nameField = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("id", Namespace = "http://www.fenretor.com/iGSmartDoc")]
    public string Id
    {
      get
      {
        return this._idField;
      }
      set
      {
        this._idField = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("sequenceNumber", Namespace = "http://www.fenretor.com/iGSmartDoc")]
    public string SequenceNumber
    {
      get
      {
        return this._sequenceNum;
      }
      set
      {
        this._sequenceNum = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("guid", Namespace = "http://www.fenretor.com/iGSmartDoc")]
    public string Guid
    {
      get
      {
        return this._guidField;
      }
      set
      {
        this._guidField = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("xPath", Namespace = "http://www.fenretor.com/iGSmartDoc")]
    public string XPath
    {
      get
      {
        return this._xPath;
      }
      set
      {
        this._xPath = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute("systemName", Namespace = "http://www.fenretor.com/iGSmartDoc")]
    public string SystemName
    {
      get
      {
        return this._systemNameField;
      }
      set
      {
        this._systemNameField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute("projectPath", Namespace = "http://www.fenretor.com/iGSmartDoc")]
    public string ProjectPath
    {
      get
      {
        return this._projectPathField;
      }
      set
      {
        this._projectPathField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute("objectPath", Namespace = "http://www.fenretor.com/iGSmartDoc")]
    public string ObjectPath
    {
      get
      {
        return this._objectPathField;
      }
      set
      {
        this._objectPathField = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("lastModifiedTime", Namespace = "http://www.fenretor.com/iGSmartDoc")]
    public DateTime LastModifiedTime
    {
      get
      {
        return this._lastModifiedTime;
      }
      set
      {
        this._lastModifiedTime = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute("referenceType", Namespace = "http://www.fenretor.com/iGSmartDoc")]
    public string ReferenceType
    {
      get
      {
        return this._referenceType;
      }
      set
      {
        this._referenceType = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("rootName", Namespace = "http://www.fenretor.com/iGSmartDoc")]
    public string RootName { get; set; }
  }
}
