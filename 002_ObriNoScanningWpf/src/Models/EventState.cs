namespace ObriNo.Scanning.Wpf.Models
{
    public enum EventState
    {
        None,
        Importing,
        ImportComplete,
        ImportFailed
    }
}
