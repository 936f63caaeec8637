/*
 * Two bases for a grand prix grid; PreviousRoundResults is zero, the default.
 */
namespace ObriNo.Core.Enums
{
    public enum GrandPrixGridCalculationType
    {
        PreviousRoundResults = 0,
        TotalPoints = 1
    }
}
