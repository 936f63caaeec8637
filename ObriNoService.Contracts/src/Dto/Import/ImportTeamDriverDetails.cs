namespace ObriNoService.Contracts.Dto.Import
{
    public class ImportTeamDriverDetails
    {
        public int CompetitorId { get; set; }
		public string Name { get; set; } //new names only. Old names will use CompetitorId
	}
}
