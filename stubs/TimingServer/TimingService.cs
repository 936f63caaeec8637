// Stand-in for the timing service (not part of these sources): a plain server that speaks
// TimingServiceClient's protocol on 127.0.0.1, one JSON object a line. It answers the commands
// the client sends from a store seeded from a JSON file and from the events clients create.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObriNo.Core.Enums;
using ObriNoService.Contracts.Command;
using ObriNoService.Contracts.Command.Import;
using ObriNoService.Contracts.Dto;
using ObriNoService.Contracts.Dto.Import;
using ObriNoService.Contracts.Notification;

namespace TimingServer
{
    public class TimingService : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly Seed _seed;
        private readonly Dictionary<string, Func<JObject, Connection, CommandResponseBase>> _handlers = new Dictionary<string, Func<JObject, Connection, CommandResponseBase>>();
        private readonly List<Connection> _connections = new List<Connection>();
        private readonly Dictionary<Guid, ImportEventDetailsInfo> _imports = new Dictionary<Guid, ImportEventDetailsInfo>();
        private readonly object _sync = new object();
        private int _nextEventId = 1, _nextSessionId = 1, _nextCompetitorId = 1;
        private int _activeSessionId;

        public TimingService(string seedFile, int port)
        {
            _seed = JsonConvert.DeserializeObject<Seed>(File.ReadAllText(seedFile));
            _listener = new TcpListener(IPAddress.Loopback, port);

            On<ConnectClientArgs>(ConnectClientArgs.Command, (a, c) =>
            {
                c.Name = a.ClientName;
                Log?.Invoke($"client connected: {a.ClientName}");
                return new ConnectClientArgs.Response { Success = true };
            });
            On<ResynchronizeArgs>(ResynchronizeArgs.Command, (a, c) =>
            {
                if (_activeSessionId > 0)
                {
                    c.Send(ActiveSessionChanged.Key, new ActiveSessionChanged { Session = new SessionInfo { SessionId = _activeSessionId } });
                }
                return new ResynchronizeArgs.Response { Success = true };
            });
            On<GetSessionCompetitorsArgs>(GetSessionCompetitorsArgs.Command, (a, c) =>
                new GetSessionCompetitorsArgs.Response { Success = true, SessionCompetitors = FindSession(a.SessionId).Competitors.ToArray() });
            On<AddDriverNotificationArgs>(AddDriverNotificationArgs.Command, (a, c) =>
            {
                if (FindSession(a.SessionId).Competitors.All(x => x.RaceCompetitorId != a.RaceCompetitorId))
                {
                    throw new InvalidOperationException($"Competitor {a.RaceCompetitorId} is not in session {a.SessionId}");
                }
                DriverNotifications.Add(a);
                Log?.Invoke($"driver notification from {c.Name}: session {a.SessionId}, competitor {a.RaceCompetitorId} #{a.CompetitorNumber}: {a.NotificationType} \"{a.NotificationMessage}\"{(a.IsCancelled ? " (cancelled)" : "")}");
                return new AddDriverNotificationArgs.Response { Success = true };
            });
            On<AddNotificationFlagArgs>(AddNotificationFlagArgs.Command, (a, c) =>
            {
                FindSession(a.SessionId);
                Flags.Add(a);
                Log?.Invoke($"flag from {c.Name}: session {a.SessionId}: {a.NotificationType}");
                return new AddNotificationFlagArgs.Response { Success = true };
            });
            On<GetEventTemplatesArgs>(GetEventTemplatesArgs.Command, (a, c) => new GetEventTemplatesArgs.Response
            {
                Success = true,
                Templates = _seed.Templates.Select(t => new EventTemplateListInfo { Id = t.Id, Name = t.Name, TemplateParameters = t.Parameters.ToString(Formatting.None) }).ToArray()
            });
            On<GetTracksArgs>(GetTracksArgs.Command, (a, c) => new GetTracksArgs.Response { Success = true, Tracks = _seed.Tracks });
            On<GetRaceClassesArgs>(GetRaceClassesArgs.Command, (a, c) => new GetRaceClassesArgs.Response { Success = true, Classes = _seed.Classes });
            On<GetChampionshipsArgs>(GetChampionshipsArgs.Command, (a, c) => new GetChampionshipsArgs.Response { Success = true, Championships = _seed.Championships });
            On<GetPromotersArgs>(GetPromotersArgs.Command, (a, c) => new GetPromotersArgs.Response { Success = true, Promoters = _seed.Promoters });
            On<GetPointSchemesArgs>(GetPointSchemesArgs.Command, (a, c) => new GetPointSchemesArgs.Response { Success = true, PointSchemes = _seed.PointSchemes });
            On<GetKartsArgs>(GetKartsArgs.Command, (a, c) => new GetKartsArgs.Response { Success = true, Karts = _seed.Karts });
            On<LoadEventArgs>(LoadEventArgs.Command, (a, c) =>
            {
                var booking = _seed.Bookings.FirstOrDefault(b => b.BookingId == a.BookingId && (a.PromoterId == 0 || b.PromoterId == a.PromoterId))
                              ?? throw new InvalidOperationException($"Booking {a.BookingId} not found");
                // Each load is a new import, cached under its ImportId.
                var loaded = JObject.FromObject(booking.Event).ToObject<ImportEventDetailsInfo>();
                loaded.ImportId = Guid.NewGuid();
                loaded.EventDate = a.EventDate.Date;
                _imports[loaded.ImportId] = loaded;
                Log?.Invoke($"booking {a.BookingId} loaded as import {loaded.ImportId}");
                return new LoadEventArgs.Response { Success = true, Event = loaded };
            });
            On<LoadCachedEventArgs>(LoadCachedEventArgs.Command, (a, c) =>
            {
                if (!_imports.TryGetValue(a.ImportId, out var import))
                {
                    throw new InvalidOperationException($"Import {a.ImportId} not found");
                }
                return new LoadCachedEventArgs.Response { Success = true, Event = import };
            });
            On<CreateEventArgs>(CreateEventArgs.Command, (a, c) =>
            {
                var template = a.Template;
                var classId = template.RaceClassIds?.FirstOrDefault() ?? 0;
                if (classId == 0 && a.Booking != null)
                {
                    classId = a.Booking.ClassGroups.SelectMany(g => g.ClassGrouping).Select(g => g.RaceClassId ?? 0).FirstOrDefault();
                }
                var stored = AddEvent("event", a, a.EventName, template.TrackId, classId, template.NumberOfCompetitors, template.NumberDisplayMode);
                foreach (var session in template.Sessions ?? new ObriNoService.Contracts.Dto.Template.SessionTemplateInfo[0])
                {
                    AddSession(stored, session.Name, stored.Competitors);
                }
                return new CreateEventArgs.Response { Success = true, NewEventId = stored.EventId };
            });
            On<CreateGrandPrixArgs>(CreateGrandPrixArgs.Command, (a, c) =>
            {
                var stored = AddEvent("grand prix", a, a.EventName, a.TrackId, a.RaceClassId, a.NumberOfDrivers, a.NumberDisplayMode);
                // As many sessions as the entries need at the given size each.
                int SessionsFor(int entries, int size) => size > 0 ? (entries + size - 1) / size : 0;
                AddStage(stored, "Practice", SessionsFor(a.NumberOfDrivers, a.Practice.MaxPerPractice), a.Practice.MaxPerPractice);
                AddStage(stored, "Heat", SessionsFor(a.NumberOfDrivers * a.Heats.HeatsPerDriver, a.Heats.MaxOnGrid), a.Heats.MaxOnGrid);
                AddStage(stored, "Quarter Final", a.Finals.NumberOfQuarterFinals, a.Finals.MaxPerQuarterFinal);
                AddStage(stored, "Semi Final", a.Finals.NumberOfSemiFinals, a.Finals.MaxPerSemiFinal);
                AddStage(stored, "Final", a.Finals.NumberOfFinals, a.Finals.MaxPerFinal);
                return new CreateGrandPrixArgs.Response { Success = true, NewEventId = stored.EventId };
            });
        }

