namespace ObriNo.Scanning.Wpf.Messages
{
    /// <summary>
    /// A competitor was added or changed.
    /// </summary>
    public class CompetitorsChanged
    {
    }
}
