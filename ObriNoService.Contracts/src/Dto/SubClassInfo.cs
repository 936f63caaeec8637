namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// A sub class of a race class.
    /// </summary>
    public class SubClassInfo
    {
    }
}
