/*
 * Ways of assigning competitors to groups, with None as zero and so the default.
 */
namespace ObriNoService.Contracts.Dto.Template
{
    public enum CompetitorGroupAssignment : int
    {
        None = 0,
        Random = 1,
        OddEven = 2,
        EvenOdd = 3
    }
}
