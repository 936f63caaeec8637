// Stand-in for the maker's online services: starts the licence and update server on 127.0.0.1.
using System;
using System.IO;
using System.Threading;

namespace PrivenexServer
{
    public static class Program
    {
        public const int DefaultPort = 8095;

        public static int Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : DefaultPort;
            var releases = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "releases.json");
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            using (var server = new Server(port, releases))
            {
                server.Start();
                Console.WriteLine($"Licence and update server stand-in on http://127.0.0.1:{port}/ (Ctrl+C stops it)");
                Console.WriteLine("  POST /licence/redeem   refuses every access code");
                Console.WriteLine("  GET  /updates/releases lists " + releases);
                stop.WaitOne();
            }

            return 0;
        }
    }
}
