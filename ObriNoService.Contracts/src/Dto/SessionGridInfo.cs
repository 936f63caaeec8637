namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// A calculated grid for a session.
    /// </summary>
    public class SessionGridInfo
    {
    }
}