        /// <summary>
        /// What happens at the service, one line each (clients, events, notifications and flags).
        /// </summary>
        public event Action<string> Log;

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public List<StoredEvent> Events { get; } = new List<StoredEvent>();

        public List<AddDriverNotificationArgs> DriverNotifications { get; } = new List<AddDriverNotificationArgs>();

        public List<AddNotificationFlagArgs> Flags { get; } = new List<AddNotificationFlagArgs>();

        public void Start()
        {
            _listener.Start();
            Task.Run(AcceptLoop);
        }

        /// <summary>
        /// Makes the session the active one and tells every client.
        /// </summary>
        public void StartSession(int sessionId)
        {
            int old;
            lock (_sync)
            {
                FindSession(sessionId);
                old = _activeSessionId;
                _activeSessionId = sessionId;
            }
            Broadcast(ActiveSessionChanged.Key, new ActiveSessionChanged { OldSessionId = old, Session = new SessionInfo { SessionId = sessionId } });
        }

        /// <summary>
        /// Sends the session's result, its competitors in entry order, to every client.
        /// </summary>
        public void PushResult(int sessionId)
        {
            var result = FindSession(sessionId).Competitors.Select(x => new CompetitorResultInfo
            {
                RaceCompetitorId = x.RaceCompetitorId,
                CompetitorNumber = x.Number,
                CompetitorName = x.Name,
                CompetitorClass = x.ClassCode,
                IsKartCompetitor = x.IsKart,
                KartNumber = x.KartNumber
            }).ToArray();
            Broadcast(SessionResultChanged.Key, new SessionResultChanged { Result = new SessionResultInfo { Result = result } });
        }

