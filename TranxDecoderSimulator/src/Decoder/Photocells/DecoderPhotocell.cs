/*
 * Forwards each photocell trigger to the decoder as a Photocell1 auxiliary passing on the given
 * loop, ignoring the type argument; start, stop and dispose do nothing.
 */
using System;
using System.IO.Ports;
using System.Reactive.Subjects;
using System.Text;

namespace TranxDecoderSimulator.Decoder.Photocells
{
    public class DecoderPhotocell : IPhotocell
    {
        private readonly IDecoder _decoders;

        public DecoderPhotocell(IDecoder decoders)
        {
            _decoders = decoders;
        }

        /// <summary>
        /// Each read returns a fresh subject that this class never pushes to, so subscribers
        /// receive no messages.
        /// </summary>
        public IObservable<string> MessageSent { get => new Subject<string>(); }

        public void Send(Loop loop, long timestamp, int type)
        {
            _decoders.SendAux(loop, AuxChannel.Photocell1, timestamp);
        }

        public void Start(long timestamp)
        {
        }

        public void Stop()
        {
            
        }

        public void Dispose()
        {

        }
    }
}
