/*
 * Serializes a TimeStamp as the JSON integer in LongValue and rebuilds it from the resolver's
 * Int64 reading. There is no null handling, so a null token reaches the Int64 formatter directly.
 */
using System;
using ObriNo.Core.Model;
using Utf8Json;

namespace ObriNo.Core.Infrastructure.Serialization.Utf8Json
{
    public class TimeStampFormatter : IJsonFormatter<TimeStamp>
    {
        public void Serialize(ref JsonWriter writer, TimeStamp value, IJsonFormatterResolver formatterResolver)
        {
            formatterResolver.GetFormatterWithVerify<Int64>()
                .Serialize(ref writer, value.LongValue, formatterResolver);
        }

        public TimeStamp Deserialize(ref JsonReader reader, IJsonFormatterResolver formatterResolver)
        {
            return new TimeStamp(formatterResolver.GetFormatterWithVerify<Int64>()
                .Deserialize(ref reader, formatterResolver));
        }
    }
}
