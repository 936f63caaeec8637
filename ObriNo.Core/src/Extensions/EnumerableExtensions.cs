/*
 * IsEmpty pulls at most one element from the source, and ForEach runs the action on each item in
 * order, enumerating the source once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObriNo.Core.Extensions
{
    public static class EnumerableExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            return !source.Any();
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }
    }
}
