/*
 * Practice layouts for a class group, with OneSession as zero and so the default.
 */
namespace ObriNoService.Contracts.Dto.Import
{
    public enum ClassGroupPracticeType : int
    {
        OneSession = 0,
        OddAndEven = 1
    }
}
