/*
 * Field objects of a binary record, each written as a one-byte type code, a length and its data.
 * Subclasses supply only their data bytes and text form. GetBytes in the base class adds the code
 * and the length, using one length byte or four as the caller's flag selects.
 */
using System.Linq;

namespace TranxDecoderSimulator.Decoder.Tranx3
{
    public abstract class P3Field
    {
        protected string Name { get; }

        public readonly byte TypeOfField;

        protected P3Field(string name, byte typeOfField)
        {
            Name = name;
            TypeOfField = typeOfField;
        }

        public abstract bool IsLongField { get; }

        protected abstract byte[] GetDataBytes();

        /// <summary>
        /// In the one-byte form the length is cast to a byte, so that form holds lengths only up to
        /// 255; a byte field with code 1 gives 01, 01 and the value.
        /// </summary>
        public byte[] GetBytes(bool fourByteFieldLength)
        {
            var fieldData = GetDataBytes();
            var length = fieldData.Length;
            return new[] {TypeOfField}
                .Concat(fourByteFieldLength ? ((uint) length).ToBytes() : new[] {(byte) length})
                .Concat(fieldData)
                .ToArray();
        }
    }

    /// <summary>
    /// A field sent with no data, so its length is 0.
    /// </summary>
    public class P3RequestField : P3Field
    {
        public P3RequestField(string name, byte typeOfField) : base(name, typeOfField)
        {
        }

        public override bool IsLongField => false;
        protected override byte[] GetDataBytes() => new byte[0];

        /// <summary>
        /// Prints the code as two hex digits: code 5 gives 05.
        /// </summary>
        public override string ToString() => $"{TypeOfField:X2}";
    }

    public abstract class P3NumericField<T> : P3Field
    {
        protected P3NumericField(string name, byte typeOfField, T data) : base(name, typeOfField)
        {
            FieldData = data;
        }

        public T FieldData { get; }

        public override bool IsLongField => false;

        /// <summary>
        /// Name and value, such as Build:42 for a build field.
        /// </summary>
        public override string ToString() => $"{Name}:{FieldData}";
    }

    public class P3BoolField : P3NumericField<bool>
    {
        public P3BoolField(string name, byte typeOfField, bool data) : base(name, typeOfField, data)
        {
        }

        /// <summary>
        /// Convert.ToByte maps true to 1 and false to 0.
        /// </summary>
        protected override byte[] GetDataBytes() => new[] {System.Convert.ToByte(FieldData)};

        public override string ToString() => $"{Name}:{(FieldData ? "T" : "F")}";
    }

    public class P3ByteField : P3NumericField<byte>
    {
        public P3ByteField(string name, byte typeOfField, byte data) : base(name, typeOfField, data)
        {
        }

        protected override byte[] GetDataBytes() => new[] {System.Convert.ToByte(FieldData)};

    }

    public class P3WordField : P3NumericField<ushort>
    {
        public P3WordField(string name, byte typeOfField, ushort data) : base(name, typeOfField, data)
        {
        }
        protected override byte[] GetDataBytes() => FieldData.ToBytes();
    }

    public class P3DWordField : P3NumericField<uint>
    {
        public P3DWordField(string name, byte typeOfField, uint data) : base(name, typeOfField, data)
        {
        }
        protected override byte[] GetDataBytes() => FieldData.ToBytes();
    }

    public class P3QWordField : P3NumericField<ulong>
    {
        public P3QWordField(string name, byte typeOfField, ulong data) : base(name, typeOfField, data)
        {
        }
        protected override byte[] GetDataBytes() => FieldData.ToBytes();
    }
}
