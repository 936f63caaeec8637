/*
 * Plain settable holder of a session's track, minimum lap time, starting lap number and clock
 * start mode.
 */
using ObriNo.Core.Enums;

namespace ObriNo.Core.Model
{
	public class SessionTimingConfiguration
	{
		public int TrackId { get; set; }
		public string TrackName { get; set; }
		public TimeStamp? MinimumLaptime { get; set; }
		public int StartLapNumber { get; set; }
		public ClockStartMode ClockStartMode { get; set; }
	}
}
