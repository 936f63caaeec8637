using System;
using System.IO;
using System.Threading.Tasks;
using ObriNo.Core.Infrastructure.Logging;
using ObriNoService.Client;
using TimingServer;

namespace ObriNo.Tests.Client
{
    /// <summary>
    /// The timing-service stand-in on 127.0.0.1 and a free port, seeded from its own seed file,
    /// and a TimingServiceClient connected to it.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        private StandIn()
        {
            // The seed file is looked up in the test assembly's own directory, not in the working
            // directory.
            Service = new TimingService(Path.Combine(Path.GetDirectoryName(typeof(StandIn).Assembly.Location), "timing-seed.json"), 0);
            Service.Start();
            Client = new TimingServiceClient(NullLogger.Instance, "Tests");
        }

        public TimingService Service { get; }

        public TimingServiceClient Client { get; }

        public string Host => $"127.0.0.1:{Service.Port}";

        public static async Task<StandIn> Start(bool connect = true)
        {
            var standIn = new StandIn();
            // With connect false the caller gets an unconnected client, so it can subscribe to
            // events before connecting. If the connection fails within the 5000 timeout, the
            // fixture is disposed before the throw so the service does not keep running.
            if (connect && !await standIn.Client.ConnectTo(standIn.Host, 5000))
            {
                standIn.Dispose();
                throw new InvalidOperationException("the client did not connect to the stand-in");
            }
            return standIn;
        }

        public void Dispose()
        {
            Client.Dispose();
            Service.Dispose();
        }
    }
}
