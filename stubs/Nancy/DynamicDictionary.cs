// Stand-in for the Nancy web framework (not served here): the dynamic dictionaries that carry a
// request's query, form and route parameters, and the value a missing or present key yields.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;

namespace Nancy
{
    /// <summary>
    /// Keys ignore case; a missing key yields a value that equals null.
    /// </summary>
    public class DynamicDictionary : DynamicObject
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public dynamic this[string name]
        {
            get { return new DynamicDictionaryValue(_values.TryGetValue(name, out var value) ? value : null); }
            // Values are stored as given and wrapped on read, so storing a DynamicDictionaryValue
            // nests it; Nancy wraps on store unless already wrapped.
            set { _values[name] = value; }
        }

        /// <summary>
        /// There is no TrySetMember, so dynamic member assignment throws, unlike Nancy.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = this[binder.Name];
            return true;
        }
    }

    public class DynamicDictionaryValue : DynamicObject
    {
        public DynamicDictionaryValue(object value)
        {
            Value = value;
        }

        public object Value { get; }

        public static bool operator ==(DynamicDictionaryValue dynamicValue, object compareValue)
        {
            var value = dynamicValue?.Value;
            if (value == null || compareValue == null)
            {
                return value == null && compareValue == null;
            }
            return value.Equals(compareValue is DynamicDictionaryValue other ? other.Value : compareValue);
        }

        public static bool operator !=(DynamicDictionaryValue dynamicValue, object compareValue)
        {
            return !(dynamicValue == compareValue);
        }

        public static implicit operator string(DynamicDictionaryValue dynamicValue)
        {
            return dynamicValue?.Value == null ? null : Convert.ToString(dynamicValue.Value, CultureInfo.InvariantCulture);
        }

        public static implicit operator int(DynamicDictionaryValue dynamicValue)
        {
            return Convert.ToInt32(dynamicValue.Value, CultureInfo.InvariantCulture);
        }

        public override bool Equals(object obj)
        {
            return this == obj;
        }

        public override int GetHashCode()
        {
            return Value?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return this;
        }
    }
}
