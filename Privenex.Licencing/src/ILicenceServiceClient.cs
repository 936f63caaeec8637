/*
 * Describes a licence service client that reports current validity, name, status and expiry and
 * signals changes. It also validates the local licence, imports licence text, redeems access codes
 * and builds HTTP authorization headers.
 */
using System;
using System.Net.Http.Headers;
using System.Reactive;
using System.Threading.Tasks;

namespace Privenex.Licencing
{
    public interface ILicenceServiceClient
    {
        IObservable<Unit> LicenceStateChanged { get; }

        bool IsLicenceValid { get; }

        string LicenceName { get; }

        string LicenceStatus { get; }

        DateTime LicenceExpiration { get; }

        Task<(bool Success, string Status, bool NeedsRevalidation)> ValidateLocalLicence();

        void ImportFromFile(string licenseText);

        Task<(bool Success, string Message)> RedeemAccessCode(string accessCode);


        AuthenticationHeaderValue CreateAuthHeader();
    }
}
