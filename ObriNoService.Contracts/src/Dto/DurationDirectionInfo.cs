/*
 * The two counting directions for a duration, with Down as zero and so the default.
 */
namespace ObriNoService.Contracts.Dto
{
    public enum DurationDirectionInfo : int
    {
        Down = 0,
        Up = 1
    }
}
