/*
 * Wraps an ILicense so the app can read the licence's state, check the local licence, import
 * licence text and redeem an access code at the licence server. Checking and importing are done by
 * the licence object, and the LicenseException it throws becomes a tuple result. Redeeming posts a
 * JSON request with a Basic header built from the licence id and the machine name, then imports
 * the licence text the server sends back. The status returned after each attempt is read back from
 * the licence object.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ObriNo.Core.Infrastructure.Logging;
using Rhino.Licensing;

namespace Privenex.Licencing
{
    /// <summary>
    /// Validates the local licence through ILicense and redeems access codes with the licence server, whose
    /// URL (e.g. http://127.0.0.1:8095/) is given by the caller's settings.
    /// </summary>
    public class LicenceServiceClient : ILicenceServiceClient
    {
        private readonly ILicense _licence;
        private readonly ILogger _logger;
        private readonly HttpClient _http;

        public LicenceServiceClient(ILicense licence, string licenceServerUrl, ILogger logger)
        {
            _licence = licence;
            _logger = logger;
            // Relative paths such as licence/redeem are resolved against this base URL, so a base
            // URL without a trailing slash loses its last path segment.
            _http = new HttpClient { BaseAddress = new Uri(licenceServerUrl) };
        }

        public IObservable<Unit> LicenceStateChanged => _licence.StatusChanged;

        public bool IsLicenceValid => _licence.IsValid;

        public string LicenceName => _licence.Name;

        public string LicenceStatus => _licence.Status;

        public DateTime LicenceExpiration => _licence.Expiration;

        /// <summary>
        /// A licence the validator refused stays refused until another is imported; only a failure to read it
        /// is worth validating again.
        /// </summary>
        public Task<(bool Success, string Status, bool NeedsRevalidation)> ValidateLocalLicence()
        {
            try
            {
                _licence.Validate();
                return Task.FromResult((true, _licence.Status, false));
            }
            catch (LicenseException e)
            {
                // A refusal is an inner Rhino validation failure or a revocation. Any other inner
                // exception, such as a failure to read the file, gives NeedsRevalidation true. For
                // example, a revoked licence yields (false, status, false).
                var refused = e.InnerException is RhinoLicensingException || e.InnerException is LicenceRevokedException;
                return Task.FromResult((false, _licence.Status, !refused));
            }
        }

        /// <summary>
        /// Throws LicenseException when the licence is refused.
        /// </summary>
        public void ImportFromFile(string licenseText)
        {
            // Both check dates are set to the moment of import.
            _licence.Import(licenseText, DateTimeOffset.UtcNow, DateTimeOffset.UtcNow);
        }

        /// <summary>
        /// Sends the code with this machine's details; the server answers with a licence to import, or with the
        /// reason it refused, which is passed on.
        /// </summary>
        public async Task<(bool Success, string Message)> RedeemAccessCode(string accessCode)
        {
            var request = new RedeemRequest
            {
                AccessCode = accessCode,
                LicenceType = _licence.LicenceType.ToString(),
                Machine = _licence.GetMachineInfo()
            };
            RedeemResponse answer;
            try
            {
                using (var message = new HttpRequestMessage(HttpMethod.Post, "licence/redeem"))
                {
                    message.Headers.Authorization = CreateAuthHeader();
                    message.Content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
                    using (var response = await _http.SendAsync(message))
                    {
                        var body = await response.Content.ReadAsStringAsync();
                        // A body that is empty or not JSON makes ReadAnswer give null. It is
                        // replaced by an empty response, so the status code alone decides.
                        answer = ReadAnswer(body) ?? new RedeemResponse();
                        // A success status with no licence text still counts as a refusal.
                        if (!response.IsSuccessStatusCode || string.IsNullOrWhiteSpace(answer.Licence))
                        {
                            // The server's own message comes first. Without one, the reason is
                            // built from the HTTP status, for example "403 Forbidden".
                            var reason = answer.Message ?? $"{(int)response.StatusCode} {response.ReasonPhrase}";
                            _logger.Warn("Access code refused: " + reason);
                            return (false, reason);
                        }
                    }
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                // Only transport failures and timeouts are caught, since HttpClient reports a
                // timeout as TaskCanceledException. Any other exception reaches the caller.
                _logger.Error("Unable to contact the licence server", e);
                return (false, "Unable to contact the licence server: " + e.Message);
            }

            try
            {
                // The import runs after the response is disposed. A licence the validator refuses
                // gives (false, status) rather than an exception.
                _licence.Import(answer.Licence, DateTimeOffset.UtcNow, DateTimeOffset.UtcNow);
                return (true, _licence.Status);
            }
            catch (LicenseException)
            {
                return (false, _licence.Status);
            }
        }

        /// <summary>
        /// Names the licence and the machine the requests come from.
        /// </summary>
        public AuthenticationHeaderValue CreateAuthHeader()
        {
            // For example, "id:MACHINENAME", which is then Base64-encoded as Basic credentials.
            var credentials = $"{_licence.LicenceId}:{Environment.MachineName}";
            return new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials)));
        }

        private static RedeemResponse ReadAnswer(string body)
        {
            try
            {
                return JsonConvert.DeserializeObject<RedeemResponse>(body);
            }
            catch (JsonException)
            {
                // A body that is not valid JSON is treated as if no answer came.
                return null;
            }
        }

        private class RedeemRequest
        {
            public string AccessCode { get; set; }
            public string LicenceType { get; set; }
            public MachineInfo Machine { get; set; }
        }

        private class RedeemResponse
        {
            public string Licence { get; set; }
            public string Message { get; set; }
        }
    }
}
