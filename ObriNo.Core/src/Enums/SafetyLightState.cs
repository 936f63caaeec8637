/*
 * States a safety light can show; Off is zero, which makes it the default.
 */
namespace ObriNo.Core.Enums
{
    public enum SafetyLightState
    {
        Off = 0,
        Yellow = 1,
        DoubleYellow = 2,
        Red = 3,
        Green = 4,
        Blue = 5,
        Slippery = 6,
        White = 7
    }
}
