/*
 * Builds and reads framed records. GetBytes lays out a start marker, a fixed header, the record
 * type, the fields and an optional decoder-id field. It stamps a CRC over those unescaped bytes
 * and then escapes everything between the first and last byte. Parse undoes the escaping in place,
 * reads the header and passes the field bytes to a parser chosen by record type. The flags word
 * that GetBytes writes is the same one Parse reads to choose one-byte or four-byte field lengths.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TranxDecoderSimulator.Decoder.Tranx3 {
    public class P3Message {
        /// <summary>
        /// Sor opens a record, Eor closes it and Esc prefixes an escaped byte; GetBytes never lets
        /// any of the three appear raw between the first and last byte of a framed record.
        /// </summary>
        public const byte Sor = 0x8E;
        public const byte Eor = 0x8F;
        public const byte Esc = 0x8D;
        private readonly P3RecordType _recordType;
        private readonly P3Field[] _fields;

        public P3Message(P3RecordType recordType, P3Field[] fields) {
            _recordType = recordType;
            _fields = fields;
        }

        public byte[] GetBytes(uint decoderId) {
            // The same choice is passed to every field's GetBytes and written into the flags word
            // as 1 or 0.
            var hasLongFields = _fields.Any(f => f.IsLongField);
            // Index 0 is the marker and index 1 is 0x02; bytes 2–3 stay zero, bytes 4–5 are the
            // CRC slot and hold zero while the CRC is computed, and the flags take bytes 6–7.
            var msgBytes = new byte[] {Sor, 0x02, 0, 0, 0, 0}
                .Concat(((ushort) (hasLongFields ? 1 : 0)).ToBytes())
                .Concat(_recordType.ToBytes())
                .Concat(_fields.SelectMany(f => f.GetBytes(hasLongFields)));

            if (decoderId != 0)
                msgBytes = msgBytes.Concat(new P3DWordField("DID", 0x81, decoderId).GetBytes(hasLongFields));

            msgBytes = msgBytes.Concat(new[] {Eor});

            var buffer = msgBytes.ToArray();
            var crc = CrcCalculator.CalcCrc16(buffer);
            // The CRC is stored low byte first; for example, 0x1234 puts 0x34 at index 4 and 0x12
            // at index 5.
            buffer[4] = (byte) crc;
            buffer[5] = (byte) (crc >> 8);

            // Escaping happens after the CRC, so the CRC covers the unescaped bytes and may itself
            // get escaped. A marker value b becomes Esc followed by b+32, so a Sor inside the body
            // goes out as Esc, 0xAE. The final Eor is appended raw.
            return buffer.Take(1)
                .Concat(buffer.Skip(1).Take(buffer.Length - 2)
                    .SelectMany(b => b == Esc || b == Eor || b == Sor ? new[] {Esc, (byte) (b + 32)} : new[] {b}))
                .Concat(new[] {Eor}).ToArray();
        }

        public static P3Message Parse(byte[] buffer, int msgStart, int msgLength) {
            // Ten bytes is the whole header; shorter or out-of-range input returns null instead of
            // throwing.
            if (buffer == null || msgStart < 0 || msgLength < 10 || msgStart + msgLength > buffer.Length)
                return null;

            var length = msgLength;
            // Each escape pair collapses into one byte, moving the bytes that follow down, and
            // shortens the logical length by one.
            for (int i = msgStart, j = msgStart; i < msgStart + msgLength; i++, j++)
                if (buffer[i] == Esc && i + 1 < buffer.Length) {
                    // Subtracting 32 undoes the +32 that GetBytes adds. An Esc that is the
                    // buffer's very last byte is copied unchanged.
                    buffer[j] = (byte) (buffer[i + 1] - 32);
                    i++;
                    length--;
                }
                else buffer[j] = buffer[i];

            // The received CRC is read first, then its bytes are zeroed so the recomputation
            // covers the same bytes that GetBytes covered.
            var crc = new[] {buffer[4 + msgStart], buffer[5 + msgStart]}.UShortValue();
            buffer[4 + msgStart] = buffer[5 + msgStart] = 0;
            var calculatedCrc = CrcCalculator.CalcCrc16(buffer, msgStart, length);

            // When the low byte of the flags is 1, the field parsers read four-byte lengths.
            var flags = new[] {buffer[6 + msgStart], buffer[7 + msgStart]}.UShortValue();
            var cmd = new[] {buffer[8 + msgStart], buffer[9 + msgStart]}.UShortValue();
            // Record types without a case here give null, the same result as malformed input.
            switch ((P3RecordType) cmd) {
                case P3RecordType.GetTime:
                    // Field data starts after the ten header bytes; length is the unescaped count.
                    return ParseTimeMessage(flags, buffer, msgStart + 10, length - 10);
                case P3RecordType.Version:
                    return ParseVersionMessage(flags, buffer, msgStart + 10, length - 10);
                case P3RecordType.Resend:
                    return ParseResendPassingsMessage(flags, buffer, msgStart + 10, length - 10);
                case P3RecordType.Session:
                    return ParseSessionMessage(flags, buffer, msgStart + 10, length - 10);
            }

            return null;
        }

        private static P3Message ParseSessionMessage(ushort flags, byte[] buffer, int start, int length) {
            return null;
        }

        private static P3Message ParseResendPassingsMessage(ushort flags, byte[] buffer, int start, int length) {
            return null;
        }

        private static P3Message ParseVersionMessage(ushort flags, byte[] buffer, int start, int length) {
            return null;
        }

        /// <summary>
        /// Walks the fields as an id byte, a length and then data. An id-1 field of zero length is
        /// answered with an RTC field holding the current time; every other field is skipped.
        /// </summary>
        private static P3Message ParseTimeMessage(ushort flags, byte[] buffer, int start, int length) {
            var requestFields = new List<P3Field>();

            var end = start + length;
            var i = start;
            while (i < end) {
                var lengthBytes = (byte) flags == 1 ? 4 : 1;
                // Stops when the id and length bytes would run past the end, so ReadFieldLength
                // stays inside the record.
                if (i + 1 + lengthBytes > end) break;
                var field = ReadFieldLength(flags, buffer, i + 1);
                var fieldId = buffer[i];
                switch (fieldId) {
                    // The value is milliseconds since the Unix epoch times 1000, the same scale
                    // the decoder's time reply uses.
                    case 0x01 when field.Item1 == 0:
                        requestFields.Add(
                            new P3QWordField("RTC", 0x1,
                                (ulong) (DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1).Date).TotalMilliseconds) *
                                1000));
                        break;
                }

                // Advances by the id byte, the width of the length field and the stated length, at
                // most to the end.
                i = (int) Math.Min(end, i + 1L + field.Item2 + field.Item1);
            }

            return new P3Message(P3RecordType.GetTime, requestFields.ToArray());
        }

        /// <summary>
        /// Returns the stated data length and the width of the length field: four bytes when the
        /// low byte of the flags is 1, otherwise one.
        /// </summary>
        private static Tuple<uint, int> ReadFieldLength(ushort flags, byte[] buffer, int i) {
            return (byte) flags == 1 ? Tuple.Create(new[] {buffer[i], buffer[i + 1], buffer[i + 2], buffer[i + 3]}.UIntValue(), 4) : Tuple.Create((uint) buffer[i], 1);
        }

        /// <summary>
        /// The text is the record type, a colon, then each field's text joined by semicolons.
        /// </summary>
        public override string ToString() {
            return $"{_recordType}: {string.Join(";", _fields.Select(f => f.ToString()))}";
        }
    }
}
