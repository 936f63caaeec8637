namespace ObriNo.Scanning.Wpf.Messages
{
    /// <summary>
    /// A scanner fetched the account tyre history.
    /// </summary>
    public class DeviceSynchroinzed
    {
        public DeviceSynchroinzed(string deviceId, string name)
        {
            DeviceId = deviceId;
            Name = name;
        }

        public string DeviceId { get; }
        public string Name { get; }
    }
}
