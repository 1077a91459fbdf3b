namespace JaltaNix.AutoUpdater.AutoUpdateService {
    /// <summary>
    /// The auto-updater class designed to call the
    /// web-service and follow through the methods provided
    /// by the web-service in updation
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class AutoUpdaterClient : System.ServiceModel.ClientBase<IAutoUpdater>, IAutoUpdater {

        public AutoUpdaterClient() {
        }

        public AutoUpdaterClient(string endpointConfigurationName) : base(endpointConfigurationName) {
        }

        public AutoUpdaterClient(string endpointConfigurationName, string remoteAddress) : base(endpointConfigurationName, remoteAddress) {
        }

        public AutoUpdaterClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : base(endpointConfigurationName, remoteAddress) {
        }

        public AutoUpdaterClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : base(binding, remoteAddress) {
        }

        /// <summary>
        /// Gets the latest version number
        /// </summary>
        /// <param name="currentVersion">The current version number</param>
        /// <param name="serverUri">The server URI containing update files</param>
        public string GetLatestVersion(string currentVersion, System.Uri serverUri) {
            return Channel.GetLatestVersion(currentVersion, serverUri);
        }

        /// <summary>
        /// Gets the project data xml
        /// </summary>
        /// <param name="productName">Product name</param>
        /// <returns>Project data xml</returns>
        public ProjectData GetProjectDataXml(string productName) {
            return Channel.GetProjectDataXml(productName);
        }
    }
}
