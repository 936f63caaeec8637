/*
 * How a lap relates to the pit; None is the zero default.
 */
namespace ObriNo.Core.Enums
{
    public enum LapPitStatus
    {
        None = 0,
        PitEntry = 1,
        PitExit = 2,
        ViaPit = 3
    }
}
