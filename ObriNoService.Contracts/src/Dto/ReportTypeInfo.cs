/*
 * Report kinds, with Unspecified as zero and so the default.
 */
namespace ObriNoService.Contracts.Dto
{
    public enum ReportTypeInfo : int
    {
        Unspecified = 0,
        Result = 1,
        Grid = 2
    }
}
