/*
 * Kinds of flag point, with None as the zero default.
 */
namespace ObriNo.Core.Enums
{
    public enum FlagPointType
    {
        None = 0,
        MainFlags = 1,
        SafetyLight = 2
    }
}
