using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="smartword4TFS_template_config")]
[System.Xml.Serialization.XmlRootAttribute("templateConfig", Namespace="smartword4TFS_template_config", IsNullable=false)]
public class TemplateConfig {
  
  private System.Collections.Generic.List<CustomTemplate> _templatesField;
  
  public const string Uri = "smartword4TFS_template_config";
  
  public const string XsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";
  
  public const string Xsi = "xsi";
  
  [System.Xml.Serialization.XmlElementAttribute("template")]
  public System.Collections.Generic.List<CustomTemplate> Templates {
    get {
      if (this._templatesField == null)
        {
          this._templatesField = new System.Collections.Generic.List<CustomTemplate>();
        }

      return this._templatesField;
    }
    set {
      this._templatesField = value;
    }
  }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="smartword4TFS_template_config")]
public class FieldTemplate : System.ICloneable
{
  private string elementNameField;
  private string placeholderField;
  private string defaultValueField;
  private string labelField;
  private string controlTitle;
  private bool hiddenField;
  private string xsdTag;
  private string xsdGroupTag;
  [System.Xml.Serialization.XmlAttributeAttribute("elementName")]
  [System.ComponentModel.DisplayName("Field")]
  public string ElementName
  {
    get
    {
      return this.elementNameField;
    }
    set
    {
      this.elementNameField = value;
    }
  }

  [System.Xml.Serialization.XmlAttributeAttribute("label")]
  [System.ComponentModel.DisplayName("Label")]
  public string Label
  {
    get
    {
      return this.labelField;
    }
    set
    {
      this.labelField = value;
    }
  }

  [System.Xml.Serialization.XmlAttributeAttribute("controlTitle")]
  [System.ComponentModel.DisplayName("Control Title")]
  public string ControlTitle
  {
    get
    {
      return controlTitle;
    }
    set
    {
      controlTitle = value;
    }
  }

  [System.Xml.Serialization.XmlAttributeAttribute("placeholder")]
  [System.ComponentModel.DisplayName("Placeholder")]
  public string Placeholder
  {
    get
    {
      return this.placeholderField;
    }
    set
    {
      this.placeholderField = value;
    }
  }

  [System.Xml.Serialization.XmlAttributeAttribute("defaultValue")]
  [System.ComponentModel.DisplayName("Default Value")]
  public string DefaultValue
  {
    get
    {
      return this.defaultValueField;
    }
    set
    {
      this.defaultValueField = value;
    }
  }

  [System.Xml.Serialization.XmlAttributeAttribute("hiddenField")]
  [System.ComponentModel.DisplayName("Hidden")]
  public bool HiddenField
  {
    get
    {
      return this.hiddenField;
    }
    set
    {
      this.hiddenField = value;
    }
  }

  [System.Xml.Serialization.XmlAttributeAttribute("xsdTag")]
  [System.ComponentModel.DisplayName("xsdTag")]
  public string XsdTag
  {
    get
    {
      return this.xsdTag;
    }
    set
    {
      this.xsdTag = value;
    }
  }

  [System.Xml.Serialization.XmlAttributeAttribute("xsdGroupTag")]
  [System.ComponentModel.DisplayName("xsdGroupTag")]
  public string XsdGroupTag
  {
    get
    {
      return this.xsdGroupTag;
    }
    set
    {
      this.xsdGroupTag = value;
    }
  }

  public override string ToString()
  {
    return this.ElementName;
  }

  public object Clone()
  {
    return new FieldTemplate
                                 {
                                   AvailableOptions = this.AvailableOptions,
                                   ControlTitle = this.ControlTitle,
                                   DefaultValue = this.DefaultValue,
                                   ElementName = this.ElementName,
                                   IsEnum = this.IsEnum,
                                   Label = this.Label,
                                   Placeholder = this.Placeholder,
                                   XsdTag = this.XsdTag,
                                   XsdGroupTag = this.xsdGroupTag,
                                   HiddenField = this.hiddenField
                                 };
  }

  [System.Xml.Serialization.XmlIgnoreAttribute()]
  [System.ComponentModel.Browsable(false)]
  public bool IsEnum
  {
    get; set;
  }

  [System.Xml.Serialization.XmlIgnoreAttribute()]
  [System.ComponentModel.Browsable(false)]
  public System.Collections.Generic.List<string> AvailableOptions
  {
    get; set;
  }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="smartword4TFS_template_config")]
public class HeadingType : System.ICloneable
{
  
  private string _headingText;

  private FieldTemplate _fieldTemplate;
  
  [System.Xml.Serialization.XmlTextAttribute()]
  public string HeadingText
  {
    get
    {
      return this._headingText;
    }
    set
    {
      if (!string.IsNullOrEmpty(value))
        {
          this._fieldTemplate = null;
        }

      this._headingText = value;
    }
  }

  [System.Xml.Serialization.XmlElementAttribute("field")]
  public FieldTemplate Field
  {
    get
    {
      return this._fieldTemplate;
    }
    set
    {
      if (value != null)
        {
          this._headingText = string.Empty;
        }
      this._fieldTemplate = value;
    }
  }
  
  public object Clone()
  {
    return new HeadingType
                             {
                               Field = Field == null? null : Field.Clone() as FieldTemplate,
                               HeadingText = HeadingText
                             };
  }
}
