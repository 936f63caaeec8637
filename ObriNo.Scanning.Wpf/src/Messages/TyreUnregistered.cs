/*
 * Carries the same fields as TyreRegistered plus the time of unregistering, each set once by the
 * constructor into a get-only property.
 */
using System;

namespace ObriNo.Scanning.Wpf.Messages
{
    public class TyreUnregistered
    {
        /// <summary>
        /// Arguments follow TyreRegistered's order with the timestamp last; it is a plain DateTime,
        /// not nullable as in AccountTyreHistory, so every message carries a time.
        /// </summary>
        public TyreUnregistered(string deviceId, int competitorId, Guid tyreHistoryId, string barcode, int classId, string classCode, string competitorName, DateTime unregisteredTimestamp)
        {
            DeviceId = deviceId;
            CompetitorId = competitorId;
            TyreHistoryId = tyreHistoryId;
            Barcode = barcode;
            ClassId = classId;
            ClassCode = classCode;
            CompetitorName = competitorName;
            UnregisteredTimestamp = unregisteredTimestamp;
        }

        public string DeviceId { get; }
        public int CompetitorId { get; }
        public Guid TyreHistoryId { get; }
        public string Barcode { get; }
        public int ClassId { get; }
        public string ClassCode { get; }
        public string CompetitorName { get; }
        public DateTime UnregisteredTimestamp { get; }
    }
}
