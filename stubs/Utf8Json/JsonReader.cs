// Stand-in for the Utf8Json library (not served here): the JSON reader members that are called.
using System.Globalization;
using System.Text;

namespace Utf8Json
{
    public struct JsonReader
    {
        private readonly byte[] _bytes;
        private int _offset;

        /// <summary>
        /// Starts at offset 0 and does not step over a leading UTF-8 byte order mark, unlike
        /// Utf8Json, whose reader skips one.
        /// </summary>
        public JsonReader(byte[] bytes)
        {
            _bytes = bytes;
            _offset = 0;
        }

        /// <summary>
        /// Consumes a null token and returns true; leaves any other token in place.
        /// </summary>
        public bool ReadIsNull()
        {
            SkipWhiteSpace();
            if (_offset + 4 <= _bytes.Length && Encoding.UTF8.GetString(_bytes, _offset, 4) == "null")
            {
                _offset += 4;
                return true;
            }

            return false;
        }

        public long ReadInt64()
        {
            SkipWhiteSpace();
            var start = _offset;
            while (_offset < _bytes.Length && (_bytes[_offset] == '-' || (_bytes[_offset] >= '0' && _bytes[_offset] <= '9')))
            {
                _offset++;
            }

            var text = Encoding.UTF8.GetString(_bytes, start, _offset - start);
            if (!long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var value))
            {
                throw new JsonParsingException("expected:'Number', actual:'" + (_offset < _bytes.Length ? (char)_bytes[_offset] : ' ') + "' at:" + start);
            }

            return value;
        }

        private void SkipWhiteSpace()
        {
            while (_offset < _bytes.Length && char.IsWhiteSpace((char)_bytes[_offset]))
            {
                _offset++;
            }
        }
    }

    public class JsonParsingException : System.Exception
    {
        public JsonParsingException(string message) : base(message)
        {
        }
    }
}
