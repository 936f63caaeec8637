/*
 * Reports which adapters that are up and carry IPv4 sit on a Public network. Initialize subscribes
 * to address changes and pushes the current list at once; each later change pushes a fresh list,
 * empty ones included, through PublicNetworksFound until Dispose unsubscribes and completes the
 * stream. FindAdapters lists the interfaces, ReadCategories maps each to its WMI category, and
 * IsPublic splits them. FindPrivateNetworks therefore returns the complement: adapters whose
 * category is not Public or is unknown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ObriNo.Core.Infrastructure.Logging;

namespace ObriNo.Scanning.Wpf.Infrastructure
{
    /// <summary>
    /// Watches the machine's network adapters. Windows tells each connected network's category (Public, Private or
    /// Domain) through WMI's MSFT_NetConnectionProfile; adapters on a Public network are reported when Initialize
    /// runs and whenever an address changes. Where the category cannot be read, no adapter counts as Public.
    /// </summary>
    public class NetworkMonitor : INetworkMonitor
    {
        /// <summary>
        /// NetworkCategory reads 0 for Public; any other value counts as not Public here.
        /// </summary>
        private const uint PublicCategory = 0;

        private readonly ILogger _logger;
        private readonly Subject<List<NetworkAdapter>> _publicNetworksFound = new Subject<List<NetworkAdapter>>();

        public NetworkMonitor(ILogger logger)
        {
            _logger = logger;
        }

        public IObservable<List<NetworkAdapter>> PublicNetworksFound => _publicNetworksFound.AsObservable();

        public void Initialize()
        {
            // Removing the handler before adding it keeps a single handler even when Initialize is
            // called again, so each change is reported once.
            NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
            NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
            // Only observers that have already subscribed get this first list, since a Subject
            // keeps no past values.
            ReportPublicNetworks();
        }

        public void LaunchControlPanelNetworkSettings()
        {
            Process.Start("control.exe", "/name Microsoft.NetworkAndSharingCenter");
        }

        public void LaunchWindows10NetworkSettings(NetworkAdapter network)
        {
            // Only Wi-Fi adapters open the wifi page; every other adapter type opens the ethernet
            // page.
            var page = network.Type == NetworkInterfaceType.Wireless80211 ? "network-wifi" : "network-ethernet";
            Process.Start(new ProcessStartInfo("ms-settings:" + page) { UseShellExecute = true });
        }

        public List<NetworkAdapter> FindPrivateNetworks()
        {
            return FindAdapters(false);
        }

        public void Dispose()
        {
            NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
            _publicNetworksFound.OnCompleted();
        }

        private void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            // Observers receive the list on whatever thread raised the event.
            ReportPublicNetworks();
        }

        private void ReportPublicNetworks()
        {
            _publicNetworksFound.OnNext(FindAdapters(true));
        }

        private static bool IsPublic(NetworkAdapter adapter, Dictionary<string, uint> categories)
        {
            // An adapter with no category read is never Public, so it lands among the private
            // ones.
            return categories.TryGetValue(adapter.Id, out var category) && category == PublicCategory;
        }

        /// <summary>
        /// The adapters that are up and have an IPv4 address, loopback left out, on a Public network or not.
        /// </summary>
        private List<NetworkAdapter> FindAdapters(bool onPublic)
        {
            var interfaces = NetworkInterface.GetAllNetworkInterfaces();
            var categories = ReadCategories(interfaces);
            // The address filter runs after the addresses are read, so an up adapter with only
            // IPv6 addresses is left out of both lists.
            return interfaces
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => new NetworkAdapter
                {
                    Id = n.Id,
                    Name = n.Name,
                    Type = n.NetworkInterfaceType,
                    Addresses = n.GetIPProperties().UnicastAddresses.Select(u => u.Address).ToList()
                })
                .Where(a => a.Addresses.Any(ip => ip.AddressFamily == AddressFamily.InterNetwork))
                .Where(a => IsPublic(a, categories) == onPublic)
                .ToList();
        }

        /// <summary>
        /// The network category of each connected adapter, by the adapter's id (its interface GUID).
        /// </summary>
        private Dictionary<string, uint> ReadCategories(NetworkInterface[] interfaces)
        {
            var categories = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
            try
            {
                // Maps each IPv4 interface's index, the number WMI reports as InterfaceIndex, back
                // to the adapter id that keys the result.
                var guids = interfaces
                    .Where(n => n.Supports(NetworkInterfaceComponent.IPv4))
                    .ToDictionary(n => n.GetIPProperties().GetIPv4Properties().Index, n => n.Id);
                using (var searcher = new ManagementObjectSearcher(@"root\StandardCimv2", "SELECT InterfaceIndex, NetworkCategory FROM MSFT_NetConnectionProfile"))
                {
                    foreach (ManagementBaseObject profile in searcher.Get())
                    {
                        // Profiles whose index matches no IPv4 interface are skipped.
                        if (guids.TryGetValue(Convert.ToInt32(profile["InterfaceIndex"]), out var id))
                        {
                            categories[id] = Convert.ToUInt32(profile["NetworkCategory"]);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On any failure, including a WMI query that cannot run, the method returns the
                // categories read so far, possibly none, so the affected adapters fall back to not
                // Public.
                _logger.Warn("Unable to read the network categories: " + e.Message);
            }

            return categories;
        }
    }
}
