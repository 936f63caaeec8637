/*
 * Flags for which scores a tiebreak uses. All is Dropped | Counted, bits 1 and 2, giving the value
 * 3.
 */
using System;
using System.ComponentModel;

namespace ObriNo.Core.Enums
{
	[Flags]
	public enum MergeTiebreakApplication
	{
		None = 0,
        [Description("Dropped scores only")]
        Dropped = (1 << 0),
        [Description("Counted scores only")]
        Counted = (1 << 1),
        [Description("All scores")]
        All = (Dropped | Counted)
	}
}
