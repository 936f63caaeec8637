/*
 * Each ToBytes method writes a value low byte first, and each Value reader rebuilds a number from
 * the same byte positions, so an unsigned value written at one width and read back at that width
 * is unchanged. Field parsers and command headers use the readers to turn raw field bytes into
 * numbers or ASCII text.
 */
using System;
using System.Text;

namespace TranxDecoderSimulator.Decoder.Tranx3
{
    /// <summary>
    /// Little-endian conversions for the binary protocol. For example, the ushort 0x1234 becomes
    /// the bytes 34 12.
    /// </summary>
    public static class P3Extensions
    {
        public static byte[] ToBytes(this P3RecordType val)
        {
            // A record type is written as its 2-byte value, which matches the UShortValue read of
            // the type at header offsets 8–9 in P3Command.Parse.
            return ToBytes((UInt16) val);
        }

        public static byte[] ToBytes(this Boolean val)
        {
            // Convert.ToByte gives a single byte, 1 for true and 0 for false.
            return new[] {Convert.ToByte(val)};
        }

        public static byte[] ToBytes(this UInt16 val)
        {
            var b = new byte[2];
            b[0] = (byte) val;
            b[1] = (byte) (val >> 8);
            return b;
        }

        public static byte[] ToBytes(this Int16 val)
        {
            // The shift on a negative value is arithmetic, but the cast keeps only the low 8 bits,
            // so -2 (0xFFFE) becomes FE FF, the same bytes as the ushort 0xFFFE.
            var b = new byte[2];
            b[0] = (byte) val;
            b[1] = (byte) (val >> 8);
            return b;
        }

        public static byte[] ToBytes(this UInt32 val)
        {
            var b = new byte[4];
            b[0] = (byte) val;
            b[1] = (byte) (val >> 8);
            b[2] = (byte) (val >> 16);
            b[3] = (byte) (val >> 24);
            return b;
        }

        public static byte[] ToBytes(this UInt64 val)
        {
            var b = new byte[8];
            b[0] = (byte) val;
            b[1] = (byte) (val >> 8);
            b[2] = (byte) (val >> 16);
            b[3] = (byte) (val >> 24);
            b[4] = (byte) (val >> 32);
            b[5] = (byte) (val >> 40);
            b[6] = (byte) (val >> 48);
            b[7] = (byte) (val >> 56);
            return b;
        }

        public static byte[] ToBytes(this Int32 val)
        {
            var b = new byte[4];
            b[0] = (byte) val;
            b[1] = (byte) (val >> 8);
            b[2] = (byte) (val >> 16);
            b[3] = (byte) (val >> 24);
            return b;
        }

        public static ushort UShortValue(this byte[] data)
        {
            // Arrays that are too short give 0 instead of throwing. Longer arrays use only the
            // first 2, 4 or 8 bytes.
            return (ushort) ((data.Length < 2) ? 0 : (data[1] << 8) + data[0]);
        }

        public static short ShortValue(this byte[] data)
        {
            // Casting the int sum to short turns a set top bit negative, so the bytes FE FF give
            // -2.
            return (short) ((data.Length < 2) ? 0 : (data[1] << 8) + data[0]);
        }

        public static uint UIntValue(this byte[] data)
        {
            // The sum is done in int, so the top byte's shift may go negative; the final cast back
            // to uint restores the bit pattern.
            return (uint) ((data.Length < 4) ? 0 : (data[3] << 24) + (data[2] << 16) + (data[1] << 8) + data[0]);
        }

        public static ulong ULongValue(this byte[] data)
        {
            // Each byte is widened to ulong before shifting, because an int shift count is taken
            // mod 32, so data[7] << 56 would shift by only 24.
            return (data.Length < 8)
                ? 0
                : ((ulong) data[7] << 56) + ((ulong) data[6] << 48) + ((ulong) data[5] << 40) +
                  ((ulong) data[4] << 32) + ((ulong) data[3] << 24) + ((ulong) data[2] << 16) +
                  ((ulong) data[1] << 8) + data[0];
        }

        public static byte ByteValue(this byte[] data)
        {
            return (data.Length < 1) ? (byte) 0 : data[0];
        }

        public static string StringValue(this byte[] data)
        {
            // Under ASCII decoding, bytes above 127 become '?'.
            return (data.Length < 1) ? string.Empty : Encoding.ASCII.GetString(data);
        }
    }
}
