// Stand-in for the PetaPoco micro-ORM (not served here): maps rows onto objects and objects onto
// column values. Columns are the public properties of simple types (numbers, bool, string, enums,
// Guid, DateTime and their nullable forms), named by the property or by its [Column] attribute.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace PetaPoco
{
    /// <summary>
    /// Maps a property onto a column of another name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttribute : Attribute
    {
        public ColumnAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    internal static class Poco
    {
        private static readonly ConcurrentDictionary<Type, (string Name, PropertyInfo Property)[]> ColumnProperties =
            new ConcurrentDictionary<Type, (string Name, PropertyInfo Property)[]>();

        private static string ColumnName(PropertyInfo property)
        {
            return property.GetCustomAttribute<ColumnAttribute>()?.Name ?? property.Name;
        }

        private static bool IsColumn(PropertyInfo property)
        {
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            return property.CanRead && property.GetIndexParameters().Length == 0
                && (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                    || type == typeof(Guid) || type == typeof(DateTime));
        }

        /// <summary>
        /// The column properties of a type with their column names, worked out once a type.
        /// </summary>
        private static (string Name, PropertyInfo Property)[] Columns(Type type)
        {
            return ColumnProperties.GetOrAdd(type, t => t.GetProperties().Where(IsColumn).Select(p => (ColumnName(p), p)).ToArray());
        }

        public static PropertyInfo Property(Type type, string column)
        {
            return Columns(type).FirstOrDefault(c => string.Equals(c.Name, column, StringComparison.OrdinalIgnoreCase)).Property;
        }

        /// <summary>
        /// Column name and database value of every column property.
        /// </summary>
        public static List<KeyValuePair<string, object>> Values(object poco)
        {
            return Columns(poco.GetType())
                .Select(c => new KeyValuePair<string, object>(c.Name, c.Property.GetValue(poco)))
                .ToList();
        }

        /// <summary>
        /// Fills a new object from the columns from..to-1 of the current row; columns without a
        /// writable property are skipped.
        /// </summary>
        public static object Read(Type type, IDataRecord record, int from, int to)
        {
            var poco = Activator.CreateInstance(type);
            for (var i = from; i < to; i++)
            {
                var property = Property(type, record.GetName(i));
                if (property != null && property.CanWrite)
                {
                    property.SetValue(poco, Convert(record.GetValue(i), property.PropertyType));
                }
            }
            return poco;
        }

        /// <summary>
        /// Enums are stored as numbers and Guids as lower-case text.
        /// </summary>
        public static object ToDb(object value)
        {
            switch (value)
            {
                case null:
                    return DBNull.Value;
                case Enum e:
                    return System.Convert.ToInt64(e, CultureInfo.InvariantCulture);
                case Guid g:
                    return g.ToString();
                default:
                    return value;
            }
        }

        public static object Convert(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull)
            {
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }
            if (target.IsInstanceOfType(value))
            {
                return value;
            }
            if (target.IsEnum)
            {
                return Enum.ToObject(target, System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (target == typeof(Guid))
            {
                return value is byte[] bytes ? new Guid(bytes) : Guid.Parse(value.ToString());
            }
            if (target == typeof(DateTime))
            {
                return DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            if (target == typeof(bool) && value is string text)
            {
                return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
            }
            return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
