/*
 * Supplies the current local and UTC time through an interface.
 */
using System;
namespace ObriNo.Core.Infrastructure
{
	public interface ISystemTime
	{
		DateTime LocalTime { get; }

		DateTime UtcTime { get; }
	}
}
