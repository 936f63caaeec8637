/*
 * Service interval kinds, either Laps or Hours, with None as the zero default.
 */
namespace ObriNoService.Contracts.Dto.Maintenance
{
    public enum ServiceIntervalTypeInfo : int
    {
        None = 0,
        Laps = 1,
        Hours = 2
    }
}
