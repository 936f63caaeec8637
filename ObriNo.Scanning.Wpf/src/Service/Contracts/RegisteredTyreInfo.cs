/*
 * Carries one tyre registration: the device and time that created it, the local and OMS event with
 * its venue and name, and the barcode, class and competitor it was registered to.
 */
using System;

namespace ObriNo.Scanning.Wpf.Service.Contracts
{
    public class RegisteredTyreInfo
    {
        public Guid RegistrationId { get; set; }

        public string DeviceId { get; set; }

        public DateTime CreatedTimestamp { get; set; }

        public int LocalEventId { get; set; }
        public int OmsEventId { get; set; }
        public string Eventvenue { get; set; }
        public string EventName { get; set; }

        public string Barcode { get; set; }

        public string ClassCode { get; set; }

        public int OmsCustomerId { get; set; }

        /// <summary>
        /// Named OmsPrivenexId as it stands; it is a separate field from OmsCustomerId.
        /// </summary>
        public int OmsPrivenexId { get; set; }
        public string CompetitorName { get; set; }

        public string LicenceNumber { get; set; }
    }
}
