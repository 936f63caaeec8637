/*
 * Rollback kinds, with Unknown as zero and so the default.
 */
namespace ObriNoService.Contracts.Dto
{
    public enum RollbackModeInfo : int
    {
        Unknown = 0,
        RedFlag = 1,
        RaceEnd = 2
    }
}
