namespace ObriNo.Scanning.Wpf.Models
{
    /// <summary>
    /// The app-wide tyre rules, kept in the AppSettings row.
    /// </summary>
    public class TyreLimits : TyreLimitsBase
    {
        public bool MemberOnlyLimits { get; set; }
    }
}