        public StoredSession FindSession(int sessionId)
        {
            lock (_sync)
            {
                return Events.SelectMany(e => e.Sessions).FirstOrDefault(s => s.SessionId == sessionId)
                       ?? throw new InvalidOperationException($"Session {sessionId} not found");
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_sync)
            {
                _connections.ForEach(c => c.Client.Close());
            }
        }

        private void On<TArgs>(string command, Func<TArgs, Connection, CommandResponseBase> handler)
        {
            _handlers[command] = (args, connection) => handler(args.ToObject<TArgs>(), connection);
        }

        private StoredEvent AddEvent(string kind, CommandArgsBase request, string name, int trackId, int raceClassId, int competitors, NumberDisplayMode numberDisplay)
        {
            if (_seed.Tracks.All(t => t.TrackId != trackId))
            {
                throw new InvalidOperationException($"Track {trackId} not found");
            }
            var classCode = _seed.Classes.FirstOrDefault(c => c.RaceClassId == raceClassId)?.Code ?? "";
            var stored = new StoredEvent { EventId = _nextEventId++, Kind = kind, Name = name, TrackId = trackId, CreatedFrom = request };
            for (var number = 1; number <= competitors; number++)
            {
                stored.Competitors.Add(new SessionCompetitorInfo
                {
                    RaceCompetitorId = _nextCompetitorId++,
                    Number = number.ToString(),
                    Name = "Competitor " + number,
                    ClassCode = classCode,
                    IsKart = numberDisplay == NumberDisplayMode.Kart,
                    KartNumber = numberDisplay == NumberDisplayMode.Kart ? number.ToString() : null
                });
            }
            Events.Add(stored);
            Log?.Invoke($"{kind} {stored.EventId} created: \"{name}\", track {trackId}, {competitors} competitors");
            return stored;
        }

        /// <summary>
        /// Adds count sessions of at most size competitors each (all when size is 0), filled from
        /// the entry list in turn.
        /// </summary>
        private void AddStage(StoredEvent stored, string name, int count, int size)
        {
            var all = stored.Competitors;
            var take = size > 0 ? Math.Min(size, all.Count) : all.Count;
            for (var i = 0; i < count; i++)
            {
                AddSession(stored, $"{name} {i + 1}", Enumerable.Range(i * take, take).Select(k => all[k % all.Count]).ToList());
            }
        }

        private void AddSession(StoredEvent stored, string name, List<SessionCompetitorInfo> competitors)
        {
            var session = new StoredSession { SessionId = _nextSessionId++, Name = name, Competitors = competitors };
            stored.Sessions.Add(session);
            Log?.Invoke($"  session {session.SessionId}: {name}, {competitors.Count} competitors");
        }

