namespace JaltaNix.AutoUpdater.AutoUpdateService {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ProjectData", Namespace="http://schemas.datacontract.org/2004/07/")]
    [System.SerializableAttribute()]
    public partial class ProjectData : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string deltaReleaseNoteLocationFieldField;
        
        private System.DateTime helpLastModifiedField;
        
        private string helpUrlField;
        
        private JaltaNix.AutoUpdater.AutoUpdateService.ProjectDataInstallerLocation[] installerLocationFieldField;
        
        private string productNameFieldField;
        
        private string productVersionFieldField;
        
        private string releaseNoteLocationFieldField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string deltaReleaseNoteLocationField {
            get {
                return this.deltaReleaseNoteLocationFieldField;
            }
            set {
                if ((object.ReferenceEquals(this.deltaReleaseNoteLocationFieldField, value) != true)) {
                    this.deltaReleaseNoteLocationFieldField = value;
                    this.RaisePropertyChanged("deltaReleaseNoteLocationField");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.DateTime helpLastModified {
            get {
                return this.helpLastModifiedField;
            }
            set {
                if ((this.helpLastModifiedField.Equals(value) != true)) {
                    this.helpLastModifiedField = value;
                    this.RaisePropertyChanged("helpLastModified");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string helpUrl {
            get {
                return this.helpUrlField;
            }
            set {
                if ((object.ReferenceEquals(this.helpUrlField, value) != true)) {
                    this.helpUrlField = value;
                    this.RaisePropertyChanged("helpUrl");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public JaltaNix.AutoUpdater.AutoUpdateService.ProjectDataInstallerLocation[] installerLocationField {
            get {
                return this.installerLocationFieldField;
            }
            set {
                if ((object.ReferenceEquals(this.installerLocationFieldField, value) != true)) {
                    this.installerLocationFieldField = value;
                    this.RaisePropertyChanged("installerLocationField");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string productNameField {
            get {
                return this.productNameFieldField;
            }
            set {
                if ((object.ReferenceEquals(this.productNameFieldField, value) != true)) {
                    this.productNameFieldField = value;
                    this.RaisePropertyChanged("productNameField");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string productVersionField {
            get {
                return this.productVersionFieldField;
            }
            set {
                if ((object.ReferenceEquals(this.productVersionFieldField, value) != true)) {
                    this.productVersionFieldField = value;
                    this.RaisePropertyChanged("productVersionField");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string releaseNoteLocationField {
            get {
                return this.releaseNoteLocationFieldField;
            }
            set {
                if ((object.ReferenceEquals(this.releaseNoteLocationFieldField, value) != true)) {
                    this.releaseNoteLocationFieldField = value;
                    this.RaisePropertyChanged("releaseNoteLocationField");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
