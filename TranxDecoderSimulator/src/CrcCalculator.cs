/*
 * Computes a table-driven 16-bit CRC using polynomial 0x1021 and start value 0xFFFF, over a string
 * or a byte array, and checks a string against an expected CRC. The static constructor fills the
 * shared lookup table once before any calculation runs, and each overload then folds one input
 * element per step through it.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace TranxDecoderSimulator
{
    public class CrcCalculator
    {
        private static readonly ushort[] Crc16Table;

        static CrcCalculator()
        {
            Crc16Table = new ushort [256];
            //one time only: initialize the CRC16 table.
            InitializeTable();
        }

        /// <summary>
        /// Each entry is byte i pushed through eight polynomial shifts, so one lookup handles a
        /// whole byte; for i=1, 0x100 shifts to 0x8000, then to 0x11021, which stores as 0x1021.
        /// </summary>
        private static void InitializeTable()
        {
            for (int i = 0; i < 256; i++)
            {
                int crc;
                crc = (i << 8);
                for (int j = 0; j < 8; j++)
                {
                    crc = (crc << 1) ^ ((crc & 0x8000) != 0 ? 0x1021 : 0);
                }
                Crc16Table[i] = (ushort) crc;
            }
        }

        public ushort CalcCrc16(string message)
        {
            var j = 0;
            var crc = 0xFFFF;
            while (j < message.Length)
            {
                var asciiCode = message[j];
                // The current high byte picks the table entry, and the character code is XORed
                // into the low byte; bits above 16 are dropped by the cast on return.
                crc = Crc16Table[((crc >> 8) & 0xFF)] ^ (crc << 8) ^ asciiCode;

                j++;
            }
            Debug.WriteLine($"{message}={crc}");
            return (ushort) crc;
        }
        /// <summary>
        /// Passing the last index as the length covers the whole array under the inclusive bound;
        /// an empty array returns 0xFFFF.
        /// </summary>
        public static ushort CalcCrc16(byte[] message)
        {
            return CalcCrc16(message, 0, message.Length-1);
        }

        public static ushort CalcCrc16(byte[] message,int start, int length)
        {
            var crc = 0xFFFF;
            // The bound is inclusive and clamped to the last index.
            for (var j = start ; j <= Math.Min(start+length, message.Length - 1); j++)
            {
                var asciiCode = message[j];
                // Casting at each step keeps crc within 16 bits.
                crc = (ushort)(Crc16Table[((crc >> 8) & 0xFF)] ^ (crc << 8) ^ asciiCode);

            }
            return (ushort)crc;
        }
        /// <summary>
        /// The expected value must come from the string overload's character-based fold.
        /// </summary>
        public bool ValidateCrc(string message, ushort crc)
        {
            return CalcCrc16(message) == crc;
        }
    }

}
