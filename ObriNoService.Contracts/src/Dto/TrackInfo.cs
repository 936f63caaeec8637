namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// A track in the timing service's track list.
    /// </summary>
    public class TrackInfo
    {
        public int TrackId { get; set; }
    }
}
