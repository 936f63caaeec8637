/*
 * Two orders for sorting results; Position is zero, so it is the default.
 */
namespace ObriNo.Core.Enums
{
    public enum CompetitorResultSort
    {
        Position = 0,
        Number = 1
    }
}
