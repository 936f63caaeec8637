using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using ObriNo.Core.Model;

namespace ObriNo.Core
{
    /// <summary>
    /// Helpers for reading JSON read into an ExpandoObject by key.
    /// </summary>
    public static class Dynamic
    {
        /// <summary>
        /// Attaches the reader helpers to an ExpandoObject as callable members: GetStringValue,
        /// GetIntValue, GetByteValue, GetBoolValue, HasValue, GetValue (a nested object, or null)
        /// and GetDuration(key, fallback). A missing or null key reads as null, 0 or false; nested
        /// objects need their own call.
        /// </summary>
        public static void SetupHelpers(dynamic expando)
        {
            object target = expando;
            var values = (IDictionary<string, object>)target;

            object Value(string key) => values.TryGetValue(key, out var value) ? value : null;

            values["HasValue"] = new Func<string, bool>(key => Value(key) != null);
            values["GetValue"] = new Func<string, object>(key => Value(key) as ExpandoObject);
            values["GetStringValue"] = new Func<string, string>(key => Convert.ToString(Value(key), CultureInfo.InvariantCulture));
            values["GetIntValue"] = new Func<string, int>(key => Convert.ToInt32(Value(key) ?? 0, CultureInfo.InvariantCulture));
            values["GetByteValue"] = new Func<string, byte>(key => Convert.ToByte(Value(key) ?? 0, CultureInfo.InvariantCulture));
            values["GetBoolValue"] = new Func<string, bool>(key => Convert.ToBoolean(Value(key) ?? false, CultureInfo.InvariantCulture));
            values["GetDuration"] = new Func<string, string, SessionDuration>((key, fallback) =>
                SessionDuration.FromText(Convert.ToString(Value(key) ?? fallback, CultureInfo.InvariantCulture)));
        }
    }
}
