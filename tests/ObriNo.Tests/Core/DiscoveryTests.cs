/*
 * Runs an AutoDiscoveryServer on a free loopback UDP port and checks it both through
 * ServiceDiscoveryClient and with raw datagrams. FreeUdpPort learns a free port number, Ask sends
 * one datagram and returns the reply decoded as ASCII, and each test waits half a second after
 * Start before sending anything.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ObriNo.Core.Infrastructure.Logging;
using ObriNo.Core.Infrastructure.ServiceDiscovery;
using Xunit;

namespace ObriNo.Tests.Core
{
    public class DiscoveryTests
    {
        private static int FreeUdpPort()
        {
            // Binding to port 0 lets the system choose a port. The number is read and the socket
            // closed so the server can bind that port itself.
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
        }

        [Fact]
        public async Task TheClientFindsTheServerOnLoopback()
        {
            var port = FreeUdpPort();
            using (var server = new AutoDiscoveryServer(NullLogger.Instance, port))
            {
                server.Start();
                // The half-second delay gives the server time to start receiving before the first
                // datagram arrives.
                await Task.Delay(500);

                var found = await new ServiceDiscoveryClient(NullLogger.Instance)
                    .FindServers(IPAddress.Loopback, IPAddress.Parse("255.0.0.0"), port, TimeSpan.FromSeconds(3), 1);

                Assert.NotEmpty(found);
                // Every server found must report the server assembly's version string.
                Assert.All(found, s => Assert.Equal(typeof(AutoDiscoveryServer).Assembly.GetName().Version.ToString(), s.Version));
            }
        }

        private static async Task<string> Ask(byte[] request)
        {
            var port = FreeUdpPort();
            using (var server = new AutoDiscoveryServer(NullLogger.Instance, port))
            using (var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                server.Start();
                await Task.Delay(500);

                await client.SendAsync(request, request.Length, new IPEndPoint(IPAddress.Loopback, port));
                var receive = client.ReceiveAsync();
                // The reply must arrive within 3000 ms, otherwise Assert.Same fails on the delay
                // task.
                Assert.Same(receive, await Task.WhenAny(receive, Task.Delay(3000)));
                return Encoding.ASCII.GetString(receive.Result.Buffer);
            }
        }

        [Fact]
        public async Task TheServerAnswersAnUnknownRequestWithNak()
        {
            Assert.Equal("NAK", await Ask(new byte[] { 1, 2, 3 }));
        }

        // This machine's host name resolves to no 127.0.x address here, so no local address
        // shares a prefix with the sender's.
        [Fact]
        public async Task TheServerAnswersAV1RequestFromAnotherSubnetWithAnAddress()
        {
            // The reply must start with ACK:, then a dotted address, then a colon.
            Assert.Matches("^ACK:[0-9.]+:", await Ask(new byte[] { 0xa2, 0x99, 0x15 }));
        }
    }
}
