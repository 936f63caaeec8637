/*
 * Carries one competitor tyre history entry joined with its event's date, name and venue. It also
 * exposes a status text that marks entries which are not account tyres.
 */
using ObriNo.Scanning.Wpf.Models;
using System;

namespace ObriNo.Scanning.Wpf.Service.Contracts
{
    public class CompetitorTyreHistoryInfo
    {
        public Guid TyreHistoryId { get; set; }
        public DateTime CreatedTimestamp { get; set; }
        public string Barcode { get; set; }
        public int CompetitorId { get; set; }
        public string ClassCode { get; set; }
        public TyreType TyreType { get; set; }
        public ItemType ItemType { get; set; }
        public bool Restricted { get; set; }
        public int? RestrictionGroupId { get; set; }

        public int TmsEventId { get; set; }
        public bool Unregistered { get; set; }
        public DateTime? UnregisteredTimestamp { get; set; }

        public DateTime EventDate { get; set; }
        public string EventName { get; set; }
        public string EventVenue { get; set; }

        public bool IsAccountTyre { get; set; }

        public string Status
        {
            get
            {
                // Only non-account tyres get status text; account tyres return an empty string.
                if (!IsAccountTyre)
                {
                    return "Usage at other clubs";
                }
                return "";
            }
        }
    }
}
