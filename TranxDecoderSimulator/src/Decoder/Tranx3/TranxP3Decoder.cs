/*
 * Presents six Tranx3Decoder instances, one per loop, as a single decoder keyed by Loop. The
 * start/finish instance supplies the clock and timestamps. Passings go through a suspension check,
 * then through an optional transponder remapping, then to the decoder for the requested loop.
 * Enabling any loop for the first time fixes one shared start time on all six decoders, so loops
 * enabled later keep the same time base. Sent and received messages from all loops are merged into
 * streams tagged with their loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;

namespace TranxDecoderSimulator.Decoder.Tranx3
{
    public class TranxP3Decoder : IDecoder
    {
        /// <summary>
        /// Built from the Id of each instance, so every Loop value used here maps to exactly one
        /// instance.
        /// </summary>
        private readonly Dictionary<Loop, Tranx3Decoder> _decoders;
        private readonly Tranx3Decoder _startFinishDecoder;
        private readonly Tranx3Decoder _pitInDecoder;
        private readonly Tranx3Decoder _split1Decoder;
        private readonly Tranx3Decoder _split2Decoder;
        private readonly Tranx3Decoder _split3Decoder;
        private readonly Tranx3Decoder _pitOutDecoder;
        private DateTime _startTime = DateTime.MinValue;
        private bool _isGpsSynchronised;

        private readonly List<int> _suspendedTransponders = new List<int>();

        /// <summary>
        /// Maps an incoming transponder number to the number actually sent. Entries are looked up
        /// once, not chained.
        /// </summary>
        private readonly Dictionary<int, int> _txMap = new Dictionary<int, int>();
        private readonly Subject<Tuple<int, bool>> _suspendStateChanged = new Subject<Tuple<int, bool>>();

        public TranxP3Decoder()
        {
            _startFinishDecoder = new Tranx3Decoder(5403, 270050){Id=Loop.SF};
            _pitInDecoder = new Tranx3Decoder(5404, 270051) { Id = Loop.PIn };
            _split1Decoder = new Tranx3Decoder(5405, 270052) { Id = Loop.S1 };
            _split2Decoder = new Tranx3Decoder(5406, 270053) { Id = Loop.S2 };
            _split3Decoder = new Tranx3Decoder(5407, 270054) { Id = Loop.S3 };
            _pitOutDecoder = new Tranx3Decoder(5408, 270055) { Id = Loop.POut };
            _decoders = new[] { _startFinishDecoder, _pitInDecoder, _pitOutDecoder, _split1Decoder, _split2Decoder, _split3Decoder }.ToDictionary(x=>x.Id);
        }

        public TimeSpan CurrentTime => _startFinishDecoder.CurrentTime;

        public double GetTimestamp()
        {
            // Divides the start/finish decoder's raw timestamp by 1000.0. SendPassing multiplies
            // by 1000 to convert back.
            return _startFinishDecoder.GetTimestamp() / 1000.0;
        }

        public long GetTimestampAsLong()
        {
            return (long) _startFinishDecoder.GetTimestamp();
        }

        public int NumberOfSectors
        {
            get
            {
                // Reports the highest running split. If S3 is running while S1 is stopped, the
                // result is still 3.
                if (_split3Decoder.IsRunning)
                    return 3;
                if (_split2Decoder.IsRunning)
                    return 2;
                if (_split1Decoder.IsRunning)
                    return 1;
                return 0;
            }
        }
        /// <summary>
        /// Each read builds a new merged observable, and every item carries the loop it came from.
        /// </summary>
        public IObservable<Tuple<Loop, string>> MessageSent =>
            _startFinishDecoder.MessageSent.Select(x => Tuple.Create(Loop.SF, x))
            .Merge(_split1Decoder.MessageSent.Select(x => Tuple.Create(Loop.S1, x)))
            .Merge(_split2Decoder.MessageSent.Select(x => Tuple.Create(Loop.S2, x)))
            .Merge(_split3Decoder.MessageSent.Select(x => Tuple.Create(Loop.S3, x)))
            .Merge(_pitInDecoder.MessageSent.Select(x => Tuple.Create(Loop.PIn, x)))
            .Merge(_pitOutDecoder.MessageSent.Select(x => Tuple.Create(Loop.POut, x)));

        public IObservable<Tuple<Loop, string>> MessageReceived => 
            _startFinishDecoder.MessageReceived.Select(x => Tuple.Create(Loop.SF, x))
            .Merge(_split1Decoder.MessageReceived.Select(x => Tuple.Create(Loop.S1, x)))
            .Merge(_split2Decoder.MessageReceived.Select(x => Tuple.Create(Loop.S2, x)))
            .Merge(_split3Decoder.MessageReceived.Select(x => Tuple.Create(Loop.S3, x)))
            .Merge(_pitInDecoder.MessageReceived.Select(x => Tuple.Create(Loop.PIn, x)))
            .Merge(_pitOutDecoder.MessageReceived.Select(x => Tuple.Create(Loop.POut, x)));


        public IObservable<Tuple<int, bool>> SuspendStateChanged { get => _suspendStateChanged; }

        public bool IsGpsSynchronised
        {
            get => _isGpsSynchronised;
            set
            {
                _isGpsSynchronised = value;
                // Pushes the flag to every loop decoder, whether or not that decoder is running.
                foreach (var decoder in _decoders)
                {
                    decoder.Value.GpsSynchronised = value;
                }
            }
        }

        /// <summary>
        /// Returns true if the loop is enabled
        /// </summary>
        /// <param name="loop"></param>
        /// <returns></returns>
        public bool LoopEnabled(Loop loop)
        {
            if (_decoders.TryGetValue(loop, out var loopDecoder))
            {
                return loopDecoder.IsRunning;
            }
            return false;
        }

        public void AddMapping(int mappedOldTx, int mappedNewTx)
        {
            // Overwrites any existing mapping for the same source number.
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

        private void ResetTime()
        {
            // Every decoder gets the same UTC start instant, and time sync is marked false until
            // something sets it again.
            _startTime = DateTime.UtcNow;
            foreach (var tranx3Decoder in _decoders.Values)
                tranx3Decoder.ResetTime(_startTime);
            this.IsTimeSynchronised = false;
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

        public void Suspend(int mappedTx)
        {
            // The list allows duplicates. List.Remove drops only one occurrence, so a number
            // suspended twice must be reinstated twice.
            _suspendedTransponders.Add(mappedTx);
            _suspendStateChanged.OnNext(Tuple.Create(mappedTx, true));
        }

        public void Reinstate(int transponderId)
        {
            _suspendedTransponders.Remove(transponderId);
            // Publishes false even when the number was not suspended.
            _suspendStateChanged.OnNext(Tuple.Create(transponderId, false));
        }

        public void Hit(Loop loop, int txpNo)
        {
            SendPassing(loop, txpNo);
        }

        public void SendAux(Loop loop, AuxChannel channel, long? timestamp)
        {
            // A channel not listed below leaves code 0, which is sent as transponder 0.
            int code=0;
            switch (channel)
            {
                case AuxChannel.Photocell1: code = 9991; break;
                case AuxChannel.Photocell2: code = 9992; break;
                case AuxChannel.Sync: code = 9993; break;
            }
            // Always sends on the start/finish loop, whatever loop is passed. A null timestamp
            // stays null and makes the decoder use its current time. For example, 12345 becomes
            // 12.345 here, and SendPassing multiplies it back to 12345. Aux codes also go through
            // the suspension and mapping checks.
            SendPassing(Loop.SF, code, timestamp / 1000.0);
        }
        public void SendPassing(Loop loop, int txpNo)
        {
            SendPassing(loop, txpNo, null);
        }
        public void SendPassing(Loop loop, int txpNo, double? timestamp)
        {
            // The suspension check uses the number before mapping, so suspending a mapped target
            // number does not block its source.
            if (_suspendedTransponders.Contains(txpNo))
                return;

            if (_txMap.TryGetValue(txpNo, out var mappedTx))
                txpNo = mappedTx;
            // A loop with no decoder drops the passing silently.
            if (_decoders.TryGetValue(loop, out var decoder))
            {
                // Without a timestamp, the loop's own decoder supplies the current time rather
                // than the start/finish decoder.
                var ts = timestamp.HasValue ? (ulong?) (timestamp.Value * 1000) : decoder.GetTimestamp();
                decoder.SendPassing(txpNo, ts.Value);
            }
        }

        public void SendPassing(Loop loop, int txpNo, short hits, int signal, double timestamp, ushort? crcOverride = null, bool lowBattery = false, bool utc=false, bool gpsSync=false)
        {
            if (_suspendedTransponders.Contains(txpNo))
                return;
            if (_txMap.TryGetValue(txpNo, out var mappedTx))
                txpNo = mappedTx;
            if (_decoders.TryGetValue(loop, out var decoder))
                decoder.SendPassing(txpNo, (ushort) hits, (byte) signal, (ulong) (timestamp*1000), lowBattery, crcOverride, utc, gpsSync);
        }

        public void UseGpsTime()
        {
            
        }

        private Tuple<string, Loop> StartDecoder(Tranx3Decoder decoder )
        {
            // DateTime.MinValue marks "never started", so only the first enabled loop resets time.
            // Later enables, or re-enabling a stopped loop, keep the original start time.
            if(_startTime==DateTime.MinValue) ResetTime();
            decoder.Start();
            // Returns the decoder's Port as text together with its loop, so callers can show where
            // the loop is served.
            return Tuple.Create(decoder.Port.ToString(), decoder.Id);
        }
    }
}
