/*
 * Reads an int as seconds, so 5.Seconds() is a five-second TimeSpan.
 */
using System;

namespace ObriNo.Core.Extensions
{
    public static class IntExtensions
    {
        public static TimeSpan Seconds(this int seconds)
        {
            return TimeSpan.FromSeconds(seconds);
        }
    }
}
