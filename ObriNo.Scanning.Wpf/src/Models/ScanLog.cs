/*
 * One logged scan: its time, barcode, scan type and competitor shown, with the scanner identified
 * by its device id string, not by the numeric scanner id DeviceConnected carries.
 */
using System;

namespace ObriNo.Scanning.Wpf.Models
{
    public class ScanLog
    {
        public Guid ScanLogId { get; set; }
        public string Barcode { get; set; }
        public string ScanType { get; set; }
        public string CompetitorClassAndNumber { get; set; }
        public string CompetitorName { get; set; }
        public DateTime ScanTime { get; set; }
        /// <summary>
        /// The scanner's device id.
        /// </summary>
        public string ScannerId { get; set; }
    }
}
