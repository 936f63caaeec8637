using System.Net;
using System.Net.Sockets;

namespace ObriNo.Tests
{
    /// <summary>
    /// A TCP port on 127.0.0.1 that nothing listens on, for servers that cannot bind port 0 themselves.
    /// </summary>
    internal static class FreePort
    {
        public static int Next()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
