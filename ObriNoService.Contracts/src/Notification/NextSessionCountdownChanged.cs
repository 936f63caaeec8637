namespace ObriNoService.Contracts.Notification
{
    /// <summary>
    /// Represents a point in real time to display messages of events throughout the day
    /// </summary>
    public class NextSessionCountdownChanged
    {
        /// <summary>
        /// Unique key
        /// </summary>
        public const string Key = "N_NSESCNTD";

        /// <summary>
        /// Gets or sets the currennt session id
        /// </summary>
        public int CurrentSessionId { get; set; }

        /// <summary>
        /// Gets or sets the number of seconds until next session starts
        /// </summary>
        public long RemainingSeconds { get; set; }
    }
}
