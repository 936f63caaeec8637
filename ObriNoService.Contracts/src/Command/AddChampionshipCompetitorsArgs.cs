/*
 * Request arguments for ADDCHMPCOMPS, sending one championship id with an array of competitor
 * entries. The response carries only the command identifier, read from the shared static Command
 * field.
 */
using ObriNoService.Contracts.Command;

namespace ObriNoService.Contracts.Command
{
    public class AddChampionshipCompetitorsArgs : CommandArgsBase<AddChampionshipCompetitorsArgs.Response>
	{
		public static readonly string Command = "ADDCHMPCOMPS";
		public int ChampionshipId { get; set; }
		public AddChampionshipCompetitorsInfo[] Competitors { get; set; }

		public class Response : CommandResponseBase
		{
			public override string CommandId { get { return AddChampionshipCompetitorsArgs.Command; } }
		}
	}
}
