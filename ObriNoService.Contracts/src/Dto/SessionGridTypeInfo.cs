namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// Grid type settings for a session.
    /// </summary>
    public class SessionGridTypeInfo
    {
    }
}
