/*
 * Holds one scan log entry: its id, scan type, barcode, competitor class, number and name, scan
 * time and scanner name.
 */
using System;

namespace ObriNo.Scanning.Wpf.Service.Contracts
{
    public class ScanLogInfo
    {
        public Guid Id { get; set; }
        public string ScanType { get; set; }
        public string Barcode { get; set; }
        public string CompetitorClassAndNumber { get; set; }
        public string CompetitorName { get; set; }
        public DateTime ScanTime { get; set; }
        public string ScannerName { get; set; }
    }
}
