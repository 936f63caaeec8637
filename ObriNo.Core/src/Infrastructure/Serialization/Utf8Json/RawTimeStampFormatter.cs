/*
 * Writes a RawTimeStamp as the bare JSON integer of its LongValue. It reads the value back by
 * passing the resolver's Int64 result to the RawTimeStamp constructor. A JSON null is not handled
 * here; the nullable formatter covers that case.
 */
using System;
using ObriNo.Core.Model;
using Utf8Json;

namespace ObriNo.Core.Infrastructure.Serialization.Utf8Json
{
    public class RawTimeStampFormatter : IJsonFormatter<RawTimeStamp>
    {
        public void Serialize(ref JsonWriter writer, RawTimeStamp value, IJsonFormatterResolver formatterResolver)
        {
            formatterResolver.GetFormatterWithVerify<Int64>()
                .Serialize(ref writer, value.LongValue, formatterResolver);
        }

        public RawTimeStamp Deserialize(ref JsonReader reader, IJsonFormatterResolver formatterResolver)
        {
            return new RawTimeStamp(formatterResolver.GetFormatterWithVerify<Int64>()
                .Deserialize(ref reader, formatterResolver));
        }
    }
}
