#pragma warning disable 1591

    using System;
    using System.Xml.Serialization;
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel;
    using System.CodeDom.Compiler;

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = false, Namespace = "smartword4TFS_template_config")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [Serializable]
    public class CustomTemplate : ICloneable
    {
        private List<FieldTemplate> _fieldsFields;

        private List<CustomTemplate> templateField;

        private string complexTypeField;

        private HeadingType _templateHeading;

        private SectionType _sectionStyleField;

        private bool _notDeleted;

        private CustomTemplate _parent;

        [System.Xml.Serialization.XmlElementAttribute("field")]
        public List<FieldTemplate> Fields
        {
            get
            {
                return this._fieldsFields ?? (this._fieldsFields = new List<FieldTemplate>());
            }
            set
            {
                this._fieldsFields = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("template")]
        public List<CustomTemplate> Templates
        {
            get
            {
                return this.templateField ?? (this.templateField = new List<CustomTemplate>());
            }
            set
            {
                this.templateField = value;
            }
        }


        [System.Xml.Serialization.XmlElementAttribute("heading")]
        public HeadingType Heading
        {
            get
            {
                return _templateHeading ?? (_templateHeading = new HeadingType());
            }
            set
            {
                _templateHeading = value;
            }
        }

        [XmlIgnore]
        public string HeadingText
        {
            get
            {
                return String.IsNullOrEmpty(Heading.HeadingText) && Heading.Field != null
                    ? Heading.Field.ElementName
                    : Heading.HeadingText ?? String.Empty;
            }
            set
            {
                Heading.HeadingText = value;
            }
        }

        [XmlIgnore]
        public FieldTemplate HeadingField
        {
            get
            {
                return Heading.Field;
            }
            set
            {
                Heading.Field = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("sectionName")]
        public string SectionName { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("complexType")]
        public string ComplexType
        {
            get
            {
                return this.complexTypeField;
            }
            set
            {
                this.complexTypeField = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("templateStyle")]
        public SectionType SectionStyle
        {
            get
            {
                return this._sectionStyleField;
            }
            set
            {
                this._sectionStyleField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("deletedOrReplaced")]
        public bool NotDeleted
        {
            get
            {
                return _notDeleted;
            }
            set
            {
                _notDeleted = value;
            }
        }

        [XmlIgnore]
        public CustomTemplate Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                _parent = value;
            }
        }

        [XmlIgnore]
        public int GroupLevel { get; set; }

        public object Clone()
        {
            CustomTemplate clone = new CustomTemplate
            {
                SectionStyle = this.SectionStyle,
                Fields = Fields.Select(fild => fild.Clone() as FieldTemplate).ToList(),
                HeadingField = Heading == null ? null : Heading.Field,
                HeadingText = HeadingText,
                ComplexType = ComplexType,
                SectionName = SectionName,
                GroupLevel = GroupLevel,
                NotDeleted = NotDeleted,
                Heading = Heading == null ? null : Heading.Clone() as HeadingType,
            };
            return clone;
        }
    }

#pragma warning restore 1591
