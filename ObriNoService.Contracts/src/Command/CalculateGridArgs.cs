/*
 * Request to calculate grids for chosen sessions of an event, with optional overrides for class
 * splitting, grid type, tiebreak and grid option, plus settings for each session. The reply
 * returns the grids, the qualifying sessions, the available grid types and tiebreaks, a warning
 * text and a competitor count.
 */
using ObriNo.Core.Enums;
using ObriNoService.Contracts.Dto;

namespace ObriNoService.Contracts.Command
{
    public class CalculateGridArgs : CommandArgsBase<CalculateGridArgs.Response>
    {
        public static readonly string Command = "CALCGRIDS";

        public int EventId { get; set; }

        public int[] SessionIds { get; set; }
        
        /// <summary>
        /// Nullable overrides, so each can be left unset.
        /// </summary>
        public bool? SplitByClass { get; set; }

        public bool? SplitBySubClass { get; set; }

        /// <summary>
        /// These ids are nullable, so no grid type or tiebreak need be chosen.
        /// </summary>
        public int? GridTypeId { get; set; }

        public int? TiebreakId { get; set; }

        public GridOption? GridOption { get; set; }

        public SessionGridSettingsInfo[] SessionGridSettings { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;

            public string WarningMessage { get; set; }

            public bool SessionDifferenceExceeds101Percent { get; set; }

            public int NumberOfCompetitors { get; set; }

            public SessionGridInfo[] Grid { get; set; }

            public SessionInfo[] QualifyingSessions { get; set; }

            public GridTypeInfo[] GridTypes { get; set; }

            public GridTiebreakInfo[] GridTiebreaks { get; set; }

        }
    }
}
