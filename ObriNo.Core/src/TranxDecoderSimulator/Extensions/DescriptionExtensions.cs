using System.ComponentModel;
using System.Reflection;

namespace TranxDecoderSimulator.Extensions
{
    public static class DescriptionExtensions
    {
        /// <summary>
        /// The text of an enum value's Description attribute; a value without one, or any other
        /// object, gives its ToString.
        /// </summary>
        public static string Description(this object value)
        {
            var field = value.GetType().IsEnum ? value.GetType().GetField(value.ToString()) : null;
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }
    }
}
