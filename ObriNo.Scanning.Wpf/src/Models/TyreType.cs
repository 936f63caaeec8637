/*
 * Bit flags combining tyre location and compound; Unknown is zero, Rear|Wet is 10.
 */
using System;

namespace ObriNo.Scanning.Wpf.Models
{
    [Flags]
    public enum TyreType
    {
        Unknown = 0,
        Front = 1 << 0,
        Rear = 1 << 1,
        Dry = 1 << 2,
        Wet = 1 << 3,
        Practice = 1 << 4
    }
}
