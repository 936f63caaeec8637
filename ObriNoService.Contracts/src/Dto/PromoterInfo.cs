namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// Full details of a promoter.
    /// </summary>
    public class PromoterInfo
    {
    }
}
