#region

using System;
using System.Collections.Generic;
using System.Linq;
using ObriNo.Scanning.Wpf.Models;

#endregion

namespace ObriNo.Scanning.Wpf.Service.Contracts
{
    public class TyreInfo
    {
        public int CompetitorId { get; set; }

        public string ClassCode { get; set; }

        public string ClassName { get; set; }

        public ItemType ItemType { get; set; }

        public string Barcode { get; set; }

        public TyreType TyreType { get; set; }

        /// <summary>
        /// The report iterates this list directly, so it must not be null for any tyre passed to
        /// CompetitorDetailReport.
        /// </summary>
        public IReadOnlyCollection<CompetitorTyreHistoryInfo> History { get; set; }

        /// <summary>
        /// The account rows of History that are still registered.
        /// </summary>
        public IEnumerable<CompetitorTyreHistoryInfo> RegisteredTyreHistory => History.Where(h => h.IsAccountTyre && !h.Unregistered);

        /// <summary>
        /// The event of the history row that gave ItemType and TyreType: this event's row when
        /// there is one, otherwise the latest.
        /// </summary>
        public int TmsEventId { get; set; }

        public bool IsAccountTyre { get; set; }

        public bool IsRestricted { get; set; }

        public int NumberOfEvents { get; set; }

        public bool RegisteredForThisEvent { get; set; }

        /// <summary>
        /// The current event is not counted: 3 events while registered now gives 2 previous ones,
        /// and 3 while not registered gives 3.
        /// </summary>
        public int NumberOfPreviousEvents { get { return RegisteredForThisEvent ? NumberOfEvents - 1 : NumberOfEvents; } }

        public DateTime FirstRegistered { get; set; }
        public DateTime FirstEventDate { get; set; }

        public bool IsUnregistered { get; set; }
        public DateTime UnregisterdDate { get; set; }
    }
}
