// Stand-in for the timing service (not part of these sources): the console that starts
// TimingService and lets its user start sessions and push results.
using System;
using System.IO;
using System.Threading;

namespace TimingServer
{
    public static class Program
    {
        /// <summary>
        /// The client's default port (TimingServiceClient.DefaultPort).
        /// </summary>
        private const int DefaultPort = 7710;

        public static int Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : DefaultPort;
            var seed = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "timing-seed.json");
            using (var service = new TimingService(seed, port))
            {
                service.Log += Console.WriteLine;
                service.Start();
                Console.WriteLine($"timing service stand-in on 127.0.0.1:{service.Port}, seeded from {seed}");
                Console.WriteLine("commands: events | session ID (make it active) | result ID (push its result) | quit");

                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    try
                    {
                        switch (words.Length > 0 ? words[0] : "")
                        {
                            case "events":
                                foreach (var stored in service.Events)
                                {
                                    Console.WriteLine($"{stored.Kind} {stored.EventId}: \"{stored.Name}\", track {stored.TrackId}, {stored.Competitors.Count} competitors");
                                    stored.Sessions.ForEach(s => Console.WriteLine($"  session {s.SessionId}: {s.Name}, {s.Competitors.Count} competitors"));
                                }
                                break;
                            case "session":
                                service.StartSession(int.Parse(words[1]));
                                Console.WriteLine($"session {words[1]} is active");
                                break;
                            case "result":
                                service.PushResult(int.Parse(words[1]));
                                Console.WriteLine($"result of session {words[1]} sent");
                                break;
                            case "quit":
                                return 0;
                            case "":
                                break;
                            default:
                                Console.WriteLine("commands: events | session ID | result ID | quit");
                                break;
                        }
                    }
                    catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException || ex is InvalidOperationException)
                    {
                        Console.WriteLine("error: " + ex.Message);
                    }
                }

                // Without a console to read (started in the background), it serves until killed.
                Thread.Sleep(Timeout.Infinite);
                return 0;
            }
        }
    }
}
