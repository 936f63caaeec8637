namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// A track record.
    /// </summary>
    public class TrackRecordInfo
    {
    }
}
