using System;

namespace ObriNo.Scanning.Wpf.Models
{
    /// <summary>
    /// A competitor at one event: the Competitor table's row.
    /// </summary>
    public class Competitor
    {
        public int CompetitorId { get; set; }
        public int EventId { get; set; }
        public int RaceClassId { get; set; }
        public int TmsCompetitorId { get; set; }
        /// <summary>
        /// The imported entry's hash, so an unchanged entry is not written again.
        /// </summary>
        public int TmsHash { get; set; }
        public int? OmsPrivenexId { get; set; }
        public int? OmsCustomerId { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public string LicenceNumber { get; set; }
        public string Nationality { get; set; }
        public string PassBarcode { get; set; }
        public bool IsRacing { get; set; }
        public bool IsMember { get; set; }
        public DateTime LastUpdate { get; set; }
    }
}
