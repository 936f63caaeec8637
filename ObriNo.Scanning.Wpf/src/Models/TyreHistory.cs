using System;

namespace ObriNo.Scanning.Wpf.Models
{
    /// <summary>
    /// A tyre registered elsewhere, as the OMS reports it: the TyreHistory table's row.
    /// </summary>
    public class TyreHistory
    {
        public Guid TyreHistoryId { get; set; }
        public int TmsEventId { get; set; }
        public string Barcode { get; set; }
        public string ClassCode { get; set; }
        public string CompetitorName { get; set; }
        public string LicenceNumber { get; set; }
        public int OmsCustomerId { get; set; }
        public TyreType TyreType { get; set; }
        public ItemType ItemType { get; set; }
        public DateTime LastUpdate { get; set; }
        public bool Unregistered { get; set; }
    }
}
