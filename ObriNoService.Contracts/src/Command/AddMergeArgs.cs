/*
 * Request arguments for ADDMERG, defining a results merge for an event. The request carries a
 * merge type, up to three tiebreaks each with its own application mode, and the qualifying
 * sessions and stage merges feeding it. It also carries points schemes and output options, and the
 * response returns the new merge id.
 */
using ObriNoService.Contracts.Command;
using ObriNo.Core.Enums;

namespace ObriNoService.Contracts.Command
{
    public class AddMergeArgs : CommandArgsBase<AddMergeArgs.Response>
	{
		public static readonly string Command = "ADDMERG";
		public int EventId { get; set; }
		public string MergeName { get; set; }
		public int MergeTypeId { get; set; }
		public int MergeTiebreakId { get; set; }
		public MergeTiebreakApplication TiebreakApplication { get; set; }
		/// <summary>
		/// The second and third tiebreak ids are nullable but their application fields are not, so
		/// an application value is always sent even when its tiebreak is absent.
		/// </summary>
		public int? MergeTiebreak2Id { get; set; }
		public MergeTiebreakApplication Tiebreak2Application { get; set; }
		public int? MergeTiebreak3Id { get; set; }
		public MergeTiebreakApplication Tiebreak3Application { get; set; }
		public MergeOptions MergeOption { get; set; }
		public MergeGrouping MergeOn { get; set; }
		public int[] QualifyingSessionIds { get; set; }
		public int[] QualifyingMergeIds { get; set; }	//These are stage merges
		public int SessionsToCount { get; set; }
		/// <summary>
		/// Heat and championship points schemes are id arrays, so a merge may reference several of
		/// each.
		/// </summary>
		public int[] HeatPointSchemeIds { get; set; }
		public int[] ChampPointSchemeIds { get; set; }
		public short? ChampRound { get; set; }
		public string ChampSessionTypeCode { get; set; }//CPRS specific
		public int[] GroupFilter { get; set; }
		public bool HasQualifyingGroups { get; set; }	//CPRS specific
		public int NumberOfGroups { get; set; }			//CPRS specific
		public bool ResultsBySubClass { get; set; }
		public bool ResultsByClass { get; set; }
		public MergeBreakdownOption BreakdownOption { get; set; }
		public bool PublishAsLeaderboard { get; set; }
		public bool MultiEvent { get; set; }

		public class Response : CommandResponseBase
		{
			public override string CommandId { get { return AddMergeArgs.Command; } }
			public int NewMergeId { get; set; }
		}
	}
}
