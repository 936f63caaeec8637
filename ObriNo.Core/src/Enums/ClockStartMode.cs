/*
 * Lists the ways a clock can start, with fixed values 0 to 2; FirstPassing is the zero default.
 */
namespace ObriNo.Core.Enums
{
    public enum ClockStartMode
    {
        FirstPassing = 0,
        GreenFlag = 1,
        Manual = 2,
    }
}
