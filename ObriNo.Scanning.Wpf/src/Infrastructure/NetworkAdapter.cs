using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;

namespace ObriNo.Scanning.Wpf.Infrastructure
{
    /// <summary>
    /// A network adapter that is up, with its unicast addresses.
    /// </summary>
    public class NetworkAdapter
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public NetworkInterfaceType Type { get; set; }

        public List<IPAddress> Addresses { get; set; }
    }
}
