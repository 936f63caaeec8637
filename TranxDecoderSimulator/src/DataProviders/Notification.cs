/*
 * Holds one driver notification row and derives its offset from race start in milliseconds.
 */
using ObriNo.Core.Enums;
using System;

namespace TranxDecoderSimulator.DataProviders
{
	public class Notification
	{
		public int Id { get; set; }
		public string discriminator { get; set; }
		public DriverNotificationType NotificationType { get; set; }
		public DateTime RequestedTime { get; set; }
		public DateTime RaceStartTime { get; set; }
		/// <summary>
		/// Truncated whole milliseconds from race start to request; for example, a request 90.5 s
		/// after start gives 90500, and a request before start gives a negative value.
		/// </summary>
		public long RaceTime => (long)(RequestedTime - RaceStartTime).TotalMilliseconds;

		public string NotificationMessage { get; set; }
		public bool IsCancelled { get; set; }
		public string RaceCompetitorNumber { get; set; }
		public string CompetitorNumber { get; set; }

	}
}
