/*
 * Defines the contract for a licence record. It exposes read-only details such as validity,
 * status, expiry, identity and attributes. Its operations validate, revoke, import licence text
 * with its check and renew timestamps, update those timestamps, signal status changes and report
 * machine details.
 */
using System;
using System.Collections.Generic;
using System.Reactive;

namespace Privenex.Licencing
{
    public interface ILicense
    {
        string Name { get; }
        LicenceType LicenceType { get; }
        bool IsValid { get; }
        string Status { get; }
        TimeSpan LeaseTimeout { get; }

        Guid LicenceId { get; }

        string Type { get; }

        DateTime Expiration { get; }

        DateTimeOffset LastLicenceCheck { get; }

        DateTimeOffset LastRenewDate { get; }

        Version LastLicenceCheckVersion { get; }

        IDictionary<string, string> Attributes { get; }

        void Validate();
        void Revoke();
        void Import(string license, DateTimeOffset lastLicenceCheck, DateTimeOffset lastRenewDate);
        void UpdateStats(DateTimeOffset utcNow, DateTimeOffset dateTimeOffset);
        /// <summary>
        /// Carries no payload, so subscribers re-read the properties after each signal.
        /// </summary>
        IObservable<Unit> StatusChanged { get; }
        MachineInfo GetMachineInfo();
    }

    public enum LicenceType
    {
        Timing,
        Scanning
    }
}
