/*
 * Kinds of safety light display hardware; None is the zero default.
 */
namespace ObriNo.Core.Enums
{
    public enum SafetyLightDisplayType
    {
        None = 0,
        Mimirbox = 1,
        Pixel = 2
    }
}
