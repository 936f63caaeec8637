/*
 * One competitor entry in a championship add request; the transponder is nullable, so an entry may
 * leave it out.
 */
namespace ObriNoService.Contracts.Command
{
    public class AddChampionshipCompetitorsInfo
    {
        public string Number { get; set; }
		public string Name { get; set; }
		public int? Transponder { get; set; }
		public string SubClass { get; set; }
		public bool IsNovice { get; set; }
		public string LicenceNumber { get; set; }
	}
}
