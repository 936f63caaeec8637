/*
 * Simulates a Tranx setup as six separate Tranx2Decoder instances, one per Loop, each built with
 * its own fixed pair of constructor numbers and an optional random clock offset. Enable and
 * Disable start and stop the matching instance, and the first start of any of them sets one shared
 * start time for all six. Passings go through a suspension filter and a transponder remapping
 * before reaching the instance for their loop. Aux signals become passings of reserved transponder
 * numbers on the start/finish loop. Time is read from the start/finish instance, and message
 * streams are merged from all six and tagged with their Loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace TranxDecoderSimulator.Decoder
{
    public class TranxDecoder : IDecoder
    {
        readonly Dictionary<Loop, Tranx2Decoder> _decoders;
        readonly Tranx2Decoder _startFinishDecoder;
        readonly Tranx2Decoder _pitInDecoder;
        readonly Tranx2Decoder _split1Decoder;
        readonly Tranx2Decoder _split2Decoder;
        readonly Tranx2Decoder _split3Decoder;
        readonly Tranx2Decoder _pitOutDecoder;
        DateTime _startTime;
        bool _isGpsSynchronised;

        readonly List<int> _suspendedTransponders = new List<int>();
        readonly Dictionary<int, int> _txMap = new Dictionary<int, int>();

        readonly Subject<Tuple<int, bool>> _suspendStateChanged = new Subject<Tuple<int, bool>>();

        public TranxDecoder(bool randomizeClocks)
        {
            var random = new Random();

            // With randomizeClocks, each instance gets its own offset of 0 to 9999 whole seconds,
            // since Next excludes 10000. Otherwise every offset is zero.
            _startFinishDecoder = new Tranx2Decoder(5100, 15, randomizeClocks ? TimeSpan.FromSeconds(random.Next(0, 10000)) : TimeSpan.Zero) { Id = Loop.SF };
            _pitInDecoder = new Tranx2Decoder(5200, 25, randomizeClocks ? TimeSpan.FromSeconds(random.Next(0, 10000)) : TimeSpan.Zero) { Id = Loop.PIn };
            _split1Decoder = new Tranx2Decoder(5300, 35, randomizeClocks ? TimeSpan.FromSeconds(random.Next(0, 10000)) : TimeSpan.Zero) { Id = Loop.S1 };
            _split2Decoder = new Tranx2Decoder(5400, 45, randomizeClocks ? TimeSpan.FromSeconds(random.Next(0, 10000)) : TimeSpan.Zero) { Id = Loop.S2 };
            _split3Decoder = new Tranx2Decoder(5500, 55, randomizeClocks ? TimeSpan.FromSeconds(random.Next(0, 10000)) : TimeSpan.Zero) { Id = Loop.S3 };
            _pitOutDecoder = new Tranx2Decoder(5600, 65, randomizeClocks ? TimeSpan.FromSeconds(random.Next(0, 10000)) : TimeSpan.Zero) { Id = Loop.POut };

            // ToDictionary keys by Id, so the six Ids set above must be distinct or this throws.
            // Every lookup by Loop below goes through this map.
            _decoders = new[] { _startFinishDecoder, _pitInDecoder, _pitOutDecoder, _split1Decoder, _split2Decoder, _split3Decoder }.ToDictionary(x => x.Id);
        }

        public TimeSpan CurrentTime => _startFinishDecoder.CurrentTime;

        public double GetTimestamp() => _startFinishDecoder.GetTimestamp();

        public long GetTimestampAsLong() => _startFinishDecoder.GetTimestampAsLong();

        /// <summary>
        /// The highest running split wins: S3 running gives 3 even if S1 and S2 are stopped.
        /// </summary>
        public int NumberOfSectors {
            get
            {
                if (_split3Decoder.IsRunning) return 3;
                if (_split2Decoder.IsRunning) return 2;
                if (_split1Decoder.IsRunning) return 1;
 
                return 0;
            }
        }

        public IObservable<Tuple<Loop, string>> MessageSent
        {
            get
            {
                // Each call of the getter builds a new merged stream, in which each string is
                // tagged with the Loop of the instance that produced it.
                return _startFinishDecoder.MessageSent.Select(x => Tuple.Create(Loop.SF, x))
                    .Merge(_split1Decoder.MessageSent.Select(x => Tuple.Create(Loop.S1, x)))
                    .Merge(_split2Decoder.MessageSent.Select(x => Tuple.Create(Loop.S2, x)))
                    .Merge(_split3Decoder.MessageSent.Select(x => Tuple.Create(Loop.S3, x)))
                    .Merge(_pitInDecoder.MessageSent.Select(x => Tuple.Create(Loop.PIn, x)))
                    .Merge(_pitOutDecoder.MessageSent.Select(x => Tuple.Create(Loop.POut, x)));
            }
        }
        public IObservable<Tuple<Loop, string>> MessageReceived
        {
            get
            {
                return _startFinishDecoder.MessageReceived.Select(x => Tuple.Create(Loop.SF, x))
                    .Merge(_split1Decoder.MessageReceived.Select(x => Tuple.Create(Loop.S1, x)))
                    .Merge(_split2Decoder.MessageReceived.Select(x => Tuple.Create(Loop.S2, x)))
                    .Merge(_split3Decoder.MessageReceived.Select(x => Tuple.Create(Loop.S3, x)))
                    .Merge(_pitInDecoder.MessageReceived.Select(x => Tuple.Create(Loop.PIn, x)))
                    .Merge(_pitOutDecoder.MessageReceived.Select(x => Tuple.Create(Loop.POut, x)));
            }
        }

        public IObservable<Tuple<int, bool>> SuspendStateChanged => _suspendStateChanged;

        /// <summary>
        /// The setter pushes the value to all six instances, whether they are running or not.
        /// </summary>
        public bool IsGpsSynchronised
        {
            get => _isGpsSynchronised;
            set
            {
                _isGpsSynchronised = value;
                foreach(var pair in _decoders)
                {
                    pair.Value.GpsSynchronised = value;
                }
            }
        }

        public bool LoopEnabled(Loop loop)
        {
            if (_decoders.TryGetValue(loop, out var decoder)) return decoder.IsRunning;

            return false;
        }

        public void AddMapping(int mappedOldTx, int mappedNewTx)
        {
            _txMap[mappedOldTx] = mappedNewTx;
        }

        public void RemoveMapping(int tx)
        {
            _txMap.Remove(tx);
        }

        public Tuple<string, Loop> EnableStartFinish()
        {
            return StartDecoder(_startFinishDecoder);
        }

        /// <summary>
        /// Gives every instance the same start time so their timestamps share one base, and clears
        /// IsTimeSynchronised. Its only caller is StartDecoder.
        /// </summary>
        void ResetTime()
        {
            _startTime = DateTime.UtcNow;

            foreach (var decoder in _decoders.Values)
                decoder.ResetTime(_startTime);

            IsTimeSynchronised = false;
        }

        public bool IsTimeSynchronised { get; private set; }

        public void DisableStartFinish()
        {
            _startFinishDecoder.Stop();
        }

        public Tuple<string, Loop> EnableS1()
        {
            return StartDecoder(_split1Decoder);
        }

        public void DisableS1()
        {
            _split1Decoder.Stop();
        }

        public Tuple<string, Loop> EnableS2()
        {
            return StartDecoder(_split2Decoder);
        }

        public void DisableS2()
        {
            _split2Decoder.Stop();
        }
        
        public Tuple<string, Loop> EnableS3()
        {
            return StartDecoder(_split3Decoder);
        }

        public void DisableS3()
        {
            _split3Decoder.Stop();
        }

        public Tuple<string, Loop> EnablePitIn()
        {
            return StartDecoder(_pitInDecoder);
        }

        public void DisablePitIn()
        {
            _pitInDecoder.Stop();
        }

        public Tuple<string, Loop> EnablePitOut()
        {
            return StartDecoder(_pitOutDecoder);
        }

        public void DisablePitOut()
        {
            _pitOutDecoder.Stop();
        }

        /// <summary>
        /// Duplicates are kept in the list, and each Reinstate removes one copy. Both Suspend and
        /// Reinstate publish the new state on every call.
        /// </summary>
        public void Suspend(int mappedTx)
        {
            _suspendedTransponders.Add(mappedTx);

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

        public void SendAux(Loop loop, AuxChannel channel, long? timestamp)
        {
            // An AuxChannel not matched below leaves txp at 0, so it is sent as transponder 0.
            var txp = 0;

            switch (channel)
            {
                case AuxChannel.Photocell1:
                    txp = 9991;
                    break;
                case AuxChannel.Photocell2:
                    txp = 9992;
                    break;
                case AuxChannel.Sync:
                    txp = 9993;
                    break;
            }

            // Sent on SF, and the millisecond timestamp becomes seconds, e.g. 90500
            // gives 90.5. Suspensions and mappings of 9991 to 9993 apply here too.
            SendPassing(Loop.SF, txp, timestamp == null ? null : (double?)timestamp.Value / 1000);
        }

        public void SendPassing(Loop loop, int txpNo)
        {
            SendPassing(loop, txpNo, null);
        }

        /// <summary>
        /// Suspension is checked before remapping. A loop with no instance drops the passing, and a
        /// null timestamp takes that instance's current timestamp.
        /// </summary>
        public void SendPassing(Loop loop, int txpNo, double? timestamp)
        {
            if (_suspendedTransponders.Contains(txpNo)) return;

            if (_txMap.TryGetValue(txpNo, out var newTx)) txpNo = newTx;

            if (_decoders.TryGetValue(loop, out var decoder))
            {
                decoder.SendPassing(txpNo, timestamp.HasValue ? timestamp.Value : decoder.GetTimestamp());
            }
        }

        public void SendPassing(Loop loop, int txpNo, short hits, int signal, double timestamp, ushort? crcOverride = null, bool lowBattery = false, bool utc = false, bool gpsSync = false)
        {
            if (_suspendedTransponders.Contains(txpNo)) return;

            if (_txMap.TryGetValue(txpNo, out var newTx)) txpNo = newTx;

            // Low battery is passed on as 1, and otherwise as 0. The other arguments reach the
            // loop's instance unchanged.
            var battery = (ushort)(lowBattery ? 1 : 0);

            if (_decoders.TryGetValue(loop, out var decoder))
                decoder.SendPassing(txpNo, hits, signal, timestamp, battery, crcOverride, utc, gpsSync);
        }

        public void UseGpsTime()
        { 
        }

        Tuple<string, Loop> StartDecoder(Tranx2Decoder decoder)
        {
            // _startTime stays DateTime.MinValue until the first enable, so only that call resets
            // time. Later enables, including restarting a stopped loop, keep the shared base.
            if (_startTime == DateTime.MinValue)
                ResetTime();

            decoder.Start();

            // Returns the instance's Port as text together with its Loop.
            return Tuple.Create(decoder.Port.ToString(), decoder.Id);
        }
    }
}
