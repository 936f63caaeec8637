/*
 * Sends an event id with an array of class selections, and the Response echoes ADDCLSTOEVT while
 * returning two optional ids.
 */
namespace ObriNoService.Contracts.Command
{
    /// <summary>
    /// Adds the selected classes to an event.
    /// </summary>
    public class AddClassesToEventArgs : CommandArgsBase<AddClassesToEventArgs.Response>
	{
		public static readonly string Command = "ADDCLSTOEVT";
		public int EventId { get; set; }
		public ObriNoService.Contracts.Dto.RaceClassSelectionDto[] Classes { get; set; }

		public class Response : CommandResponseBase
		{
			public override string CommandId { get { return AddClassesToEventArgs.Command; } }
			/// <summary>
			/// Both ids are nullable, so callers must handle a reply where either one is absent.
			/// </summary>
			public int? EventCompetitorId { get; set; }
			public int? RaceCompetitorId { get; set; }
		}
	}
}
