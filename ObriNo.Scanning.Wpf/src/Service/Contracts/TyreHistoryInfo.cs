/*
 * Describes one tyre history entry: the event date and venue, the item and tyre type, the barcode,
 * the competitor and class, and the time it was last updated.
 */
using System;
using ObriNo.Scanning.Wpf.Models;

namespace ObriNo.Scanning.Wpf.Service.Contracts
{
    public class TyreHistoryInfo
    {
        public Guid TyreHistoryId { get; set; }

        public System.DateTime EventDate { get; set; }
        public string EventVenue { get; set; }

        public ItemType ItemType { get; set; }

        public string Barcode { get; set; }

        public TyreType TyreType { get; set; }

        public string CompetitorName { get; set; }

        public string ClassCode { get; set; }

        public DateTime LastUpdate { get; set; }
    }
}
