/*
 * Merge breakdown styles; Default is an alias of None, and both are zero.
 */
namespace ObriNo.Core.Enums
{
	public enum MergeBreakdownOption
	{
		None = 0,
		Full = 1,
		Compact = 2,
		SeparateGroups = 3,
		Default = None
	}
}
