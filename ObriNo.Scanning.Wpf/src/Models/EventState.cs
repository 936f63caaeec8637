namespace ObriNo.Scanning.Wpf.Models
{
    public enum EventState
    {
        None,
        Importing,
        ImportComplete,
        ImportFailed,
        /// <summary>
        /// Known only because imported tyres refer to it; the event itself was not imported.
        /// </summary>
        Initial
    }
}
