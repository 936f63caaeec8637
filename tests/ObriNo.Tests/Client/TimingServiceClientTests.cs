using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ObriNo.Core.Enums;
using ObriNo.Core.Infrastructure.Logging;
using ObriNoService.Client;
using ObriNoService.Client.Services.Import;
using ObriNoService.Contracts.Notification;
using TimingServer;
using Xunit;

namespace ObriNo.Tests.Client
{
    public class TimingServiceClientTests
    {
        /// <summary>
        /// WhenAny returns whichever task finished first, so the test fails unless the source
        /// completes before the 5000 ms delay. Result then does not block because the task has
        /// already completed; a faulted source would throw there.
        /// </summary>
        private static async Task<T> Within<T>(TaskCompletionSource<T> source)
        {
            Assert.Same(source.Task, await Task.WhenAny(source.Task, Task.Delay(5000)));
            return source.Task.Result;
        }

        /// <summary>
        /// A Grand Prix from the stand-in's template 2, as the stand-in stored it.
        /// </summary>
        private static async Task<StoredEvent> AGrandPrix(StandIn standIn, int drivers)
        {
            var grandPrix = new GrandPrixEventImportService(standIn.Client);
            // Initialize is asked for template 2 with today's date. The settings it returns are
            // changed before CreateEvent, so the driver count passed in shapes the event.
            var settings = await grandPrix.Initialize("", null, DateTime.Today, 2);
            settings.NumberOfDrivers = drivers;
            var (_, eventId, _) = await grandPrix.CreateEvent(settings);
            return standIn.Service.Events.Single(e => e.EventId == eventId);
        }

        [Fact]
        public async Task AClientSeesASessionAndItsCompetitorsAndItsNotificationsReachTheServer()
        {
            using (var standIn = await StandIn.Start())
            {
                var heat = (await AGrandPrix(standIn, 8)).Sessions.First(s => s.Name == "Heat 1");

                var changed = new TaskCompletionSource<ActiveSessionChanged>();
                var result = new TaskCompletionSource<SessionResultChanged>();
                // Both subscriptions are made before StartSession so the first event cannot be
                // missed. TrySetResult keeps the first value and ignores later ones instead of
                // throwing.
                standIn.Client.SessionChanged.Subscribe(x => changed.TrySetResult(x));
                standIn.Client.SessionResultChanged.Subscribe(x => result.TrySetResult(x));

                standIn.Service.StartSession(heat.SessionId);
                var session = (await Within(changed)).Session;
                Assert.Equal(heat.SessionId, session.SessionId);

                var competitors = (await standIn.Client.GetSessionCompetitors(session.SessionId)).SessionCompetitors;
                // Heat 1 is expected to hold six of the eight drivers requested, and each
                // competitor must be class GP and a kart.
                Assert.Equal(6, competitors.Length);
                Assert.All(competitors, c => Assert.Equal(("GP", true), (c.ClassCode, c.IsKart)));

                standIn.Service.PushResult(session.SessionId);
                // The pushed result must list competitor numbers in the same order that
                // GetSessionCompetitors returned them.
                Assert.Equal(competitors.Select(c => c.Number), (await Within(result)).Result.Result.Select(r => r.CompetitorNumber));

                var driver = competitors[2];
                Assert.True((await standIn.Client.DriverNotification.AddDriverNotification(session.SessionId, driver.RaceCompetitorId,
                    driver.Number, "", DriverNotificationType.BlackFlag, false)).Success);
                Assert.True((await standIn.Client.DriverNotification.AddNotificationFlag(session.SessionId, DriverNotificationType.YellowFlag)).Success);

                var notification = Assert.Single(standIn.Service.DriverNotifications);
                Assert.Equal((driver.RaceCompetitorId, driver.Number, DriverNotificationType.BlackFlag),
                    (notification.RaceCompetitorId, notification.CompetitorNumber, notification.NotificationType));
                Assert.Equal(DriverNotificationType.YellowFlag, Assert.Single(standIn.Service.Flags).NotificationType);
            }
        }

