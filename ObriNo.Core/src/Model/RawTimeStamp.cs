/*
 * Wraps a signed count of milliseconds and supplies parsing, formatting, arithmetic and ordering
 * over it. Parse reads seconds with an optional fraction, and ParseTime reads h:mm:ss.fff style
 * text. Both strip a leading minus, sum the whole and fractional parts, then negate. The display
 * methods share one split of the absolute value into hours, minutes, seconds and milliseconds, and
 * differ only in which parts they print and whether hours wrap at 24. Arithmetic and comparison
 * work straight on the stored long, so equality, ordering and hashing all agree with it.
 */
using System;

namespace ObriNo.Core.Model
{
	/// <summary>
	/// Represents an absolute time or a duration in milliseconds
	/// </summary>
	[Serializable]
	public struct RawTimeStamp : IComparable, IComparable<RawTimeStamp>, IEquatable<RawTimeStamp>
	{
		/// <summary>
		/// Signed millisecond count; a default-constructed instance holds 0.
		/// </summary>
		private readonly long _value;

		/// <summary>
		/// Never assigned, so it keeps the default of 0 ms; it is returned by Zero and by division
		/// by zero.
		/// </summary>
		private static readonly RawTimeStamp _zero;

		public RawTimeStamp(long timestampInMiliseconds)
		{
			_value = timestampInMiliseconds;
		}

		/// <summary>
		/// Takes seconds: 1.2345 is multiplied to 1234.5, and the cast truncates toward zero to
		/// 1234 ms; -1.2345 gives -1234.
		/// </summary>
		public RawTimeStamp(double timestamp)
		{
			_value = (long) (timestamp * 1000);
		}

		public RawTimeStamp(TimeStamp timeStamp)
		{
			_value = timeStamp.LongValue;
		}

		public static RawTimeStamp Zero => _zero;

		/// <summary>
		/// Number of milliseconds expressed as an integer
		/// </summary>
		public long LongValue => _value;

		/// <summary>
		/// Number of milliseconds expressed as a floating point number (ie. seconds with the decimal component)
		/// </summary>
		public double DoubleValue => _value / 1000.0;

		/// <summary>
		/// Reads seconds with up to three counted fraction digits: "12.5" splits into "12" and "5",
		/// giving 12000 + 500 = 12500 ms, and "-1.5" gives -1500. Text with more than one dot
		/// throws FormatException, and a non-numeric part throws from long.Parse or short.Parse.
		/// </summary>
		public static RawTimeStamp Parse(string val)
		{
			// The sign is found after leading whitespace and removed before splitting, so the
			// parts parse as non-negative and the sign is applied once at the end.
			var negative = val.TrimStart().StartsWith("-");
			string[] splittedValue = (negative ? val.TrimStart().Substring(1) : val).Split(new[] {'.'}, StringSplitOptions.RemoveEmptyEntries);
			if (splittedValue.Length == 0 || splittedValue.Length > 2)
			{
				throw new FormatException("val is not a valid Time");
			}

			long milliseconds = long.Parse(splittedValue[0])*1000;
			short fractional = 0;
			if (splittedValue.Length == 2)
			{
				// Extra fraction digits are dropped, so "1.2345" gives 1234 ms and "1.0123" 12 ms.
				fractional = short.Parse(splittedValue[1].PadRight(3, '0').Substring(0, 3));
			}
			return new RawTimeStamp(negative ? -(milliseconds + fractional) : milliseconds + fractional);
		}

		/// <summary>
		/// Accepts one to three colon parts, read from the right as seconds, minutes and hours. For
		/// "1:02:23.56", hours is 1, minutes 2 and seconds 23, and the fraction "56" pads to 560,
		/// giving ((1*60+2)*60+23)*1000 + 560 = 3743560 ms.
		/// </summary>
		public static RawTimeStamp ParseTime(string val)
		{
			// e.g 1:02:23.56
			var negative = val.TrimStart().StartsWith("-");
			string[] splittedValue = (negative ? val.TrimStart().Substring(1) : val).Split(new[] {':'}, StringSplitOptions.RemoveEmptyEntries);
			if (splittedValue.Length == 0 || splittedValue.Length > 3)
			{
				throw new FormatException("val is not a valid Time");
			}

			int hours = (splittedValue.Length == 3) ? int.Parse(splittedValue[0]) : 0;
			int minutes = (splittedValue.Length == 3)
				? int.Parse(splittedValue[1])
				: (splittedValue.Length == 2)
					? int.Parse(splittedValue[0])
					: 0;

			string[] secondsAndMilliSeconds = splittedValue[splittedValue.Length - 1].Split(new[] {'.'},
				StringSplitOptions.RemoveEmptyEntries);
			// With no dot in the last part it is all seconds, so "1:30" gives 90 s.
			bool wholeSeconds = !splittedValue[splittedValue.Length - 1].Contains(".");
			// When the last part has a dot but splits into one piece, as in ".5", that piece is
			// the fraction, so seconds stay 0 and the result is 500 ms.
			int seconds = (secondsAndMilliSeconds.Length == 2 || wholeSeconds) ? int.Parse(secondsAndMilliSeconds[0]) : 0;
			string fractionalStr = (secondsAndMilliSeconds.Length > 0 && !wholeSeconds)
				? secondsAndMilliSeconds[secondsAndMilliSeconds.Length - 1]
				: string.Empty;

			// Minutes and seconds are not range-checked, so "90:00" is accepted as 90 minutes, or
			// 5400000 ms.
			long milliseconds = ((hours*60 + minutes)*60 + seconds)*1000;
			// For whole seconds fractionalStr is empty; it pads to "000" and adds 0.
			short fractional = short.Parse(fractionalStr.PadRight(3, '0').Substring(0, 3));

			return new RawTimeStamp(negative ? -(milliseconds + fractional) : milliseconds + fractional);
		}

