/*
 * The first argument picks the core, licence or import command, and the remaining arguments go to
 * that command, each falling back to a sample value when missing. Core parses a time and a session
 * duration, runs a discovery server on a random port and finds it over loopback, then parses a
 * template file. Licence checks a licence in an empty temporary folder and redeems an access code.
 * Import connects to a timing service and creates a general event and a Grand Prix. The exit code
 * is 2 for a usage error and 1 when an import step fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using ObriNo.Core.Enums;
using ObriNo.Core.Infrastructure.Logging;
using ObriNo.Core.Infrastructure.ServiceDiscovery;
using ObriNo.Core.Model;
using ObriNoService.Client;
using ObriNoService.Client.Services.Import;
using ObriNoService.Contracts;
using Privenex.Licencing;

namespace ObriNo.Examples
{
    /// <summary>
    /// One short command per library: each calls the library's own classes on the input it is given.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            switch (args.FirstOrDefault())
            {
                case "core":
                    // Skip(1) drops the command name, so each command sees its own arguments from
                    // index 0.
                    return Core(args.Skip(1).ToArray());
                case "licence":
                    return Licence(args.Skip(1).ToArray());
                case "import":
                    return Import(args.Skip(1).ToArray());
                default:
                    Console.WriteLine("usage: ObriNo.Examples core TIME DURATION [TEMPLATE.json]");
                    Console.WriteLine("       ObriNo.Examples licence [LICENCE-SERVER-URL] [ACCESS-CODE]");
                    Console.WriteLine("       ObriNo.Examples import [HOST[:PORT]] [BOOKING_ID]");
                    return 2;
            }
        }

        private static int Core(string[] args)
        {
            // A missing argument falls back to a sample input, so the command runs with no
            // arguments at all.
            var time = TimeStamp.ParseTime(args.ElementAtOrDefault(0) ?? "1:02:03.4");
            Console.WriteLine($"time: {time} ({time.LongValue} ms, short {time.ToShortTimeString()})");

            if (SessionDuration.TryParse(args.ElementAtOrDefault(1) ?? "60m30", out var duration))
            {
                Console.WriteLine($"duration: {duration.Units} {duration.Time} {duration.Laps} laps (edit value {duration.EditValue})");
            }
            else
            {
                Console.WriteLine("duration: not valid");
            }

            // The upper bound of Next is exclusive, so the port is 30000 to 39999. The server and
            // the search must use the same port.
            var port = new Random().Next(30000, 40000);
            using (var server = new AutoDiscoveryServer(NullLogger.Instance, port))
            {
                server.Start();
                // Result blocks until the search ends. The server is started inside the using
                // block, so it is still running to answer, and it is disposed only after the
                // results are printed.
                var servers = new ServiceDiscoveryClient(NullLogger.Instance)
                    .FindServers(IPAddress.Loopback, IPAddress.Parse("255.0.0.0"), port, TimeSpan.FromSeconds(2), 1).Result;
                foreach (var found in servers)
                {
                    Console.WriteLine($"discovered: {found.IpAddress} local={found.IsLocal} version {found.Version}");
                }
            }

            // The default path is relative to the working directory. Nothing here catches a
            // failure to read the file, so a missing file ends the program with an exception.
            var templateFile = args.ElementAtOrDefault(2) ?? Path.Combine("examples", "template.json");
            var raw = TemplateParser.DeserializeTemplateParameters(File.ReadAllText(templateFile));
            // The template name comes from the file name without its extension, so
            // examples/template.json gives "template".
            var parsed = TemplateParser.ParseTemplate(1, Path.GetFileNameWithoutExtension(templateFile), raw, KartAssignmentType.Manual);
            var template = parsed.TemplateArgs;
            Console.WriteLine($"template: {template.EventName}, classes [{string.Join(",", template.RaceClassIds ?? new int[0])}], championships [{string.Join(",", template.ChampionshipIds)}], track {template.TrackId}, karts {template.KartAssignmentType}, starts {template.StartTime:HH:mm}");
            // Null lists are printed as empty, because each is replaced with an empty array.
            foreach (var session in template.Sessions ?? new ObriNoService.Contracts.Dto.Template.SessionTemplateInfo[0])
            {
                Console.WriteLine($"  session {session.Name}: type {session.SessionTypeId}, {session.Duration}, points [{string.Join(",", session.PointsSchemeIds ?? new int[0])}], grid type {session.Grid?.GridTypeId}");
            }
            foreach (var merge in template.Merges ?? new ObriNoService.Contracts.Dto.Template.MergeTemplateInfo[0])
            {
                Console.WriteLine($"  merge {merge.Name}: groups [{string.Join(",", merge.GroupNames ?? new string[0])}], tiebreak {merge.MergeTiebreak?.TiebreakId}, champ points [{string.Join(",", merge.ChampPointsSchemeIds ?? new int[0])}]");
            }
            foreach (var grid in template.GenerateGridsForGroups ?? new ObriNoService.Contracts.Dto.Template.GridGenerationOptions[0])
            {
                Console.WriteLine($"  grids for {grid.GroupName}: {grid.HeatsPerDriver} heats a driver, {grid.MaxOnGrid} on a grid");
            }
            return 0;
        }

        private static int Licence(string[] args)
        {
            var url = args.ElementAtOrDefault(0) ?? "http://127.0.0.1:8095/";
            var code = args.ElementAtOrDefault(1) ?? "ABCD-1234";
            // A fresh GUID names the folder, so neither licence file exists there and every run
            // starts with no stored licence.
            var folder = Path.Combine(Path.GetTempPath(), "licence-example-" + Guid.NewGuid().ToString("N"));
            var licence = new RhinoLicense(NullLogger.Instance, Path.Combine(folder, "legacy.lic"), Path.Combine(folder, "licence.json"), LicenceType.Timing);
            // Prints every status change the licence reports for the rest of the run, including
            // any caused by the import during redemption.
            licence.StatusChanged.Subscribe(_ => Console.WriteLine($"status changed: {licence.Status}"));
            try
            {
                licence.Validate();
                Console.WriteLine("validate: valid");
            }
            catch (LicenseException e)
            {
                Console.WriteLine($"validate: refused, status \"{licence.Status}\" ({e.Message}: {e.InnerException?.Message})");
            }

            var client = new LicenceServiceClient(licence, url, NullLogger.Instance);
            // RedeemAccessCode catches transport failures itself, so an unreachable server prints
            // as refused, with the reason, instead of throwing.
            var (success, message) = client.RedeemAccessCode(code).Result;
            Console.WriteLine($"redeem {code} at {url}: {(success ? "accepted" : "refused")}: {message}");
            // Returns 0 whether the licence was valid or the code was accepted.
            return 0;
        }

        private static int Import(string[] args)
        {
            var host = args.ElementAtOrDefault(0) ?? "127.0.0.1";
            var bookingId = args.ElementAtOrDefault(1) ?? "";
            using (var client = new TimingServiceClient(NullLogger.Instance, "Examples"))
            {
                // GetAwaiter().GetResult() blocks and rethrows the original exception rather than
                // an AggregateException.
                if (!client.ConnectTo(host, 5000).GetAwaiter().GetResult())
                {
                    Console.WriteLine($"no timing service at {host}");
                    return 1;
                }

                // Template 1 of the stand-in's seed is a general event, template 2 a Grand Prix.
                var general = new GeneralEventImportService(client);
                var settings = general.Initialize(bookingId, null, DateTime.Today, 1).GetAwaiter().GetResult();
                var (created, eventId, error) = general.CreateEvent(settings.Template, settings.Booking, settings.EventName, settings.TrackId,
                    settings.ImportDrivers, null, settings.NumberOfCompetitors, settings.ClassSettings, settings.CompetitorGroups).GetAwaiter().GetResult();
                Console.WriteLine(created ? $"event \"{settings.EventName}\" created: id {eventId}" : $"event not created: {error}");

                var grandPrix = new GrandPrixEventImportService(client);
                var gpSettings = grandPrix.Initialize(bookingId, null, DateTime.Today, 2).GetAwaiter().GetResult();
                // A driver count of zero or less becomes 12, so the Grand Prix always has drivers
                // to create.
                gpSettings.NumberOfDrivers = gpSettings.NumberOfDrivers > 0 ? gpSettings.NumberOfDrivers : 12;
                var (gpCreated, gpEventId, gpError) = grandPrix.CreateEvent(gpSettings).GetAwaiter().GetResult();
                // When CreateEvent gives no error text, the Error held in the settings is shown
                // instead.
                Console.WriteLine(gpCreated ? $"Grand Prix \"{gpSettings.EventName}\" created: id {gpEventId}" : $"Grand Prix not created: {gpError ?? gpSettings.Error}");
                // The exit code is 0 only when both events were created.
                return created && gpCreated ? 0 : 1;
            }
        }
    }
}
