using System;

namespace ObriNo.Core.Infrastructure
{
    /// <summary>
    /// Guids whose last six bytes hold the creation time, so that ids made later sort later where
    /// Guids are ordered by those bytes (as SQL Server does), while the rest stays random.
    /// </summary>
    public static class CombGuid
    {
        private static readonly DateTime BaseDate = new DateTime(1900, 1, 1);

        public static Guid NewGuid()
        {
            var bytes = Guid.NewGuid().ToByteArray();
            var now = DateTime.UtcNow;

            var days = BitConverter.GetBytes((now - BaseDate).Days);
            // SQL Server's datetime counts time of day in 1/300 s ticks.
            var ticks = BitConverter.GetBytes((long)(now.TimeOfDay.TotalMilliseconds / 3.333333));
            Array.Reverse(days);
            Array.Reverse(ticks);

            Array.Copy(days, days.Length - 2, bytes, bytes.Length - 6, 2);
            Array.Copy(ticks, ticks.Length - 4, bytes, bytes.Length - 4, 4);
            return new Guid(bytes);
        }
    }
}
