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
        /// Where the scanners' web API listens: localhost serves every address of this machine, the connect-scanner
        /// screen's too.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("http://localhost:8088/")]
        public string WebHostUrl => (string)this[nameof(WebHostUrl)];

        /// <summary>
        /// The licence server that redeems access codes.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("http://127.0.0.1:8095/")]
        public string LicenceServerUrl => (string)this[nameof(LicenceServerUrl)];

        /// <summary>
        /// The update server that lists the releases.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("http://127.0.0.1:8095/")]
        public string UpdateServerUrl => (string)this[nameof(UpdateServerUrl)];

        /// <summary>
        /// The program that installs an accepted update, beside the app unless a full path is given.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("Updater.exe")]
        public string UpdaterPath => (string)this[nameof(UpdaterPath)];
    }
}
