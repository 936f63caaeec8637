using System.Configuration;

namespace ObriNo.Scanning.Wpf.Properties
{
    /// <summary>
    /// The app's settings, from its .config file (applicationSettings) or else their defaults.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Where the scanners' web API listens.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("http://127.0.0.1:8088/")]
        public string WebHostUrl => (string)this[nameof(WebHostUrl)];
    }
}