		/// <summary>
		/// Truncates toward zero by integer division: 12345 ms becomes 12300 for Tenths and 12340
		/// for Hundreths, and -12345 becomes -12300 for Tenths; any other precision keeps the full
		/// value.
		/// </summary>
		public TimeStamp ToTimeStamp(TimeStamp.Precision precision)
		{
			long val;
			switch (precision)
			{
				case TimeStamp.Precision.Tenths:
					val = (_value/100)*100;
					break;
				case TimeStamp.Precision.Hundreths:
					val = (_value/10)*10;
					break;
				default:
					val = _value;
					break;
			}

			return new TimeStamp(val);
		}

		public TimeSpan ToTimeSpan()
		{
			return TimeSpan.FromMilliseconds(_value);
		}

		/// <summary>
		/// Any object that is not a boxed RawTimeStamp, null included, compares unequal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is RawTimeStamp))
			{
				return false;
			}

			var that = (RawTimeStamp) obj;
			return that._value.Equals(_value);
		}

		public override int GetHashCode()
		{
			return _value.GetHashCode();
		}

		/// <summary>
		/// Picks the shortest layout: 3723456 ms prints "1:02:03.456", 83456 ms prints "1:23.456"
		/// and 500 ms prints "0.500"; a negative value gets a leading minus before the layout of
		/// its absolute value.
		/// </summary>
		public override string ToString()
		{
			bool negative = _value < 0;
			long absValue = (Math.Abs(_value));
			int totalSeconds = (int) (absValue/1000); // drop the milliseconds

			// The remainder is below 1000, so it fits a short and pads to exactly three digits.
			short milliseconds = (short) (absValue - totalSeconds*1000);
			int hours = totalSeconds/(60*60);
			totalSeconds -= hours*(60*60);
			int minutes = totalSeconds/60;
			totalSeconds -= minutes*60;
			int seconds = totalSeconds;

			string formattedMilliseconds = milliseconds.ToString().PadLeft(3, '0');
			if (hours > 0)
			{
				return
					$"{(negative ? "-" : "")}{hours}:{minutes.ToString().PadLeft(2, '0')}:{seconds.ToString().PadLeft(2, '0')}.{formattedMilliseconds}";
			}
			if (minutes > 0)
			{
				return
					$"{(negative ? "-" : "")}{minutes}:{seconds.ToString().PadLeft(2, '0')}.{formattedMilliseconds}";
			}
			return (negative ? "-" : "") + seconds.ToString().PadLeft(1, '0') + "." +
			       formattedMilliseconds;
		}

		/// <summary>
		/// Same layouts as ToString, but hours wrap at 24: 90000000 ms (25 h) prints "1:00:00.000".
		/// When the wrapped hour is 0 the shorter layouts apply, so 86460000 ms (24 h 1 min) prints
		/// "1:00.000".
		/// </summary>
		public string ToTimeOfDayString()
		{
			bool negative = _value < 0;
			long absValue = (Math.Abs(_value));
			int totalSeconds = (int) (absValue/1000); // drop the milliseconds

			short milliseconds = (short) (absValue - totalSeconds*1000);
			int hours = totalSeconds/(60*60);
			totalSeconds -= hours*(60*60);
			int minutes = totalSeconds/60;
			totalSeconds -= minutes*60;
			int seconds = totalSeconds;

			string formattedMilliseconds = milliseconds.ToString().PadLeft(3, '0');

			int hours24Format = hours%24;

			if (hours24Format > 0)
			{
				return
					$"{(negative ? "-" : "")}{hours24Format}:{minutes.ToString().PadLeft(2, '0')}:{seconds.ToString().PadLeft(2, '0')}.{formattedMilliseconds}";
			}
			if (minutes > 0)
			{
				return
					$"{(negative ? "-" : "")}{minutes}:{seconds.ToString().PadLeft(2, '0')}.{formattedMilliseconds}";
			}
			return (negative ? "-" : "") + seconds.ToString().PadLeft(1, '0') + "." +
			       formattedMilliseconds;
		}

