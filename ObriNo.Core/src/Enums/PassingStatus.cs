/*
 * Passing states, with the same names and byte values as LapStatus.
 */
namespace ObriNo.Core.Enums
{
	public enum PassingStatus : byte
	{
		NotSet = 0,
		WarmUp = 1,
		Race = 2,
		SlowDown = 3,
		Ignored = 4,
		CompetitorIgnored = 5,
		RedFlagRollback = 6,
		RedFlagFormation = 7,
		AutoIgnored = 8
	}
}
