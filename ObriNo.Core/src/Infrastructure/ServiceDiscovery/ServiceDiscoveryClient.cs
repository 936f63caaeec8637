/*
 * Finds timing servers on a local IPv4 subnet by UDP broadcast. FindServer binds a listening
 * socket on a free port and broadcasts a fixed header plus that port number to the subnet's
 * broadcast address. It then collects "ACK:addresses:version" replies until the timeout, keeping
 * only listed addresses that answer a ping. Discover runs up to three such rounds on the thread
 * pool and pushes the first non-empty result to an observer, while the public FindServers runs a
 * given number of rounds and merges them by address. SendAsync and ReceiveAsync wrap socket calls
 * so that a cancelled wait leaves their tasks uncompleted instead of reporting late results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ObriNo.Core.Infrastructure.Logging;

namespace ObriNo.Core.Infrastructure.ServiceDiscovery
{
    public class ServiceDiscoveryClient : IServiceDiscoveryClient
    {
        /// <summary>
        /// Shared by every instance and call; it supplies the delays before each attempt and the
        /// starting point of the listening-port search.
        /// </summary>
        private static readonly Random Rnd = new Random();
        /// <summary>
        /// Prefix of every broadcast request; a datagram consisting of exactly these bytes from the
        /// local address is logged as an echo.
        /// </summary>
        private static readonly byte[] HeaderBytes = {0xA2, 0x99, 0x17};
        private readonly ILogger _logger;

        public ServiceDiscoveryClient(ILogger logger) { _logger = logger; }

        /// <summary>
        /// Each subscription starts its own search on the thread pool; the returned disposable does
        /// nothing, so unsubscribing does not stop the search.
        /// </summary>
        public IObservable<DiscoveredServer> Discover(IPAddress address, IPAddress netMask, int port, TimeSpan timeout)
        {
            return Observable.Create<DiscoveredServer>(o =>
            {
                Task.Run(() => FindServers(address, netMask, port, timeout, o));
                return Disposable.Empty;
            });
        }

        /// <summary>
        /// Makes up to three attempts. An attempt that throws is logged and the next one runs, and
        /// the first attempt that yields any servers sends them all to the observer and ends the
        /// loop. The observer is completed after the loop whether or not anything was found, and
        /// OnError is never called.
        /// </summary>
        private async Task FindServers(IPAddress localAddress, IPAddress netMask, int port, TimeSpan timeout,
            IObserver<DiscoveredServer> observer)
        {
            for (var i = 0; i < 3; ++i)
            {
                try
                {
                    // Blocks this worker thread for 20 to 249 ms, because Random.Next excludes the
                    // upper bound.
                    Thread.Sleep(Rnd.Next(20, 250));
                    _logger.Info("Searching for timing server on adapter " + localAddress);
                    var response = await FindServer(localAddress, netMask, port, timeout);
                    if (response.Count > 0)
                    {
                        foreach (var x in response)
                            observer.OnNext(x);
                        break;
                    }

                }
                catch (Exception ex)
                {
                    _logger.Warn("Error discovering services on adapter " + localAddress, ex);
                }
            }

            observer.OnCompleted();
        }

        public async Task<List<DiscoveredServer>> FindServers(IPAddress localAddress, IPAddress netMask, int port,
            TimeSpan timeout, int iterations)
        {
            var addresses = new List<DiscoveredServer>();
            for (var i = 0; i < iterations; ++i)
            {
                try
                {
                    await Task.Delay(Rnd.Next(20, 250)).ConfigureAwait(false);
                    var response = await FindServer(localAddress, netMask, port, timeout).ConfigureAwait(false);
                    addresses.AddRange(response);
                }
                catch (Exception ex)
                {
                    _logger.Warn("Error discovering services on adapter " + localAddress, ex);
                }
            }

            return addresses.ToLookup(x => x.IpAddress).Select(x => x.First()).ToList();
        }

        /// <summary>
        /// One broadcast-and-listen round bounded by timeout. The timeout is measured from before
        /// the send, so time spent sending and pinging shrinks the receive window. Returns an empty
        /// list when no valid reply arrives, and throws TimeoutException if the send has not
        /// finished within timeout.
        /// </summary>
        private async Task<List<DiscoveredServer>> FindServer(IPAddress localAddress,
            IPAddress netMask, int port, TimeSpan timeout)
        {
            // IPv4, non-loopback addresses of this machine's interfaces that are up, used later to
            // tell whether a reported server is this machine.
            var userAddresses = NetworkInterface.GetAllNetworkInterfaces()
                .Where(x => x.OperationalStatus == OperationalStatus.Up)
                .Select(x => x.GetIPProperties())
                .SelectMany(i => i.UnicastAddresses)
                .Where(ua => ua.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ua.Address))
                .Select(ua => ua.Address).ToList();
            var sw = Stopwatch.StartNew();
            var addresses = new List<DiscoveredServer>();
            // First port at or above a random start in 18000 to 19999 that no TCP connection, TCP
            // listener or UDP listener holds; replies are expected on this port.
            var listenPort = GetRandomPort(Rnd.Next(18000, 20000));
            using (var listenUdp = new UdpClient())
            {
                listenUdp.ExclusiveAddressUse = false;
                using (var sendUdp = new UdpClient())
                {
                    sendUdp.ExclusiveAddressUse = false;
                    try
                    {
                        _logger.Info($"Listening on port {listenPort}");
                        // ReuseAddress has to be set before Bind, because the option only affects
                        // later binds.
                        listenUdp.Client.SetSocketOption(SocketOptionLevel.Socket,
                            SocketOptionName.ReuseAddress,
                            true);
                        listenUdp.Client.Bind(new IPEndPoint(localAddress, listenPort));
                        var broadCast = GetBroadcastAddress(localAddress, netMask);
                        sendUdp.EnableBroadcast = true;
                        var broadcastEndPoint = new IPEndPoint(broadCast, port);
                        var sendCancel = new CancellationTokenSource();
                        // The request is the three header bytes followed by the four bytes of
                        // listenPort in this machine's byte order, seven bytes in all.
                        var dataAsBytes = HeaderBytes
                            .Concat(BitConverter.GetBytes(listenPort))
                            .ToArray();
                        var sendTask = SendAsync(sendUdp, dataAsBytes,
                                dataAsBytes.Length,
                                broadcastEndPoint, sendCancel.Token);

                        // Whichever finishes first ends the wait. Cancelling sendCancel on timeout
                        // also stops the delay and keeps SendAsync from reporting a late result.
                        await Task.WhenAny(
                            sendTask,
                            Task.Delay(timeout, sendCancel.Token)).ConfigureAwait(false);
                        if (!sendTask.IsCompleted)
                        {
                            sendCancel.Cancel(false);
                            throw new TimeoutException();
                        }

                        // Each pass waits for one datagram with whatever time is left. The elapsed
                        // check runs only between datagrams, so a slow reply-handling pass can run
                        // past timeout.
                        while (sw.Elapsed < timeout)
                        {
                            var receiveCancel = new CancellationTokenSource();
                            var receiveTask = ReceiveAsync(listenUdp, receiveCancel.Token);
                            var remainingTimeout = timeout - sw.Elapsed;
                            // remainingTimeout can reach zero between the loop check and here;
                            // that pass then skips the wait, and the loop ends on its next check.
                            if (remainingTimeout > TimeSpan.Zero)
                            {
                                await Task.WhenAny(
                                receiveTask,
                                Task.Delay(remainingTimeout
                                    , receiveCancel.Token)).ConfigureAwait(false);
                                if (!receiveTask.IsCompleted)
                                {
                                    _logger.Info($"Timed out waiting for response on port {listenPort}");
                                    // Cancelling leaves this receive's wrapper task uncompleted,
                                    // so a datagram arriving after the timeout is never delivered.
                                    receiveCancel.Cancel(false);
                                    break;
                                }

                                var bytes = receiveTask.Result.Buffer;
                                var stringValue = Encoding.ASCII.GetString(bytes, 0, bytes.Length);
                                var parts = stringValue.Split(':');
                                if (parts.Length == 3 && parts[0] == "ACK")
                                {
                                    var responseAddresses = parts[1];
                                    var version = parts[2];
                                    // One Ping instance serves every address in this reply and is
                                    // disposed when this block ends.
                                    using var ping = new Ping();
                                    foreach (var responseAddress in responseAddresses.Split(new[] {','},
                                        StringSplitOptions.RemoveEmptyEntries))
                                    {
                                        try
                                        {
                                            var addr = IPAddress.Parse(responseAddress);
                                            // Synchronous ping limited to 2500 ms. An address that
                                            // does not answer is logged and skipped, and a parse
                                            // or ping exception skips only that address.
                                            var pingReply = ping.Send(addr, 2500);
                                            if (pingReply != null && pingReply.Status == IPStatus.Success)
                                            {
                                                // Reverse DNS name for the server, or the address
                                                // text if the lookup fails; only the name is passed
                                                // on.
                                                var addrTuple = GetHostName(addr);
                                                var isLocal = userAddresses.Contains(addr);
                                                // A server on this machine is recorded as the
                                                // loopback address, with isLocal set, instead of its
                                                // adapter address.
                                                var addrToUse = isLocal ? IPAddress.Loopback : addr;
                                                _logger.Info($"Timing server found on address {responseAddress} ({addrToUse}) with version {version}");
                                                addresses.Add(
                                                    new DiscoveredServer(addrToUse, addrTuple.Item1, isLocal, version));
                                            }
                                            else
                                            {
                                                _logger.Info("Unable to ping server " + responseAddress + ". status: " + pingReply?.Status);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            _logger.Info("Error checking connection to server " + responseAddress + ". Error " + ex);
                                        }
                                    }
                                }
                                else if (HeaderBytes.SequenceEqual(bytes)
                                         && localAddress.Equals(receiveTask.Result.RemoteEndPoint.Address))
                                {
                                    _logger.Info("received echo from " + receiveTask.Result.RemoteEndPoint);
                                }
                                else
                                {
                                    // Each byte is padded to two hex digits, so 0x0A prints as 0A
                                    // rather than A.
                                    _logger.Info("Invalid response " + String.Join(" ", bytes.Select(x=>x.ToString("X").PadLeft(2,'0')) ) + "recevied from " + receiveTask.Result.RemoteEndPoint);
                                    
                                }
                            }

                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }                    
                }
            }

            return addresses;
        }

        /// <summary>
        /// Scans upward from startPort to 65534 and returns the first port absent from active TCP
        /// connections, TCP listeners and UDP listeners, or 0 when all are taken. Only ports at or
        /// above startPort are collected, since lower ones are never tested. The result is a
        /// snapshot, so another process may take the port before Bind.
        /// </summary>
        private static int GetRandomPort(int startPort)
        {
            var ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            var inUseTcpPorts = ipGlobalProperties.GetActiveTcpConnections()
                .Where(c => c.LocalEndPoint.Port >= startPort)
                .Select(c => c.LocalEndPoint.Port);
            var tcpListenerPorts = ipGlobalProperties.GetActiveTcpListeners()
                .Where(l => l.Port >= startPort)
                .Select(l => l.Port);
            var udpListenerPorts = ipGlobalProperties.GetActiveUdpListeners()
                .Where(l => l.Port >= startPort)
                .Select(l => l.Port);
            var usedPorts = new HashSet<int>(inUseTcpPorts.Concat(tcpListenerPorts).Concat(udpListenerPorts));
            for (var i = startPort; i < 65535; ++i)
            {
                if (!usedPorts.Contains(i))
                    return i;
            }

            return 0;
        }

        /// <summary>
        /// Bridges UdpClient.SendAsync to a TaskCompletionSource that is completed only while ct is
        /// not cancelled. The continuation is itself registered with ct, so cancelling before the
        /// send finishes skips it and leaves the returned task pending. A fault is passed on as the
        /// antecedent's AggregateException, and a synchronous throw is caught and stored the same
        /// way.
        /// </summary>
        private Task<int> SendAsync(UdpClient udp, byte[] datagram, int bytes, IPEndPoint endPoint, CancellationToken ct)
        {
            var tcs = new TaskCompletionSource<int>();
            try
            {
                udp.SendAsync(datagram, bytes, endPoint).ContinueWith(t =>
                {
                    if (t.IsCompleted && !t.IsFaulted)
                    {
                        if (!ct.IsCancellationRequested)
                        {
                            tcs.SetResult(t.Result);
                        }
                    }
                    else if (t.IsFaulted && !ct.IsCancellationRequested && t.Exception != null)
                    {
                        tcs.SetException(t.Exception);
                    }
                }, ct);
            }
            catch (Exception e)
            {
                if (!ct.IsCancellationRequested)
                    tcs.SetException(e);
            }

            return tcs.Task;
        }

        /// <summary>
        /// Same bridging as SendAsync for one UdpClient.ReceiveAsync. The caller sees the datagram
        /// and its sender only if ct was not cancelled first; otherwise the returned task never
        /// completes.
        /// </summary>
        private Task<UdpReceiveResult> ReceiveAsync(UdpClient client, CancellationToken ct)
        {
            var tcs = new TaskCompletionSource<UdpReceiveResult>();
            try
            {
                client.ReceiveAsync()
                    .ContinueWith(t =>
                    {
                        if (t.IsCompleted && !t.IsFaulted)
                        {
                            if (!ct.IsCancellationRequested)
                            {
                                tcs.SetResult(t.Result);
                            }
                        }
                        else if (t.IsFaulted && !ct.IsCancellationRequested && t.Exception != null)
                        {
                            tcs.SetException(t.Exception);
                        }
                    }, ct);
            }
            catch (Exception e)
            {
                if (!ct.IsCancellationRequested)
                    tcs.SetException(e);
            }

            return tcs.Task;
        }

        /// <summary>
        /// Reverse lookup of addr. On any failure it falls back to the address text and a
        /// one-element list holding addr.
        /// </summary>
        private static Tuple<string, List<IPAddress>> GetHostName(IPAddress addr)
        {
            try
            {
                var entry = Dns.GetHostEntry(addr);
                return Tuple.Create(entry.HostName, entry.AddressList.ToList());
            }
            catch (Exception)
            {
                return Tuple.Create(addr.ToString(), new List<IPAddress>(new[] {addr}));
            }
        }

        public static IPAddress GetBroadcastAddress(IPAddress address, IPAddress subnetMask)
        {
            var ipAdressBytes = address.GetAddressBytes();
            var subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");

            var broadcastAddress = new byte[ipAdressBytes.Length];

            for (var i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = (byte) (ipAdressBytes[i] | (subnetMaskBytes[i] ^ 255));
            }

            return new IPAddress(broadcastAddress);
        }
    }
}
