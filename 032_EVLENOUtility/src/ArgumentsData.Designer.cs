namespace EVLENO.Utility
{

    /// <summary>
    /// Represents an xml schema for a given string value and contains the product argument details.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class ArgumentsData
    {
        private string productNameField;

        private string productTitleField;

        private string productVersionField;

        private string serverUrlField;

        private string iconPathField;

        private string logoPathField;

        private System.DateTime helpModifiedDateTime;

        private string _helpFileNameField;
        private string baseDirectoryField;

        /// <remarks/>
        public string ProductName {
            get {
                return this.productNameField;
            }
            set {
                this.productNameField = value;
            }
        }

        /// <remarks/>
        public string ProductTitle
        {
            get
            {
                return this.productTitleField;
            }
            set
            {
                this.productTitleField = value;
            }
        }

        /// <remarks/>
        public string ProductVersion
        {
            get
            {
                return this.productVersionField;
            }
            set
            {
                this.productVersionField = value;
            }
        }

        /// <remarks/>
        public string ServerUrl
        {
            get
            {
                return this.serverUrlField;
            }
            set
            {
                this.serverUrlField = value;
            }
        }

        /// <remarks/>
        public string IconPath
        {
            get
            {
                return this.iconPathField;
            }
            set
            {
                this.iconPathField = value;
            }
        }

        /// <remarks/>
        public string LogoPath
        {
            get
            {
                return this.logoPathField;
            }
            set
            {
                this.logoPathField = value;
            }
        }

        /// <remarks/>
        public System.DateTime HelpModified {
            get {
                return this.helpModifiedDateTime;
            }
            set {
                this.helpModifiedDateTime = value;
            }
        }
        /// <remarks/>
        public string HelpFileName {
            get { return this._helpFileNameField; }
            set { this._helpFileNameField = value; }
        }

        /// <remarks/>
        public string BaseDirectory
        {
            get { return this.baseDirectoryField; }
            set { this.baseDirectoryField = value; }
        }
    }
}
