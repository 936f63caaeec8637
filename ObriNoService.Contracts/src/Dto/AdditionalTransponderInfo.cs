namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// An extra transponder carried by a competitor.
    /// </summary>
    public class AdditionalTransponderInfo
    {
    }
}
