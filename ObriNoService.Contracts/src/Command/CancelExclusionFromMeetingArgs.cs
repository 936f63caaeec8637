/*
 * Request to cancel a competitor's exclusion in an event, listing sessions to reissue and print
 * options from the Reports namespace; the reply holds only common status fields.
 */
using ObriNoService.Contracts.Command.Reports;

namespace ObriNoService.Contracts.Command
{
    public class CancelExclusionFromMeetingArgs : CommandArgsBase<CancelExclusionFromMeetingArgs.Response>
    {
        public static readonly string Command = "CANEXCFRMMTG";

        public int EventId { get; set; }
        public int EventCompetitorId { get; set; }
        public int[] SessionIdsToReissue { get; set; }
        public PrintOption[] PrinterOptions { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
        }
    }
}
