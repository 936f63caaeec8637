namespace ObriNo.Scanning.Wpf.Messages
{
    /// <summary>
    /// Tyres of an event were registered in bulk.
    /// </summary>
    public class TyresRegistered
    {
        public TyresRegistered(string deviceId, int eventId)
        {
            DeviceId = deviceId;
            EventId = eventId;
        }

        public string DeviceId { get; }
        public int EventId { get; }
    }
}
