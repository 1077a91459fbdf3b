using System;
using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public class ArgumentsData {
    private string productNameField;
    private string productTitleField;
    private string productVersionField;
    private string serverUrlField;
    private string iconPathField;
    private string logoPathField;
    private System.DateTime _helpModified;
    private string helpFileName;
    private string baseDirectoryField;

    public string ProductName {
        get {
            return this.productNameField;
        }
        set {
            this.productNameField = value;
        }
    }

    public string ProductTitle {
        get {
            return this.productTitleField;
        }
        set {
            this.productTitleField = value;
        }
    }

    public string ProductVersion {
        get {
            return this.productVersionField;
        }
        set {
            this.productVersionField = value;
        }
    }

    public string ServerUrl {
        get {
            return this.serverUrlField;
        }
        set {
            this.serverUrlField = value;
        }
    }

    public string IconPath {
        get {
            return this.iconPathField;
        }
        set {
            this.iconPathField = value;
        }
    }

    public string LogoPath {
        get {
            return this.logoPathField;
        }
        set {
            this.logoPathField = value;
        }
    }
    public System.DateTime HelpModified {
        get {
            return _helpModified;
        }
        set {
            _helpModified = value;
        }
    }

    public string HelpFileName {
        get {
            return this.helpFileName;
        }
        set {
            this.helpFileName = value;
        }
    }

    public string BaseDirectory {
        get {
            return this.baseDirectoryField;
        }
        set {
            this.baseDirectoryField = value;
        }
    }
}
