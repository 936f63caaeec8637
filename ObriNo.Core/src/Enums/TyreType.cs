/*
 * Tyre compounds; Unknown is zero, the value when nothing is set.
 */
namespace ObriNo.Core.Enums
{
    public enum TyreType
    {
        Unknown = 0,
        Prime = 1,
        Option = 2,
        Wet = 3
    }
}
