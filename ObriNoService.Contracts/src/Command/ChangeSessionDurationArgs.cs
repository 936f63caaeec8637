/*
 * Request to change a session's duration, given as a string with a direction value from the
 * contract DTOs; the reply holds only common status fields.
 */
using ObriNoService.Contracts.Dto;

namespace ObriNoService.Contracts.Command
{
    public class ChangeSessionDurationArgs : CommandArgsBase<ChangeSessionDurationArgs.Response>
    {
        public static readonly string Command = "CHSSESDUR";

        public int SessionId { get; set; }

        public string Duration { get; set; }

        public DurationDirectionInfo Direction { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
        }
    }
}
