namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// A kart in the kart list.
    /// </summary>
    public class KartListInfo
    {
        public int KartId { get; set; }
    }
}
