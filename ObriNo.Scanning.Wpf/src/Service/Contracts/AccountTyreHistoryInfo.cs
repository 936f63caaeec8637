#region

using System;
using ObriNo.Scanning.Wpf.Models;

#endregion

namespace ObriNo.Scanning.Wpf.Service.Contracts
{
    /// <summary>
    /// One history entry for a tyre, carrying competitor, event and restriction fields together so
    /// it can be read without joins.
    /// </summary>
    public class AccountTyreHistoryInfo
    {
        public Guid TyreHistoryId { get; set; }

        public string DeviceId { get; set; }

        public DateTime CreatedTimestamp { get; set; }

        /// <summary>
        ///     Event Id of the event in the TMS SQL system - this is used to lookup tyre detail in TMS.
        /// </summary>
        public int TmsEventId { get; set; }

        public DateTime EventDate { get; set; }

        public ItemType ItemType { get; set; }

        public string Barcode { get; set; }

        public string ClassCode { get; set; }

        public string LicenceNumber { get; set; }

        public TyreType TyreType { get; set; }

        /// <summary>
        ///     LOCAL Id for the Competitor
        /// </summary>
        public int CompetitorId { get; set; }

        /// <summary>
        /// Nullable, unlike in RegisteredTyreInfo, so code reading it must handle a missing
        /// customer id.
        /// </summary>
        public int? OmsCustomerId { get; set; }

        public string CompetitorName { get; set; }

        public DateTime LastUpdate { get; set; }

        public bool Restricted { get; set; }

        public int? RestrictionGroupId { get; set; }

        /// <summary>
        /// When this is true, UnregisteredTimestamp is the field that holds the time; it is
        /// nullable and may be empty otherwise.
        /// </summary>
        public bool Unregistered { get; set; }

        public DateTime? UnregisteredTimestamp { get; set; }

        //********************** additional columns dragged in ... 
        public bool IsMember { get; set; }
        public string EventName { get; set; }
        public string EventVenue { get; set; }
    }
}
