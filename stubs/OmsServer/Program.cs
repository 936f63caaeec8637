// Stand-in for the online management system (OMS) that the scanning app imports events from and
// uploads tyre registrations to. Start: OmsServer.exe PORT [SEED.json]; it serves on 127.0.0.1
// until Ctrl+C. The seed defaults to oms-seed.json beside the program.
using System;
using System.IO;
using System.Threading;

namespace OmsServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.WriteLine("usage: OmsServer PORT [SEED.json]");
                return 2;
            }

            var seed = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "oms-seed.json");
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };

            using (var server = new OmsHttpServer(OmsStore.FromFile(seed), port))
            {
                server.Start();
                Console.WriteLine($"OMS stand-in on {server.BaseUri} (token {server.Store.Token}), seeded from {seed}; Ctrl+C stops it");
                stop.WaitOne();
            }
            return 0;
        }
    }
}
