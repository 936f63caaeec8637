/*
 * Answers network discovery requests over UDP on the configured port. Start runs a background task
 * whose outer loop binds a UdpClient to all local addresses, and whose inner loop receives packets
 * and compares their first three bytes with three version headers. A match gets
 * "ACK:<addresses>:<assembly version>" and anything else gets "NAK". When binding or handling
 * fails, the error is logged, the client is disposed and the outer loop pauses before binding
 * again. _client and _cancellationTokenSource are shared with Dispose, which cancels the loops and
 * closes the socket.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ObriNo.Core.Extensions;
using ObriNo.Core.Infrastructure.Logging;

namespace ObriNo.Core.Infrastructure.ServiceDiscovery
{
    public class AutoDiscoveryServer : IDisposable
    {
        private readonly ILogger _logger;
        private readonly int _autoDiscoveryPort;
        private UdpClient _client;
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// These are the headers for the three protocol versions; a request is recognised only when
        /// its first three bytes match one of them exactly.
        /// </summary>
        private readonly byte[] _v1PacketBytes = new byte[] { 0xa2, 0x99, 0x15 };
        private readonly byte[] _v2PacketBytes = new byte[] { 0xa2, 0x99, 0x16 };
        private readonly byte[] _v3PacketBytes = new byte[] { 0xa2, 0x99, 0x17 };

        public AutoDiscoveryServer(ILogger logger, int port)
        {
            _logger = logger;
            _autoDiscoveryPort = port;
        }

        public void Start()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            // The token given to Task.Run only keeps the task from starting if it is already
            // cancelled; once the task runs, the loops stop by checking IsCancellationRequested.
            Task.Run(() =>
            {
                // ReSharper disable once BuiltInTypeReferenceStyle
                var IOC_IN = 0x80000000u;
                var IOC_VENDOR = 0x18000000u;
                // Builds the Winsock SIO_UDP_CONNRESET control code from its named parts.
                var SIO_UDP_CONNRESET = IOC_IN | IOC_VENDOR | 12u;
                while (_cancellationTokenSource != null && !_cancellationTokenSource.IsCancellationRequested)
                {
                    try
                    {
                        var endpoint = new IPEndPoint(IPAddress.Any, _autoDiscoveryPort);
                        var from = new IPEndPoint(0, 0);
                        _logger.InfoFormat("Listening on port {0}", _autoDiscoveryPort);
                        // Assigning the field inside the using lets Dispose close this same
                        // socket, which ends a blocked Receive.
                        using (_client = new UdpClient(endpoint))
                        {
                            try
                            {
                                // The 5-second timeout makes Receive return control regularly, so
                                // the loop sees cancellation even when no packets arrive.
                                _client.Client.ReceiveTimeout = 5000;
                                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                                {
                                    // Turns off the Windows behaviour where an ICMP
                                    // port-unreachable caused by an earlier reply makes a later
                                    // Receive fail with a connection reset. Without this, that
                                    // failure would drop into the error path and force a rebind.
                                    _client.Client.IOControl((int)SIO_UDP_CONNRESET, new[] { Convert.ToByte(false) }, null);
                                }
                                while (_cancellationTokenSource != null && !_cancellationTokenSource.IsCancellationRequested)
                                {
                                    try
                                    {
                                        from = new IPEndPoint(0, 0);
                                        var recvBuffer = _client.Receive(ref from);
                                        // Logs each byte as two lowercase hex digits, separated by
                                        // spaces.
                                        _logger.InfoFormat("Received request [{0}] from {1}", string.Join(" ", recvBuffer.Select(x => x.ToString("x").PadLeft(2, '0'))), from);

                                        var remote = from;

                                        // A packet shorter than three bytes yields a shorter
                                        // array, matches no header and gets a NAK.
                                        var headerBytes = recvBuffer.Take(3).ToArray();
                                        var v1Header = headerBytes.SequenceEqual(_v1PacketBytes);
                                        var v2Header = headerBytes.SequenceEqual(_v2PacketBytes);
                                        var v3Header = headerBytes.SequenceEqual(_v3PacketBytes);
                                        if (v1Header || v2Header || v3Header)
                                        {
                                            var port = remote.Port;
                                            if (v3Header)
                                            {
                                                try
                                                {
                                                    // A v3 request may carry a reply port in the four
                                                    // bytes after the header, read in the machine's byte
                                                    // order. Fewer than four bytes makes the conversion
                                                    // throw, and a value outside 1 to 65535 is rejected;
                                                    // both cases leave the sender's port in place.
                                                    port = BitConverter.ToInt32(recvBuffer.Skip(3).Take(4).ToArray(), 0);
                                                    if (port <= IPEndPoint.MinPort || port > IPEndPoint.MaxPort)
                                                    {
                                                        port = remote.Port;
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                    // Custom port not defined, reply to the sender's port
                                                }
                                            }


                                            var udpEndPoint = new IPEndPoint(remote.Address, port);
                                            var myIps = Dns.GetHostEntry(Dns.GetHostName()).AddressList.Where(a => a.AddressFamily == AddressFamily.InterNetwork).ToList();
                                            // The sender's endpoint text includes its port, as in
                                            // A.B.C.D:port. Splitting on dots and taking the first
                                            // three or two parts gives the prefixes A.B.C and A.B,
                                            // which pick a local IPv4 address that shares the
                                            // sender's prefix.
                                            var sender = remote.ToString().Split('.');
                                            var threeOctetPrefix = string.Join(".", sender.Take(3).ToArray());
                                            var twoOctetPrefix = string.Join(".", sender.Take(2).ToArray());
                                            var responseAddress = myIps.FirstOrDefault(x => x.ToString().StartsWith(threeOctetPrefix)) ?? myIps.FirstOrDefault(x => x.ToString().StartsWith(twoOctetPrefix));

                                            var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                                            // v1 gets one address: the prefix match, else the
                                            // first local IPv4 address, else nothing, which leaves
                                            // the field empty. v2 and v3 get all local IPv4
                                            // addresses joined by commas.
                                            var serverAddresses = v1Header ? (responseAddress ?? myIps.FirstOrDefault())?.ToString() : string.Join(",", myIps);
                                            var answer = $"ACK:{serverAddresses}:{version}";
                                            var sendBuffer = Encoding.ASCII.GetBytes(answer);
                                            _logger.InfoFormat("Replying to {0} with message {1}", udpEndPoint, answer);
                                            _client.Send(sendBuffer, sendBuffer.Length, udpEndPoint);
                                        }
                                        else
                                        {
                                            var answer = Encoding.ASCII.GetBytes("NAK");
                                            _logger.InfoFormat("Invalid request ({0}) from {1}", string.Join(" ", recvBuffer.Select(x => x.ToString("x").PadLeft(2, '0'))), from);
                                            // Unrecognised requests are answered on the endpoint
                                            // they came from.
                                            _client.Send(answer, answer.Length, from);
                                        }
                                    }
                                    catch (SocketException e)
                                    {
                                        // Timeouts are the normal idle case and are ignored; any
                                        // other socket error leaves the inner loop through the
                                        // catch below.
                                        if (e.SocketErrorCode != SocketError.TimedOut)
                                        {
                                            throw;
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // After logging, the using block disposes the client, and the
                                // outer loop pauses and then binds again.
                                Console.WriteLine(e.Message);
                                _logger.Error("Error handing request", e);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        _logger.Error("Error initializing discovery server", e);
                    }

                    // This pause is also reached when cancellation ends the inner loop, so the
                    // task can take up to this long to finish.
                    Thread.Sleep(30.Seconds());
                }
            }, _cancellationTokenSource.Token);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Cancelling before closing the socket means that when the blocked Receive fails, the
            // task leaves the outer loop after its pause instead of rebinding.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            // Teardown errors are ignored, for example those from a socket that is already closed
            // or was never opened.
            try
            {
                _client?.Client?.Shutdown(SocketShutdown.Both);
                _client?.Client?.Close();
                _client?.Close();
                _client?.Dispose();
            }
            catch (Exception)
            {
            }
        }
    }
}
