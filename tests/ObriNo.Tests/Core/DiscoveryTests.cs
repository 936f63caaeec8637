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
                await Task.Delay(500);

                var found = await new ServiceDiscoveryClient(NullLogger.Instance)
                    .FindServers(IPAddress.Loopback, IPAddress.Parse("255.0.0.0"), port, TimeSpan.FromSeconds(3), 1);

                Assert.NotEmpty(found);
                Assert.All(found, s => Assert.Equal(typeof(AutoDiscoveryServer).Assembly.GetName().Version.ToString(), s.Version));
            }
        }

        [Fact]
        public async Task TheServerAnswersAnUnknownRequestWithNak()
        {
            var port = FreeUdpPort();
            using (var server = new AutoDiscoveryServer(NullLogger.Instance, port))
            using (var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                server.Start();
                await Task.Delay(500);

                await client.SendAsync(new byte[] { 1, 2, 3 }, 3, new IPEndPoint(IPAddress.Loopback, port));
                var receive = client.ReceiveAsync();
                Assert.Same(receive, await Task.WhenAny(receive, Task.Delay(3000)));
                Assert.Equal("NAK", Encoding.ASCII.GetString(receive.Result.Buffer));
            }
        }
    }
}
