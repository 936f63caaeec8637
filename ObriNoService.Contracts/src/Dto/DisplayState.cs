/*
 * Display connection states, with Disabled as zero so that a default value reads as Disabled.
 */
namespace ObriNoService.Contracts.Dto
{
    public enum DisplayState : int
    {
        Disabled = 0,
        Disconnected = 1,
        Connected = 2,
        Slow = 3,
        Errored = 4
    }
}
