/*
 * Opens a TCP connection in ConnectTo, starts ReadLoop on a background task, then sends a
 * ConnectClientArgs handshake; only a successful handshake sets _connected and publishes true.
 * Send tags each request with a new Guid and parks a TaskCompletionSource in _pending; ReadLoop
 * passes each line to Dispatch, which completes the matching request or pushes notifications to
 * the subjects. Disconnect, called by ConnectTo, ReadLoop and Dispose, clears the shared
 * connection state under _sync and fails every pending request with IOException. Send throws
 * InvalidOperationException unless a connection is current.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Reactive.Subjects;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObriNo.Core.Enums;
using ObriNo.Core.Infrastructure.Logging;
using ObriNoService.Contracts.Command;
using ObriNoService.Contracts.Command.Import;
using ObriNoService.Contracts.Dto.Import;
using ObriNoService.Contracts.Notification;
using EventTemplateArgs = ObriNoService.Contracts.Dto.Template.EventTemplateArgs;

namespace ObriNoService.Client
{
    /// <summary>
    /// The timing-service client over one TCP connection carrying one JSON object a line.
    /// A request is {"Command": the Args class's Command code, "RequestId", "Args"}; its reply is
    /// {"RequestId", "Response"} and fills the Args' Result. A notification is {"Key", "Body"},
    /// Key being the notification class's Key.
    /// </summary>
    public class TimingServiceClient : ITimingServiceClient, IDriverNotificationClient, IImportClient
    {
        /// <summary>
        /// The port used when the host given to ConnectTo names none.
        /// </summary>
        public const int DefaultPort = 7710;

        private readonly ILogger _logger;
        private readonly string _clientName;
        private readonly Subject<bool> _connectionStateChanged = new Subject<bool>();
        private readonly Subject<ActiveSessionChanged> _sessionChanged = new Subject<ActiveSessionChanged>();
        private readonly Subject<SessionResultChanged> _sessionResultChanged = new Subject<SessionResultChanged>();
        /// <summary>
        /// Entries leave by a reply in Dispatch, a failed write in Send, or Disconnect failing them
        /// all.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, TaskCompletionSource<JObject>> _pending = new ConcurrentDictionary<Guid, TaskCompletionSource<JObject>>();
        /// <summary>
        /// Lets only one line be written at a time, so concurrent Sends cannot interleave their
        /// text on the stream.
        /// </summary>
        private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Guards _tcpClient, _writer and _connected so they change together.
        /// </summary>
        private readonly object _sync = new object();
        private TcpClient? _tcpClient;
        private StreamWriter? _writer;
        /// <summary>
        /// True only after the handshake, so ReadLoop publishes false only for a connection that
        /// had published true.
        /// </summary>
        private bool _connected;

        public TimingServiceClient(ILogger logger, string clientName)
        {
            _logger = logger;
            _clientName = clientName;
        }

        public IObservable<bool> ConnectionStateChanged => _connectionStateChanged;

        public IObservable<ActiveSessionChanged> SessionChanged => _sessionChanged;

        public IObservable<SessionResultChanged> SessionResultChanged => _sessionResultChanged;

        /// <summary>
        /// Both return this; their methods are explicit interface implementations reachable only
        /// through these properties.
        /// </summary>
        public IDriverNotificationClient DriverNotification => this;

        public IImportClient Import => this;

        public async Task<bool> ConnectTo(string host, int timeoutMilliseconds)
        {
            // Closes any earlier connection and fails its pending requests; no false is published
            // for it, since the wasConnected result is discarded.
            Disconnect();

            // "host" or "host:port", as typed.
            var parts = host.Trim().Split(':');
            var port = DefaultPort;
            // Example: "timing:7711" gives port 7711, "timing" keeps 7710, while "a:b:c" or
            // "timing:x" is rejected.
            if (parts.Length > 2 || (parts.Length == 2 && !int.TryParse(parts[1], out port)))
            {
                _logger.WarnFormat("{0}: not a host or host:port: {1}", _clientName, host);
                return false;
            }

            // One timer covers the whole attempt: with 3000 ms and a connect taking 1000 ms, the
            // handshake has about 2000 ms left.
            var deadline = Task.Delay(timeoutMilliseconds);
            var tcpClient = new TcpClient();
            try
            {
                var connect = tcpClient.ConnectAsync(parts[0], port);
                // When the deadline wins, the connect task is left running; Close in the catch
                // ends it.
                if (await Task.WhenAny(connect, deadline) != connect)
                {
                    throw new TimeoutException($"no connection within {timeoutMilliseconds} ms");
                }
                // Awaiting the finished task surfaces its failure, such as a SocketException, to
                // the catch below.
                await connect;
            }
            catch (Exception ex) when (ex is SocketException || ex is TimeoutException || ex is ObjectDisposedException)
            {
                tcpClient.Close();
                _logger.WarnFormat("{0}: unable to connect to the timing service at {1}:{2}: {3}", _clientName, parts[0], port, ex.Message);
                return false;
            }

            var stream = tcpClient.GetStream();
            lock (_sync)
            {
                _tcpClient = tcpClient;
                // Published before the read loop and the handshake, since Send reads _writer.
                // AutoFlush pushes each line to the socket at once, "\n" ends each JSON object,
                // and UTF8Encoding(false) writes no byte-order mark.
                _writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
            }
            var reader = new StreamReader(stream, new UTF8Encoding(false));
            // ReadLoop catches and logs its own errors and runs the cleanup for this connection
            // when reading ends.
            _ = Task.Run(() => ReadLoop(tcpClient, reader));

            // The service must answer the client's first request in the same time.
            var hello = Send(new ConnectClientArgs { ClientName = _clientName });
            // Fails on the deadline winning, a faulted hello (for example an IOException from
            // Disconnect), or Success false. The Status check must come first, because reading
            // Result of a faulted task would throw.
            if (await Task.WhenAny(hello, deadline) != hello || hello.Status != TaskStatus.RanToCompletion || !hello.Result.Success)
            {
                _logger.WarnFormat("{0}: the timing service at {1}:{2} did not answer", _clientName, parts[0], port);
                // Clearing _tcpClient here makes ReadLoop's own Disconnect find nothing to end, so
                // it returns silently.
                Disconnect();
                return false;
            }

            lock (_sync)
            {
                // Lost between the answer and here: the read loop has already ended it.
                if (_tcpClient != tcpClient)
                {
                    return false;
                }
                _connected = true;
            }

            _logger.InfoFormat("{0}: connected to the timing service at {1}:{2}", _clientName, parts[0], port);
            _connectionStateChanged.OnNext(true);
            return true;
        }

        /// <summary>
        /// Each wrapper fills an Args object; its response type comes from
        /// CommandArgsBase&lt;TResponse&gt;, and Send does all the work.
        /// </summary>
        public Task Resynchronize() => Send(new ResynchronizeArgs());

        public Task<GetSessionCompetitorsArgs.Response> GetSessionCompetitors(int sessionId) =>
            Send(new GetSessionCompetitorsArgs { SessionId = sessionId });

        public Task<GetEventTemplatesArgs.Response> GetEventTemplates() => Send(new GetEventTemplatesArgs());

        public Task<GetTracksArgs.Response> GetTracks(bool includeArchived = false) =>
            Send(new GetTracksArgs { IncludeArchived = includeArchived });

        public Task<GetRaceClassesArgs.Response> GetRaceClasses(bool includeArchived = false) =>
            Send(new GetRaceClassesArgs { IncludeArchived = includeArchived });

        public Task<GetChampionshipsArgs.Response> GetChampionships() => Send(new GetChampionshipsArgs());

        public Task<GetPromotersArgs.Response> GetPromoters() => Send(new GetPromotersArgs());

        public Task<GetPointSchemesArgs.Response> GetPointSchemes(bool includeArchived) =>
            Send(new GetPointSchemesArgs { IncludeArchived = includeArchived });

        public Task<GetKartsArgs.Response> GetKarts(bool includeArchived, bool availableOnly) =>
            Send(new GetKartsArgs { IncludeArchived = includeArchived, AvailableOnly = availableOnly });

        public Task<CreateEventArgs.Response> CreateEvent(string eventName, EventTemplateArgs template, ImportEventDetailsInfo? booking) =>
            Send(new CreateEventArgs { EventName = eventName, Template = template, Booking = booking });

        public Task<CreateGrandPrixArgs.Response> CreateGrandPrix(string eventName, DateTime eventStart, int trackId, int raceClassId,
            int numberOfDrivers, KartAssignmentType kartAssignmentType, bool useSameKartForWholeEvent,
            NumberDisplayMode numberDisplayMode, bool useTxMap, GrandPrixPracticeSettings practice,
            GrandPrixHeatSettings heats, GrandPrixFinalSettings finals, string? externalEventBookingId,
            Guid? importId, bool publishResults) =>
            Send(new CreateGrandPrixArgs
            {
                EventName = eventName,
                EventStart = eventStart,
                TrackId = trackId,
                RaceClassId = raceClassId,
                NumberOfDrivers = numberOfDrivers,
                KartAssignmentType = kartAssignmentType,
                UseSameKartForWholeEvent = useSameKartForWholeEvent,
                NumberDisplayMode = numberDisplayMode,
                UseTxMap = useTxMap,
                Practice = practice,
                Heats = heats,
                Finals = finals,
                ExternalEventBookingId = externalEventBookingId,
                ImportId = importId,
                PublishResults = publishResults
            });

        Task<AddDriverNotificationArgs.Response> IDriverNotificationClient.AddDriverNotification(int sessionId, int raceCompetitorId,
            string competitorNumber, string message, DriverNotificationType notificationType, bool isCancelled) =>
            Send(new AddDriverNotificationArgs
            {
                SessionId = sessionId,
                RaceCompetitorId = raceCompetitorId,
                CompetitorNumber = competitorNumber,
                NotificationMessage = message,
                NotificationType = notificationType,
                IsCancelled = isCancelled
            });

        Task<AddNotificationFlagArgs.Response> IDriverNotificationClient.AddNotificationFlag(int sessionId, DriverNotificationType notificationType) =>
            Send(new AddNotificationFlagArgs { SessionId = sessionId, NotificationType = notificationType });

        Task<LoadEventArgs.Response> IImportClient.LoadEvent(int promoterId, string bookingId, DateTime eventDate) =>
            Send(new LoadEventArgs { PromoterId = promoterId, BookingId = bookingId, EventDate = eventDate });

        Task<LoadCachedEventArgs.Response> IImportClient.LoadCachedEvent(int promoterId, Guid importId) =>
            Send(new LoadCachedEventArgs { PromoterId = promoterId, ImportId = importId });

        private async Task<TResponse> Send<TResponse>(CommandArgsBase<TResponse> args) where TResponse : ICommandResponse
        {
            var writer = _writer ?? throw new InvalidOperationException("Not connected to the timing service");

            args.RequestId = Guid.NewGuid();
            // Every Args class needs a public static string field named Command, read from the
            // runtime type.
            var command = (string)args.GetType().GetField("Command", BindingFlags.Public | BindingFlags.Static)!.GetValue(null);
            // Runs the caller's continuation off the read loop's thread, so a slow caller cannot
            // stall reading.
            var reply = new TaskCompletionSource<JObject>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Registered before writing, so even an immediate reply finds its entry.
            _pending[args.RequestId] = reply;
            if (_writer != writer)
            {
                // Lost between the two reads: nothing would fail this request any more.
                _pending.TryRemove(args.RequestId, out _);
                throw new IOException("The connection to the timing service was lost");
            }

            // Formatting.None keeps the JSON on one line, which the line-based reader on the other
            // side depends on.
            var line = new JObject
            {
                ["Command"] = command,
                ["RequestId"] = args.RequestId,
                ["Args"] = JObject.FromObject(args)
            }.ToString(Formatting.None);

            // Held only for the write and not while waiting for the reply, so requests can
            // overlap.
            await _writeLock.WaitAsync();
            try
            {
                await writer.WriteLineAsync(line);
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
                // Nothing would ever complete this entry, so it is removed before rethrowing.
                _pending.TryRemove(args.RequestId, out _);
                throw new IOException("The connection to the timing service was lost", ex);
            }
            finally
            {
                _writeLock.Release();
            }

            // No timeout here: it ends only with a reply, or with the IOException from Disconnect.
            var response = await reply.Task;
            args.Result = response.ToObject<TResponse>()!;
            return args.Result;
        }

        private async Task ReadLoop(TcpClient tcpClient, StreamReader reader)
        {
            try
            {
                string? line;
                // Null means the service closed the stream, which ends the loop.
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    try
                    {
                        // A line that fails here, such as bad JSON or a malformed RequestId, is
                        // logged and skipped, and reading goes on.
                        Dispatch(JObject.Parse(line));
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"{_clientName}: unable to handle a message from the timing service: {line}", ex);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is SocketException)
            {
                // Includes the case where Disconnect closed the socket under a pending read.
                _logger.Debug($"{_clientName}: read ended: {ex.Message}");
            }

            // Disconnect has already ended this connection, or a new one replaced it.
            if (!Disconnect(tcpClient, out var wasConnected))
            {
                return;
            }

            _logger.Warn($"{_clientName}: the connection to the timing service was lost");
            // False means the connection died before its handshake finished; ConnectTo reports
            // that itself, so no event is published.
            if (wasConnected)
            {
                _connectionStateChanged.OnNext(false);
            }
        }

        private void Dispatch(JObject message)
        {
            // Replies carry a RequestId; notifications carry Key and Body instead.
            var requestId = message.Value<string>("RequestId");
            if (requestId != null)
            {
                // An unknown id, for example a reply to a request Disconnect already failed, is
                // dropped.
                if (_pending.TryRemove(Guid.Parse(requestId), out var reply))
                {
                    reply.TrySetResult((JObject)message["Response"]!);
                }
                return;
            }

            var body = message["Body"];
            switch (message.Value<string>("Key"))
            {
                case ActiveSessionChanged.Key:
                    _sessionChanged.OnNext(body!.ToObject<ActiveSessionChanged>()!);
                    break;
                // Fully qualified because the SessionResultChanged property shadows the type name
                // inside this class.
                case Contracts.Notification.SessionResultChanged.Key:
                    _sessionResultChanged.OnNext(body!.ToObject<SessionResultChanged>()!);
                    break;
                default:
                    _logger.Debug($"{_clientName}: notification not handled: {message.Value<string>("Key")}");
                    break;
            }
        }

        /// <summary>
        /// Ends whatever connection is current, with no state event.
        /// </summary>
        private void Disconnect() => Disconnect(null, out _);

        /// <summary>
        /// Ends the current connection, or only the given one while it is still current; false when there
        /// was none to end.
        /// </summary>
        private bool Disconnect(TcpClient? only, out bool wasConnected)
        {
            TcpClient? tcpClient;
            lock (_sync)
            {
                wasConnected = _connected;
                tcpClient = _tcpClient;
                // A given client that is no longer current was replaced by a newer connection,
                // which is left alone.
                if (tcpClient == null || (only != null && tcpClient != only))
                {
                    return false;
                }
                // After this, Send sees a null writer and throws InvalidOperationException.
                _tcpClient = null;
                _writer = null;
                _connected = false;
            }

            // Closing makes ReadLoop's pending read return null or throw, which ends that loop.
            tcpClient.Close();
            foreach (var requestId in _pending.Keys)
            {
                // TryRemove ensures each request is completed once, even if Dispatch races for the
                // same entry.
                if (_pending.TryRemove(requestId, out var reply))
                {
                    reply.TrySetException(new IOException("The connection to the timing service was closed"));
                }
            }
            return true;
        }

        public void Dispose()
        {
            // Publishes no false for an open connection; ReadLoop then finds nothing to end and
            // returns quietly.
            Disconnect();
            _connectionStateChanged.OnCompleted();
            _sessionChanged.OnCompleted();
            _sessionResultChanged.OnCompleted();
        }
    }
}
