/*
 * Runs the TimeStamp formatters directly against Utf8Json's JsonWriter and JsonReader with the
 * built-in resolver. Values are written as bare millisecond numbers and leading whitespace is
 * skipped on read. The nullable formatters write and read the JSON literal null.
 */
using System.Text;
using ObriNo.Core.Infrastructure.Serialization.Utf8Json;
using ObriNo.Core.Model;
using Utf8Json;
using Xunit;

namespace ObriNo.Tests.Core
{
    public class Utf8JsonFormatterTests
    {
        private static string Write<T>(IJsonFormatter<T> formatter, T value)
        {
            // JsonWriter and JsonReader are structs passed by ref, so the helpers keep them in
            // locals and read the result from the same instance.
            var writer = new JsonWriter();
            formatter.Serialize(ref writer, value, BuiltinResolver.Instance);
            return writer.ToString();
        }

        private static T Read<T>(IJsonFormatter<T> formatter, string json)
        {
            var reader = new JsonReader(Encoding.UTF8.GetBytes(json));
            return formatter.Deserialize(ref reader, BuiltinResolver.Instance);
        }

        [Fact]
        public void TimeStampsAreWrittenAndReadAsMilliseconds()
        {
            Assert.Equal("-1500", Write(new TimeStampFormatter(), new TimeStamp(-1500L)));
            Assert.Equal(61500, Read(new TimeStampFormatter(), "61500").LongValue);
            Assert.Equal("3723456", Write(new RawTimeStampFormatter(), new RawTimeStamp(3723456L)));
            // The leading space in " 42" checks that whitespace before the number is skipped.
            Assert.Equal(42, Read(new RawTimeStampFormatter(), " 42").LongValue);
        }

        [Fact]
        public void NullableTimeStampsWriteAndReadNull()
        {
            Assert.Equal("null", Write(new NullableTimeStampFormatter(), null));
            Assert.Null(Read(new NullableTimeStampFormatter(), "null"));
            // A number read through the nullable formatter gives a value, not null.
            Assert.Equal(7, Read(new NullableTimeStampFormatter(), "7")?.LongValue);
            Assert.Equal("null", Write(new NullableRawTimeStampFormatter(), null));
            Assert.Equal("9", Write(new NullableRawTimeStampFormatter(), new RawTimeStamp(9L)));
            Assert.Null(Read(new NullableRawTimeStampFormatter(), "null"));
        }
    }
}
