/*
 * Tests the simulated decoder loops over loopback sockets: Tranx2 and Tranx3 over TCP, and
 * Chronelec over UDP. Each TCP test picks a port, starts a decoder and connects a Peer, which cuts
 * the byte stream into frames at the protocol's end byte. The test then sends requests, triggers
 * passings, and checks the answers and records that come back. The loops also send a status record
 * every 5 s, so the tests drop those by record type or leave the changing sequence field out.
 * Tranx3 frames are unescaped before fixed byte offsets are read, and their CRC is recomputed with
 * its own two bytes zeroed.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using TranxDecoderSimulator;
using TranxDecoderSimulator.Decoder;
using TranxDecoderSimulator.Decoder.Tranx3;
using Xunit;

namespace ObriNo.Tests.Simulator
{
    public class DecoderJobTests
    {
        [Fact]
        public void Tranx2LoopSendsPassingsWithValidCrcAndAnswersCommands()
        {
            var port = FreePort.Next();
            // The second argument is the decoder id that the loop puts in field 1 of its records,
            // which is why the asserts below expect "15".
            using (var decoder = new Tranx2Decoder(port, 15, TimeSpan.Zero))
            {
                // Start comes before the Peer because the Peer connects in its constructor.
                decoder.Start();
                using (var peer = new Peer(port, (byte)'\n'))
                {
                    // Field 2, the sequence number, is also taken by each 5 s status ping, so it is not compared.
                    Assert.Equal(new[] { "$", "15", "10" }, peer.AskTranx2Time(15).Where((f, i) => i != 2).Take(3));

                    // Traced into the expected record: 1234 lands in field 3 and 12.5 in field 4,
                    // then 40 and 120, then a trailing "0"; the Where drops the sequence field at
                    // index 2 before Take(7).
                    decoder.SendPassing(1234, 40, 120, 12.5);
                    Assert.Equal(new[] { "@", "15", "1234", "12.5", "40", "120", "0" }, peer.NextTranx2().Where((f, i) => i != 2).Take(7));
                }
            }
        }

        /// <summary>
        /// Each escape byte is dropped and the byte after it is lowered by 32, e.g. Esc followed by
        /// 0xAF gives 0x8F. The start and end bytes pass through unchanged, so later offsets such
        /// as 8, 9, 4 and 5 refer to the unescaped record.
        /// </summary>
        private static byte[] Unescape(byte[] record)
        {
            var bytes = new System.Collections.Generic.List<byte>();
            for (var i = 0; i < record.Length; i++)
                bytes.Add(record[i] == P3Message.Esc ? (byte)(record[++i] - 32) : record[i]);
            return bytes.ToArray();
        }

        [Fact]
        public void Tranx3RecordsCarryValidCrcAndRequestsAreAnswered()
        {
            var port = FreePort.Next();
            var decoder = new Tranx3Decoder(port, 270050);
            // Dispose sits in finally so the decoder is released even when an assert throws.
            try
            {
                decoder.Start();
                using (var peer = new Peer(port, P3Message.Eor))
                {
                    // The GetTime request's CRC holds 8F, so it goes escaped; both requests come in one write.
                    var getTime = new P3Message(P3RecordType.GetTime, new P3Field[] { new P3RequestField("", 1), new P3RequestField("", 4) }).GetBytes(0);
                    // Skip(1) and Take(Length - 2) leave out the start and end bytes, so an escape
                    // byte found here lies inside the record.
                    Assert.Contains(P3Message.Esc, getTime.Skip(1).Take(getTime.Length - 2));
                    var version = new P3Message(P3RecordType.Version, new P3Field[] { new P3RequestField("", 3) }).GetBytes(0);
                    peer.Send(getTime.Concat(version).ToArray());
                    // The loop's status record, sent every 5 s, may come between the answers.
                    byte[] Reply() { var r = Unescape(peer.Next()); return new[] { r[8], r[9] }.UShortValue() == (ushort)P3RecordType.Status ? Reply() : r; }
                    // Array elements are evaluated left to right, so the assert below also
                    // requires the answers to arrive in the order the requests were written.
                    var types = new[] { Reply(), Reply() }.Select(r => new[] { r[8], r[9] }.UShortValue());
                    Assert.Equal(new[] { (ushort)P3RecordType.GetTime, (ushort)P3RecordType.Version }, types);

                    decoder.SendPassing(4100001, 40, 120, 36000000UL);
                    var passing = Reply();
                    // The CRC is stored low byte first at offsets 4 and 5: bytes 0x34, 0x12 give
                    // 0x1234. Both bytes are zeroed before recomputing over the whole record.
                    var crc = passing[4] | passing[5] << 8;
                    passing[4] = passing[5] = 0;
                    Assert.Equal(crc, CrcCalculator.CalcCrc16(passing));
                    // The type check confirms that the record Reply returned is the passing and
                    // not another non-status record.
                    Assert.Equal((ushort)P3RecordType.Passing, new[] { passing[8], passing[9] }.UShortValue());
                }
            }
            finally
            {
                decoder.Dispose();
            }
        }

        [Fact]
        public void Tranx3PassingsAndStatusDropGpsOnceItIsUnticked()
        {
            var port = FreePort.Next();
            var decoder = new Tranx3Decoder(port, 270050);
            try
            {
                decoder.Start();
                using (var peer = new Peer(port, P3Message.Eor))
                {
                    // Setting true and then false checks that the property keeps the last value
                    // and that the records below carry no GPS flag.
                    decoder.GpsSynchronised = true;
                    decoder.GpsSynchronised = false;
                    Assert.False(decoder.GpsSynchronised);
                    // An answered request shows the loop has taken the peer on, so the passing reaches it.
                    peer.Send(new P3Message(P3RecordType.Version, new P3Field[] { new P3RequestField("", 3) }).GetBytes(0));
                    // Only byte 8, the type's low byte, is compared. Status records and anything
                    // else before the Version answer are read and thrown away.
                    while (Unescape(peer.Next())[8] != (byte)P3RecordType.Version) { }
                    decoder.SendPassing(4100001, 40, 120, 36000000UL);
                    // The loop's status record, sent every 5 s, may come first.
                    byte[] passing;
                    do passing = Unescape(peer.Next()); while (passing[8] != (byte)P3RecordType.Passing);
                    // The flags (08) follow the 10 byte header and the #, Tx, RTC, Sig and Hits fields: no GPS bit, and DID (81), no UTC (10), next.
                    Assert.Equal(new byte[] { 0x08, 2, 0, 0, 0x81 }, passing.Skip(10 + 6 + 6 + 10 + 4 + 4).Take(5));
                    decoder.SendNoise(10);
                    // GPS 1: connected, not synchronised.
                    Assert.Equal(new byte[] { 0x06, 1, 1 }, Unescape(peer.Next()).Skip(10 + 4).Take(3));
                }
            }
            finally
            {
                decoder.Dispose();
            }
        }

        [Fact]
        public async Task Tranx3KeepsSendingWhileClientsComeAndGo()
        {
            var port = FreePort.Next();
            var decoder = new Tranx3Decoder(port, 270050);
            try
            {
                decoder.Start();
                // This Peer is never read; it only holds one connection open while the other
                // clients connect and close.
                using (new Peer(port, P3Message.Eor))
                {
                    // Each of the 300 clients blocks in ReadByte until the loop sends it
                    // something. If sending to the other clients stopped during the churn, this
                    // task would never finish.
                    var churn = Task.Run(() => { for (var i = 0; i < 300; i++) using (var client = new TcpClient("127.0.0.1", port)) client.GetStream().ReadByte(); });
                    while (!churn.IsCompleted) decoder.SendPassing(4100001, 40, 120, 36000000UL);
                    await churn;
                }
            }
            finally
            {
                decoder.Dispose();
            }
        }

        [Fact]
        public void P3MessageParsesEscapedRequestsAndSkipsFieldData()
        {
            var getTime = new P3Message(P3RecordType.GetTime, new P3Field[] { new P3RequestField("", 1), new P3RequestField("", 4) }).GetBytes(0);
            Assert.Contains(P3Message.Esc, getTime.Skip(1).Take(getTime.Length - 2));
            // At offset 1 of the buffer, the end byte left out as the decoder leaves it.
            var parsed = P3Message.Parse(new byte[] { 0 }.Concat(getTime).ToArray(), 1, getTime.Length - 1);
            // With parsed?. a null result makes the assert fail instead of throwing.
            Assert.StartsWith($"{P3RecordType.GetTime}: RTC:", parsed?.ToString());
            // The flags field's data, 01 00, is no RTC request.
            var withData = new P3Message(P3RecordType.GetTime, new P3Field[] { new P3WordField("Flags", 4, 1) }).GetBytes(0);
            // The expected text has no field part, so a field that carries data is passed over
            // rather than read as a request.
            Assert.Equal($"{P3RecordType.GetTime}: ", P3Message.Parse(withData, 0, withData.Length - 1)?.ToString());
        }

        [Fact]
        public async Task ChronelecUdpAnswersStartAndResendsAPassingUntilAcknowledged()
        {
            // Binding to port 0 lets the system choose a free port. The probe is disposed at once,
            // so the port is free again for the decoder or the client.
            int FreeUdpPort() { using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) return ((IPEndPoint)probe.Client.LocalEndPoint).Port; }
            var decoderPort = FreeUdpPort();
            var clientPort = FreeUdpPort();
            // The decoder listens on decoderPort and answers to clientPort, which is why the
            // client binds clientPort below.
            var decoder = new ChronelecV3Decoder(new ChronelecV3UdpDecoder(decoderPort, clientPort));
            using (var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, clientPort)))
            {
                var to = new IPEndPoint(IPAddress.Loopback, decoderPort);
                // Ask sends the command only when it has bytes; with none it just waits for the
                // next datagram, as needed for unasked resends. Assert.Same fails the test if 15 s
                // pass before the reply.
                async Task<string> Ask(params byte[] command)
                {
                    if (command.Length > 0) await client.SendAsync(command, command.Length, to);
                    var reply = client.ReceiveAsync();
                    Assert.Same(reply, await Task.WhenAny(reply, Task.Delay(15000)));
                    return Encoding.ASCII.GetString(reply.Result.Buffer);
                }

                decoder.EnableStartFinish();
                // The bytes 0x1b 0x07 get an answer starting "DEPART_", sent once the start/finish
                // loop is on.
                Assert.StartsWith("DEPART_", await Ask(0x1b, 0x07));
                decoder.SendPassing(Loop.SF, 42);
                var passing = await Ask();
                // Transponder 42 appears as "000042", padded to six digits.
                Assert.StartsWith("<STA 000042 00:00'0", passing);
                // A second identical datagram arriving with nothing sent shows that the passing is
                // repeated while it is unacknowledged.
                Assert.Equal(passing, await Ask());
                // The acknowledgement is sent without waiting, as it gets no reply of its own.
                await client.SendAsync(new byte[] { 0x1b, 0x11 }, 2, to);
                // Under load the ACK may come after the next resend's 2 s: the status answer follows it.
                var status = await Ask(0x1b, 0x05);
                while (status == passing) status = await Ask();
                // The status answer is told apart from the resent passing by its opening
                // "[00:00'0".
                Assert.StartsWith("[00:00'0", status);
            }
        }
    }
}
