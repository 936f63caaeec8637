/*
 * Lists the time synchronisation modes, with None as zero so that an unset value reads as None.
 */
namespace ObriNoService.Contracts.Dto.Decoder
{
    public enum TimeSyncModeInfo : int
    {
        None = 0,
        Hardware = 1,
        Software = 2
    }
}
