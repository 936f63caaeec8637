/*
 * Simulates a timing decoder on a TCP port. Accepted clients receive tab-separated ASCII records,
 * framed by a start byte and CR LF, that carry a sequence number and a CRC. Commands that clients
 * send back are checked, logged and answered. While running, a self-rearming timer sends a noise
 * ping about every five seconds, and callers inject passings through SendPassing, which applies
 * transponder mapping and suspension first. Every outgoing record passes through WriteMessage,
 * which numbers it, keeps the newest sixteen for resend and reports it on MessageSent; decoder
 * time is UtcNow minus a start instant that ResetTime, SetTime commands and GPS mode move.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using System.Timers;
using log4net;

namespace TranxDecoderSimulator.Decoder
{
    public class Tranx2Decoder : IDisposable
    {
        /// <summary>
        /// Start instant used in GPS mode, so that timestamps become seconds since 1970 UTC.
        /// </summary>
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Start-of-record byte put before every outgoing record and used to split incoming chunks
        /// into records.
        /// </summary>
        private const char SOR = (char) 1;

        public const char CR = '\r';

        public const char LF = '\n';

        public const char Separator = '\t';

        /// <summary>
        /// Connected clients, guarded by their own lock because accept and receive callbacks change
        /// the list on pool threads while SendMessage copies it.
        /// </summary>
        private readonly List<TcpClient> _clients = new List<TcpClient>();

        private readonly CrcCalculator _crcCalculator = new CrcCalculator();

        private readonly Random _rnd;
        /// <summary>
        /// Passings sent or loaded through SetPassings, addressed by index in ResendPassing option
        /// 2.
        /// </summary>
        private readonly List<TxHit> _passings = new List<TxHit>();

        /// <summary>
        /// Maps a requested transponder number to the one actually reported; numbers without an
        /// entry pass through unchanged.
        /// </summary>
        private readonly Dictionary<int, int> _mappedTransponders = new Dictionary<int, int>();
        private readonly int _decoderId;

        private readonly TcpListener _listener;
        private readonly System.Timers.Timer _pingTimer;

        /// <summary>
        /// Newest sixteen records with their sequence numbers, searched by ResendRecord.
        /// </summary>
        private readonly List<Tuple<int, string>> _sentRecords = new List<Tuple<int, string>>();
        private readonly List<string> _sentPassings = new List<string>();
        private readonly Subject<string> _messageSent = new Subject<string>();
        private readonly Subject<string> _messageReceived = new Subject<string>();
        /// <summary>
        /// Incremented before use, so the first record gets sequence 1.
        /// </summary>
        private int _recordSequence = 0;

        private readonly List<int> _suspendedTransponders = new List<int>();

        private bool _running;
        private DateTime _startTime;
        /// <summary>
        /// One-shot flag set by SkipNextRecord and cleared by the next WriteMessage.
        /// </summary>
        private bool _skipNextRecord;

        public Tranx2Decoder(int port, byte decoderId, TimeSpan clockOffset)
        {
            Port = port;
            _decoderId = decoderId;

            // The seed mixes the current ticks with the port; the int multiplication wraps
            // unchecked rather than throwing.
            _rnd = new Random((int) DateTime.Now.Ticks * port * 1000);
            _listener = new TcpListener(IPAddress.Any, port);
            _clockOffset = clockOffset;
            ReceivedCommands = new List<DecoderCommand>();
            // AutoReset is off: Tick restarts the timer only while running, so the ping chain ends
            // by itself after Stop.
            _pingTimer = new System.Timers.Timer(5000) {AutoReset = false};
            _pingTimer.Elapsed += (sender, args) => Tick(args.SignalTime);
            // Sets the start instant so that decoder time begins at clockOffset; an offset of 10 s
            // makes the first timestamps about 10.0.
            ResetTime();
        }

        public IList<DecoderCommand> ReceivedCommands { get; private set; }

        public bool IsTimeSynchronised { get; set; }

        public void Start()
        {
            // A start instant that is already set is kept, so restarting does not rewind decoder
            // time.
            if (_startTime == DateTime.MinValue) ResetTime();
            ReceivedCommands.Clear();
            _listener.Start();
            // AcceptClient re-arms accepting itself, so this one call keeps accepting until
            // _running is cleared.
            _listener.BeginAcceptTcpClient(AcceptClient, _listener);
            _running = true;
            _pingTimer.Start();
        }

        public void Stop()
        {
            // Cleared first, and under the lock that the accept callback checks and re-arms in, so no callback
            // re-arms on the stopped listener; the clients are closed from a copy, since the reader of each
            // closed client removes it from the list.
            lock (_listener) _running = false;
            lock (_clients)
                foreach (var client in _clients.ToList())
                {
                    client.Close();
                }

            _listener.Stop();
        }

        public void ResetTime(DateTime? time = null)
        {
            // Backdates the start by the clock offset: CurrentTime is now minus start, so right
            // after this call it reads clockOffset. Clears the synchronised flag until a SetTime
            // command arrives.
            _startTime = (time ?? DateTime.UtcNow).Subtract(_clockOffset);
            IsTimeSynchronised = false;
        }

        public void Reset()
        {
            ResetTime();
            ReceivedCommands.Clear();
        }

        /// <summary>
        /// Timer callback; signalTime is not used.
        /// </summary>
        public void Tick(DateTime signalTime)
        {
            if (_running)
            {
                Ping();
                _pingTimer.Start();
            }
        }

        public void Ping()
        {
            if (_running)
            {
                var noise = GetNoise();
                SendNoise(noise);
            }
        }

        #region Enhanced protocol commands

        private void WriteCommandResponse(EnhancedProtocolCommand commandId, params string[] parameters)
        {
            // Parameters are tab-joined; with none the result is empty and the record ends in two
            // tabs after the command number.
            var parameterString = string.Join($"{Separator}", parameters);
            // $ marks a command response, and the doubled braces produce a literal {seq} that
            // WriteMessage replaces. Decoder 3 answering with parameter 12 gives $, 3, {seq}, the
            // command number and 12, each followed by a tab.
            WriteMessage($"${Separator}{_decoderId}{Separator}{{seq}}{Separator}{(int) commandId}{Separator}{parameterString}{Separator}");
        }

        /// <summary>
        /// Single exit point for records: new records are numbered and stored, resends go out
        /// unchanged, and crcOverride replaces the computed CRC so that a chosen checksum is sent.
        /// </summary>
        private void WriteMessage(string msg, bool isResend = false, ushort? crcOverride = null)
        {
            if (!isResend)
            {
                // A new record must carry the placeholder, because its sequence number is inserted
                // there.
                if (msg.IndexOf("{seq}", StringComparison.Ordinal) < 0) throw new InvalidMessageException("{seq} placeholder is missing", msg);
                var sequence = Interlocked.Increment(ref _recordSequence);
                msg = msg.Replace("{seq}", sequence.ToString());
                // Records starting with @ are passings.
                if (msg.StartsWith("@")) _sentPassings.Add(msg);
                _sentRecords.Add(new Tuple<int, string>(sequence, msg));
                while (_sentRecords.Count > 16) _sentRecords.RemoveAt(0);
            }

            // A skipped record has already been numbered and stored above, so the client sees a
            // gap in sequence numbers and can ask for it with ResendRecord.
            if (!_skipNextRecord)
            {
                // The CRC covers the whole text up to and including its final tab and is appended
                // as x plus uppercase hex without padding. ParseCommand expects the same form on
                // incoming records.
                var msgWithCrc = $"{msg}x{crcOverride ?? _crcCalculator.CalcCrc16(msg):X}";
                SendMessage(msgWithCrc);
            }

            _skipNextRecord = false;
        }

        private void SendMessage(string msg)
        {
            var completeMsg = $"{SOR}{msg}{CR}{LF}";
            var sendBuf = Encoding.ASCII.GetBytes(completeMsg);
            List<TcpClient> clients;
            lock (_clients)
            {
                // Writes work on a copy, so callbacks can add or remove clients without the lock
                // being held during network writes.
                clients = new List<TcpClient>(_clients);
            }

            // A client whose write fails is skipped here; only the receive path removes clients
            // from the list.
            foreach (var client in clients)
            {
                try
                {
                    var stream = client.GetStream();
                    stream.Write(sendBuf, 0, sendBuf.Length); 
                    stream.Flush();
                }
                catch (Exception)
                {

                }
            }

            // Observers get the record without frame bytes, once per send, whether or not any
            // client received it.
            _messageSent.OnNext(msg);
        }

        #endregion

        #region Enhanced Protocol responses

        private string CreatePingMessage(int noise)
        {
            // Ping record: # type, decoder id, sequence placeholder and noise, then a GPS flag.
            var pingMsg = $"#{Separator}{_decoderId}{Separator}{{seq}}{Separator}{noise}{Separator}";
            // With a GPS position set, the flag is 1 followed by latitude and longitude; otherwise
            // the flag is 0 alone.
            if (_gpsLatLong != null)
                pingMsg += $"1{Separator}{_gpsLatLong.Item1}{Separator}{_gpsLatLong.Item2}{Separator}";
            else 
                pingMsg += $"0{Separator}";
            return pingMsg;
        }

        public void SendNoise(short noise)
        {
            WriteMessage(CreatePingMessage(noise));
        }

        public void SendPassing(int transponderId, double timestamp)
        {
            // Hits and signal are drawn at random: signal 50 to 199, hits 1 to 199.
            SendPassing(transponderId, GetHits(), GetSignal(), timestamp);
        }

        public void SendPassing(int transponderNumber, short hits, int signal, double timestamp, ushort? status = null, ushort? crcOverride = null, bool utc = false, bool gpsSync = false)
        {
            // Mapping comes first, so suspension and the stored passing both use the mapped
            // number.
            var mappedTxId = GetMappedTransponderId(transponderNumber);
            ushort passingStatus = status ?? 0;
            // UTC sets bit 4 (16) and GPS sync sets bit 5 (32) on top of any given status; status
            // 1 with utc gives 17.
            if (utc) passingStatus |= (ushort)(1 << 4);
            if (gpsSync) passingStatus |= (ushort)(1 << 5);

            var txHit = new TxHit(mappedTxId, timestamp)
            {
                Hits = hits,
                Signal = signal,
                Status = passingStatus
            };
            SendPassing(txHit, crcOverride);
        }

        public void SendPassing(TxHit txHit, ushort? crcOverride = null)
        {
            // A suspended transponder produces neither a record nor a stored passing.
            if (IsSuspended(txHit.TxNumber)) return;

            // After the sequence come transponder, timestamp, hits, signal and status, each
            // tab-terminated.
            var passingMsg = $"@{Separator}{_decoderId}{Separator}{{seq}}{Separator}{txHit.TxNumber}{Separator}{txHit.Timestamp}{Separator}{txHit.Hits}{Separator}{txHit.Signal}{Separator}{txHit.Status}{Separator}";
            WriteMessage(passingMsg, crcOverride:crcOverride);
            // Stored in sending order, so an index in _passings matches what ResendPassing option
            // 2 serves.
            _passings.Add(txHit);
        }
        #endregion

        #region tranx2 decoder protocol handling
        /// <summary>
        /// Runs on a pool thread for each connection; a failure while accepting is ignored, so
        /// accepting continues.
        /// </summary>
        private void AcceptClient(IAsyncResult result)
        {
            try
            {
                var listener = result.AsyncState as TcpListener;
                var client = listener.EndAcceptTcpClient(result);
                lock (_clients) _clients.Add(client);
                var state = new StateObject {Client = client};
                // Each client gets its own 256-byte buffer, and ReceiveCallback re-arms the read
                // after every chunk.
                client.Client.BeginReceive(state.buffer, 0, StateObject.BufferSize, SocketFlags.None, ReceiveCallback, state);
            }
            catch (Exception)
            {

            }

            // Checked under the same lock that Stop and Dispose use to clear _running, so no
            // accept is started on a stopped listener.
            lock (_listener) if (_running) _listener.BeginAcceptTcpClient(AcceptClient, _listener);
        }

        private void ReceiveCallback(IAsyncResult ar)
        {
            StateObject stateObject = null;
            TcpClient client = null;
            Socket subSocket = null;

            try
            {
                stateObject = (StateObject) ar.AsyncState;
                client = stateObject.Client;
                subSocket = client.Client;
                // Returns without re-arming, which ends reading for this client.
                if (!subSocket.Connected) return;

                var bytesRead = subSocket.EndReceive(ar);
                // Zero bytes means the peer closed the connection, so the client is removed and
                // closed.
                if (bytesRead > 0)
                {
                    ParseCommand(Encoding.ASCII.GetString(stateObject.buffer, 0, bytesRead));
                    subSocket.BeginReceive(stateObject.buffer, 0, StateObject.BufferSize, SocketFlags.None, ReceiveCallback, stateObject);
                }
                else
                {
                    lock (_clients) _clients.Remove(client);
                    subSocket.Close();
                    subSocket.Dispose();
                    client.Close();
                }
            }
            catch (SocketException ex)
            {
                // Only these three errors drop the client; other socket errors end the read loop
                // but leave the client listed.
                if (ex.SocketErrorCode == SocketError.ConnectionReset ||
                    ex.SocketErrorCode == SocketError.ConnectionAborted ||
                    ex.SocketErrorCode == SocketError.NotConnected)
                {
                    if (client != null)
                    {
                        lock (_clients) _clients.Remove(client);
                        subSocket?.Dispose();
                        client.Close();
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                // Stop or Dispose closed the socket while its command was being answered.
            }
        }

        /// <summary>
        /// Splits a chunk on the start byte, strips the last two characters (CR LF) of each piece
        /// and handles the records in order; any exception ends handling of the chunk.
        /// </summary>
        private void ParseCommand(string commandMessage)
        {
            try
            {
                var messages = commandMessage.Split(new[] {SOR}, StringSplitOptions.RemoveEmptyEntries).Select(m => m.Substring(0, m.Length - 2));

                foreach (var message in messages)
                {
                    // Observers see each record before its CRC is checked, so rejected records are
                    // reported too.
                    _messageReceived.OnNext(message);
                    // An incoming record ends with a tab and then x plus the hex CRC, so the last
                    // tab divides body from checksum; the body keeps its final tab because the CRC
                    // covers it.
                    var crcIndex = message.LastIndexOf(Separator);
                    var providedCrc = message.Substring(crcIndex + 1);
                    var msg = message.Substring(0, crcIndex + 1);
                    var crc = _crcCalculator.CalcCrc16(msg);
                    var crcString = $"x{crc:X}";
                    // A bad CRC or a different decoder id also drops the remaining records of the
                    // chunk, because return leaves the loop.
                    if (crcString != providedCrc) return;

                    // Fields are [0] record type, [1] decoder id, [2] sequence, [3] command number
                    // and [4..] parameters; the trailing tab adds a final empty parameter.
                    var parts = msg.Split(new[] {Separator}, StringSplitOptions.None);
                    // An empty id field addresses any decoder.
                    if (!string.IsNullOrEmpty(parts[1]) && parts[1] != _decoderId.ToString()) return;

                    // A non-numeric command field is skipped without being logged.
                    if (int.TryParse(parts[3], out var intCommand))
                    {
                        var command = (EnhancedProtocolCommand) intCommand;
                        var commandParams = parts.Skip(4).ToArray();
                        // Any numeric command is logged, even one with no handler.
                        ReceivedCommands.Add(new DecoderCommand
                        {
                            Command = command, Parameters = commandParams
                        });
                        switch (command)
                        {
                            case EnhancedProtocolCommand.ResendRecord:
                                HandleResendRecord(commandParams);
                                break;
                            case EnhancedProtocolCommand.SetTime:
                                HandleSetTime(commandParams);
                                break;
                            case EnhancedProtocolCommand.GetTime:
                                HandleGetTime(commandParams);
                                break;
                            // IdentifyBoard and EchoText are logged but not answered.
                            case EnhancedProtocolCommand.IdentifyBoard:
                                break;
                            case EnhancedProtocolCommand.EchoText:
                                break;
                            case EnhancedProtocolCommand.ResendPassing:
                                HandleResendPassing(commandParams);
                                break;
                            case EnhancedProtocolCommand.AskVersion:
                                HandleAskVersion(commandParams);
                                break;
                        }

                    }
                }
            }
            catch (Exception)
            {
               
            }
        }

        /// <summary>
        /// Resends, unchanged and with its original number, the stored record whose sequence equals
        /// the first parameter; numbers outside the newest sixteen get no reply.
        /// </summary>
        private void HandleResendRecord(string[] parameters)
        {
            if (parameters.Length == 0) return;
            if (int.TryParse(parameters[0], out var seq))
            {
                var record = _sentRecords.FirstOrDefault(x => x.Item1 == seq);
                if (record != null)
                {
                    WriteMessage(record.Item2, true);
                    // Once set, this flag is never cleared here.
                    RecordResendRequested = true;
                }
            }
        }

        private void HandleSetTime(string[] parameters)
        {
            if (parameters.Length == 0) return;
            if (long.TryParse(parameters[0], out var time))
            {
                // Backdates the start so that CurrentTime equals the given seconds; 100 makes the
                // next GetTime report about 100.0.
                _startTime = DateTime.UtcNow.AddSeconds(time * -1);
                IsTimeSynchronised = true;
                WriteCommandResponse(EnhancedProtocolCommand.SetTime);
            }
        }
        
        private void HandleGetTime(string[] parameters)
        {
            var currentTime = GetTimestamp();
            WriteCommandResponse(EnhancedProtocolCommand.GetTime, currentTime.ToString());
        }

        // 1 - Sends Passing Messages from the first stored passing message record through to the last, as defined below.
        // 2 - Causes a passing to be resent, for example with another parameter you could arrange to cause
        // a particular record to be resent.Use of this code allows the decoder to arrange for passings
        // to be resent to it.
        // 3 - Enables you to interrogate the decoder for the index of the oldest and most recently
        // received records that it has a copy of and can possibly resend to you.

        private void HandleResendPassing(string[] parts)
        {


            // parts[0] selects the option; unknown options get no reply.
            if (parts.Length == 0) return;
            switch (parts[0])
            {
                case "1":
                    // Replies with the option, 0 and the number of stored passings.
                    WriteCommandResponse(EnhancedProtocolCommand.ResendPassing, parts[0], "0", _passings.Count.ToString());
                    break;
                case "2":
                {
                    if (parts.Length < 2) return;

                    // The index must lie within the stored passings; an out-of-range or
                    // non-numeric index gets no reply.
                    if (int.TryParse(parts[1], out var index) && index >= 0 && index < _passings.Count)
                    {
                        var record = _passings[index];

                        // Echoes option and index, then the passing's fields in the order of a
                        // passing record.
                        WriteCommandResponse(EnhancedProtocolCommand.ResendPassing, parts[0], parts[1], record.TxNumber.ToString(),
                            record.Timestamp.ToString(), record.Hits.ToString(), record.Signal.ToString(), record.Status.ToString());
                    }

                }
                    break;
                case "3":
                    // Replies with 0 and the last index, which is also 0 when nothing is stored.
                    WriteCommandResponse(EnhancedProtocolCommand.ResendPassing, "0", (_passings.Count > 0 ? _passings.Count - 1 : 0).ToString());
                    break;
                default:
                    return;

            }

        }

        private void HandleAskVersion(string[] parts)
        {
            // Answers with fixed quoted description and version fields.
            WriteCommandResponse(EnhancedProtocolCommand.AskVersion, $"'TranX decoder'", "'2.0'", "'Aug  2 2007'", "'01:08:46'", "'V2.0'", "1");
        }
        #endregion

        public byte GetSignal()
        {
            // Random.Next excludes its upper bound, so values run from 50 to 199.
            return (byte) generateRandomNumber(50, 200);
        }

        public byte GetHits()
        {
            return (byte) generateRandomNumber(1, 200);
        }

        public short GetNoise()
        {
            // Noise runs from 1 to 89.
            return (short) generateRandomNumber(1, 90);
        }

        private int generateRandomNumber(int min, int max)
        {
            return _rnd.Next(min, max);
        }

        /// <summary>
        /// Moving the start instant shifts all later timestamps by the same amount.
        /// </summary>
        public TimeSpan CurrentTime => DateTime.UtcNow.Subtract(_startTime);

        public double GetTimestamp()
        {
            // Rounded to three decimals: 12.34567 s gives 12.346.
            return Math.Round(CurrentTime.TotalSeconds, 3);
        }

        public long GetTimestampAsLong()
        {
            // Truncated to whole milliseconds.
            return (long) CurrentTime.TotalMilliseconds;
        }

        public Loop Id { get; set; }

        public bool IsRunning => _running;
        private bool _gpsSynchronised;
        public bool GpsSynchronised
        {
            get => _gpsSynchronised;
            set
            {
                _gpsSynchronised = value;
                // Turning GPS on fixes the reported position and moves the start to 1970, so
                // timestamps become Unix seconds; turning it off changes neither.
                if (value)
                {
                    _gpsLatLong = Tuple.Create(51.450333f, 0.286022f);
                    _startTime = Epoch;
                }
            }
        }

        public int Port { get; private set; }

        /// <summary>
        /// Receiver does not detect passings but still generates noise message
        /// </summary>
        /// <param name="txNumber"></param>
        public void Suspend(int txNumber)
        {
            // A number added twice needs two Reinstate calls, since List.Remove drops only one
            // occurrence.
            _suspendedTransponders.Add(txNumber);
        }

        public void Reinstate(int txNumber)
        {
            _suspendedTransponders.Remove(txNumber);
        }

        /// <summary>
        /// Receiver reads oldTx as newTx when creating message.  Allows you to send a new ID.
        /// </summary>
        /// <param name="oldTx"></param>
        /// <param name="newTx"></param>
        public void AddMapping(int oldTx, int newTx)
        {
            // Overwrites any earlier mapping for oldTx.
            _mappedTransponders[oldTx] = newTx;
        }

        public void RemoveMapping(int oldTx)
        {
            _mappedTransponders.Remove(oldTx);
        }

        private Tuple<float, float> _gpsLatLong;
        private TimeSpan _clockOffset;

        public bool IsSuspended(int transponderNumber)
        {
            return _suspendedTransponders.Contains(transponderNumber);
        }

        public int GetMappedTransponderId(int transponderNumber)
        {
            return _mappedTransponders.TryGetValue(transponderNumber, out var tx) ? tx : transponderNumber;
        }

        public IObservable<string> MessageSent => _messageSent;

        public IObservable<string> MessageReceived => _messageReceived;

        public void Dispose()
        {
            // Same shutdown steps as Stop.
            lock (_listener) _running = false;
            lock (_clients)
                foreach (var client in _clients.ToList())
                {
                    client.Close();
                }

            _listener.Stop();
        }

        public bool RecordResendRequested { get; private set; }

        /// <summary>
        /// The dropped record is the next one written, including a resend.
        /// </summary>
        public void SkipNextRecord()
        {
            _skipNextRecord = true;
        }

        public void SetPassings(IEnumerable<TxHit> passings)
        {
            // Appends to the stored passings rather than replacing them, so loaded passings can be
            // served by ResendPassing.
            _passings.AddRange(passings);
        }

        public void SetTime(long time)
        {
            // Like a SetTime command, but without marking the clock synchronised or replying.
            _startTime = DateTime.UtcNow.AddSeconds(time * -1);
        }
        public class TxHit
        {
            public TxHit(int txNumber, double timestamp)
            {
                TxNumber = txNumber;
                Timestamp = timestamp;
            }

            public int TxNumber { get; private set; }

            public double Timestamp { get; private set; }

            public short Hits { get; set; }

            public double Signal { get; set; }

            public ushort Status { get; set; }

            public override string ToString()
            {
                // Transponder number right-aligned in eight characters, then the timestamp.
                return $"{TxNumber.ToString().PadLeft(8)} {Timestamp}";
            }

            public override bool Equals(object obj)
            {
                // Timestamps compare in whole milliseconds, truncated: 1.2341 and 1.2349 both
                // become 1234 and count as equal.
                return obj is TxHit hit && hit.TxNumber.Equals(TxNumber) && ((long) (hit.Timestamp*1000)).Equals((long)(Timestamp * 1000));
            }

            public override int GetHashCode()
            {
                return TxNumber.GetHashCode() * 397 ^ Timestamp.GetHashCode() * 397;
            }
        }

        private class StateObject
        {
            // Client socket.
            public TcpClient Client = null;

            // Size of receive buffer.
            public const int BufferSize = 256;

            // Receive buffer.
            public byte[] buffer = new byte[BufferSize];
        }
    }

    /// <summary>
    /// A parsed incoming command as logged in ReceivedCommands.
    /// </summary>
    public class DecoderCommand
    {
        public EnhancedProtocolCommand Command { get; set; }
        public string[] Parameters { get; set; }
    }
}
