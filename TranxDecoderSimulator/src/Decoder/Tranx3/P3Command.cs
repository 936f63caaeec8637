/*
 * Decodes one binary command record in a receive buffer into its type, flags and typed fields.
 * Parse undoes escape pairs in place, reads CRC, flags and record type from the ten-byte header,
 * and looks the type up in a table that maps each field code to a factory. ParseFields then walks
 * the type-length-value fields after the header and hands each value's bytes to the matching
 * factory. Unknown record types and buffers too short for the header give null instead of a
 * command.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TranxDecoderSimulator.Decoder.Tranx3
{
    public class P3Command
    {
        public const byte Esc = P3Message.Esc;

        public P3RecordType Type { get; }

        public ushort Flags { get; }

        public List<P3Field> Fields { get; }

        private P3Command(P3RecordType type, ushort flags, List<P3Field> fields)
        {
            Type = type;
            Flags = flags;
            Fields = fields;
        }

        /// <summary>
        /// For each record type, the field codes it understands and how to turn a field's raw bytes
        /// into a field object; codes not listed are skipped by ParseFields.
        /// </summary>
        private static readonly IReadOnlyDictionary<P3RecordType, IReadOnlyDictionary<byte, Func<byte[], P3Field>>>
            _commandFieldMap =
                new Dictionary<P3RecordType, IReadOnlyDictionary<byte, Func<byte[], P3Field>>>
                {
                    {
                        P3RecordType.SystemStatus, new Dictionary<byte, Func<byte[], P3Field>>
                        {
                            {
                                1, (data) =>
                                    new P3QWordField("RTC", 1, data.ULongValue())
                            },
                            {
                                4, (data) =>
                                    new P3QWordField("Flags", 4, data.UShortValue())
                            },
                            {
                                5, (data) =>
                                    new P3QWordField("UTC", 5, data.ULongValue())
                            }
                        }
                    },
                    {
                        P3RecordType.VersionInfo, new Dictionary<byte, Func<byte[], P3Field>>
                        {
                            {
                                1, (data) =>
                                    new P3ByteField("Type", 1, data.ByteValue())
                            },
                            {
                                2, (data) =>
                                    new P3StringField("Desc", 2, data.StringValue())
                            },
                            {
                                3, (data) =>
                                    new P3StringField("Ver", 3, data.StringValue())
                            },
                            {
                                4, (data) =>
                                    new P3DWordField("Rel", 4, data.UIntValue())
                            },
                            {
                                8, (data) =>
                                    new P3DWordField("Reg", 8, data.UIntValue())
                            },
                            {
                                10, (data) =>
                                    new P3WordField("Build", 10,
                                        data.UShortValue())
                            },
                            {
                                12, (data) =>
                                    new P3DWordField("Opts", 12, data.UIntValue())
                            }
                        }
                    },
                    {
                        P3RecordType.SetWorkingTimes, new Dictionary<byte, Func<byte[], P3Field>>
                        {
                            {
                                3, (data) =>
                                    new P3DWordField("First", 3, data.UIntValue())
                            },
                            {
                                4, (data) =>
                                    new P3DWordField("Last", 4, data.UIntValue())
                            }
                        }
                    },
                    {
                        P3RecordType.GetTranspondersByTime, new Dictionary<byte, Func<byte[], P3Field>>
                        {
                            {
                                1, (data) =>
                                    new P3DWordField("From", 1, data.UIntValue())
                            },
                            {
                                2, (data) =>
                                    new P3DWordField("To", 2, data.UIntValue())
                            },
                            {
                                133, (data) =>
                                    new P3QWordField("RID", 133, data.ULongValue())
                            }
                        }
                    }
                };

        /// <summary>
        /// Parsing modifies the caller's buffer: escaped bytes are compacted in place and the two
        /// CRC bytes are zeroed.
        /// </summary>
        public static P3Command Parse(byte[] buffer, int msgStart, int msgLength)
        {
            int length = msgLength;

            // Escape handling undoes each escape pair in place, moving the bytes that follow down,
            // and shrinks length by one per pair.
            for (int i = msgStart, j = msgStart; i < msgStart + msgLength && i < buffer.Length; i++, j++)
            {
                // An escape byte and the byte after it become one byte that is 32 lower, so escape
                // then 0x21 becomes 0x01; the message shrinks by one and later bytes move down.
                if (buffer[i] == Esc && i + 1 < buffer.Length)
                {
                    buffer[j] = (byte) (buffer[i + 1] - 32);
                    i++;
                    length--;
                }
                else buffer[j] = buffer[i];
            }

            // The header needs ten bytes from msgStart: CRC at offsets 4 and 5, flags at 6 and 7,
            // record type at 8 and 9.
            if (msgStart < 0 || msgStart + 10 > buffer.Length)
            {
                return null;
            }

            // CRC is calculated with a 'zero'd' crc in the message
            var msgCrc = new[] {buffer[msgStart + 4], buffer[msgStart + 5]}.UShortValue();
            buffer[msgStart + 4] = 0;
            buffer[msgStart + 5] = 0;
            // The CRC length is capped at the end of the buffer.
            var crc = CrcCalculator.CalcCrc16(buffer, msgStart, Math.Min(length, buffer.Length - msgStart));
            if (msgCrc != crc)
            {
            }

            var flags = new[] {buffer[msgStart + 6], buffer[msgStart + 7]}.UShortValue();
            var type = new[] {buffer[msgStart + 8], buffer[msgStart + 9]}.UShortValue();

            var commandType = (P3RecordType)type;
            if (_commandFieldMap.TryGetValue(commandType, out var fieldMap))
            {
                // Fields start after the ten-byte header and span the rest of the unescaped
                // length.
                return new P3Command(commandType, flags, ParseFields(flags, buffer, msgStart + 10, length - 10, fieldMap));
            }
            else
            {
               return null;
            }
        }

        private static List<P3Field> ParseFields(ushort flags, byte[] buffer, int start, int length, IReadOnlyDictionary<byte, Func<byte[], P3Field>> fieldMap)
        {
            var list = new List<P3Field>();
            var i = start;
            // Flags bit 0 selects four-byte field lengths, which makes each field header five
            // bytes instead of two.
            var fourByteFieldLength = (flags & 1) == 1;
            var headerLength = fourByteFieldLength ? 5 : 2;
            while (i < start + length)
            {
                // Stops at a field header that would run past the buffer.
                if (i + headerLength > buffer.Length) break;

                var fieldLength = ReadFieldLength(fourByteFieldLength, buffer, i + 1);

                // Widened to long so that a large four-byte length cannot overflow the sum; a
                // field whose data would run past the buffer ends parsing.
                if ((long) i + headerLength + fieldLength.Item1 > buffer.Length) break;

                var fieldType = buffer[i];

                // A zero-length field becomes a data-less request field holding only its code,
                // whether or not the table knows that code.
                if (fieldLength.Item1 == 0)
                {
                    list.Add(new P3RequestField("", fieldType));
                }
                else
                {
                    if (fieldMap.TryGetValue(fieldType, out var parser))
                    {
                        var bytes = buffer.Skip(i + (fourByteFieldLength ? 5 : 2)).Take((int) fieldLength.Item1).ToArray();
                        list.Add(parser(bytes));
                    }
                }

                // With bit 0 clear, the bytes 03 04 and four data bytes form field 3 with four
                // bytes of data, and the next field starts six bytes on.
                i += (fourByteFieldLength ? 5 : 2) + (int) fieldLength.Item1;
            }

            return list;
        }

        public override string ToString() => $"{Type} [{string.Join(",", Fields.Select(f => f.ToString()))}]";

        /// <summary>
        /// Returns the length together with the number of bytes it occupied, one or four.
        /// </summary>
        private static Tuple<uint, int> ReadFieldLength(bool fourByteFieldLength, byte[] buffer, int i)
        {
            return fourByteFieldLength ? 
                Tuple.Create(new[] { buffer[i], buffer[i + 1], buffer[i + 2], buffer[i + 3] }.UIntValue(), 4) 
                    : Tuple.Create((uint)buffer[i], 1);
        }
    }
}
