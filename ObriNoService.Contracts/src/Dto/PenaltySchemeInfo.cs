namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// A penalty scheme.
    /// </summary>
    public class PenaltySchemeInfo
    {
    }
}
