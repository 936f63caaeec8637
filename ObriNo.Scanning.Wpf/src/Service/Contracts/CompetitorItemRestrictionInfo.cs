/*
 * Describes a competitor's restricted-item usage per event and turns each item into a short text
 * code. CompetitorEventItems holds RestrictedItemInfo entries, and UsageData joins their Key codes
 * with spaces. The codes go on one line, or on a front line and a rear line when RequireTyreType
 * is set. RestrictionGroupInfo separately holds a group id with its first and last event dates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObriNo.Scanning.Wpf.Service.Contracts
{
    public class CompetitorItemRestrictionInfo
    {
        public int CompetitorId { get; set; }
        public int? OmsCustomerId { get; set; }
        public string CompetitorName { get; set; }
        public bool IsMember { get; set; }
        public string LicenceNumber { get; set; }
        public string ClassCode { get; set; }
        public IReadOnlyCollection<CompetitorEventItems> Events { get; set; }
    }

    public class CompetitorEventItems
    {
        public int TmsEventId { get; set; }
        public string EventName { get; set; }
        public System.DateTime EventDate { get; set; }
        public bool RequireTyreType { get; set; }
        public IReadOnlyCollection<RestrictedItemInfo> Tyres { get; set; }

        public string UsageData
        {
            get
            {
                // Without a required tyre type, all items go on one line in collection order, e.g.
                // "N U X".
                if (!RequireTyreType)
                {
                    return FormatTyreData(Tyres);
                }
                // HasFlag is used, so a tyre whose type sets both the Front and Rear flags is
                // listed on both lines.
                return FormatTyreData(Tyres.Where(t => t.TyreType.HasFlag(Models.TyreType.Front))) 
                    + Environment.NewLine 
                    + FormatTyreData(Tyres.Where(t => t.TyreType.HasFlag(Models.TyreType.Rear)));
            }
        }

        private static string FormatTyreData(IEnumerable<RestrictedItemInfo> tyres)
        {
            return string.Join(" ", tyres.Select(t => t.Key));
        }
    }

    public class RestrictedItemInfo
    {
        public Models.ItemType ItemType { get; set; }
        public string Barcode { get; set; }
        public Models.TyreType TyreType { get; set; }
        public bool IsFirstEvent { get; set; }
        public bool ExceedsRestrictionLimit { get; set; }
        public bool Unregistered { get; set; }

        public string Key
        {
            get
            {
                // X beats N and N beats U; e.g. an item over the limit at its first event shows X,
                // and shows (X) if also unregistered.
                var usageKey = ExceedsRestrictionLimit ? "X" : IsFirstEvent ? "N" : "U";
                if (Unregistered)
                {
                    return "(" + usageKey + ")";
                }
                return usageKey;
            }
        }
    }

    public class RestrictionGroupInfo
    {
        public int RestrictionGroupId { get; set; }
        public System.DateTime FirstEventDate { get; set; }
        public System.DateTime LastEventDate { get; set; }
    }
}
