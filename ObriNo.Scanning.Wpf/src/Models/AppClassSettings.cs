namespace ObriNo.Scanning.Wpf.Models
{
    /// <summary>
    /// The tyre rules last used for a class, offered again at the next event.
    /// </summary>
    public class AppClassSettings : TyreLimitsBase
    {
        public int RaceClassId { get; set; }
    }
}
