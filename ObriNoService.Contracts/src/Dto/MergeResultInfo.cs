namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// A calculated merge result.
    /// </summary>
    public class MergeResultInfo
    {
    }
}
