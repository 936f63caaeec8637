/*
 * Imported event kinds; Unknown, zero, is the default when unset.
 */
namespace ObriNo.Core.Enums
{
    public enum ImportEventType
    {
        Unknown = 0,
        Test = 1,
        Race = 2
    }
}
