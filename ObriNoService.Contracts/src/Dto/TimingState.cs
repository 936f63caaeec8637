/*
 * Timing states numbered 0 to 7 in declaration order, with NotSet as zero. RedFlagFalseStart is a
 * member of its own, not a combination of flags.
 */
namespace ObriNoService.Contracts.Dto
{
    public enum TimingState : int
    {
        NotSet = 0,
        Formation = 1,
        FalseStart = 2,
        Running = 3,
        ChequeredFlag = 4,
        Ended = 5,
        RedFlag = 6,
        RedFlagFalseStart = 7
    }
}
