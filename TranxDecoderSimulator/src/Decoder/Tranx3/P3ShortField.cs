/*
 * A numeric field carrying a short, turned into bytes by the same ToBytes extension the int field
 * uses.
 */
namespace TranxDecoderSimulator.Decoder.Tranx3 {
    public class P3ShortField : P3NumericField<short> {
        public P3ShortField(string name, byte typeOfField, short data) : base(name, typeOfField, data) {
        }

        protected override byte[] GetDataBytes() {
            return FieldData.ToBytes();
        }
    }
}
