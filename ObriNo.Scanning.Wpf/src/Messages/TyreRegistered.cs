/*
 * An immutable message: the constructor copies its seven arguments into get-only properties,
 * giving subscribers the device, the competitor by id and name, the class by id and code, and the
 * tyre history entry with its barcode.
 */
using System;

namespace ObriNo.Scanning.Wpf.Messages
{
    /// <summary>
    /// A tyre was registered (or re-registered) to a competitor.
    /// </summary>
    public class TyreRegistered
    {
        /// <summary>
        /// The class comes after the barcode here, unlike TyreDeleted's constructor, so positional
        /// arguments must follow this order.
        /// </summary>
        public TyreRegistered(string deviceId, int competitorId, Guid tyreHistoryId, string barcode, int classId, string classCode, string competitorName)
        {
            DeviceId = deviceId;
            CompetitorId = competitorId;
            TyreHistoryId = tyreHistoryId;
            Barcode = barcode;
            ClassId = classId;
            ClassCode = classCode;
            CompetitorName = competitorName;
        }

        public string DeviceId { get; }
        public int CompetitorId { get; }
        public Guid TyreHistoryId { get; }
        public string Barcode { get; }
        public int ClassId { get; }
        public string ClassCode { get; }
        public string CompetitorName { get; }
    }
}
