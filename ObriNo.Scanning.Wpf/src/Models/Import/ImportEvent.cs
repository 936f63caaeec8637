using System;

namespace ObriNo.Scanning.Wpf.Models.Import
{
    /// <summary>
    /// An event offered by the OMS for import.
    /// </summary>
    public class ImportEvent
    {
        public int ExternalId { get; set; }
        public DateTime Date { get; set; }
        public string Name { get; set; }
        public string Circuit { get; set; }
    }
}
