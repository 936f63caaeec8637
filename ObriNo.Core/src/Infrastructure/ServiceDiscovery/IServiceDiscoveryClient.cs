/*
 * Finds servers on a local network. Discover streams each server as it is found through an
 * observable, while FindServers gathers the results over several iterations into a list.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace ObriNo.Core.Infrastructure.ServiceDiscovery
{
    public interface IServiceDiscoveryClient
    {
        IObservable<DiscoveredServer> Discover(IPAddress address, IPAddress netMask, int port, TimeSpan timeout);

        Task<List<DiscoveredServer>> FindServers(IPAddress localAddress, IPAddress netMask, int port, TimeSpan timeout, int iterations);
    }
}
