/*
 * Serial-port transport for the Chronelec V3 decoder base. Starting opens the port at 19200 baud
 * with no parity and launches a long-running read loop that passes each received chunk to
 * OnDataReceived, while Send writes whole messages to the port.
 */
using System.IO.Ports;
using System.Threading.Tasks;

namespace TranxDecoderSimulator.Decoder
{
    public class ChronelecV3SerialDecoder : ChronelecV3DecoderBase
    {
        readonly string _port;
        SerialPort _serialPort;

        public ChronelecV3SerialDecoder(string port)
        {
            _port = port;
        }

        protected override void InternalStart()
        {
            // A restart disposes the previous port before opening a new one.
            if (_serialPort != null)
                _serialPort.Dispose();

            _serialPort = new SerialPort(_port, 19200, Parity.None);
            _serialPort.Open();

            Task.Factory.StartNew(() => ReadLoop(), TaskCreationOptions.LongRunning);
        }

        protected override void Send(byte[] message)
        {
            _serialPort.Write(message, 0, message.Length);
        }

        void ReadLoop()
        {
            var buffer = new byte[1024];
            int bytesReceived;

            // The loop ends only when Read returns 0. The single buffer is reused, so bytes handed
            // to OnDataReceived are overwritten by the next read.
            while((bytesReceived=_serialPort.Read(buffer, 0,1024))>0)
            {
                OnDataReceived(buffer, 0, bytesReceived);
            }
        }
    }
}
