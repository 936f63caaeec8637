/*
 * Request to adjust one competitor's merged result in an event, carrying optional points and
 * champ-point values and a comment; the reply holds only common status fields.
 */
namespace ObriNoService.Contracts.Command
{
    using ObriNo.Core.Model;

    public class ApplyMergeResultAdjustmentArgs : CommandArgsBase<ApplyMergeResultAdjustmentArgs.Response>
    {
        public static readonly string Command = "APLYMGADJ";

        public int EventId { get; set; }

        public int MergeId { get; set; }

        public int MergeResultId { get; set; }

        public int EventCompetitorId { get; set; }

        /// <summary>
        /// Both are nullable, so either can be left unset.
        /// </summary>
        public double? AdjustedPoints { get; set; }
        public double? AdjustedChampPoints { get; set; }

        public string Comment { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
        }
    }
}
