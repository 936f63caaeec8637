namespace ObriNo.Scanning.Wpf.Messages
{
    /// <summary>
    /// A scanner pinged the web API.
    /// </summary>
    public class PingReceived
    {
        public PingReceived(string deviceId)
        {
            DeviceId = deviceId;
        }

        public string DeviceId { get; }
    }
}
