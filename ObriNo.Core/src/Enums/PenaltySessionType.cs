/*
 * Which sessions a penalty applies to: All (zero), then Race and Qualifying.
 */
namespace ObriNo.Core.Enums
{
    public enum PenaltySessionType
    {
        All = 0,
        Race = 1,
        Qualifying = 2
    }
}
