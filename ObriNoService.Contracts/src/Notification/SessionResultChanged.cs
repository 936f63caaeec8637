using ObriNoService.Contracts.Dto;

namespace ObriNoService.Contracts.Notification
{
    /// <summary>
    /// Sent when a session's result changes
    /// </summary>
    public class SessionResultChanged
    {
        /// <summary>
        /// Unique key
        /// </summary>
        public const string Key = "N_SESRES";

        /// <summary>
        /// Gets or sets the session's result
        /// </summary>
        public SessionResultInfo Result { get; set; }
    }
}
