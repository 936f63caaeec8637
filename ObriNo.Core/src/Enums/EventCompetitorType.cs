/*
 * Entrant kinds start at 1, so a zero value matches no member.
 */
namespace ObriNo.Core.Enums
{
    public enum EventCompetitorType
    {
        Individual = 1,
        Team = 2
    }
}
