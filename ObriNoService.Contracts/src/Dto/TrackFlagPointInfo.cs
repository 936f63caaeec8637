namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// A flag point on a track.
    /// </summary>
    public class TrackFlagPointInfo
    {
    }
}
