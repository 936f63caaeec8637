/*
 * Converts an object to JSON text and back again, given the target type.
 */
using System;
namespace ObriNo.Core.Infrastructure.Serialization.Utf8Json
{
    public interface IUtf8Serializer
    {
        object Deserialize(string json, Type type);

        string Serialize(object target);
    }
}