        [Fact]
        public async Task ResynchronizeSendsTheActiveSessionAgain()
        {
            using (var standIn = await StandIn.Start())
            {
                var sessionId = (await AGrandPrix(standIn, 4)).Sessions[0].SessionId;
                // The session starts before the late client connects, so the late client never
                // sees this change as it happens.
                standIn.Service.StartSession(sessionId);

                using (var late = new TimingServiceClient(NullLogger.Instance, "Late"))
                {
                    Assert.True(await late.ConnectTo(standIn.Host, 5000));
                    var seen = new List<int>();
                    // The subscription starts only after connecting. Expecting exactly one id
                    // right after awaiting Resynchronize means the resent session is raised before
                    // that task completes, and nothing else arrives.
                    late.SessionChanged.Subscribe(x => seen.Add(x.Session.SessionId));

                    await late.Resynchronize();

                    Assert.Equal(new[] { sessionId }, seen);
                }
            }
        }

        [Fact]
        public async Task TheConnectionStateIsReportedOnConnectAndLoss()
        {
            // Connecting is left to the test so the handler is attached first and also sees the
            // true reported on connect.
            using (var standIn = await StandIn.Start(connect: false))
            {
                var states = new List<bool>();
                var lost = new TaskCompletionSource<bool>();
                standIn.Client.ConnectionStateChanged.Subscribe(s =>
                {
                    states.Add(s);
                    if (!s) lost.TrySetResult(s);
                });

                Assert.True(await standIn.Client.ConnectTo(standIn.Host, 5000));
                standIn.Service.Dispose();
                await Within(lost);

                // Exactly one true followed by one false: connect and loss are each reported once.
                Assert.Equal(new[] { true, false }, states);
                // Once the connection is lost, a request fails at once with
                // InvalidOperationException instead of waiting.
                await Assert.ThrowsAsync<InvalidOperationException>(() => standIn.Client.GetTracks());
            }
        }

        [Fact]
        public async Task ConnectToFailsWithoutAServiceThatAnswers()
        {
            // Port 0 lets the system pick a free port. The listener is never accepted from, so TCP
            // connections complete but no reply ever comes.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                using (var client = new TimingServiceClient(NullLogger.Instance, "Tests"))
                {
                    // Something listens but never answers the client's first request.
                    Assert.False(await client.ConnectTo($"127.0.0.1:{port}", 500));
                    // Not a port.
                    Assert.False(await client.ConnectTo("127.0.0.1:timing", 500));
                }
            }
            finally
            {
                // The listener is stopped before the last check so the port no longer accepts
                // connections.
                listener.Stop();
            }

            using (var client = new TimingServiceClient(NullLogger.Instance, "Tests"))
            {
                // Nothing listens any more.
                Assert.False(await client.ConnectTo($"127.0.0.1:{port}", 2000));
            }
        }

        [Fact]
        public async Task ARequestInFlightFailsWhenTheConnectionIsLost()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                using (var client = new TimingServiceClient(NullLogger.Instance, "Tests"))
                {
                    // ConnectTo is not awaited yet, because it completes only after the
                    // hand-written server below answers the CONNECT request.
                    var connecting = client.ConnectTo($"127.0.0.1:{port}", 5000);
                    Task request;
                    using (var server = await listener.AcceptTcpClientAsync())
                    {
                        var reader = new StreamReader(server.GetStream());
                        var writer = new StreamWriter(server.GetStream()) { AutoFlush = true };
                        // The exchange is one JSON object per line, and the reply echoes the
                        // RequestId so the client can match it to its pending CONNECT.
                        var hello = Newtonsoft.Json.Linq.JObject.Parse(await reader.ReadLineAsync());
                        Assert.Equal("CONNECT", (string)hello["Command"]);
                        // The doubled braces are escapes in the interpolated string and produce
                        // literal JSON braces.
                        await writer.WriteLineAsync($"{{\"RequestId\":\"{hello["RequestId"]}\",\"Response\":{{\"Success\":true}}}}");
                        Assert.True(await connecting);

                        // GetPromoters is started but not awaited. Reading its GETPRM line
                        // confirms the request was sent before leaving the using block closes the
                        // server side.
                        request = client.GetPromoters();
                        Assert.Equal("GETPRM", (string)Newtonsoft.Json.Linq.JObject.Parse(await reader.ReadLineAsync())["Command"]);
                    }

                    // The pending request must finish within five seconds of the close rather than
                    // hang, and it must fail with IOException.
                    var completed = await Task.WhenAny(request, Task.Delay(5000));
                    Assert.Same(request, completed);
                    await Assert.ThrowsAsync<IOException>(() => request);
                }
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
