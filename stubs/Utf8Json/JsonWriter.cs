// Stand-in for the Utf8Json library (not served here): the JSON writer members that are called.
using System.Globalization;
using System.Text;

namespace Utf8Json
{
    public struct JsonWriter
    {
        private StringBuilder _buffer;

        private StringBuilder Buffer => _buffer ?? (_buffer = new StringBuilder());

        public void WriteNull()
        {
            Buffer.Append("null");
        }

        public void WriteInt64(long value)
        {
            Buffer.Append(value.ToString(CultureInfo.InvariantCulture));
        }

        public override string ToString()
        {
            return _buffer?.ToString() ?? "";
        }
    }
}
