using System;

namespace ObriNo.Core.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Rounds up to the next whole step of the given minutes; a time already on a step stays.
        /// </summary>
        public static DateTime RoundUp(this DateTime dateTime, int minutes)
        {
            var step = TimeSpan.FromMinutes(minutes).Ticks;
            return new DateTime((dateTime.Ticks + step - 1) / step * step, dateTime.Kind);
        }
    }
}
