/*
 * A text field sent as ASCII bytes. It reports itself as long once the text exceeds 256
 * characters, and that sets the long-field flag of any message containing it.
 */
using System.Text;

namespace TranxDecoderSimulator.Decoder.Tranx3 {
    public class P3StringField : P3Field {
        private readonly string _data;

        public P3StringField(string name, byte typeOfField, string data) : base(name, typeOfField) {
            _data = data;
        }

        public override bool IsLongField => !string.IsNullOrWhiteSpace(_data) && _data.Length > 256;

        protected override byte[] GetDataBytes() {
            return Encoding.ASCII.GetBytes(_data);
        }

        public override string ToString() {
            return $"{Name}:'{_data}'";
        }
    }
}
