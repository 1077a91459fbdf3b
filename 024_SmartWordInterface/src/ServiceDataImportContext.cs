namespace SmartWordInterface {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ServiceDataImportContext", Namespace="http://schemas.datacontract.org/2004/07/")]
    [System.SerializableAttribute()]
    public class ServiceDataImportContext : object {
        
        private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> _cachedRichML = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>();

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> CachedRichMl {
            get {
                return this._cachedRichML;
            }
            set {
                this._cachedRichML = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FileToImport {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, SmartWordInterface.OpenxmlMapping>> OpenXmlMappings {
            get;
            set;
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int LastUniquiMax {
            get;
            set;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="OpenxmlMapping", Namespace="http://schemas.datacontract.org/2004/07/")]
    [System.SerializableAttribute()]
    public class OpenxmlMapping : object {
        
        private object _sdtControlId;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ControlId {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DataElementXPath {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SmartPartDataElementXPath {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string WorkItemId {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string WorkItemType {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string GroupXpath {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsValueAlreadySet {
            get;
            set;
        }

        public void SetSdtControlId<T>(T id)
        {
            _sdtControlId = id;
        }

        public T GetSdtControlId<T>()
        {
            return (T)_sdtControlId;
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ParentId
        {
            get;
            set;
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsNoDataControl
        {
            get;
            set;
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public float ContainerWidth
        {
            get;
            set;
        }
    }
}
