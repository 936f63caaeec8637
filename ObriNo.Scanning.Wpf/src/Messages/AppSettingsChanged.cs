namespace ObriNo.Scanning.Wpf.Messages
{
    /// <summary>
    /// The app settings were saved.
    /// </summary>
    public class AppSettingsChanged
    {
    }
}
