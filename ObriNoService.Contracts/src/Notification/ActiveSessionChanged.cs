using ObriNoService.Contracts.Dto;

namespace ObriNoService.Contracts.Notification
{
    /// <summary>
    /// Represents a point in real time to display messages of events throughout the day
    /// </summary>
    public class ActiveSessionChanged
    {
        /// <summary>
        /// Unique key
        /// </summary>
        public const string Key = "N_SES";

        /// <summary>
        /// Gets or sets the id of the previous session
        /// </summary>
        public int OldSessionId { get; set; }

        /// <summary>
        /// Gets or sets the new session
        /// </summary>
        public SessionInfo Session { get; set; }
    }
}
