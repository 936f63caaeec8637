namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// A championship and the race class it belongs to.
    /// </summary>
    public class ChampionshipInfo
    {
        public int ChampionshipId { get; set; }
        public RaceClassInfo RaceClass { get; set; }
    }
}
