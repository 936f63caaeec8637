/*
 * Carries a tyre's type together with the same device, competitor, class and tyre history fields
 * as TyreRegistered, all fixed by the constructor; the Models namespace supplies TyreType.
 */
using System;
using ObriNo.Scanning.Wpf.Models;

namespace ObriNo.Scanning.Wpf.Messages
{
    /// <summary>
    /// A tyre's type was changed.
    /// </summary>
    public class TyreUpdated
    {
        /// <summary>
        /// Arguments follow TyreRegistered's order with the tyre type last, so callers passing them
        /// by position can reuse that order.
        /// </summary>
        public TyreUpdated(string deviceId, int competitorId, Guid tyreHistoryId, string barcode, int classId, string classCode, string competitorName, TyreType tyreType)
        {
            DeviceId = deviceId;
            CompetitorId = competitorId;
            TyreHistoryId = tyreHistoryId;
            Barcode = barcode;
            ClassId = classId;
            ClassCode = classCode;
            CompetitorName = competitorName;
            TyreType = tyreType;
        }

        public string DeviceId { get; }
        public int CompetitorId { get; }
        public Guid TyreHistoryId { get; }
        public string Barcode { get; }
        public int ClassId { get; }
        public string ClassCode { get; }
        public string CompetitorName { get; }
        public TyreType TyreType { get; }
    }
}
