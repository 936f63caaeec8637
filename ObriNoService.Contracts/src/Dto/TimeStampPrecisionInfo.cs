/*
 * Timestamp precisions numbered 1 to 3 in declaration order, so a zero value matches no member.
 */
namespace ObriNoService.Contracts.Dto
{
    public enum TimeStampPrecisionInfo
    {
        Tenths = 1,
        Hundreths = 2,
        Thousands = 3
    }
}
