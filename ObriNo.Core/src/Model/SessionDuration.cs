/*
 * Holds a session length as laps, a time, or a time plus a lap count, together with the text it
 * came from and whether that text parsed. TryParse scans free text such as "2h15m", "15l" or "1h +
 * 2L" one character at a time. FormatEditValue writes a form that TryParse reads back, so
 * EditValue and ToString round-trip. TryParseDbValue reads a separate stored form, either
 * "Unit:number" or "hh-mm-ss:laps". FromText does not throw on bad text: unparsable text yields an
 * invalid instance that keeps the text as RawValue.
 */
using System;
using System.Text;

namespace ObriNo.Core.Model
{
	[Serializable]
	public class SessionDuration
	{
		public enum Unit
		{
			Laps = 0,
			Time = 1,
			TimePlusLap = 2
		}

		private readonly Unit _unit;
		private readonly TimeSpan _time;
		private readonly int _laps;

		/// <summary>
		/// Stores the parts as given without checking them against the unit, and marks the instance
		/// valid.
		/// </summary>
		public SessionDuration(Unit unit, TimeSpan time, int laps)
		{
			_unit = unit;
			_time = time;
			_laps = laps;
			RawValue = FormatEditValue(unit, time, laps);
			IsValid = true;
		}

		/// <summary>
		/// A successful parse is copied, so RawValue becomes the normalised edit text: "2h15"
		/// becomes "2h15m". On failure the raw text is kept, with zero laps and no time.
		/// </summary>
		private SessionDuration(string text)
		{
			SessionDuration duration;
			if (TryParse(text, out duration))
			{
				_unit = duration.Units;
				_time = duration.Time;
				_laps = duration.Laps;
				RawValue = FormatEditValue(duration.Units, duration.Time, duration.Laps);
				IsValid = true;
			}
			else
			{
				_unit = Unit.Laps;
				_time = TimeSpan.Zero;
				_laps = 0;
				IsValid = false;
				RawValue = text;
			}
		}

		public static string DurationHint => "Number of laps, e.g. 15l, or time, e.g. 6h, 2h15m or 30m";

		public Unit Units => _unit;

		public TimeSpan Time => _time;

		public int Laps => _laps;

		/// <summary>
		/// An invalid instance has zero time and 0 laps, so it reports no value.
		/// </summary>
		public bool HasValue => _time != TimeSpan.Zero || _laps > 0;

		/// <summary>
		/// Without a time, the lap count is used as minutes: 15 laps gives 15 minutes. A
		/// TimePlusLap duration returns its time without the laps.
		/// </summary>
		public TimeSpan ToTimeSpan()
		{
			if (_time == TimeSpan.Zero)
			{
				return TimeSpan.FromMinutes(_laps);
			}
			return _time;
		}

		public TimeStamp ToTimeStamp()
		{
			return new TimeStamp(ToTimeSpan());
		}

		public string RawValue { get; private set; }

		public bool IsValid { get; set; }

		/// <summary>
		/// Only TimePlusLap adds its laps, at one minute each: 2h plus 3 laps gives 2h03m. A Laps
		/// duration returns its time, which the factory methods set to zero.
		/// </summary>
		public TimeSpan TimeInMinutes()
		{
			switch (Units)
			{
				case Unit.Laps:
				case Unit.Time:
					return _time;

				case Unit.TimePlusLap:
					return _time.Add(TimeSpan.FromMinutes(_laps));

				default:
					return TimeSpan.FromMinutes(_laps);
			}
		}

		public string EditValue => FormatEditValue(Units, Time, Laps);

		/// <summary>
		/// A Laps unit gives "1 Lap" or "15 Laps". Other units list the non-zero hours (days folded
		/// in), minutes and seconds, so 1 day 2h30m gives "26h30m", and TimePlusLap appends " +
		/// 2L". A zero time with the Time unit yields an empty string.
		/// </summary>
		private static string FormatEditValue(Unit unit, TimeSpan time, int laps)
		{
			if (unit == Unit.Laps)
			{
				return string.Format("{0} Lap{1}", laps, laps == 1 ? string.Empty : "s");
			}

			var builder = new StringBuilder();
			int totalHours = time.Hours + time.Days*24;
			if (totalHours > 0)
			{
				builder.AppendFormat("{0}h", totalHours);
			}
			if (time.Minutes > 0)
			{
				builder.AppendFormat("{0}m", time.Minutes);
			}
			if (time.Seconds > 0)
			{
				builder.AppendFormat("{0}s", time.Seconds);
			}
			if (unit == Unit.TimePlusLap)
			{
				builder.AppendFormat(" + {0}L", laps);
			}
			return builder.ToString();
		}

