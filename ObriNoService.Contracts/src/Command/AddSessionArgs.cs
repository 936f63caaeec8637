/*
 * Request for creating a session in an event with its start time, duration, track, type, point
 * schemes, print counts, groups, grid settings, merge link and sync links. The nested Response
 * returns the new session id.
 */
using ObriNo.Core.Enums;
using ObriNoService.Contracts.Dto;

namespace ObriNoService.Contracts.Command
{
    public class AddSessionArgs : CommandArgsBase<AddSessionArgs.Response>
    {
        public static readonly string Command = "ADDSES";

        public int EventId { get; set; }

        public string SessionName { get; set; }

        public System.DateTime StartTime { get; set; }

        /// <summary>
        /// Duration is a string, not a TimeSpan, so its format is settled wherever it is parsed.
        /// </summary>
        public string Duration { get; set; }

        public int TrackId { get; set; }

        public int SessionTypeId { get; set; }

        public int[] PointSchemeIds { get; set; }

        public short NumGridsToPrint { get; set; }

        public short NumResultsToPrint { get; set; }

        public short NumCompetitorResultsToPrint { get; set; }

        public short IntermediateResultInterval { get; set; }

        /// <summary>
        /// ChampRound, ExpectAllInGroups and AutoAssignTx are nullable and can be left unset,
        /// unlike the plain value types around them.
        /// </summary>
        public short? ChampRound { get; set; }

        /// <summary>
        /// ChampPointSchemeIds is a separate list from PointSchemeIds, and each list has its own
        /// split-by-class flag below.
        /// </summary>
        public int[] ChampPointSchemeIds { get; set; }

        public bool SplitHeatPointsByClass { get; set; }

        public bool SplitChampPointsByClass { get; set; }

        public int[] GroupIds { get; set; }

        public bool PublishResults { get; set; }

        public SessionGridTypeInfo GridTypeInfo { get; set; }

        public bool SplitGridByClass { get; set; }

        public bool SplitGridBySubClass { get; set; }

        public bool? ExpectAllInGroups { get; set; }

        public bool? AutoAssignTx { get; set; }

        /// <summary>
        /// The session that this session is to be merged with.
        /// </summary>
        public int MergeId { get; set; }

        public string[] QualifyingGroups { get; set; }

        public ChampionshipSessionType ChampionshipSessionType { get; set; }

        public int FirstTimedLapNumber { get; set; }

        /// <summary>
        /// Both sync links are nullable, so either can be left empty.
        /// </summary>
        public int? SyncGridsWithSessionId { get; set; }

        public int? SyncKartAssignmentsWithSessionId { get; set; }

        public bool HideUnknownTxpOnResult { get; set; }

        public bool SeparateResultByClass { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;

            public int NewSessionId { get; set; }
        }
    }
}
