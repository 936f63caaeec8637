/*
 * Loop quality grades that rise in number from Good to Poor, with None as zero.
 */
namespace ObriNoService.Contracts.Dto
{
    public enum LoopQualityInfo : int
    {
        None = 0,
        Good = 1,
        Medium = 2,
        Poor = 3
    }
}
