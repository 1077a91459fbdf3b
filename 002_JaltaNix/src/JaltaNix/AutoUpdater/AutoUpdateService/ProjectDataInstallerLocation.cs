namespace JaltaNix.AutoUpdater.AutoUpdateService {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ProjectDataInstallerLocation", Namespace="http://schemas.datacontract.org/2004/07/")]
    [System.SerializableAttribute()]
    public partial class ProjectDataInstallerLocation : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string msi32BitLocationFieldField;
        
        private string msi64BitLocationFieldField;
        
        private string setup32BitLocationFieldField;
        
        private string setup64BitLocationFieldField;
        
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
        public string msi32BitLocationField {
            get {
                return this.msi32BitLocationFieldField;
            }
            set {
                if ((object.ReferenceEquals(this.msi32BitLocationFieldField, value) != true)) {
                    this.msi32BitLocationFieldField = value;
                    this.RaisePropertyChanged("msi32BitLocationField");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string msi64BitLocationField {
            get {
                return this.msi64BitLocationFieldField;
            }
            set {
                if ((object.ReferenceEquals(this.msi64BitLocationFieldField, value) != true)) {
                    this.msi64BitLocationFieldField = value;
                    this.RaisePropertyChanged("msi64BitLocationField");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string setup32BitLocationField {
            get {
                return this.setup32BitLocationFieldField;
            }
            set {
                if ((object.ReferenceEquals(this.setup32BitLocationFieldField, value) != true)) {
                    this.setup32BitLocationFieldField = value;
                    this.RaisePropertyChanged("setup32BitLocationField");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string setup64BitLocationField {
            get {
                return this.setup64BitLocationFieldField;
            }
            set {
                if ((object.ReferenceEquals(this.setup64BitLocationFieldField, value) != true)) {
                    this.setup64BitLocationFieldField = value;
                    this.RaisePropertyChanged("setup64BitLocationField");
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
