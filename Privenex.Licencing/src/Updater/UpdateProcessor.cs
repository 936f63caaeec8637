/*
 * Asks the update server for its release list, keeps the newest release of this product above the
 * running version in _available, and starts an external updater for a chosen release.
 * IsReleaseAvailable forces a fresh check and blocks on it, then reports _available.
 * CheckForUpdates without force reuses a release already found. Request or JSON failures are
 * logged and leave _available as it was.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ObriNo.Core.Infrastructure.Logging;

namespace Privenex.Updater
{
    /// <summary>
    /// Finds releases of one product newer than the running version on the update server (GET updates/releases
    /// under its URL, e.g. http://127.0.0.1:8095/, given by the caller's settings).
    /// </summary>
    public class UpdateProcessor : IUpdateProcessor
    {
        private readonly string _product;
        private readonly Version _currentVersion;
        private readonly ILogger _logger;
        private readonly HttpClient _http;
        /// <summary>
        /// Null until a newer release is found; a later successful check that finds nothing newer
        /// sets it back to null.
        /// </summary>
        private Release _available;

        public UpdateProcessor(string product, Version currentVersion, string updateServerUrl, ILogger logger)
        {
            _product = product;
            _currentVersion = currentVersion;
            _logger = logger;
            _http = new HttpClient { BaseAddress = new Uri(updateServerUrl) };
        }

        public Tuple<bool, Release> IsReleaseAvailable()
        {
            // Forced, so the server is asked even when a release is already known; the call blocks
            // until the check ends.
            CheckForUpdates(true).GetAwaiter().GetResult();
            return Tuple.Create(_available != null, _available);
        }

        /// <summary>
        /// Runs the updater with the product, the release's version and the update server's URL.
        /// </summary>
        public void InstallUpdate(Release release, string updaterPath)
        {
            _logger.Info($"Installing {release.Product} {release.Version} with {updaterPath}");
            // Product and server address are quoted so values with spaces stay single arguments;
            // the version is passed bare.
            Process.Start(new ProcessStartInfo(updaterPath, $"\"{release.Product}\" {release.Version} \"{_http.BaseAddress}\"")
            {
                UseShellExecute = false
            });
        }

        /// <summary>
        /// A server that cannot be reached or answers with an error leaves what is known unchanged.
        /// </summary>
        public async Task CheckForUpdates(bool force)
        {
            // Without force, a known release ends the check with no request sent.
            if (!force && _available != null)
            {
                return;
            }

            try
            {
                using (var response = await _http.GetAsync("updates/releases"))
                {
                    // The body is read before the status check so an error reply can be logged
                    // with its text.
                    var body = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        _logger.Warn($"The update server answered {(int)response.StatusCode}: {body}");
                        return;
                    }

                    // With current 2.0 and listed versions 1.9, 2.1, 2.3 and "beta", "beta" parses
                    // to null and never compares greater, 1.9 is dropped, and 2.3 is kept.
                    _available = JsonConvert.DeserializeObject<List<Release>>(body)
                        .Where(r => r.Product == _product)
                        .Select(r => (Release: r, Version: Version.TryParse(r.Version, out var version) ? version : null))
                        .Where(r => r.Version > _currentVersion)
                        .OrderByDescending(r => r.Version)
                        .Select(r => r.Release)
                        .FirstOrDefault();
                    if (_available != null)
                    {
                        _logger.Info($"Release {_available.Version} of {_product} is available");
                    }
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is JsonException)
            {
                _logger.Error("Unable to ask the update server for releases", e);
            }
        }
    }
}
