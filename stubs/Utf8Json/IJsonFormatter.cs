// Stand-in for the Utf8Json library (not served here): only the formatter, resolver, writer and
// reader members that ObriNo.Core's formatters call, reading and writing real JSON text.
namespace Utf8Json
{
    public interface IJsonFormatter<T>
    {
        void Serialize(ref JsonWriter writer, T value, IJsonFormatterResolver formatterResolver);

        T Deserialize(ref JsonReader reader, IJsonFormatterResolver formatterResolver);
    }

    public interface IJsonFormatterResolver
    {
        IJsonFormatter<T> GetFormatter<T>();
    }

    public static class JsonFormatterResolverExtensions
    {
        public static IJsonFormatter<T> GetFormatterWithVerify<T>(this IJsonFormatterResolver resolver)
        {
            return resolver.GetFormatter<T>()
                ?? throw new FormatterNotRegisteredException(typeof(T).FullName + " is not registered in resolver: " + resolver.GetType());
        }
    }

    public class FormatterNotRegisteredException : System.Exception
    {
        public FormatterNotRegisteredException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Serves the formatters of the built-in number types.
    /// </summary>
    public class BuiltinResolver : IJsonFormatterResolver
    {
        public static readonly BuiltinResolver Instance = new BuiltinResolver();

        private static readonly Int64Formatter Int64 = new Int64Formatter();

        public IJsonFormatter<T> GetFormatter<T>()
        {
            return typeof(T) == typeof(long) ? (IJsonFormatter<T>)(object)Int64 : null;
        }
    }

    public class Int64Formatter : IJsonFormatter<long>
    {
        public void Serialize(ref JsonWriter writer, long value, IJsonFormatterResolver formatterResolver)
        {
            writer.WriteInt64(value);
        }

        public long Deserialize(ref JsonReader reader, IJsonFormatterResolver formatterResolver)
        {
            return reader.ReadInt64();
        }
    }
}
