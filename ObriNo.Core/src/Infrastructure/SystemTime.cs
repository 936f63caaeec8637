/*
 * ISystemTime implementation that reads the machine clock directly, in UTC and in local time.
 */
using System;

namespace ObriNo.Core.Infrastructure
{
    public class SystemTime : ISystemTime
    {
        public DateTime UtcTime => DateTime.UtcNow;
        public DateTime LocalTime => DateTime.Now;
    }
}
