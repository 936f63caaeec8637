/*
 * Simulates a timing decoder that talks a line-based protocol over a transport supplied by a
 * subclass. Passings are turned into checksummed text lines and queued. A background worker sends
 * them one at a time, waiting up to 2 s for an acknowledgement and resending the same line until
 * one arrives. Incoming bytes are buffered and scanned for acknowledge, status, start and stop
 * sequences. Start and stop switch the running clock that stamps passings and decide whether
 * passings are accepted at all. A nested, parameterised CRC calculator with its own catalogue and
 * self-test sits alongside.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using TranxDecoderSimulator.Extensions;
using System.Text;
using System.Diagnostics;

namespace TranxDecoderSimulator.Decoder
{
    /// <summary>
    /// Derived classes provide the transport through Send and InternalStart, and must pass every
    /// received chunk to OnDataReceived, which drives acknowledgements and the start/stop state.
    /// </summary>
    public abstract class ChronelecV3DecoderBase
    {
        #region Private fields

        #region CRC calculation
		/// <summary>
		/// Generic CRC engine described by a CrcParameters entry. Widths above 7 use a 256-entry
		/// lookup table; narrower widths use the bitwise loop, because the table code shifts by
		/// Width - 8.
		/// </summary>
		private class Crc
		{
			#region Tests
		    /// <summary>
		    /// Self-test over the whole catalogue. For each width above 7 it compares the table and
		    /// bitwise results on 1000 random arrays of 0–255 bytes, reporting only the first
		    /// mismatch per entry. Every entry is then checked against its CheckValue for the ASCII
		    /// string "123456789".
		    /// </summary>
		    public static void DoCRCTests()
			{
				const string hw = "123456789";
				var bytes = Encoding.ASCII.GetBytes(hw);
	
				foreach (var crcPrm in SCrcParams)
				{
					var crc = new Crc(crcPrm);
	
					if (crcPrm.Width > 7)
					{
						var rnd = new Random();
						for (var i=0; i<1000; i++)
						{ 
							var len = rnd.Next(256);
							var dataArray = new byte[len];
							for (var idx = 0; idx < len; idx++)
							{
								dataArray[idx] = (byte) (rnd.Next(256) & 0xff);
							}
	
							var tbVersion = crc.CalculateCrcByTable(dataArray, len);
							var dirVersion = crc.CalculateCrcDirect(dataArray, len);
	
							if (tbVersion != dirVersion)
							{
								Console.WriteLine("CRC '{0}': Table-driven and direct algorithm mismatch: table=0x{1:x8}, direct=0x{2:x8}", crcPrm.Names[0], tbVersion, dirVersion);
								break;
							}
						}
					}
	
					var crcResult = crc.CalculateCrc(hw);
					if (crcResult != crcPrm.CheckValue)
					    Console.WriteLine("CRC '{0}': failed sanity check, expected {1:x8}, got {2:x8}", crcPrm.Names[0], crcPrm.CheckValue, crcResult);
					else 
						Console.WriteLine("CRC '{0}': passed", crcPrm.Names[0]);
			 
				}
			}
	
			#endregion
			#region Public methods
	
			/// <summary>
			/// Looks up a catalogue entry by any of its names. Only the argument is upper-cased, so
			/// "crc-32" matches "CRC-32". Returns null when no entry matches.
			/// </summary>
			public static Crc Create(string name)
			{
				foreach (var param in SCrcParams)
				{
					if (param.Names.Contains(name.ToUpper()))
						return new Crc(param);
				}
				return null;
			}
	
			/// <summary>
			/// Yields the first (primary) name of each catalogue entry, in catalogue order.
			/// </summary>
			public static IEnumerable<string> AllCRCMethods
			{
				get
				{
					foreach(var param in SCrcParams)
					{
						yield return param.Names[0];
					}
				}
			}
	
			#endregion
			#region Support methods
	
			private CrcParameters _params;
			private UInt64 _crcMask;
			private UInt64 _crcHighBitMask;

			private UInt64[] _crcTable;
	
			public Crc(CrcParameters param)
			{
				_params = param;
				// warning, bugs below if 64 bits, but no-one uses this
				_crcMask = (((((UInt64)1) << (_params.Width - 1)) - 1) << 1) | 1;
				// Top bit of the register, e.g. 0x8000 for Width 16; both algorithms test it to
				// decide whether to XOR in the polynomial.
				_crcHighBitMask = ((UInt64)1) << (_params.Width - 1);
				if (_params.Width > 7)
				{
					GenerateTable();
				}
			}
	
			#endregion
	
			#region CalculateCrc
	
			/// <summary>
			/// Reverses the order of the low width bits and drops any bits above them. Example:
			/// Reflect(0b001, 3) = 0b100 and Reflect(0x01, 8) = 0x80.
			/// </summary>
			public static UInt64 Reflect(UInt64 value, int width)
			{
				UInt64 lValue = 1;
				var nResult = (UInt64) 0;
	
				// Swap bit 0 for bit 7
				// bit 1 for bit 6,  etc.
				for (var i = ((UInt64) 1) << (width - 1); i != 0; i >>= 1)
				{
					if ((value & i) != 0)
					{
						nResult |= lValue;
					}
					lValue <<= 1;
				}
				return nResult;
			}
	
			/// <summary>
			/// Builds the table entry for each byte value by running eight MSB-first polynomial
			/// steps on it. For reflected CRCs the index is reflected before those steps and the
			/// result afterwards, so the table serves the LSB-first loop in CalculateCrcByTable.
			/// </summary>
			void GenerateTable()
			{
				_crcTable = new UInt64[256];
	
				for (var i = 0; i < 256; ++i)
				{
					var r = (UInt64) i;
					if (_params.ReflectIn)
					{
						r = Reflect(r, 8);
					}
					// Moves the byte into the top 8 bits of a Width-bit register; for Width 16, i
					// = 0x01 becomes 0x0100.
					r <<= (_params.Width - 8);
	
					for (var j = 0; j < 8; ++j)
					{
						var bit = r & _crcHighBitMask;
						r <<= 1;
						if (bit != 0)
						    r ^= _params.Polynom;
					}
					if (_params.ReflectIn)
					{
						r = Reflect(r, _params.Width);
					}
					r &= _crcMask;
					_crcTable[i] = r;
				}
			}
	
			/// <summary>
			/// Processes one byte per step through _crcTable. The reflected variant keeps the
			/// register bit-reversed, which is why Init is reflected first.
			/// </summary>
			UInt64 CalculateCrcByTable(byte[] data, int length)
			{
				var crc = _params.Init;
	
				if (_params.ReflectIn)
					crc = Reflect(crc, _params.Width);
	
				if (_params.ReflectIn)
				{
					for (var i = 0; i < length; i++)
					{
						// Reflected form: the low byte of the register, XORed with the data byte,
						// selects the table entry, and the register shifts right.
						crc = (crc >> 8) ^ _crcTable[(crc & 0xff) ^ data[i]];
					}
				} 
				else
				{
					for (var i = 0; i < length; i++)
					{
						// Unreflected form: the top byte, taken by shifting right Width - 8,
						// selects the entry. Bits pushed above Width by the left shift fall
						// outside the & 0xff index and are removed by the final mask.
						crc = (crc << 8) ^ _crcTable[((crc >> (_params.Width - 8)) & 0xff) ^ data[i]];
					}
				}
	
				// The register is already bit-reversed when ReflectIn is set, so it is only
				// reflected here when input and output reflection differ.
				if (_params.ReflectIn ^ _params.ReflectOut)
				{
					crc = Reflect(crc, _params.Width);
				}
				crc ^= _params.XOROut;
				crc = crc & _crcMask;
				return crc;
			}
			/// <summary>
			/// Reference bitwise algorithm that feeds each data bit MSB-first into the register's
			/// high bit. Init is used unreflected, and reflection is applied to each input byte
			/// and, if ReflectOut is set, to the final value. DoCRCTests uses it to cross-check the
			/// table version.
			/// </summary>
			UInt64 CalculateCrcDirect(byte[] data, int length)
			{
				UInt64 crc2;
				UInt64 c;
				var crc = _params.Init;
	
				for (var i = 0; i < length; ++i)
				{
					c = data[i];
					if (_params.ReflectIn)
					{
						c = Reflect(c, 8);
					}
					for (ulong j = 0x80; j != 0; j >>= 1)
					{
						crc2 = crc & _crcHighBitMask;
						crc <<= 1;
						// The incoming data bit is XORed with the bit shifted out, so the message
						// needs no trailing zero augmentation.
						if ((c & j) != 0) 
							crc2 ^= _crcHighBitMask;
						if (crc2 != 0) 
							crc ^= _params.Polynom;
	
					}
				}
				if (_params.ReflectOut)
				{
					crc = Reflect(crc, _params.Width);
				}
				crc ^= _params.XOROut;
				crc = crc & _crcMask;
				return crc;
			}
			
			/// <summary>
			/// Chooses the algorithm by width, matching the constructor, which builds _crcTable
			/// only when Width &gt; 7.
			/// </summary>
			public UInt64 CalculateCrc(byte[] data, int length)
			{
				return _params.Width > 7 ? CalculateCrcByTable(data, length) : CalculateCrcDirect(data, length);
			}
	
			public UInt64 CalculateCrc(string data)
			{
				// data.Length serves as the byte count because ASCII encoding yields one byte per
				// character.
				return CalculateCrc(Encoding.ASCII.GetBytes(data), data.Length);
			}
	
			#endregion
	
			#region CRC parameter list
	
			/// <summary>
			/// Immutable description of one CRC variant. CheckValue is the expected CRC of
			/// "123456789", and Names holds aliases, with the first used in reports.
			/// </summary>
			public class CrcParameters
			{
				public string[] Names {get; private set; }
				public int Width { get; private set; }
				public UInt64 Polynom { get; private set; }
				public UInt64 Init { get; private set; }
				public bool ReflectIn { get; private set; }
				public bool ReflectOut { get; private set; }
				public UInt64 XOROut { get; private set; }
				public UInt64 CheckValue { get; private set; }

				public CrcParameters(int width, UInt64 poly, UInt64 init, bool refIn, bool refOut, UInt64 xorOut, UInt64 check, params string[] names)
				{
					Names = names;
					Width = width;
					Polynom = poly;
					Init = init;
					ReflectIn = refIn;
					ReflectOut = refOut;
					XOROut = xorOut;
					CheckValue = check;
				}
			}
	
			// From: http://reveng.sourceforge.net/crc-catalogue/17plus.htm#crc.cat.crc-8
            // Parameters: width Polynom, Init, ReflecIn, ReflectOut XOROut, CheckValue
			static readonly IReadOnlyList<CrcParameters> SCrcParams = new List<CrcParameters>
			{
				new CrcParameters(3, 0x3, 0x7, true, true, 0, 0x6, "CRC-3/ROHC"),
				new CrcParameters(4, 0x3, 0x0, true, true, 0x0, 0x7, "CRC-4/ITU"),
				new CrcParameters(5, 0x9, 0x9, false, false, 0x00, 0x00, "CRC-5/EPC"),
				new CrcParameters(5, 0x15, 0x00, true, true, 0x00, 0x07, "CRC-5/ITU"),
				new CrcParameters(5, 0x05, 0x1F, true, true, 0x1F, 0x19, "CRC-5/USB"),
				new CrcParameters(6, 0x19, 0x00, true, true, 0x00, 0x26, "CRC-6/DARC"),
				new CrcParameters(6, 0x03, 0x00, true, true, 0x00, 0x06, "CRC-6/ITU"),
				new CrcParameters(7, 0x09, 0x00, false, false, 0x00, 0x75, "CRC-7"),
				new CrcParameters(7, 0x4F, 0x7F, true, true, 0x00, 0x53, "CRC-7/ROHC"),
				new CrcParameters(8, 0x07, 0x00, false, false, 0x00, 0xF4, "CRC-8"),
				new CrcParameters(8, 0x39, 0x00, true, true, 0x00, 0x15, "CRC-8/DARC"),
				new CrcParameters(8, 0x1D, 0xFF, true, true, 0x00, 0x97, "CRC-8/EBU"),
				new CrcParameters(8, 0x1D, 0xFD, false, false, 0x00, 0x7E, "CRC-8/I-CODE"),
				new CrcParameters(8, 0x07, 0x00, false, false, 0x55, 0xA1, "CRC-8/ITU"),
				new CrcParameters(8, 0x31, 0x00, true, true, 0x00, 0xA1, "CRC-8/MAXIM", "DOW-CRC"),
				new CrcParameters(8, 0x07, 0xFF, true, true, 0x00, 0xD0, "CRC-8/ROHC"),
				new CrcParameters(8, 0x9B, 0x00, true, true, 0x00, 0x25, "CRC-8/WCDMA"),
				new CrcParameters(10, 0x233L, 0x00, false, false, 0x00, 0x199, "CRC-10"),
				new CrcParameters(11, 0x385L, 0x01A, false, false, 0x00, 0x5A3, "CRC-11"),
				new CrcParameters(12, 0x80F, 0x00, false, true, 0x00, 0xDAF, "CRC-12/3GPP"),
				new CrcParameters(12, 0x80F, 0x00, false, false, 0x000, 0xF5B, "CRC-12/DECT", "X-CRC-12"),
				new CrcParameters(14, 0x0805, 0x00, true, true, 0x00, 0x82D, "CRC-14/DARC"),
				new CrcParameters(15, 0x4599, 0x00, false, false, 0x0000, 0x59E, "CRC-15"),
				new CrcParameters(15, 0x6815, 0x00, false, false, 0x0001, 0x2566, "CRC-15/MPT1327"),
				new CrcParameters(16, 0x8005, 0x00, true, true, 0x0000, 0xBB3D, "CRC-16", "ARC", "CRC-IBM", "CRC-16/ARC", "CRC-16/LHA"),
				new CrcParameters(16, 0x1021, 0x1D0F, false, false, 0x0000, 0xE5CC, "CRC-16/AUG-CCITT", "CRC-16/SPI-FUJITSU"),
				new CrcParameters(16, 0x8005, 0x0000, false, false, 0x0000, 0xFEE8, "CRC-16/BUYPASS", "CRC-16/VERIFONE"),
				new CrcParameters(16, 0x1021, 0xFFFF, false, false, 0x0000, 0x29B1, "CRC-16/CCITT-FALSE"),
				new CrcParameters(16, 0x8005, 0x800D, false, false, 0x0000, 0x9ECF, "CRC-16/DDS-110"),
				new CrcParameters(16, 0x0589, 0x0000, false, false, 0x0001, 0x007E, "CRC-16/DECT-R", "R-CRC-16"),
				new CrcParameters(16, 0x0589, 0x0000, false, false, 0x0000, 0x007F, "CRC-16/DECT-X", "X-CRC-16"),
				new CrcParameters(16, 0x3D65, 0x0000, true, true, 0xFFFF, 0xEA82, "CRC-16/DNP"),
				new CrcParameters(16, 0x3D65, 0x0000, false, false, 0xFFFF, 0xC2B7, "CRC-16/EN-13757"),
				new CrcParameters(16, 0x1021, 0xFFFF, false, false, 0xFFFF, 0xD64E, "CRC-16/GENIBUS", "CRC-16/EPC", "CRC-16/I-CODE", "CRC-16/DARC"),
				new CrcParameters(16, 0x8005, 0x0000, true, true, 0xFFFF, 0x44C2, "CRC-16/MAXIM"),
				new CrcParameters(16, 0x1021, 0xFFFF, true, true, 0x0000, 0x6F91, "CRC-16/MCRF4XX"),
				new CrcParameters(16, 0x1021, 0xB2AA, true, true, 0x0000, 0x63D0, "CRC-16/RIELLO"),
				new CrcParameters(16, 0x8BB7, 0x0000, false, false, 0x0000, 0xD0DB, "CRC-16/T10-DIF"),
				new CrcParameters(16, 0x1021, 0x89EC, true, true, 0x0000, 0x26B1, "CRC-16/TMS37157"),
				new CrcParameters(16, 0x8005, 0xFFFF, true, true, 0xFFFF, 0xB4C8, "CRC-16/USB"),
				new CrcParameters(16, 0x1021, 0xC6C6, true, true, 0x0000, 0xBF05, "CRC-A"),
				new CrcParameters(16, 0x1021, 0x0000, true, true, 0x0000, 0x2189, "KERMIT", "CRC-16/CCITT", "CRC-16/CCITT-TRUE", "CRC-CCITT"),
				new CrcParameters(16, 0x8005, 0xFFFF, true, true, 0x0000, 0x4B37, "MODBUS"),
				new CrcParameters(16, 0x1021, 0xFFFF, true, true, 0xFFFF, 0x906E, "X-25", "CRC-16/IBM-SDLC", "CRC-16/ISO-HDLC", "CRC-B"),
				new CrcParameters(16, 0x1021, 0x0000, false, false, 0x0000, 0x31C3, "XMODEM", "ZMODEM", "CRC-16/ACORN"),
				new CrcParameters(24, 0x864CFBL, 0xB704CEL, false, false, 0x000000L, 0x21CF02L, "CRC-24", "CRC-24/OPENPGP"),
				new CrcParameters(24, 0x5D6DCBL, 0xFEDCBAL, false, false, 0x000000L, 0x7979BDL, "CRC-24/FLEXRAY-A"),
				new CrcParameters(24, 0x5D6DCBL, 0xABCDEFL, false, false, 0x000000L, 0x1F23B8L, "CRC-24/FLEXRAY-B"),
				new CrcParameters(31, 0x4C11DB7L, 0x7FFFFFFFL, false, false, 0x7FFFFFFFL, 0x0CE9E46CL, "CRC-31/PHILLIPS"),
				new CrcParameters(32, 0x4C11DB7L, 0xFFFFFFFFL, true, true, 0xFFFFFFFFL, 0xCBF43926L, "CRC-32", "CRC-32/ADCCP", "PKZIP"),
				new CrcParameters(32, 0x4C11DB7L, 0xFFFFFFFFL, false, false, 0xFFFFFFFFL, 0xFC891918L, "CRC-32/BZIP2", "CRC-32/AAL5", "CRC-32/DECT-B", "B-CRC-32"),
				new CrcParameters(32, 0x1EDC6F41L, 0xFFFFFFFFL, true, true, 0xFFFFFFFFL, 0xE3069283L, "CRC-32C", "CRC-32/ISCSI", "CRC-32/CASTAGNOLI"),
				new CrcParameters(32, 0xA833982BL, 0xFFFFFFFFL, true, true, 0xFFFFFFFFL, 0x87315576L, "CRC-32D"),
				new CrcParameters(32, 0x4C11DB7L, 0xFFFFFFFFL, false, false, 0x00000000L, 0x0376E6E7L, "CRC-32/MPEG-2"),
				new CrcParameters(32, 0x814141ABL, 0x00000000L, false, false, 0x00000000L, 0x3010BF7FL, "CRC-32Q"),
				new CrcParameters(32, 0x04C11DB7L, 0xFFFFFFFFL, true, true, 0x00000000L, 0x340BC6D9L, "JAMCRC"),
				new CrcParameters(32, 0x000000AFL, 0x00000000L, false, false, 0x00000000L, 0xBD0BE338L, "XFER"),
				new CrcParameters(40, 0x0004820009,0x0, false, false, 0x0, 0x2be9b039b9,"CRC-40/GSM"),
			};
			#endregion
		}
		
		#endregion
		
		/// <summary>
		/// Every outgoing protocol line ends with carriage return plus line feed.
		/// </summary>
		private const string NEWLINE = "\r\n";

        /// <summary>
        /// Outgoing passing lines. SendPassing produces them from any thread and PassingProcessor
        /// consumes them one by one, in order.
        /// </summary>
        private readonly BlockingCollection<String> _passingQueue = new BlockingCollection<string>(new ConcurrentQueue<string>());

        /// <summary>
        /// Signals one acknowledgement each time OnDataReceived finds the ACK sequence;
        /// PassingProcessor waits on it after each send.
        /// </summary>
        private readonly Subject<Unit> _acknowledgementReceived = new Subject<Unit>();

        /// <summary>
        /// Every line written to the transport is published here, with the sequence number prefixed
        /// for passings, together with timeout notices.
        /// </summary>
        private readonly Subject<Tuple<Loop, String>> _messageSent = new Subject<Tuple<Loop, String>>();
        /// <summary>
        /// Every recognised incoming command is published here as a readable hex description.
        /// </summary>
        private readonly Subject<Tuple<Loop, String>> _messageReceived = new Subject<Tuple<Loop, String>>();

        CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// True between a received start command and a received stop command. While false, passings
        /// are dropped and all clock methods return zero.
        /// </summary>
        bool _running;
        /// <summary>
        /// Guards Start so the transport and worker are launched only once.
        /// </summary>
        bool _started;
        /// <summary>
        /// UTC moment of the last start command, the zero point for passing timestamps.
        /// </summary>
        DateTime _startTime;

        /// <summary>
        /// Local time of the latest send attempt, used to report ACK round-trip time.
        /// </summary>
        DateTime _lastPassingTime;

        Random _rnd = new Random();

        /// <summary>
        /// Counts messages taken from the queue, not send attempts, so a resent line keeps its
        /// number.
        /// </summary>
        int _seq;

        /// <summary>
        /// Bytes from earlier OnDataReceived calls that matched no command; they are prepended to
        /// the next chunk so a sequence split across reads is still found.
        /// </summary>
        IEnumerable<byte> _receiveBuffer = Enumerable.Empty<byte>();

        #endregion //Private fields

        public TimeSpan CurrentTime()
        {
            return _running ? DateTime.UtcNow - _startTime : TimeSpan.Zero;
        }

        /// <summary>
        /// Seconds since start, rounded to milliseconds, e.g. 3725.5004 s gives 3725.5.
        /// </summary>
        public double CurrentTimestamp()
        {
            return _running ? Math.Round((DateTime.UtcNow - _startTime).TotalSeconds, 3) : 0;
        }

        public long CurrentTimestampAsLong()
        {
            return _running ? (long)((DateTime.UtcNow - _startTime).TotalMilliseconds) : 0;
        }

        public IObservable<Tuple<Loop, String>> MessageSent { get { return _messageSent; } }
        public IObservable<Tuple<Loop, String>> MessageReceived { get { return _messageReceived; } }

        #region Sending passings

        public void SendPassing(ChronelecChannel channel, UInt32 transponderId)
        {
            // Signal and hits are random values so simulated passings look varied.
            SendPassing(channel, transponderId, CurrentTimestamp(), GetSignal(), GetHits(), 0);
        }

        private short GetHits()
        {
            // Random.Next excludes the upper bound, so hits fall in 5–98.
            return (short)_rnd.Next(5, 99);
        }

        private short GetSignal()
        {
            // Gives 15–98; it is also used for the four fields of the status reply.
            return (short)_rnd.Next(15, 99);
        }

        public void SendCell(ChronelecChannel channel, UInt32 tx, long? timestamp)
        {
            // An explicit timestamp is taken as milliseconds and converted to seconds, e.g. 5250
            // becomes 5.25. Signal and hits are sent as 0.
            var ts = timestamp.HasValue ? timestamp.Value / 1000d : CurrentTimestamp();
            SendPassing(channel, tx, ts, 0, 0, 0);
        }

        public void SendPassing(ChronelecChannel channel, UInt32 transponderId, double timestamp, short signal, short hits, byte batteryStatus)
        {
            // Pads to at least six digits, e.g. 42 becomes "000042". Longer IDs keep their first
            // six characters in the overload below, so 1234567 is sent as "123456".
            string tx = transponderId.ToString("D6");

            SendPassing(channel, tx, timestamp, signal, hits, batteryStatus);
        }

        protected void SendPassing(ChronelecChannel channel, string transponderId, double timestamp, short signal, short hits, byte batteryStatus)
        {
            // Passings arriving while stopped are discarded, not queued for later.
            if (!_running) return;

            // A negative timestamp is formatted by its magnitude. Hours are not wrapped, so 90000
            // s gives 25:00'00".
            var absTimestamp = Math.Abs(timestamp);
            var intPart = (int)absTimestamp;
            // The fraction is rounded to whole milliseconds. Example: 3725.5 gives intPart 3725
            // and fracPart 500, which is 01:02'05"500.
            var fracPart = (short)Math.Round((absTimestamp - intPart) * 1000);

            var intTimestamp = intPart;

            var hour = intTimestamp / 3600;
            intTimestamp -= (hour * 3600);
            var minute = intTimestamp / 60;
            intTimestamp -= (minute * 60);
            var second = intTimestamp;

            var txId = transponderId.Substring(0, Math.Min(6, transponderId.Length));

            // Signal and hits are capped at 99 so each stays two digits. The trailing space
            // belongs to the data, so it is included in the checksum.
            var lineData = string.Format("{0} {1} {2:D2}:{3:D2}'{4:D2}\"{5:D3} {6:D2} {7:D2} {8} ", channel, txId, hour, minute, second, fracPart, Math.Min((short)99, signal), Math.Min((short)99, hits), batteryStatus);
            // The checksum is the arithmetic sum of the character codes of lineData, written as a
            // decimal of at least four digits.
            var crc = lineData.Sum(x => x).ToString("D4");

            var message = string.Format("<{0}{1}>{2}", lineData, crc, NEWLINE);

            _passingQueue.Add(message);
        }

        #endregion

        public void Start()
        {
            if (_started) return;

            // InternalStart runs before the worker exists, so the transport is opened before any
            // send can happen.
            InternalStart();

            // Must be assigned before the task starts, because PassingProcessor reads the token
            // from this field as it begins.
            _cancellationTokenSource = new CancellationTokenSource();
            Task.Factory.StartNew(() => PassingProcessor(), TaskCreationOptions.LongRunning);
            _started = true;
        }

        /// <summary>
        /// Worker loop that takes one queued line, blocking until one exists, and repeats sending
        /// it until an acknowledgement arrives or cancellation is requested; only then is the next
        /// line taken.
        /// </summary>
        private void PassingProcessor()
        {
            var tok = _cancellationTokenSource.Token;
            while (!tok.IsCancellationRequested)
            {
                Debug.WriteLine($"{DateTime.Now:HH:mm:ss.fffff} getting next item from queue [{_passingQueue.Count}]");
                var passingMessage = _passingQueue.Take(tok);
                Interlocked.Increment(ref _seq);
                Debug.WriteLine($"{DateTime.Now:HH:mm:ss.fffff} processing item {_seq}");

                var sent = false;
                while (!sent && !tok.IsCancellationRequested)
                {
                    try
                    {
                        // One acknowledgement within 2 s ends this attempt. The wait is set up
                        // here, ahead of SendMsg, and a timeout reaches the TimeoutException
                        // handler below.
                        var ackAwaiter = _acknowledgementReceived.Take(1).Timeout(TimeSpan.FromSeconds(2)).AwaitFirst();

                        _lastPassingTime = DateTime.Now;

                        SendMsg(passingMessage, _seq.ToString());

                        try
                        {
                            ackAwaiter.Wait(tok);
                            sent = true;
                            Debug.WriteLine($"{DateTime.Now:HH:mm:ss.fffff} ACK received");
                        }
                        catch (AggregateException aex)
                        {
                            // Unwraps the first inner exception so a timeout inside the wait is
                            // caught by the TimeoutException handler rather than the general one.
                            if (aex.InnerExceptions != null) throw aex.InnerException;
                            throw;
                        }
                    }
                    catch (TimeoutException)
                    {
                        // After the notice, the loop sends the same line again at once with the
                        // same sequence number.
                        _messageSent.OnNext(Tuple.Create(Loop.SF, "*** Timedout waiting for ACK ***"));
                    }
                    catch (Exception)
                    {
                        // A failed send, like an unanswered one, is resent after 2 s; cancellation
                        // ends the wait.
                        tok.WaitHandle.WaitOne(TimeSpan.FromSeconds(2));
                    }
                }
            }
        }

        protected abstract void Send(byte[] message);
        protected abstract void InternalStart();

        /// <summary>
        /// Writes the ASCII bytes to the transport, then publishes the text with an optional
        /// "[prefix] " for display.
        /// </summary>
        void SendMsg(string message, string prefix)
        {
            Send(Encoding.ASCII.GetBytes(message));

            var prefixedMessage = string.IsNullOrWhiteSpace(prefix) ? message : $"[{prefix}] {message}";
            _messageSent.OnNext(Tuple.Create(Loop.SF, prefixedMessage));

            Debug.WriteLine($"{DateTime.Now:HH:mm:ss.fffff} sent {message}");
        }

        /// <summary>
        /// Scans the buffered bytes for the first recognised command. On a match the whole buffer
        /// is cleared, including any bytes after the command, and the method returns, so only one
        /// command is handled per call. With no match all bytes are kept for the next call.
        /// </summary>
        protected void OnDataReceived(byte[] data, int offset, int length)
        {
            var all = _receiveBuffer.Concat(data.Skip(offset).Take(length)).ToList();

            for (var i = 0; i < all.Count; i++)
            {
                // The two-byte check needs i < Count - 1 so that all[i + 1] exists; a lone first
                // byte at the end stays buffered.
                if (all[i] == 0x1b && i < all.Count - 1 && all[i + 1] == 0x11) //ACK
                {
                    var elapsed = DateTime.Now - _lastPassingTime;
                    _messageReceived.OnNext(Tuple.Create(Loop.SF, $"[{_seq}] ACK: {string.Join(" ", all.Skip(i).Take(2).Select(x => x.ToString("X2")))} ({elapsed.TotalMilliseconds:#.000}ms)"));

                    // Releases PassingProcessor's wait for the line in flight; an ACK that arrives
                    // when nothing is waiting has no effect there.
                    _acknowledgementReceived.OnNext(Unit.Default);
                    _receiveBuffer = Enumerable.Empty<byte>(); //Consume the entire buffer
                    return;
                }

                if (all[i] == 0x1b && i < all.Count - 1 && all[i + 1] == 0x05) //Get status
                {
                    _messageReceived.OnNext(Tuple.Create(Loop.SF, $"GET_STATUS: {string.Join(" ", all.Skip(i).Take(2).Select(x => x.ToString("X2")))}"));

                    var statusTime = _running ? DateTime.UtcNow.Subtract(_startTime) : TimeSpan.Zero;
                    // The reply carries time since start as hh:mm'ss" and four random two-digit
                    // values. It is sent at once, outside the passing queue, so it is not held
                    // back by a pending acknowledgement.
                    var status = $"[{statusTime.Hours:D2}:{statusTime.Minutes:D2}'{statusTime.Seconds:D2}\" {GetSignal():D2} {GetSignal():D2} {GetSignal():D2} {GetSignal():D2}]0000000000{NEWLINE}";
                    SendMsg(status, String.Empty);

                    _receiveBuffer = Enumerable.Empty<byte>(); //Consume the entire buffer
                    return;
                }

                if (all[i] == 0x1b && i < all.Count - 1 && all[i + 1] == 0x07) //Start
                {
                    _messageReceived.OnNext(Tuple.Create(Loop.SF, $"START: {string.Join(" ", all.Skip(i).Take(2).Select(x => x.ToString("X2")))}"));

                    // A repeated start while running is logged but neither resets the clock nor
                    // sends another DEPART line.
                    if (!_running)
                    {
                        // Setting these lets SendPassing accept passings and starts every
                        // timestamp from zero.
                        _running = true;
                        _startTime = DateTime.UtcNow;


                        var dt = DateTime.UtcNow;
                        var depart = $"DEPART_{dt.Year:D4}-{dt.Month:D2}-{dt.Day:D2}__{dt.Hour:D2}:{dt.Minute:D2}:{dt.Second:D2}{NEWLINE}";
                        SendMsg(depart, String.Empty);
                    }

                    _receiveBuffer = Enumerable.Empty<byte>(); //Consume the entire buffer
                    return;
                }

                // The stop sequence is three bytes long, so the bound is Count - 2.
                if (all[i] == 0x1b && i < all.Count - 2 && all[i + 1] == 0x13 && all[i + 2] == 0x5c) //End
                {
                    _messageReceived.OnNext(Tuple.Create(Loop.SF, $"STOP: {string.Join(" ", all.Skip(i).Take(3).Select(x => x.ToString("X2")))}"));

                    // A stop while already stopped is only logged. Otherwise the clock is cleared
                    // and a STOP line with the current UTC date and time is sent.
                    if (_running)
                    {
                        _running = false;
                        _startTime = DateTime.MinValue;


                        var dt = DateTime.UtcNow;
                        var stop = $"STOP_{dt.Year:D4}-{dt.Month:D2}-{dt.Day:D2}__{dt.Hour:D2}:{dt.Minute:D2}:{dt.Second:D2}{NEWLINE}";
                        SendMsg(stop, String.Empty);
                    }

                    _receiveBuffer = Enumerable.Empty<byte>(); //Consume the entire buffer
                    return;
                }
            }

            //If we haven't matched any commands then store the raw buffer
            _receiveBuffer = all;
        }
    }
}