		/// <summary>
		/// Drops milliseconds rather than rounding: 3723999 ms prints "1:02:03" and 59999 ms prints
		/// "59".
		/// </summary>
		public string ToShortTimeString()
		{
			bool negative = _value < 0;
			int totalSeconds = (int) (Math.Abs(_value)/1000);

			int hours = totalSeconds/(60*60);
			int minsAndSeconds = totalSeconds - hours*(60*60);
			int minutes = minsAndSeconds/60;
			int seconds = minsAndSeconds - minutes*60;

			if (hours > 0)
			{
				return $"{(negative ? "-" : "")}{hours}:{minutes.ToString().PadLeft(2, '0')}:{seconds.ToString().PadLeft(2, '0')}";
			}
			if (minutes > 0)
			{
				return $"{(negative ? "-" : "")}{minutes}:{seconds.ToString().PadLeft(2, '0')}";
			}
			return (negative ? "-" : "") + seconds.ToString().PadLeft(1, '0');
		}


		/// <summary>
		/// Prints every field at a fixed width, with hours wrapped at 24: 3723456 ms gives
		/// "01:02:03.456" and 500 ms gives "00:00:00.500".
		/// </summary>
		public string ToFullTimeString()
		{
			bool negative = _value < 0;
			long absValue = (Math.Abs(_value));
			int totalSeconds = (int) (absValue/1000); // drop the milliseconds

			short milliseconds = (short) (absValue - totalSeconds*1000);
			int hours = totalSeconds/(60*60);
			totalSeconds -= hours*(60*60);
			int minutes = totalSeconds/60;
			totalSeconds -= minutes*60;
			int seconds = totalSeconds;

			string formattedMilliseconds = milliseconds.ToString().PadLeft(3, '0');

			int hours24Format = hours%24;
			// The milliseconds argument is already a string, so D3 has no effect on it; the
			// PadLeft above supplies the three digits.
			return
				string.Format("{3}{0:D2}:{1:D2}:{2:D2}.{4:D3}",
					hours24Format,
					minutes,
					seconds,
					negative ? "-" : "",
					formattedMilliseconds);
		}

		public RawTimeStamp Add(RawTimeStamp timeStamp)
		{
			return new RawTimeStamp(_value + timeStamp._value);
		}

		public RawTimeStamp Add(long timeStamp)
		{
			return new RawTimeStamp(LongValue + timeStamp);
		}

		public RawTimeStamp Subtract(RawTimeStamp timeStamp)
		{
			return new RawTimeStamp(_value - timeStamp._value);
		}

		/// <summary>
		/// Returns t2 when the two values are equal.
		/// </summary>
		public static RawTimeStamp Min(RawTimeStamp t1, RawTimeStamp t2)
		{
			return t1._value < t2._value ? t1 : t2;
		}


		public static bool operator ==(RawTimeStamp t1, RawTimeStamp t2)
		{
			return t1.Equals(t2);
		}

		public static bool operator !=(RawTimeStamp t1, RawTimeStamp t2)
		{
			return !t1.Equals(t2);
		}

		public static RawTimeStamp operator +(RawTimeStamp t1, RawTimeStamp t2)
		{
			return t1.Add(t2);
		}

		public static RawTimeStamp operator +(RawTimeStamp t1, long t2)
		{
			return t1.Add(t2);
		}

		public static RawTimeStamp operator -(RawTimeStamp t1, RawTimeStamp t2)
		{
			return t1.Subtract(t2);
		}

		/// <summary>
		/// Integer division truncates toward zero, and a zero count returns 0 ms instead of
		/// throwing: 10 ms / 3 gives 3 ms and -10 ms / 3 gives -3 ms.
		/// </summary>
		public static RawTimeStamp operator /(RawTimeStamp t1, int count)
		{
			return count == 0 ? _zero : new RawTimeStamp(t1._value/count);
		}

		/// <summary>
		/// The product is cast back to long, truncating toward zero: 1001 ms * 1.5 = 1501.5 gives
		/// 1501 ms.
		/// </summary>
		public static RawTimeStamp operator *(RawTimeStamp t1, double multiplier)
		{
			return new RawTimeStamp((long) (t1._value*multiplier));
		}

		public static bool operator >(RawTimeStamp t1, RawTimeStamp t2)
		{
			return t1._value > t2._value;
		}

		public static bool operator >=(RawTimeStamp t1, RawTimeStamp t2)
		{
			return t1._value > t2._value || t1.Equals(t2);
		}

		public static bool operator <(RawTimeStamp t1, RawTimeStamp t2)
		{
			return t1._value < t2._value;
		}

		public static bool operator <=(RawTimeStamp t1, RawTimeStamp t2)
		{
			return t1._value < t2._value || t1.Equals(t2);
		}

		/// <summary>
		/// Any object that is not a RawTimeStamp, null included, sorts as if this instance were
		/// smaller.
		/// </summary>
		int IComparable.CompareTo(object obj)
		{
			if (!(obj is RawTimeStamp))
				return -1;

			return CompareTo((RawTimeStamp) obj);
		}

		public int CompareTo(RawTimeStamp other)
		{
			return _value.CompareTo(other._value);
		}

		public bool Equals(RawTimeStamp other)
		{
			return _value == other._value;
		}
	}
}
