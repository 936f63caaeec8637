namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// A session of an event, identified by SessionId.
    /// </summary>
    public class SessionInfo
    {
        public int SessionId { get; set; }
    }
}
