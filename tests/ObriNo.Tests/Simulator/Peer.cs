using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using TranxDecoderSimulator;
using Xunit;

namespace ObriNo.Tests.Simulator
{
    /// <summary>
    /// A timing program's end of a decoder loop: a TCP client on 127.0.0.1 that collects the
    /// frames (up to the end byte) the loop sends.
    /// </summary>
    internal sealed class Peer : IDisposable
    {
        private readonly TcpClient _client = new TcpClient();
        private readonly BlockingCollection<byte[]> _frames = new BlockingCollection<byte[]>();

        public Peer(int port, byte end)
        {
            _client.Connect(IPAddress.Loopback, port);
            new Thread(() =>
            {
                var buffer = new byte[4096];
                var pending = new List<byte>();
                try
                {
                    int read;
                    while ((read = _client.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                    {
                        pending.AddRange(buffer.Take(read));
                        int ix;
                        while ((ix = pending.IndexOf(end)) >= 0)
                        {
                            _frames.Add(pending.Take(ix + 1).ToArray());
                            pending.RemoveRange(0, ix + 1);
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public void Send(byte[] data) => _client.GetStream().Write(data, 0, data.Length);

        /// <summary>The next frame, pumping the window messages while it waits.</summary>
        public byte[] Next(int timeoutMs = 15000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeoutMs)
            {
                if (_frames.TryTake(out var frame, 20)) return frame;
                Application.DoEvents();
            }
            throw new TimeoutException("no frame");
        }

        /// <summary>The next Tranx2 record's tab-separated fields, its CRC checked; the loop's status ping (#), sent every 5 s, is passed over.</summary>
        public string[] NextTranx2()
        {
            var frame = Encoding.ASCII.GetString(Next());
            var text = frame.Substring(1, frame.Length - 3);
            var ix = text.LastIndexOf('\t');
            Assert.Equal("x" + new CrcCalculator().CalcCrc16(text.Substring(0, ix + 1)).ToString("X"), text.Substring(ix + 1));
            return text.StartsWith("#") ? NextTranx2() : text.Split('\t');
        }

        /// <summary>Asks a Tranx2 loop for its time and waits for the answer, which shows the loop has taken this client.</summary>
        public string[] AskTranx2Time(int decoderId)
        {
            var getTime = $"$\t{decoderId}\t\t10\t\t";
            Send(Encoding.ASCII.GetBytes($"\u0001{getTime}x{new CrcCalculator().CalcCrc16(getTime):X}\r\n"));
            return NextTranx2();
        }

        public static void PumpUntil(Func<bool> done, int timeoutMs = 30000)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < timeoutMs)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(done());
        }

        public void Dispose() => _client.Close();
    }
}
