/*
 * A numeric field whose payload is the int value turned into bytes by the shared ToBytes
 * extension.
 */
namespace TranxDecoderSimulator.Decoder.Tranx3 {
    public class P3IntField : P3NumericField<int> {
        public P3IntField(string name, byte typeOfField, int data) : base(name, typeOfField, data) {
        }

        protected override byte[] GetDataBytes() {
            return FieldData.ToBytes();
        }
    }
}
