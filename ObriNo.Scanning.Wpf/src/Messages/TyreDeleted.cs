/*
 * An immutable message: the constructor sets every get-only property once, naming the device, the
 * competitor, the class by id and code, the tyre history entry and its barcode.
 */
using System;

namespace ObriNo.Scanning.Wpf.Messages
{
    public class TyreDeleted
    {
        public TyreDeleted(string deviceId, int competitorId, int classId, string classCode, Guid tyreHistoryId, string barcode)
        {
            DeviceId = deviceId;
            CompetitorId = competitorId;
            ClassId = classId;
            ClassCode = classCode;
            TyreHistoryId = tyreHistoryId;
            Barcode = barcode;
        }

        public string DeviceId { get; }
        public int CompetitorId { get; }
        public int ClassId { get; }
        public string ClassCode { get; }
        public Guid TyreHistoryId { get; }
        public string Barcode { get; }
    }
}
