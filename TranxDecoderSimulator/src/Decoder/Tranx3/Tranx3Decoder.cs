/*
 * Simulates a timing decoder over TCP. A listener accepts any number of clients, and each client
 * gets its own read loop that extracts framed records and answers time, version, session and
 * resend commands. SendMessage broadcasts every outgoing record to all connected clients. A
 * five-second one-shot timer, rearmed by Tick while running, sends a status record with random
 * noise. Each new passing takes the next number from a shared counter and is kept in a history
 * that session and resend replies read; the text of every sent and parsed record is published on
 * two observables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using ObriNo.Core.Extensions;
using ObriNo.Core.Infrastructure.Logging;
using log4net;
using log4net.Config;
using Timer = System.Timers.Timer;

#pragma warning disable 4014

namespace TranxDecoderSimulator.Decoder.Tranx3 {
    public class Tranx3Decoder : IDisposable {
        public const char CR = '\r';
        public const char LF = '\n';
        public const char Separator = '\t';

        /// <summary>
        /// _clients is both the broadcast list and the lock that serialises writes, accepts and
        /// reader removals.
        /// </summary>
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private readonly TcpListener _listener;
        /// <summary>
        /// Maps a transponder number to the id actually sent; numbers without an entry pass through
        /// unchanged.
        /// </summary>
        private readonly Dictionary<int, int> _mappedTransponders = new Dictionary<int, int>();
        private readonly Timer _pingTimer;
        private readonly Random _rnd;
        private readonly Subject<string> _messageReceived = new Subject<string>();
        private readonly Subject<string> _messageSent = new Subject<string>();
        /// <summary>
        /// Holds first sends in order, so the last entry has the highest passing number; resends
        /// are not added again.
        /// </summary>
        private readonly List<TxHit> _passings = new List<TxHit>();
        private readonly uint _decoderId;
        /// <summary>
        /// The Unix epoch, the zero point of CurrentTime and GetTimestamp.
        /// </summary>
        private readonly DateTime _startTime = new DateTime(1970, 1, 1, 0, 0, 0);
        private readonly List<int> _suspendedTransponders = new List<int>();
        /// <summary>
        /// Advanced with Interlocked.Increment, so the first passing gets number 1 and concurrent
        /// senders never share a number.
        /// </summary>
        private int _passingNumber;

        public Tranx3Decoder(int port, uint decoderId) {
            _decoderId = decoderId;
            Port = port;
            // The product wraps on overflow under default unchecked arithmetic; the port is part
            // of the seed.
            _rnd = new Random((int) DateTime.Now.Ticks * port * 1000);
            _listener = new TcpListener(IPAddress.Any, port);

            ReceivedCommands = new List<P3Message>();
            // With AutoReset false the timer fires once per start; Tick restarts it, so the cycle
            // ends once IsRunning is false.
            _pingTimer = new Timer(5000) {AutoReset = false};
            _pingTimer.Elapsed += (sender, args) => Tick(args.SignalTime);

            ResetTime();
        }

        public IList<P3Message> ReceivedCommands { get; }
        public bool IsTimeSynchronised { get; set; }

        /// <summary>
        /// Time since the epoch, read from the UTC clock on each access.
        /// </summary>
        public TimeSpan CurrentTime => DateTime.UtcNow.Subtract(_startTime);

        public Loop Id { get; set; }
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Stays null until GpsSynchronised is first set; passings read its Synchronised flag to
        /// set the GPS bit and add the UTC field.
        /// </summary>
        private P3GpsState? _gps;
        private bool _gpsSynchronised;
        private bool _gpsConnected;
        private Tuple<float, float> _gpsLatLong;

        /// <summary>
        /// Setting true also marks GPS as connected and fixes a position; setting false clears the
        /// synchronisation and keeps the connection and position.
        /// </summary>
        public bool GpsSynchronised {
            get => _gpsSynchronised;
            set {
                _gpsConnected |= value;
                _gpsSynchronised = value;
                if (value) {
                    _gpsLatLong = Tuple.Create(51.450333f, 0.286022f);
                }

                var lat = _gpsLatLong?.Item1 ?? 0;
                var lon = _gpsLatLong?.Item2 ?? 0;
                // Until the setter has once been given true, the position is 0,0; the satellite
                // count here is always 3.
                _gps = new P3GpsState(_gpsConnected, _gpsSynchronised, lat, lon, 3);
            }
        }

        public int Port { get; }
        public IObservable<string> MessageSent => _messageSent;
        public IObservable<string> MessageReceived => _messageReceived;
        public bool RecordResendRequested { get; private set; }

        /// <summary>
        /// Performs the same shutdown as Stop.
        /// </summary>
        public void Dispose() {
            lock (_listener) IsRunning = false;
            lock (_clients) foreach (var client in _clients.ToList()) client.Close();
            _listener.Stop();
        }

        public void Start() {
            ReceivedCommands.Clear();
            _listener.Start();
            // Accepting begins before IsRunning is set; AcceptClient rearms the accept only while
            // running.
            _listener.BeginAcceptTcpClient(AcceptClient, _listener);
            IsRunning = true;
            _pingTimer.Start();
        }

        public void Stop() {
            // Cleared first, and under the lock that the accept callback checks and re-arms in, so no callback
            // re-arms on the stopped listener; the clients are closed from a copy, since the reader of each
            // closed client removes it from the list.
            lock (_listener) IsRunning = false;
            lock (_clients) foreach (var client in _clients.ToList()) client.Close();
            _listener.Stop();
        }

        public void ResetTime(DateTime? time = null) {
            IsTimeSynchronised = false;
        }

        public void Reset() {
            ResetTime();
            ReceivedCommands.Clear();
        }

        public void Tick(DateTime signalTime) {
            if (IsRunning) {
                // Pings and rearms only while running; a tick after Stop does nothing and leaves
                // the timer stopped.
                Ping();
                _pingTimer.Start();
            }
        }

        public void Ping() {
            if (IsRunning) SendNoise(GetNoise());
        }

        /// <summary>
        /// Clients found disconnected are closed and dropped after the loop, because the list
        /// cannot change while it is being walked; write errors are ignored. The list is locked
        /// throughout, so accepts and readers wait and records from other threads do not interleave.
        /// </summary>
        private void SendMessage(P3Message msg) {
            // Encoded once, outside the lock, and the same bytes go to every client.
            var data = msg.GetBytes(_decoderId);
            var brokenClients = new List<TcpClient>();
            lock (_clients) {
                foreach (var client in _clients)
                    try {
                        if (!client.Connected) {
                            client.Close();
                            brokenClients.Add(client);
                        }
                        else {
                            var stream = client.GetStream();
                            stream.Write(data, 0, data.Length);
                            stream.Flush();
                        }
                    }
                    catch (Exception) {
                    }

                foreach (var brokenClient in brokenClients) _clients.Remove(brokenClient);
            }
            // Published after the writes, even when no client is connected.
            _messageSent.OnNext(msg.ToString());
        }

        public void SendNoise(ushort noise) {
            // Temperature is fixed at 25 and voltage at 12.1, sent as 121 tenths; satellites are 3
            // once a position has been set, otherwise 0.
            SendMessage(CreateStatusMessage(noise, _gpsConnected, _gpsSynchronised, 25,
                (byte) (_gpsLatLong == null ? 0 : 3), 12.1f));
        }

        private P3Message CreateStatusMessage(ushort noise, bool gps, bool gpsLocked, short temp,
            byte numberOfSatellites, float voltage) {
            return new P3Message(P3RecordType.Status, new P3Field[] {
                new P3WordField("Noise", 0x1, noise),
                new P3ByteField("GPS", 0x06, (byte) (gps & gpsLocked ? 3 : gps ? 1 : 0)),
                new P3ShortField("Temp", 0x07, temp),
                new P3ByteField("Sats", 0x0a, numberOfSatellites),
                new P3ByteField("Volt", 0x0c, (byte) (voltage * 10))
            });
        }

        public void SendPassing(int transponderId) {
            // Uses the current time with random hits and signal.
            SendPassing(transponderId, GetHits(), GetSignal(), GetTimestamp());
        }

        /// <param name="timestamp">milli seconds</param>
        public void SendPassing(int transponderId, ulong timestamp) {
            // Transponders 9991 to 9993 are sent with zero hits and zero signal; all others get
            // random values.
            var hits = transponderId >= 9991 && transponderId <= 9993 ? (byte) 0 : GetHits();
            var signal = transponderId >= 9991 && transponderId <= 9993 ? (byte) 0 : GetSignal();
            SendPassing(transponderId, hits, signal, timestamp);
        }

        /// <param name="timestamp">milli seconds</param>
        public void SendPassing(int transponderNumber, ushort hits, byte signal, ulong timestamp,
            bool lowBattery = false, ushort? crcOverride = null, bool utc = false, bool gpsSync = false) {
            // The mapped id goes into the record, and the millisecond timestamp is multiplied by
            // 1000, so 1500 ms becomes 1500000.
            var id = GetMappedTransponderId(transponderNumber);
            var hit = new TxHit((uint) id, timestamp * 1000) {
                Hits = hits,
                Signal = signal,
                LowBattery = lowBattery,
                Utc = utc,
                GpsSync = gpsSync
            };
            SendPassing(hit, crcOverride);
        }

        private void ResendPassing(TxHit txHit, ulong? requestId) {
            // A resend keeps the hit's stored passing number and adds the request id.
            SendPassing(txHit, true, requestId: requestId);
        }

        public void SendPassing(TxHit txHit, ushort? crcOverride = null) {
            SendPassing(txHit, false, crcOverride);
        }

        private void SendPassing(TxHit txHit, bool isResend, ushort? crcOverride = null, ulong? requestId = null) {
            // Flag bits are 1 for low battery, 2 for a resend, and 16 when GPS is synchronised or
            // the hit sets GpsSync; for example, a low-battery resend with GPS sync gives 19.
            var flags = 0;
            if (txHit.LowBattery) flags |= 1;
            if (isResend) flags |= 2;
            if (_gps.HasValue && _gps.Value.Synchronised || txHit.GpsSync) flags |=16;

            // The number is written back into the hit, so a later resend reports the same one.
            var passingNumber = isResend ? txHit.PassingNumber : (uint) Interlocked.Increment(ref _passingNumber);
            txHit.PassingNumber = passingNumber;
            var fields = new List<P3Field> {
                new P3DWordField("#", 0x01, passingNumber),
                new P3DWordField("Tx", 0x03, txHit.TxNumber),
                new P3QWordField("RTC", 0x04, txHit.Timestamp),
                new P3WordField("Sig", 0x5, txHit.Signal),
                new P3WordField("Hits", 0x6, txHit.Hits),
                new P3WordField("Flags", 0x8, (ushort) flags)
            };
            // A UTC field repeating the timestamp is added when GPS is synchronised or the hit
            // asks for it.
            if(_gps != null && _gps.Value.Synchronised || txHit.Utc)
                fields.Add(new P3QWordField("UTC", 0x10, txHit.Timestamp));
            if (requestId != null)
                fields.Add( new P3QWordField("RID", 0x85, requestId.Value));

            var msg = new P3Message(P3RecordType.Passing, fields.ToArray());
            SendMessage(msg);
            // Only first sends enter the history, and only after they have been broadcast.
            if (!isResend) _passings.Add(txHit);
        }

        private void AcceptClient(IAsyncResult result) {
            try {
                var listener = result.AsyncState as TcpListener;
                // Each accepted client is registered for broadcasts and read on its own task,
                // which is not awaited here.
                var client = listener.EndAcceptTcpClient(result);
                lock (_clients) _clients.Add(client);
                ReadSocket(client).NotAwaited(NullLogger.Instance);
            }
            catch (Exception) {
                /* expected */
            }

            // Rearms the accept after a failure too, so one bad connection does not stop
            // listening; Stop clears IsRunning under the same lock.
            lock (_listener) if (IsRunning) _listener.BeginAcceptTcpClient(AcceptClient, _listener);
        }

        private async Task ReadSocket(TcpClient client) {
            var readStream = client.GetStream();
            var buffer = new byte[4096];
            var offset = 0;

            int bytesRead;
            // A zero-byte read means the peer has closed, which ends the loop.
            while (( (bytesRead = await readStream.ReadAsync(buffer, offset, buffer.Length - offset)) > 0)) {
                var inMessage = false;
                var msgStart = 0;
                for (var i = 0; i < offset + bytesRead; i++) {
                    // The latest start marker before an end marker fixes the record's start; the
                    // end marker is left out of the length given to P3Command.Parse.
                    if (buffer[i] == P3Message.Sor) {
                        msgStart = i;
                        inMessage = true;
                    }

                    if (buffer[i] == P3Message.Eor) {
                        var cmd = P3Command.Parse(buffer, msgStart, i - msgStart);
                        // A record that does not parse is dropped, and scanning goes on.
                        if (cmd == null) {
                            inMessage = false;
                            continue;
                        }

                        _messageReceived.OnNext(cmd.ToString());
                        // Replies go to every client, not only the one that asked; other record
                        // types get no reply.
                        switch (cmd.Type) {
                            case P3RecordType.GetTime:
                                SendMessage(CreateTimeMessage(cmd.Fields));
                                break;
                            case P3RecordType.Version:
                                SendMessage(CreateVersionMessage(cmd.Fields));
                                break;
                            case P3RecordType.Session:
                                SendMessage(CreateSessionMessage(cmd.Fields));
                                break;
                            case P3RecordType.Resend:
                                SendMessage(CreateResendMessage(cmd.Fields));
                                break;
                        }

                        inMessage = false;
                    }
                }
            }

            // Removed under the broadcast lock, so later broadcasts skip this client.
            lock (_clients) _clients.Remove(client);
            readStream.Close();
            readStream.Dispose();
            client.Close();
        }

        P3Message CreateResendMessage(List<P3Field> requestFields) {
            // Field 1 gives the first passing number, or 0 when absent.
            var from = requestFields.Where(f => f.TypeOfField == 1).OfType<P3DWordField>().Select(f => f.FieldData)
                .FirstOrDefault();
            // The history's latest number is appended after any field-2 value, so it applies only
            // when the request has none; it is 0 when the history is empty.
            var to = requestFields.Where(f => f.TypeOfField == 2).OfType<P3DWordField>().Select(f => f.FieldData)
                .Concat(new[] {_passings.Count == 0 ? 0 : _passings[_passings.Count - 1].PassingNumber})
                .FirstOrDefault();
            // The request id comes from field 0x85, or is null; it is echoed in each resent
            // passing.
            var id = requestFields.Where(f => f.TypeOfField == 0x85).OfType<P3QWordField>()
                .Select(f => (ulong?) f.FieldData)
                .FirstOrDefault();
            // The range is inclusive. For example, with history 1–5 and only a start of 2,
            // passings 2, 3, 4 and 5 are each resent as their own Passing record before this
            // reply.
            var passingsToSend = _passings.Where(p => p.PassingNumber >= from && p.PassingNumber <= to).ToList();
            var passingFields = new P3Field[0];
            foreach (var p in passingsToSend) {
                ResendPassing(p, id);
            }

            // The reply carries no fields, because the list passed in is empty.
            return CreateCommandResponse(P3RecordType.Resend, passingFields, requestFields);
        }

        private P3Message CreateSessionMessage(List<P3Field> requestFields) {
            // Gives the first and last passing numbers in the history, with both 0 when it is
            // empty.
            var fields = new P3Field[] {
                new P3DWordField("First", 3, _passings.Count == 0 ? 0 : _passings[0].PassingNumber),
                new P3DWordField("Lasts", 4, _passings.Count == 0 ? 0 : _passings.Last().PassingNumber),
            };
            return CreateCommandResponse(P3RecordType.Session, fields, requestFields);
        }

        private P3Message CreateTimeMessage(List<P3Field> requestFields) {
            // Milliseconds since the epoch times 1000, the same scale as passing timestamps.
            var time = GetTimestamp()*1000;
            var fields = new P3Field[] {
                new P3QWordField("RTC", 0x1, time),
                new P3WordField("Flags", 0x4, 0)
            };
            return CreateCommandResponse(P3RecordType.GetTime, fields, requestFields);
        }

        private P3Message CreateVersionMessage(List<P3Field> requestFields) {
            var fields = new P3Field[] {
                new P3ByteField("Type", 0x1, 0x12),
                new P3StringField("Desc", 0x2, "TranX3 Decoder"),
                new P3StringField("Ver", 0x3, "4.3"),
                new P3DWordField("Release", 0x4,
                    (uint) (new DateTime(2012, 1, 1, 0, 0, 0, DateTimeKind.Utc) -
                            new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds),
                new P3WordField("Build", 0xa, 18728),
                new P3DWordField("Options", 0xc, 1)
            };
            return CreateCommandResponse(P3RecordType.Version, fields, requestFields);
        }

        private P3Message CreateCommandResponse(P3RecordType recordType, IEnumerable<P3Field> fields, ICollection<P3Field> requestFields) {
            // Only fields whose type id the request listed as P3RequestField entries are kept. For
            // example, a GetTime request naming id 1 gets RTC but not Flags, and a request naming
            // no ids gets an empty record.
            var fieldIds = requestFields.OfType<P3RequestField>().Select(x => x.TypeOfField).ToList();
            return new P3Message(recordType, fields.Where(f => fieldIds.Contains(f.TypeOfField)).ToArray());
        }

        public byte GetSignal() {
            return (byte) generateRandomNumber(50, 200);
        }

        public byte GetHits() {
            return (byte) generateRandomNumber(1, 200);
        }

        public ushort GetNoise() {
            return (ushort) generateRandomNumber(1, 90);
        }

        /// <summary>
        /// Random.Next excludes its upper bound, so signal is 50–199, hits are 1–199 and noise is
        /// 1–89.
        /// </summary>
        private int generateRandomNumber(int min, int max) {
            return _rnd.Next(min, max);
        }

        /// <summary>
        ///     Gets the timestamp in milliseconds
        /// </summary>
        public ulong GetTimestamp() {
            // Truncated to whole milliseconds since the epoch.
            return (ulong) CurrentTime.TotalMilliseconds;
        }


        public void Suspend(int txNumber) {
            // Duplicates are kept, so a transponder suspended twice needs two Reinstate calls
            // before IsSuspended returns false.
            _suspendedTransponders.Add(txNumber);
        }

        public void Reinstate(int txNumber) {
            _suspendedTransponders.Remove(txNumber);
        }

        public void AddMapping(int oldTx, int newTx) {
            // Replaces any earlier mapping for oldTx.
            _mappedTransponders[oldTx] = newTx;
        }

        public void RemoveMapping(int oldTx) {
            _mappedTransponders.Remove(oldTx);
        }

        public bool IsSuspended(int transponderNumber) {
            return _suspendedTransponders.Contains(transponderNumber);
        }

        public int GetMappedTransponderId(int transponderNumber) {
            return _mappedTransponders.TryGetValue(transponderNumber, out var mapped) ? mapped : transponderNumber;
        }

        private class StateObject {
            public const int BufferSize = 256;
            public byte[] buffer = new byte[BufferSize];
            public TcpClient Client = null;
        }

        /// <summary>
        /// One passing. Timestamp is stored exactly as given; the SendPassing overloads pass
        /// milliseconds times 1000.
        /// </summary>
        public class TxHit {
            public TxHit(uint txNumber, ulong timestamp) {
                TxNumber = txNumber;
                Timestamp = timestamp;
            }

            /// <summary>
            /// Zero until first sent, then the number assigned at that send.
            /// </summary>
            public uint PassingNumber { get; set; }
            public uint TxNumber { get; }
            public ulong Timestamp { get; }
            public ushort Hits { get; set; }
            public byte Signal { get; set; }
            public bool LowBattery { get; set; }
            public bool Utc { get; set; }
            public bool GpsSync { get; set; }

            public override string ToString() {
                return $"{TxNumber.ToString().PadLeft(8)} {Timestamp}";
            }

            public override bool Equals(object obj) {
                // Equality looks only at transponder and timestamp, ignoring passing number, hits
                // and signal, in line with GetHashCode.
                return obj is TxHit hit && hit.TxNumber.Equals(TxNumber) && (hit.Timestamp * 1000).Equals(Timestamp * 1000);
            }

            public override int GetHashCode() {
                unchecked {
                    return (TxNumber.GetHashCode() * 397) ^ Timestamp.GetHashCode();
                }
            }
        }
    }
}
