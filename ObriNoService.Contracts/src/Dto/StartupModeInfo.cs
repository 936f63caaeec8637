/*
 * Startup modes numbered from one, so a zero value matches no member.
 */
namespace ObriNoService.Contracts.Dto
{
    public enum StartupModeInfo : int
    {
        Automatic = 1,
        Manual = 2,
        Disabled = 3
    }
}
