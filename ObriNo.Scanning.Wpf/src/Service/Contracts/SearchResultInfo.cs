/*
 * Holds one tyre search hit that combines the tyre history record, the competitor's identity and
 * licence, and the event where the tyre was used. It also carries restriction and unregistration
 * state.
 */
using ObriNo.Scanning.Wpf.Models;
using System;

namespace ObriNo.Scanning.Wpf.Service.Contracts
{
    public class SearchResultInfo
    {
        public Guid TyreHistoryId { get; set; }
        public string DeviceId { get; set; }
        public DateTime CreatedTimestamp { get; set; }
        public ItemType ItemType { get; set; }
        public string Barcode { get; set; }
        public string ClassCode { get; set; }
        public string LicenceNumber { get; set; }
        public TyreType TyreType { get; set; }
        public int CompetitorId { get; set; }
        public int OmsCustomerId { get; set; }
        public string CompetitorName { get; set; }
        /// <summary>
        /// Recomputed on every read using current-culture lowercasing; CompetitorName must be set,
        /// because reading this with a null name throws.
        /// </summary>
        public string LowerCompetitorName => CompetitorName.ToLower();

        public DateTime LastUpdate { get; set; }
        public bool Restricted { get; set; }
        public int? RestrictionGroupId { get; set; }
        public bool Unregistered { get; set; }
        public DateTime? UnregisteredTimestamp { get; set; }

        public bool AccountEntry { get; set; }
        public DateTime EventDate { get; set; }
        public string EventName { get; set; }
        public string EventVenue { get; set; }
    }
}
