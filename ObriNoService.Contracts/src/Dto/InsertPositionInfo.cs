/*
 * The two insert positions, with Before as zero and so the default.
 */
namespace ObriNoService.Contracts.Dto
{
    public enum InsertPositionInfo : int
    {
        Before = 0,
        After = 1
    }
}
