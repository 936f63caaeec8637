/*
 * Immutable value describing a server found on the network: its IP address, host name, a local
 * flag and the version it reported.
 */
using System.Net;

namespace ObriNo.Core.Infrastructure.ServiceDiscovery
{
    public struct DiscoveredServer
    {
        public DiscoveredServer(IPAddress ipAddress, string hostname, bool isLocal, string version)
        {
            IpAddress = ipAddress;
            HostName = hostname;
            IsLocal = isLocal;
            Version = version;
        }

        public IPAddress IpAddress { get; }
        public string HostName { get; }
        public bool IsLocal { get; }
        public string Version { get; }
    }
}
