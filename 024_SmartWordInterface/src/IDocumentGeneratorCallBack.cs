namespace SmartWordInterface {
    using System.ServiceModel;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="SmartWordInterface.IDocumentGeneratorCallBack")]
    public interface IDocumentGeneratorCallBack {

        [System.ServiceModel.OperationContractAttribute(IsOneWay=true)]
        void OnUpdateCounter(string message);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true)]
        void OnGroupApplied(string s);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true)]
        void OnRestartProgress(int steps);

        [System.ServiceModel.OperationContractAttribute()]
        bool GetImage(System.Uri uri, string imagePath);

        [System.ServiceModel.OperationContractAttribute(IsOneWay=true)]
        void OnSetMarquee();
    }
}
