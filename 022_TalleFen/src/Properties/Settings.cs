using System.Configuration;

namespace TalleFen.Properties
{
    /// <summary>
    /// The add-in's user settings.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings DefaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => DefaultInstance;

        /// <summary>
        /// Whether work items are published and read with their parent-child links.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool EnableHierarchy
        {
            get { return (bool)this["EnableHierarchy"]; }
            set { this["EnableHierarchy"] = value; }
        }

        /// <summary>
        /// Whether the work item states and transitions are part of the schema.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool EnableWorkFlow
        {
            get { return (bool)this["EnableWorkFlow"]; }
            set { this["EnableWorkFlow"] = value; }
        }
    }
}
