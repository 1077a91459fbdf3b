namespace JaltaNix.AutoUpdater.AutoUpdateService {
    /// <summary>
    /// The auto-update web-service contract: the latest version and the
    /// project data (versions, installer and help locations) of a product
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContract(ConfigurationName = "AutoUpdateService.IAutoUpdater")]
    public interface IAutoUpdater {

        [System.ServiceModel.OperationContract(Action = "http://tempuri.org/IAutoUpdater/GetLatestVersion", ReplyAction = "http://tempuri.org/IAutoUpdater/GetLatestVersionResponse")]
        string GetLatestVersion(string currentVersion, System.Uri serverUri);

        [System.ServiceModel.OperationContract(Action = "http://tempuri.org/IAutoUpdater/GetProjectDataXml", ReplyAction = "http://tempuri.org/IAutoUpdater/GetProjectDataXmlResponse")]
        ProjectData GetProjectDataXml(string productName);
    }
}
