/*
 * Maps a nullable TimeStamp to a bare JSON integer taken from LongValue, or to JSON null when
 * there is no value. On read, ReadIsNull checks for a null token and consumes it if present.
 * Otherwise the resolver's Int64 formatter supplies the number that the TimeStamp constructor is
 * given.
 */
using System;
using ObriNo.Core.Model;
using Utf8Json;

namespace ObriNo.Core.Infrastructure.Serialization.Utf8Json
{
    public class NullableTimeStampFormatter : IJsonFormatter<TimeStamp?>
    {
        public void Serialize(ref JsonWriter writer, TimeStamp? value, IJsonFormatterResolver formatterResolver)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            formatterResolver.GetFormatterWithVerify<Int64>()
                .Serialize(ref writer, value.Value.LongValue, formatterResolver);
        }

        public TimeStamp? Deserialize(ref JsonReader reader, IJsonFormatterResolver formatterResolver)
        {
            if (!reader.ReadIsNull())
            {
                return new TimeStamp(formatterResolver.GetFormatterWithVerify<Int64>()
                    .Deserialize(ref reader, formatterResolver));
            }

            return null;
        }
    }
}