		/// <summary>
		/// Unlike EditValue, it omits seconds and the lap part of TimePlusLap, and returns an empty
		/// string under one minute: 2h30m45s shows "2h30m".
		/// </summary>
		public string FormattedValue
		{
			get
			{
				if (Units == Unit.Laps)
				{
					return string.Format("{0} Lap{1}", Laps, Laps == 1 ? string.Empty : "s");
				}

				int hours = _time.Hours + _time.Days*24;
				if (hours > 0)
				{
					return _time.Minutes > 0
						? string.Format("{0}h{1}m", hours, _time.Minutes)
						: string.Format("{0}h", hours);
				}
				if (_time.Minutes > 0)
				{
					return string.Format("{0}m", _time.Minutes);
				}

				return string.Empty;
			}
		}

		/// <summary>
		/// Digits build currNumber; h, m and s add it to the time and reset it; '+' moves on to the
		/// lap part; the first 'l' ends the scan at once and ignores what follows. Any other
		/// character, a space included, is skipped, and a bare number such as "15" has no unit and
		/// fails.
		/// </summary>
		public static bool TryParse(string value, out SessionDuration duration)
		{
			duration = null;
			if (value == null)
			{
				return false;
			}

			var lastUnitFound = "UNKNOWN";
			var currNumber = 0;
			var timespanMinutes = TimeSpan.Zero;
			var minutesGiven = false;

			foreach (var c in value)
			{
				if (char.IsDigit(c))
				{
					var val = char.GetNumericValue(c);
					currNumber = currNumber*10 + (int) val;
				}
				else
				{
					// An 'l' with no unit before it gives a lap count, so "15 laps" reads as 15
					// laps.
					if (c == 'l' || c == 'L')
					{
						if (lastUnitFound == "TIMEPLUS")
						{
							duration = new SessionDuration(Unit.TimePlusLap, timespanMinutes, currNumber);
							return true;
						}
						if (lastUnitFound == "TIME")
						{
							// illegal (or longer) combination
							return false;
						}
						// lap count only - simple
						lastUnitFound = "LAPS";
						duration = new SessionDuration(Unit.Laps, TimeSpan.Zero, currNumber);
						return true;
					}
					if (c == 'h' || c == 'H')
					{
						// A time unit after '+' fails, so "1h+30m" is rejected.
						if (lastUnitFound != "UNKNOWN" && lastUnitFound != "TIME")
						{
							// not a valid combination
							return false;
						}
						timespanMinutes = timespanMinutes.Add(TimeSpan.FromHours(currNumber));
						currNumber = 0;
						lastUnitFound = "TIME";
					}
					else if (c == 'm' || c == 'M')
					{
						if (lastUnitFound != "UNKNOWN" && lastUnitFound != "TIME")
						{
							// not a valid combination
							return false;
						}
						timespanMinutes = timespanMinutes.Add(TimeSpan.FromMinutes(currNumber));
						currNumber = 0;
						lastUnitFound = "TIME";
						minutesGiven = true;
					}
					else if (c == 's' || c == 'S')
					{
						if (lastUnitFound != "UNKNOWN" && lastUnitFound != "TIME")
						{
							// not a valid combination
							return false;
						}
						timespanMinutes = timespanMinutes.Add(TimeSpan.FromSeconds(currNumber));
						currNumber = 0;
						lastUnitFound = "TIME";
					}
					else if (c == '+')
					{
						if (lastUnitFound != "TIME")
						{
							// not a valid combination
							return false;
						}
						// A bare number before '+' counts as it would at the end: "1h30+2l" is 1h30m + 2 laps.
						timespanMinutes = timespanMinutes.Add(minutesGiven
							? TimeSpan.FromSeconds(currNumber)
							: TimeSpan.FromMinutes(currNumber));
						currNumber = 0;
						lastUnitFound = "TIMEPLUS";
					}
				}
			}

			// A trailing bare number counts as seconds once minutes were given and as minutes
			// otherwise: "2h15" adds 15 minutes and "1m30" adds 30 seconds. A zero total such as
			// "0h" fails.
			if (lastUnitFound == "TIME" && timespanMinutes > TimeSpan.Zero)
			{
				if (currNumber > 0)
				{
					timespanMinutes = timespanMinutes.Add(minutesGiven
						? TimeSpan.FromSeconds(currNumber)
						: TimeSpan.FromMinutes(currNumber));
				}
				duration = new SessionDuration(Unit.Time, timespanMinutes, 0);
				return true;
			}
			// For example, "1h+" gives 1h plus 1 lap, and "1h + 3" gives 1h plus 3 laps.
			if (lastUnitFound == "TIMEPLUS" && timespanMinutes > TimeSpan.Zero)
			{
				duration = new SessionDuration(Unit.TimePlusLap, timespanMinutes,
					Math.Max(currNumber, 1)); // at least 1 lap assumed
				return true;
			}
			duration = null;
			return false;
		}

