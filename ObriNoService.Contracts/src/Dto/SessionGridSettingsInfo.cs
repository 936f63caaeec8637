namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// Grid settings for one session of a grid calculation.
    /// </summary>
    public class SessionGridSettingsInfo
    {
    }
}
