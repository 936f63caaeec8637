/*
 * Checks TimeStamp, RawTimeStamp and SessionDuration parsing and formatting. The expected values
 * show times held as milliseconds in LongValue: 1:02:03.4 is 3600000 + 120000 + 3000 + 400 =
 * 3723400. The tests cover whole seconds, truncated fractions, signs, output precision, conversion
 * between the types, empty aggregates, duration strings and two stored duration formats.
 */
using System;
using ObriNo.Core.Model;
using Xunit;

namespace ObriNo.Tests.Core
{
    public class TimeTests
    {
        [Fact]
        public void TimeStampParsesAndFormatsATime()
        {
            var time = TimeStamp.ParseTime("1:02:03.4");

            Assert.Equal(3723400, time.LongValue);
            // ToString without a precision writes three decimals, and Tenths writes one.
            Assert.Equal("1:02:03.400", time.ToString());
            Assert.Equal("1:02:03.4", time.ToString(TimeStamp.Precision.Tenths));
            // Below an hour no hour field is written.
            Assert.Equal("2:05.500", TimeStamp.ParseTime("2:05.5").ToString());
        }

        [Fact]
        public void ASecondsPartWithoutAPointIsWholeSeconds()
        {
            // Without a point the last part is whole seconds: 2 × 60000 + 5000 = 125000.
            Assert.Equal(125000, TimeStamp.ParseTime("2:05").LongValue);
            Assert.Equal(125000, RawTimeStamp.ParseTime("2:05").LongValue);
        }

        [Fact]
        public void FractionDigitsPastTheThirdAreDropped()
        {
            // Digits past milliseconds are cut, not rounded: 0.0123 s is 12.3 ms and becomes 12,
            // and .0456 becomes 45, not 46.
            Assert.Equal(12, TimeStamp.ParseTime("0.0123").LongValue);
            Assert.Equal(1012, RawTimeStamp.Parse("1.0123").LongValue);
            Assert.Equal(3723045, RawTimeStamp.ParseTime("1:02:03.0456").LongValue);
        }

        [Fact]
        public void NegativeTimesKeepTheirSign()
        {
            Assert.Equal(-1500, TimeStamp.ParseTime("-1.500").LongValue);
            // The sign covers the whole value: -1:01.5 is -(60000 + 1500) = -61500.
            Assert.Equal(-61500, TimeStamp.ParseTime("-1:01.5").LongValue);
            Assert.Equal("-1.500", new TimeStamp(-1500L).ToString());
            // A whole second prints as -5 with no fraction, even when millisecond precision is
            // asked for.
            Assert.Equal("-5", new TimeStamp(-5000L).ToShortTimeString());
            Assert.Equal("-5", new TimeStamp(-5000L).ToShortTimeStringWithMs(TimeStamp.Precision.Thousands));
            Assert.Equal(-1500, RawTimeStamp.Parse("-1.5").LongValue);
            // The sign is kept even though the whole-second part is zero.
            Assert.Equal(-500, RawTimeStamp.Parse("-0.5").LongValue);
            Assert.Equal(-61500, RawTimeStamp.ParseTime("-1:01.5").LongValue);
        }

        [Fact]
        public void RawTimeStampParsesAndFormats()
        {
            var raw = RawTimeStamp.ParseTime("1:02:03.456");

            Assert.Equal(3723456, raw.LongValue);
            Assert.Equal("1:02:03.456", raw.ToString());
            // The full form pads the hours to two digits.
            Assert.Equal("01:02:03.456", raw.ToFullTimeString());
            // Converting to Tenths truncates: .456 becomes .4, giving 3723400 rather than 3723500.
            Assert.Equal(3723400, raw.ToTimeStamp(TimeStamp.Precision.Tenths).LongValue);
            Assert.Equal(12500, RawTimeStamp.Parse("12.5").LongValue);
        }

        [Fact]
        public void AggregatesOfNoTimesAreNull()
        {
            // Empty input gives null, not zero.
            Assert.Null(TimeStamp.Sum(new TimeStamp[0], TimeStamp.Precision.Thousands));
            Assert.Null(TimeStamp.Average(new TimeStamp[0], TimeStamp.Precision.Thousands));
            // (1000 + 3000) / 2 = 2000.
            Assert.Equal(2000, TimeStamp.Average(new[] { new TimeStamp(1000L), new TimeStamp(3000L) }, TimeStamp.Precision.Thousands)?.LongValue);
        }

        [Fact]
        public void SessionDurationParsesLapsTimeAndTimePlusLaps()
        {
            Assert.True(SessionDuration.TryParse("15l", out var laps));
            Assert.Equal(SessionDuration.Unit.Laps, laps.Units);
            Assert.Equal(15, laps.Laps);

            Assert.True(SessionDuration.TryParse("2h15m", out var time));
            Assert.Equal(SessionDuration.Unit.Time, time.Units);
            // 2h15m is 120 + 15 = 135 minutes.
            Assert.Equal(TimeSpan.FromMinutes(135), time.Time);

            Assert.True(SessionDuration.TryParse("1h+2l", out var timePlusLaps));
            Assert.Equal(SessionDuration.Unit.TimePlusLap, timePlusLaps.Units);
            Assert.Equal(TimeSpan.FromHours(1), timePlusLaps.Time);
            Assert.Equal(2, timePlusLaps.Laps);

            // Laps cannot follow a time directly without a plus, so "2h5l" is rejected.
            Assert.False(SessionDuration.TryParse("2h5l", out _));
        }

        [Fact]
        public void ATrailingNumberIsSecondsAfterMinutesAndMinutesAfterHours()
        {
            // A trailing bare number counts as seconds after m and as minutes after h, so 60m30 is
            // 1:00:30 and 1h30 is 1:30:00.
            Assert.True(SessionDuration.TryParse("60m30", out var afterMinutes));
            Assert.Equal(new TimeSpan(1, 0, 30), afterMinutes.Time);

            Assert.True(SessionDuration.TryParse("1h30", out var afterHours));
            Assert.Equal(new TimeSpan(1, 30, 0), afterHours.Time);
        }

        [Fact]
        public void ABareNumberBeforeThePlusIsKept()
        {
            Assert.True(SessionDuration.TryParse("1h30+2l", out var timePlusLaps));
            Assert.Equal(new TimeSpan(1, 30, 0), timePlusLaps.Time);
            Assert.Equal(2, timePlusLaps.Laps);

            // With the l omitted after the plus, parsing still succeeds and the time part is kept;
            // only the time is checked here.
            Assert.True(SessionDuration.TryParse("1h30+2", out var noL));
            Assert.Equal(new TimeSpan(1, 30, 0), noL.Time);
        }

        [Fact]
        public void SessionDurationReadsBothDbFormats()
        {
            // Stored durations come in two forms: a "Laps:" prefix, and hh-mm-ss followed by a
            // colon and a lap count.
            Assert.True(SessionDuration.TryParseDbValue("Laps:15", out var old));
            Assert.Equal(SessionDuration.Unit.Laps, old.Units);
            Assert.Equal(15, old.Laps);

            Assert.True(SessionDuration.TryParseDbValue("00-20-00:2", out var current));
            Assert.Equal(SessionDuration.Unit.TimePlusLap, current.Units);
            Assert.Equal(TimeSpan.FromMinutes(20), current.Time);
            Assert.Equal(2, current.Laps);
        }
    }
}
