/*
 * Signed time value held as one long millisecond count, which serialization stores through the
 * single data member. Constructors take milliseconds as integers, seconds as float or double, or a
 * TimeSpan; arithmetic, equality, ordering and aggregation all work on that count. ParseTime reads
 * h:m:s.f text. The formatters split the absolute count into hours, minutes, seconds and
 * milliseconds, then choose which parts and how many fraction digits to print, and several of them
 * add a leading minus for negative values. Precision truncates the fraction both in the precision
 * constructor and in the formatters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ObriNo.Core.Extensions;

// ReSharper disable ConvertToExpressionBodyWhenPossible

namespace ObriNo.Core.Model
{
    [Serializable]
    [DataContract]
    public struct TimeStamp : IComparable, IComparable<TimeStamp>, IEquatable<TimeStamp>, IFormattable
    {
        /// <summary>
        /// Specifies the sub-second precision of formatted timestamps.
        /// </summary>
        [Serializable]
        public enum Precision
        {
            /// <summary>
            /// Print one digit after the comma
            /// </summary>
            Tenths = 1,
            /// <summary>
            /// Print two digits after the comma
            /// </summary>
            Hundreths = 2,
            /// <summary>
            /// Print three digits after the comma (default)
            /// </summary>
            Thousands = 3
        }



        // We represent the base value as Int64 for better DB support and API compatibility
        [DataMember]
        readonly long _value;

        // value is in milliseconds
        static TimeStamp()
        {
            // Zero and Max are filled in here before first use; Max holds long.MaxValue
            // milliseconds, the largest value the struct can carry.
            Zero = new TimeStamp(0);
            Max = new TimeStamp(Int64.MaxValue);
        }

        public TimeStamp(ulong value)
        {
            _value = (long)value;
        }
        public TimeStamp(long value)
        {
            _value = value;
        }
        public TimeStamp(long value, Precision precision)
        {
            // Drops digits rather than rounding: 1234 becomes 1200 with Tenths and 1230 with
            // Hundreths. Integer division truncates toward zero, so -1234 becomes -1200 with
            // Tenths. Thousands keeps the value as it is.
            _value = precision == Precision.Tenths ? (value / 100) * 100 : precision == Precision.Hundreths ? (value / 10) * 10 : value;
        }



        /// <summary>
        ///  createsnew TimeStamp from seconds
        /// </summary>
        /// <param name="value">Seconds</param>
        public TimeStamp(float value)
        {
            // Converts seconds to milliseconds and the cast truncates toward zero, so 1.2345
            // becomes 1234 and -0.0015 becomes -1.
            _value = (long)(
                value * 1000
            );
        }

        public TimeStamp(double value)
        {
            // Same conversion as the float constructor; Add(double), FromMinutes and the *
            // operator rely on it to turn seconds into milliseconds.
            _value = (long)(
                value * 1000
            );
        }



        /// <summary>
        /// creates a new TimeStamp from TimeSpan
        /// </summary>
        public TimeStamp(TimeSpan time)
        {
            // Any part of the span below one millisecond is cut off by the cast.
            _value = (long)(time.TotalSeconds * 1000);
        }

        /// <summary>
        /// value as long
        /// </summary>
        public long LongValue => _value;

        /// <summary>
        /// value in seconds as double
        /// </summary>
        public double DoubleValue => _value / 1000.0;
        public static readonly TimeStamp Zero;
        public static readonly TimeStamp Max;

        /// <summary>
        /// These divide the millisecond count, so 90000 gives 90 seconds, 1.5 minutes and 0.025
        /// hours; TotalSeconds equals DoubleValue.
        /// </summary>
        public double TotalSeconds => _value / 1000.0;
        public double TotalMinutes => _value / 60000.0;
        public double TotalHours => _value / 3600000.0;

        /// <summary>
        /// Parses timestamps of the form [[h:]m:]s.f, with up to three digits after the point.
        /// Missing fraction digits are padded with zeros.
        /// </summary>
        /// <param name="val"></param>
        /// <returns>TimeStamp representing val</returns>
        public static TimeStamp ParseTime(String val)
        {
            // Example: "1:02:03.45" splits into hours 1, minutes 2 and "03.45", giving 3723
            // seconds plus 450 milliseconds, so 3723450. A leading minus, optionally after
            // whitespace, negates the whole result.
            var neg = val.TrimStart().StartsWith("-");
            var time = (neg ? val.TrimStart().Substring(1) : val).Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            // Empty input, or input of only colons, leaves no parts, and input with more than two
            // colons between values gives too many; both throw FormatException. Non-numeric parts
            // also fail, in int.Parse.
            if (time.Length == 0 || time.Length > 3)
            {
                throw new FormatException("val is not a valid Time");
            }

            var hours = time.Length == 3 ? int.Parse(time[0]) : 0;
            var minutes = time.Length == 3 ? int.Parse(time[1]) : time.Length == 2 ? int.Parse(time[0]) : 0;
            var secMs = time[time.Length - 1].Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            // The seconds field is read three ways: "5" is whole seconds with no fraction, and
            // "3.45" gives 3 seconds with fraction "45". In ".5" the split removes the empty part
            // before the point, giving 0 seconds and fraction "5".
            var wholeSec = !time[time.Length - 1].Contains(".");
            var sec = secMs.Length == 2 || wholeSec ? int.Parse(secMs[0]) : 0;
            var msStr = secMs.Length > 0 && !wholeSec ? secMs[secMs.Length - 1] : string.Empty;

            var totalSec = (hours * 3600) + (minutes * 60) + sec;
            var totalMs = totalSec * 1000;

            // The fraction is padded or cut to three digits, so "45" means 450 ms and "23456"
            // means 234 ms; an empty fraction becomes 0.
            var ms = short.Parse(msStr.PadRight(3, '0').Substring(0, 3));

            return new TimeStamp(neg ? -(totalMs + ms) : totalMs + ms);
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object" /> is equal to the current
        /// <see cref="T:System.Object" />.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the specified object is equal to the current object; otherwise, <c>false</c>.
        /// </returns>
        /// <param name="obj">The object to compare with the current object. </param>
        public override bool Equals(Object obj)
        {
            // Null, or any boxed value of another type, is never equal.
            if (!(obj is TimeStamp))
            {
                return false;
            }

            var other = (TimeStamp)obj;
            return other._value.Equals(_value);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        public String ToString(String format, IFormatProvider formatProvider)
        {
            // Only "s", "t" and "x" pick a special format; any other code, null included, falls
            // back to ToString(), and formatProvider is not used.
            switch (format)
            {
                case "s":
                    return ToShortString();
                case "t":
                    return ToTimeString();
                case "x":
                    return ToExportString();
                default:
                    return ToString();
            }
        }

        public TimeStamp Add(TimeStamp timeStamp)
        {
            return new TimeStamp(_value + timeStamp._value);
        }

        public TimeStamp Add(double timeStamp)
        {
            // The double is taken as seconds and goes through the seconds constructor, so Add(1.5)
            // adds 1500 ms, whereas the long overload adds raw milliseconds and needs Add(1500L)
            // for the same result.
            return new TimeStamp(DoubleValue + timeStamp);
        }

        public TimeStamp Add(long timeStamp)
        {
            return new TimeStamp(LongValue + timeStamp);
        }

        public TimeStamp Add(TimeSpan timeSpan)
        {
            // TotalMilliseconds is truncated to whole milliseconds; Subtract(TimeSpan) gets the
            // same count from TotalSeconds * 1000.
            return new TimeStamp(_value + (long)timeSpan.TotalMilliseconds);
        }

        public TimeStamp Subtract(TimeStamp timeStamp)
        {
            return new TimeStamp(_value - timeStamp._value);
        }

        public TimeStamp Subtract(TimeSpan timeSpan)
        {
            var totalMs = (long)(timeSpan.TotalSeconds * 1000);
            return new TimeStamp(_value - totalMs);
        }

        public static TimeStamp Min(TimeStamp t1, TimeStamp t2)
        {
            // When the values are equal, t2 is returned.
            return t1._value < t2._value ? t1 : t2;
        }

        public static bool operator ==(TimeStamp t1, TimeStamp t2)
        {
            return t1.Equals(t2);
        }

        public static bool operator !=(TimeStamp t1, TimeStamp t2)
        {
            return !t1.Equals(t2);
        }

        public static TimeStamp operator +(TimeStamp t1, TimeStamp t2)
        {
            return t1.Add(t2);
        }

        public static TimeStamp operator +(TimeStamp t1, double t2)
        {
            return t1.Add(t2);
        }

        public static TimeStamp operator -(TimeStamp t1, TimeStamp t2)
        {
            return t1.Subtract(t2);
        }

        public static TimeStamp operator /(TimeStamp t1, int count)
        {
            // A zero divisor yields Zero instead of throwing; otherwise the division truncates, so
            // 1001 ms / 2 gives 500 ms.
            return count == 0 ? Zero : new TimeStamp(t1._value / count);
        }

        public static TimeStamp operator *(TimeStamp t1, double multiplier)
        {
            // The multiplier is scaled to seconds because the double constructor multiplies by
            // 1000 again: 2000 ms * 1.5 gives 2000 * 0.0015 = 3.0, which becomes 3000 ms,
            // truncated toward zero.
            return new TimeStamp(t1._value * (multiplier / 1000));
        }


        // Comparing
        public static bool operator >(TimeStamp t1, TimeStamp t2)
        {
            return t1._value > t2._value;
        }

        public static bool operator >=(TimeStamp t1, TimeStamp t2)
        {
            // This is the same as comparing the counts with >=, since Equals compares the same
            // count; <= works the same way.
            return t1._value > t2._value || t1.Equals(t2);
        }

        public static bool operator <(TimeStamp t1, TimeStamp t2)
        {
            return t1._value < t2._value;
        }

        public static bool operator <=(TimeStamp t1, TimeStamp t2)
        {
            return t1._value < t2._value || t1.Equals(t2);
        }

        public TimeSpan ToTimeSpan()
        {
            return TimeSpan.FromSeconds(TotalSeconds);
        }

        public String ToShortString()
        {
            // Uses the absolute value and drops milliseconds, so 3723450 and -3723450 both format
            // as 1:02:03, and 500 formats as 0:00:00. Hours are not limited to 24.
            int totalSeconds = (int)(Math.Abs(_value) / 1000);
            var hh = totalSeconds / 3600;
            int minsAndSeconds = totalSeconds - hh * 3600;
            var mm = minsAndSeconds / 60;
            var ss = minsAndSeconds - mm * 60;

            return $"{hh}:{mm:00}:{ss:00}";
        }
        /// <summary>
        /// Converts the given tick count to the time toString
        /// </summary>
        /// <returns>Time String</returns>
        public String ToLongString(Precision precision)
        {
            var value = Math.Abs(_value);
            var ss = (int)(value / 1000);
            var ms = (short)(value - ss * 1000);

            var hh = ss / 3600;
            ss -= hh * 3600;

            var mm = ss / 60;
            ss -= mm * 60;


            // The three-digit millisecond string is cut to the precision, then padded back to
            // three digits with zeros. So 3723456 with Tenths gives 1:02:03.400, and the sign is
            // not printed.
            var cs = ms.ToString().PadLeft(3, '0').Substring(0, (int)precision).PadRight(3, '0');

            return $"{hh}:{mm:00}:{ss:00}.{cs}";
        }

        public String ToTimeString()
        {
            var neg = _value < 0;
            var value = Math.Abs(_value);
            var ss = (int)(value / 1000);
            var ms = (short)(value - ss * 1000);

            var hh = ss / 3600;
            ss -= hh * 3600;

            var mm = ss / 60;
            ss -= mm * 60;


            // Every part has a fixed width and the fraction always has three digits: 3723456 gives
            // 01:02:03.456 and -1500 gives -00:00:01.500.
            return $"{(neg ? "-" : "")}{hh.ToString().PadLeft(2, '0')}:{mm.ToString().PadLeft(2, '0')}:{ss.ToString().PadLeft(2, '0')}.{ms.ToString().PadLeft(3, '0')}";
        }
        /// <summary>
        /// Hours are taken modulo 24 and follow below logic:<br />
        /// no hours and no minutes → S.ddd<br />
        /// no hours → M:SS.ddd<br />
        /// otherwise → H:MM:SS.ddd
        /// </summary>
        public String ToTimeOfDayString(Precision precision)
        {
            var neg = _value < 0;
            var value = Math.Abs(_value);
            var ss = (int)(value / 1000);
            var ms = (short)(value - ss * 1000);

            var hh = ss / 3600;
            ss -= hh * 3600;

            var mm = ss / 60;
            ss -= mm * 60;


            var cs = ms.ToString().PadLeft(3, '0').Substring(0, (int)precision);

            // Hours wrap at 24, so 25 h 5 min gives 1:05:00 plus the fraction. Exactly 24 h
            // (86400000) has hour 0 and minute 0, so it prints as 0 followed by the fraction, such
            // as 0.000 with Thousands.
            var hourOfDay = hh % 24;

            if (hourOfDay > 0)
            {
                return $"{(neg ? "-" : "")}{hourOfDay}:{mm.ToString().PadLeft(2, '0')}:{ss.ToString().PadLeft(2, '0')}.{cs}";
            }
            if (mm > 0)
            {
                return $"{(neg ? "-" : "")}{mm}:{ss.ToString().PadLeft(2, '0')}.{cs}";
            }

            return $"{(neg ? "-" : "")}{ss.ToString().PadLeft(1, '0')}.{cs}";
        }

        public String ToShortTimeString()
        {
            var neg = _value < 0;
            int totalSeconds = (int)(Math.Abs(_value) / 1000);

            var hh = totalSeconds / 3600;
            var minsAndSeconds = totalSeconds - hh * 3600;
            var mm = minsAndSeconds / 60;
            var ss = minsAndSeconds - mm * 60;

            // Leading zero units are left out and milliseconds are dropped: 3723000 gives 1:02:03,
            // 65000 gives 1:05 and 5900 gives 5.
            if (hh > 0)
            {
                return $"{(neg ? "-" : "")}{hh}:{mm:00}:{ss:00}";
            }
            if (mm > 0)
            {
                return $"{(neg ? "-" : "")}{mm}:{ss:00}";
            }

            return $"{(neg ? "-" : "")}{ss}";
        }
        /// <summary>
        /// Follows below logic:<br />
        /// TimeStamp &lt; 60 seconds → S<br />
        /// TimeStamp &gt;= 60 seconds → M:SS.ddd<br />
        /// TimeStamp &gt;= 60 minutes → H:MM:SS.ddd
        /// </summary>
        /// <returns></returns>
        public String ToShortTimeStringWithMs(Precision precision)
        {
            var neg = _value < 0;
            var value = Math.Abs(_value);
            var ss = (int)(value / 1000);
            var ms = (short)(value - ss * 1000);

            var hh = ss / 3600;
            ss -= hh * 3600;

            var mm = ss / 60;
            ss -= mm * 60;


            var cs = ms.ToString().PadLeft(3, '0').Substring(0, (int)precision);

            if (hh > 0)
            {
                return $"{(neg ? "-" : "")}{hh}:{mm:00}:{ss:00}.{cs}";
            }
            if (mm > 0)
            {
                return $"{(neg ? "-" : "")}{mm}:{ss:00}.{cs}";
            }

            // Below one minute only whole seconds are printed, without the fraction: 5400 gives 5,
            // while 65400 with Tenths gives 1:05.4.
            return $"{(neg ? "-" : "")}{ss}";
        }

        public String ToExportString()
        {
            var neg = _value < 0;
            var value = Math.Abs(_value);
            var ss = (int)(value / 1000);
            var ms = (short)(value - ss * 1000);

            // No hours needed
            var mm = ss / 60;
            // Hours fold into minutes, which do not wrap, so 3723456 exports as 62:03.456.
            ss -= mm * 60;

            return $"{(neg ? "-" : "")}{mm}:{ss.ToString().PadLeft(2, '0')}.{ms.ToString().PadLeft(3, '0')}";
        }

        public override string ToString()
        {
            return ToString(Precision.Thousands);
        }



        public string ToString(Precision precision)
        {
            var neg = _value < 0;
            var value = Math.Abs(_value);
            var ss = (int)(value / 1000);
            var ms = (short)(value - ss * 1000);

            var hh = ss / 3600;
            ss -= hh * 3600;

            var mm = ss / 60;
            ss -= mm * 60;

            // Here the fraction has exactly as many digits as the precision, with no padding back
            // to three: 3723456 with Hundreths gives 1:02:03.45, and 400 with the default gives
            // 0.400.
            var cs = ms.ToString().PadLeft(3, '0').Substring(0, (int)precision);
            // Ignore hours when zero
            if (hh > 0)
            {
                return $"{(neg ? "-" : "")}{hh}:{mm.ToString().PadLeft(2, '0')}:{ss.ToString().PadLeft(2, '0')}.{cs}";
            }
            // Ignore minutes when zero
            if (mm > 0)
            {
                return $"{(neg ? "-" : "")}{mm}:{ss.ToString().PadLeft(2, '0')}.{cs}";
            }

            return $"{(neg ? "-" : "")}{ss.ToString().PadLeft(1, '0')}.{cs}";
        }

        public bool Between(TimeStamp from, TimeStamp to)
        {
            // Inclusive at both ends; when from is later than to, no value lies between them.
            return this >= from && this <= to;
        }

        int IComparable.CompareTo(object obj)
        {
            if (!(obj is TimeStamp))
            {
                // Any non-TimeStamp argument, null included, makes this value compare as smaller.
                return -1;
            }
            return this.CompareTo((TimeStamp)obj);
        }

        public int CompareTo(TimeStamp other)
        {
            return _value.CompareTo(other._value);
        }

        public bool Equals(TimeStamp other)
        {
            return _value == other._value;
        }

        public static TimeStamp FromMinutes(int minutes)
        {
            // minutes * 60.0 is seconds as a double, so the seconds constructor is chosen: 2
            // minutes gives 120000 ms.
            return new TimeStamp(minutes * 60.0);
        }

        public static TimeStamp FromSeconds(int seconds)
        {
            // The product is an int and reaches the long constructor as milliseconds, so 3 gives
            // 3000.
            return new TimeStamp(seconds * 1000);
        }

        public static TimeStamp? Average(IEnumerable<TimeStamp> values, Precision precision)
        {
            // The mean of the counts is truncated to a long and then to the precision, so [1000,
            // 1001] gives 1000; empty input gives null.
            return values.IsEmpty() ? (TimeStamp?)null : new TimeStamp((long)values.Average(x => x.LongValue), precision);
        }

        public static TimeStamp? Sum(IEnumerable<TimeStamp> values, Precision precision)
        {
            // The counts are summed and the precision is applied afterwards, so [1234, 1000] with
            // Tenths gives 2234 and then 2200; empty input gives null.
            return values.IsEmpty() ? (TimeStamp?)null : new TimeStamp(values.Sum(x => x.LongValue), precision);
        }

        public static TimeStamp? Median(IEnumerable<TimeStamp> values, Precision precision)
        {
            if (values.IsEmpty())
            {
                return null;
            }

            var sorted = values.Select(x => x.LongValue).OrderBy(x => x).ToList();
            var middle = sorted.Count / 2;
            // Odd counts take the middle element, so [1, 5, 9] gives 5. Even counts average the
            // two middle ones with integer division, so [1000, 2000, 2500, 4000] gives (2000 +
            // 2500) / 2 = 2250. The precision is applied after either case.
            return new TimeStamp(sorted.Count % 2 != 0 ? sorted[middle] : (sorted[middle] + sorted[middle - 1]) / 2, precision);
        }
    }
}
