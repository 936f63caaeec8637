namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// Bonus points awarded in a championship.
    /// </summary>
    public class ChampBonusPointsInfo
    {
    }
}