        private void Broadcast(string key, object body)
        {
            List<Connection> connections;
            lock (_sync)
            {
                connections = _connections.ToList();
            }
            connections.ForEach(c => c.Send(key, body));
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception ex) when (ex is ObjectDisposedException || ex is SocketException || ex is InvalidOperationException)
                {
                    return;
                }
                var connection = new Connection(client);
                lock (_sync)
                {
                    _connections.Add(connection);
                }
                _ = Task.Run(() => Serve(connection));
            }
        }

        private async Task Serve(Connection connection)
        {
            try
            {
                string line;
                while ((line = await connection.Reader.ReadLineAsync()) != null)
                {
                    var request = JObject.Parse(line);
                    CommandResponseBase response;
                    try
                    {
                        lock (_sync)
                        {
                            var command = request.Value<string>("Command");
                            if (!_handlers.TryGetValue(command, out var handler))
                            {
                                throw new InvalidOperationException($"Unknown command {command}");
                            }
                            response = handler((JObject)request["Args"], connection);
                        }
                    }
                    catch (Exception ex)
                    {
                        response = new ErrorResponse { Success = false, Error = ex.Message };
                    }
                    connection.Reply(request.Value<string>("RequestId"), response);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is JsonException)
            {
            }
            lock (_sync)
            {
                _connections.Remove(connection);
            }
            connection.Client.Close();
            Log?.Invoke($"client disconnected: {connection.Name}");
        }

        private class ErrorResponse : CommandResponseBase
        {
            public override string CommandId => "";
        }

        public class Connection
        {
            private readonly StreamWriter _writer;

            public Connection(TcpClient client)
            {
                Client = client;
                Reader = new StreamReader(client.GetStream(), new UTF8Encoding(false));
                _writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
            }

            public TcpClient Client { get; }

            public StreamReader Reader { get; }

            public string Name { get; set; } = "(unnamed)";

            public void Reply(string requestId, CommandResponseBase response) =>
                Write(new JObject { ["RequestId"] = requestId, ["Response"] = JObject.FromObject(response) });

            public void Send(string key, object body) =>
                Write(new JObject { ["Key"] = key, ["Body"] = JObject.FromObject(body) });

            private void Write(JObject message)
            {
                lock (_writer)
                {
                    try
                    {
                        _writer.WriteLine(message.ToString(Formatting.None));
                    }
                    catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                    {
                    }
                }
            }
        }
    }

    public class StoredEvent
    {
        public int EventId { get; set; }
        public string Kind { get; set; }
        public string Name { get; set; }
        public int TrackId { get; set; }
        /// <summary>
        /// The request the event was created from (CreateEventArgs or CreateGrandPrixArgs).
        /// </summary>
        public CommandArgsBase CreatedFrom { get; set; }
        public List<SessionCompetitorInfo> Competitors { get; } = new List<SessionCompetitorInfo>();
        public List<StoredSession> Sessions { get; } = new List<StoredSession>();
    }

    public class StoredSession
    {
        public int SessionId { get; set; }
        public string Name { get; set; }
        public List<SessionCompetitorInfo> Competitors { get; set; }
    }

    /// <summary>
    /// The seed file's shape: the lists the service serves, event templates (parameters as JSON)
    /// and external bookings that LoadEvent finds by id.
    /// </summary>
    public class Seed
    {
        public TrackInfo[] Tracks { get; set; } = new TrackInfo[0];
        public RaceClassInfo[] Classes { get; set; } = new RaceClassInfo[0];
        public ChampionshipInfo[] Championships { get; set; } = new ChampionshipInfo[0];
        public PromoterListInfo[] Promoters { get; set; } = new PromoterListInfo[0];
        public PointSchemeInfo[] PointSchemes { get; set; } = new PointSchemeInfo[0];
        public KartListInfo[] Karts { get; set; } = new KartListInfo[0];
        public SeedTemplate[] Templates { get; set; } = new SeedTemplate[0];
        public SeedBooking[] Bookings { get; set; } = new SeedBooking[0];

        public class SeedTemplate
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public JObject Parameters { get; set; }
        }

        public class SeedBooking
        {
            public string BookingId { get; set; }
            public int PromoterId { get; set; }
            public ImportEventDetailsInfo Event { get; set; }
        }
    }
}
