/*
 * Carries the settings for a new championship and pairs them with a Response whose CommandId reads
 * the static ADDCHAMP code. The Response adds no members of its own beyond CommandId, so this
 * response carries no id for the new championship, unlike the kart and break commands.
 */
using ObriNoService.Contracts.Command;
using ObriNoService.Contracts.Dto;

namespace ObriNoService.Contracts.Command
{
    /// <summary>
    /// Creates a championship. Nullable settings are optional: null leaves the setting unset.
    /// </summary>
    public class AddChampionshipArgs : CommandArgsBase<AddChampionshipArgs.Response>
	{
		/// <summary>
		/// Response.CommandId reads this field directly, so editing the string here changes both
		/// the request code and the reply code together.
		/// </summary>
		public static readonly string Command = "ADDCHAMP";
		public string NewName { get; set; }
		public int RaceClassId { get; set; }
		public bool? IsArchived { get; set; }
		/// <summary>
		/// The count settings are short?, while NumberOfRounds and the threshold settings are int?,
		/// so values given here must fit in -32768 to 32767.
		/// </summary>
		public short? MinimumEntry { get; set; }
		public bool? MembersOnly { get; set; }
		public bool? MustCountNonMemberScores { get; set; }
		public int? NumberOfRounds { get; set; }
		public short? HeatsPerRound { get; set; }
		public short? PreFinalsPerRound { get; set; }
		public short? FinalsPerRound { get; set; }
		public short? HeatsToDrop { get; set; }
		public short? PreFinalsToDrop { get; set; }
		public short? FinalsToDrop { get; set; }
		public short? DropScoresFromRound { get; set; }
		/// <summary>
		/// Round lists hold round numbers.
		/// </summary>
		public int[] AbandonedRounds { get; set; }
		/// <summary>
		/// Unlike the scalar settings, these round lists are not made optional by a nullable type,
		/// but as arrays they can still be null.
		/// </summary>
		public int[] MustCountRounds { get; set; }
		public int[] MandatoryRounds { get; set; }
		public short? RoundsToDrop { get; set; }
		public bool? CombineRoundScores { get; set; }
		public bool? DropWholeRounds { get; set; }
		public bool? SplitBySubClass { get; set; }
		public bool? MustCountZeroScores { get; set; }
		public int? MaximumZeroOrMissingScoresToCount { get; set; }
		public bool? MustCountExclusions { get; set; }
		public bool? SeparateNovices { get; set; }
		public int? PenaltyThreshold { get; set; }
		public string ChampionshipCode { get; set; }
		public bool? LowHighPoints { get; set; }
		public bool? AutoUpload { get; set; }
		/// <summary>
		/// The bonus points awarded in the championship.
		/// </summary>
		public ChampBonusPointsInfo[] BonusPoints { get; set; }
		public bool? ShowDriverNumber { get; set; }

		public class Response : CommandResponseBase
		{
			public override string CommandId { get { return AddChampionshipArgs.Command; } }
		}
	}
}
