/*
 * Describes a scanner device by id, name and device id, with its creation and last connection
 * times.
 */
using System;

namespace ObriNo.Scanning.Wpf.Service.Contracts
{
    public class ScannerInfo
    {
        public int ScannerId { get; set; }
        public string Name { get; set; }
        public string DeviceId { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastConnected { get; set; }
    }
}
