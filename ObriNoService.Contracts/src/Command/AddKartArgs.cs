/*
 * Carries the details of a new kart, and its Response reuses the static ADDKART code as CommandId
 * so the reply pairs with this request.
 */
using ObriNoService.Contracts.Command;

namespace ObriNoService.Contracts.Command
{
    /// <summary>
    /// Creates a kart; the response returns the new KartId.
    /// </summary>
    public class AddKartArgs : CommandArgsBase<AddKartArgs.Response>
	{
		public static readonly string Command = "ADDKART";
		public string NewName { get; set; }
		public string NewNumber { get; set; }
		public int RaceClassId { get; set; }
		public string ChassisNumber { get; set; }
		public string EngineNumber { get; set; }
		/// <summary>
		/// The transponder is an int while the name and number are strings, and IsAvailable is a
		/// plain bool that defaults to false when unset.
		/// </summary>
		public int TransponderNumber { get; set; }
		public bool IsAvailable { get; set; }

		public class Response : CommandResponseBase
		{
			public override string CommandId { get { return AddKartArgs.Command; } }

			public int KartId { get; set; }
		}
	}
}
