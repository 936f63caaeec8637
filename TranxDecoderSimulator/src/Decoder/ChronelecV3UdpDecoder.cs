/*
 * UDP transport for the Chronelec V3 decoder base. Starting binds a socket to the decoder port and
 * runs a read loop that records each sender's address, paired with the fixed client port, and
 * passes every datagram to OnDataReceived. Send then unicasts each message to every recorded
 * endpoint.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Diagnostics;

namespace TranxDecoderSimulator.Decoder
{
    public class ChronelecV3UdpDecoder : ChronelecV3DecoderBase
    {
        readonly int _decoderPort;
        readonly int _clientPort;
        UdpClient _socket;
        IPEndPoint _sendEndpoint;
        List<IPEndPoint> _remoteEndpoints = new List<IPEndPoint>();

        public ChronelecV3UdpDecoder(int decoderPort, int clientPort)
        {
            _decoderPort = decoderPort;
            _clientPort = clientPort;
        }

        protected override void InternalStart()
        {
            _socket = new UdpClient(_decoderPort) { EnableBroadcast=true };
            _sendEndpoint = new IPEndPoint(IPAddress.Parse("255.255.255.255"), _clientPort);

            Task.Factory.StartNew(() => ReadLoop(), TaskCreationOptions.LongRunning);
        }

        protected override void Send(byte[] message)
        {
            // Until a client has sent something the list is empty and outgoing messages are
            // dropped. The read loop adds to the list under the same lock.
            lock (_remoteEndpoints)
                foreach(var ep in _remoteEndpoints)
                {
                    Debug.WriteLine($"{System.DateTime.Now:HH:mm:ss.fffff} Sending message {string.Join(" ", message.Select(x=>x.ToString("X2")))} to {ep.Address}:{ep.Port}");

                    _socket.Client.SendTo(message, 0, message.Length, SocketFlags.None, ep);
                }
        }

        async Task ReadLoop()
        {
            while(true)
            {
                var recMsg = await _socket.ReceiveAsync();

                // An empty datagram ends the loop, after which no further endpoints are added and
                // no more data is received.
                if (recMsg.Buffer.Length == 0) break;

                // Senders are matched by address alone, and the port is always replaced with
                // _clientPort. A datagram from any source port is therefore answered at
                // _clientPort on that address, and each address is added only once.
                lock (_remoteEndpoints)
                    if (!_remoteEndpoints.Any(x => x.Address.Equals(recMsg.RemoteEndPoint.Address) && x.Port == _clientPort))
                        _remoteEndpoints.Add(new IPEndPoint(recMsg.RemoteEndPoint.Address, _clientPort));

                OnDataReceived(recMsg.Buffer, 0, recMsg.Buffer.Length);
            }
        }
    }
}
