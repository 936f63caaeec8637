/*
 * Adapts one Chronelec V3 decoder to the IDecoder interface by mapping each supported Loop to a
 * ChronelecChannel and forwarding passings and aux cells to the wrapped ChronelecV3DecoderBase.
 * Each channel has an on/off flag, set by the Enable and Disable methods, and anything sent to a
 * disabled channel is dropped. Before a passing is forwarded, suspended transponder numbers are
 * filtered out and then any number remapping is applied. Time values and message streams come from
 * the wrapped decoder, which every Enable call starts. S3 has no channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace TranxDecoderSimulator.Decoder
{
    public class ChronelecV3Decoder : IDecoder
    {
        readonly ChronelecV3DecoderBase _decoder;
        /// <summary>
        /// All flags start off, and only EnableDecoder and DisableDecoder change them. Its keys
        /// match _loopMap exactly, so a lookup with a channel found there always succeeds.
        /// </summary>
        readonly Dictionary<ChronelecChannel, bool> _channelStates = new Dictionary<ChronelecChannel, bool>()
        {
            { ChronelecChannel.STA, false },
            { ChronelecChannel.B01, false },
            { ChronelecChannel.B02, false },
            { ChronelecChannel.B03, false },
            { ChronelecChannel.B04, false },
        };
        /// <summary>
        /// A fixed one-to-one table that is read both ways: by key when enabling, and by value when
        /// a Loop comes in. Loop.S3 has no entry.
        /// </summary>
        readonly Dictionary<ChronelecChannel, Loop> _loopMap = new Dictionary<ChronelecChannel, Loop>()
        {
            { ChronelecChannel.STA, Loop.SF },
            { ChronelecChannel.B01, Loop.PIn },
            { ChronelecChannel.B02, Loop.POut },
            { ChronelecChannel.B03, Loop.S1 },
            { ChronelecChannel.B04, Loop.S2 },
        };

        /// <summary>
        /// This is a list, not a set. Suspending the same number twice adds it twice, and each
        /// Reinstate removes one copy, so two reinstatements are needed before that number passes
        /// again.
        /// </summary>
        readonly List<int> _suspendedTransponders = new List<int>();
        /// <summary>
        /// Old-to-new transponder numbers. They are applied after the suspension check, so
        /// suspension is matched against the number as it was received.
        /// </summary>
        readonly Dictionary<int, int> _txMap = new Dictionary<int, int>();

        readonly Subject<Tuple<int, bool>> _suspendStateChanged = new Subject<Tuple<int, bool>>();

        public ChronelecV3Decoder(ChronelecV3DecoderBase decoder)
        {
            _decoder = decoder;
        }

        public Tuple<string, Loop> EnableStartFinish()
        {
            return EnableDecoder(ChronelecChannel.STA);
        }

        public void DisableStartFinish()
        {
            DisableDecoder(ChronelecChannel.STA);
        }

        public Tuple<string, Loop> EnableS1()
        {
            return EnableDecoder(ChronelecChannel.B03);
        }

        public void DisableS1()
        {
            DisableDecoder(ChronelecChannel.B03);
        }

        public Tuple<string, Loop> EnableS2()
        {
            return EnableDecoder(ChronelecChannel.B04);
        }

        public void DisableS2()
        {
            DisableDecoder(ChronelecChannel.B04);
        }

        public Tuple<string, Loop> EnableS3()
        {
            throw new NotSupportedException();
        }

        public void DisableS3()
        {
            throw new NotSupportedException();
        }

        public Tuple<string, Loop> EnablePitIn()
        {
            return EnableDecoder(ChronelecChannel.B01);
        }

        public void DisablePitIn()
        {
            DisableDecoder(ChronelecChannel.B01);
        }

        public Tuple<string, Loop> EnablePitOut()
        {
            return EnableDecoder(ChronelecChannel.B02);
        }

        public void DisablePitOut()
        {
            DisableDecoder(ChronelecChannel.B02);
        }

        public void Suspend(int mappedTx)
        {
            _suspendedTransponders.Add(mappedTx);

            // Publishes (number, true) on every call, even when the number was already suspended.
            _suspendStateChanged.OnNext(Tuple.Create(mappedTx, true));
        }

        public void Reinstate(int transponderId)
        {
            _suspendedTransponders.Remove(transponderId);

            _suspendStateChanged.OnNext(Tuple.Create(transponderId, false));
        }

        public void Hit(Loop loop, int txpNo)
        {
            SendPassing(loop, txpNo);
        }

        public void SendAux(Loop loop, AuxChannel auxChannel, long? timestamp)
        {
            // First throws InvalidOperationException for a Loop with no channel, such as S3.
            var channel = _loopMap.First(x => x.Value == loop);

            if (!_channelStates[channel.Key]) return;

            // Photocell1 is sent as cell value 0xFF, and every other aux channel, including Sync,
            // as 0x00.
            var cell = auxChannel == AuxChannel.Photocell1 ? (uint) 0xFF : (uint) 0x00;

            _decoder.SendCell(channel.Key, cell, timestamp);
        }

        public void SendPassing(Loop loop, int txpNo)
        {
            // Suspension is checked before mapping. For example, with a mapping of 12→40, a
            // suspended 12 is dropped, but a suspended 40 still lets 12 through as 40.
            if (_suspendedTransponders.Contains(txpNo)) return;

            if (_txMap.TryGetValue(txpNo, out var newTx)) txpNo = newTx;

            var channel = _loopMap.First(x => x.Value == loop);

            if (!_channelStates[channel.Key]) return;

            _decoder.SendPassing(channel.Key, (uint) txpNo);
        }

        public void SendPassing(Loop loop, int txpNo, short hits, int signal, double timestamp, ushort? crcOverride = null, bool lowBattery = false, bool utc = false, bool gpsSync = false)
        {
            if (_suspendedTransponders.Contains(txpNo)) return;

            if (_txMap.TryGetValue(txpNo, out var newTx)) txpNo = newTx;

            var channel = _loopMap.First(x => x.Value == loop);

            if (!_channelStates[channel.Key]) return;

            // Low battery is sent as battery byte 3, and otherwise as 0.
            var battery = (byte)(lowBattery ? 3 : 0);

            _decoder.SendPassing(channel.Key, (uint) txpNo, timestamp, (short)signal, (short)hits, battery);
        }

        public void UseGpsTime()
        {}

        public TimeSpan CurrentTime => _decoder.CurrentTime();

        public double GetTimestamp() => _decoder.CurrentTimestamp();

        public long GetTimestampAsLong() => _decoder.CurrentTimestampAsLong();

        /// <summary>
        /// B04 on gives 2 even when B03 is off, and B03 on its own gives 1.
        /// </summary>
        public int NumberOfSectors {
            get
            {
                if (_channelStates[ChronelecChannel.B04]) return 2;
                if (_channelStates[ChronelecChannel.B03]) return 1;

                return 0;
            }
        }

        public IObservable<Tuple<Loop, string>> MessageSent
        {
            get
            {
                return _decoder.MessageSent;
            }
        }
        public IObservable<Tuple<Loop, string>> MessageReceived
        {
            get
            {
                return _decoder.MessageReceived;
            }
        }

        public IObservable<Tuple<int, bool>> SuspendStateChanged => _suspendStateChanged;

        public bool IsGpsSynchronised { get; set; }

        /// <summary>
        /// Where is used instead of First, so a loop with no channel returns false rather than
        /// throwing.
        /// </summary>
        public bool LoopEnabled(Loop loop)
        {
            var channel = _loopMap.Where(x => x.Value == loop);

            return channel.Any(l => _channelStates[l.Key]);
        }

        public void AddMapping(int mappedOldTx, int mappedNewTx)
        {
            _txMap[mappedOldTx] = mappedNewTx;
        }

        public void RemoveMapping(int tx)
        {
            _txMap.Remove(tx);
        }

        /// <summary>
        /// Starts the wrapped decoder on every enable, before the channel is marked on. Returns the
        /// channel name, e.g. "STA", with its Loop.
        /// </summary>
        Tuple<string, Loop> EnableDecoder(ChronelecChannel channel)
        {
            _decoder.Start();

            _channelStates[channel] = true;

            return Tuple.Create(channel.ToString(), _loopMap[channel]);
        }

        void DisableDecoder(ChronelecChannel channel)
        {
            _channelStates[channel] = false;
        }
    }
}
