/*
 * Drives a serial-attached photocell by writing framed ASCII time messages to a port opened at
 * construction. Start records a timestamp offset, marks the cell running and sends a Photocell1
 * aux passing through the decoder. It then sends a zero-time message after a short delay. While
 * running, Send turns each absolute timestamp into time elapsed since Start and writes it as a
 * frame. Every written message is also published on MessageSent. Stop writes a fixed message
 * before clearing the running flag.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading.Tasks;

namespace TranxDecoderSimulator.Decoder.Photocells
{
    public class MicrogateRei2Photocell : IPhotocell
    {
        private readonly IDecoder _decoders;

        private readonly SerialPort _port;

        private bool _running;


        private Subject<string> _messageSent = new Subject<string>();

        private long _timestampOffset = 0;

        public MicrogateRei2Photocell(IDecoder decoders, string port)
        {
            // The port opens here, so any exception from Open escapes the constructor and the
            // object is never created.
            _port = new SerialPort(port, 9600, Parity.None);
            _port.Open();
            _decoders = decoders;
        }

        public IObservable<string> MessageSent { get => _messageSent; }

        public void Send(Loop loop, long timestamp, int type)
        {
            // Triggers before Start or after Stop are dropped without writing anything.
            if (!_running)
                return;
            var ms = timestamp-_timestampOffset;
            Debug.WriteLine($"CELL - timestamp: {timestamp} offset: {_timestampOffset} calculated: {ms}");
            InternalSend(type, ms, $"[{timestamp} {_timestampOffset}]");
        }

        private void InternalSend(int type, long timestamp, string additionalInfo=null)
        {
            // Splits milliseconds into clock fields. For example, 3723456 gives ms 456, sec 3, min
            // 2 and hr 1. The result is "01:02:03.45,050,type", because only the first two digits
            // of the zero-padded milliseconds are kept.
            var ms = (timestamp) % 1000;
            var sec = (timestamp / 1000) % 60;
            var min = ((timestamp / 1000) / 60) % 60;
            var hr = (((timestamp / 1000) / 60) / 60) % 60;
            var message = $"{hr:D2}:{min:D2}:{sec:D2}.{ms.ToString("D3").Substring(0,2)},050,{type}";
            SendMessage(message, additionalInfo);
        }

        private void SendMessage(string message, string additionalInfo=null)
        {
            // Each frame is byte 2 (STX), the ASCII text, byte 0x99, then byte 3 (ETX).
            var bytes = (new byte[] { 2 }.Concat(Encoding.ASCII.GetBytes(message)).Concat(new byte[] { 0x99, 3 })).ToArray();
            _port.Write(bytes,0, bytes.Length);
            _messageSent.OnNext(message + " "+additionalInfo);
        }

        public void Start(long timestamp)
        {
            Debug.WriteLine($"Starting cell - timestamp: {timestamp}");
            _timestampOffset = timestamp;
            _running = true;
            _decoders.SendAux(Loop.SF, AuxChannel.Photocell1,  timestamp);
            // Runs on a pool thread, so this zero-time frame can be written after Start returns
            // and alongside other writes.
            Task.Run(async () =>
            {
                await Task.Delay(250);
                InternalSend(0, 0, null);
            });
        }

        public void Stop()
        {
            // This frame is written before _running is cleared.
            SendMessage("00:00:00.20,000,0", null);
            _running = false;
        }


        public void Dispose()
        {
            _port.Dispose();
        }
    }
}
