/*
 * Request to calculate a merge result in an event, with flags for amended, forced recalculation
 * and confirm, and an optional best-lap option. The reply returns merge result rows, a
 * qualifying-groups flag and a session percentage difference.
 */
using ObriNo.Core.Enums;

namespace ObriNoService.Contracts.Command
{
    public class CalculateMergeResultArgs : CommandArgsBase<CalculateMergeResultArgs.Response>
    {
        public static readonly string Command = "CALCMRGRES";

        public int MergeId { get; set; }
        public int EventId { get; set; }
        public bool Amended { get; set; }
        public bool ForceRecalculate { get; set; }
        public bool Confirm { get; set; }
        public GridOption? BestLapOption { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;

            public Dto.MergeResultInfo[] Result { get; set; }

            public bool HasQualifyingGroups { get; set; }

            public double SessionPercentageDiff { get; set; }
        }
    }
}