		/// <summary>
		/// A null val throws from Split. "Laps:15" gives 15 laps, "Time:90" gives 90 minutes, and
		/// "TimePlusLap:90" gives 90 minutes plus exactly 1 lap, since for time units the number is
		/// read as minutes. A first part that names no Unit is tried as hh-mm-ss.
		/// </summary>
		public static bool TryParseDbValue(string val, out SessionDuration duration)
		{
			var components = val.Split(':');
			if (components.Length == 2)
			{
				// Enum.TryParse also accepts numbers, so "1:90" is Time. A number with no matching
				// member, such as "7:90", reaches no case and fails without trying the hh-mm-ss
				// form.
				if (Enum.TryParse(components[0], out Unit newUnits))
				{
					if (int.TryParse(components[1], out int newLaps))
					{
						switch (newUnits)
						{
							case Unit.Laps:
								duration = new SessionDuration(newUnits, TimeSpan.Zero, newLaps);
								return true;

							case Unit.Time:
								duration = new SessionDuration(newUnits, TimeSpan.FromMinutes(newLaps), 0);
								return true;

							case Unit.TimePlusLap:
								duration = new SessionDuration(newUnits, TimeSpan.FromMinutes(newLaps), 1);
								return true;
						}
					}
				}
				else
				{
					// new format: hh-mm-ss
					var timespanFormatComponents = components[0].Split('-');
					if (timespanFormatComponents.Length == 3 && int.TryParse(components[1], out int laps))
					{
						// Non-numeric fields count as 0, so "xx-30-00:0" is 30 minutes.
						int hours = int.TryParse(timespanFormatComponents[0], out int h) ? h : 0;
						int minutes = int.TryParse(timespanFormatComponents[1], out int m) ? m : 0;
						int seconds = int.TryParse(timespanFormatComponents[2], out int s) ? s : 0;

						var timespan = new TimeSpan(hours, minutes, seconds);
						// The unit follows from the values: "00-00-00:15" is 15 laps, "02-15-00:0"
						// is time only and "02-15-00:3" is 2h15m plus 3 laps.
						newUnits = timespan == TimeSpan.Zero ? Unit.Laps : (laps == 0 ? Unit.Time : Unit.TimePlusLap);
						duration = new SessionDuration(newUnits, timespan, laps);
						return true;
					}
				}
			}

			duration = null;
			return false;
		}

		#region Equality members

		/// <summary>
		/// RawValue and IsValid are not compared, so two invalid instances made from different text
		/// are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is SessionDuration))
			{
				return false;
			}
			var other = (SessionDuration) obj;
			return Units == other.Units && Time == other.Time && Laps == other.Laps;
		}

		public override int GetHashCode()
		{
			return (33*Units.GetHashCode()) ^ (33*Time.GetHashCode()) ^ Laps.GetHashCode();
		}

		#endregion

		public override string ToString()
		{
			return EditValue;
		}

		public static SessionDuration FromText(string text)
		{
			return new SessionDuration(text);
		}

		public static SessionDuration WithLaps(int value)
		{
			return new SessionDuration(Unit.Laps, TimeSpan.Zero, value);
		}

		public static SessionDuration WithTime(TimeSpan time)
		{
			return new SessionDuration(Unit.Time, time, 0);
		}

		public static SessionDuration WithTimePlusLap(TimeSpan time, int laps)
		{
			return new SessionDuration(Unit.TimePlusLap, time, laps);
		}
	}
}
