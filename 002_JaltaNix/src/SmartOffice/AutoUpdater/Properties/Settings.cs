namespace SmartOffice.AutoUpdater.Properties
{
    /// <summary>
    /// The auto-updater's settings, read from its app.config.
    /// </summary>
    internal sealed partial class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The folder on the library server that lists the libraries for download.
        /// </summary>
        [System.Configuration.ApplicationScopedSetting]
        [System.Configuration.DefaultSettingValue("http://libraryserver.example/TFSLib/")]
        public string LibraryServerUrl
        {
            get { return ((string)(this["LibraryServerUrl"])); }
        }
    }
}
