using System;

namespace ObriNo.Scanning.Wpf.Models
{
    /// <summary>
    /// A tyre (or other item) registered by this account: the AccountTyreHistory table's row.
    /// </summary>
    public class AccountTyreHistory
    {
        public Guid TyreHistoryId { get; set; }
        public string DeviceId { get; set; }
        public DateTime CreatedTimestamp { get; set; }
        public DateTime LastUpdate { get; set; }
        public int TmsEventId { get; set; }
        public int TmsCompetitorId { get; set; }
        public int OmsCustomerId { get; set; }
        /// <summary>
        /// The local competitor the tyre was registered to.
        /// </summary>
        public int CompetitorId { get; set; }
        /// <summary>
        /// The local competitor the tyre was matched to when imported.
        /// </summary>
        public int MappedCompetitorId { get; set; }
        public ItemType ItemType { get; set; }
        public string Barcode { get; set; }
        public string ClassCode { get; set; }
        public string CompetitorName { get; set; }
        public string LicenceNumber { get; set; }
        public TyreType TyreType { get; set; }
        public bool Restricted { get; set; }
        public int? RestrictionGroupId { get; set; }
        public bool Unregistered { get; set; }
        public DateTime? UnregisteredTimestamp { get; set; }
    }
}
