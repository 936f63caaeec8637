namespace ObriNo.Scanning.Wpf.Messages
{
    /// <summary>
    /// A scanner connected and was registered under its name.
    /// </summary>
    public class DeviceConnected
    {
        public DeviceConnected(string deviceId, int scannerId, string scannerName)
        {
            DeviceId = deviceId;
            ScannerId = scannerId;
            ScannerName = scannerName;
        }

        public string DeviceId { get; }
        public int ScannerId { get; }
        public string ScannerName { get; }
    }
}
